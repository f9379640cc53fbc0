// Stand-in for the chat server that the chat window talks to: on port 12345 it sends every
// ChatMessage to all connected clients, the sender too.
namespace ChatServer {
  using System;
  using GroupLab.iNetwork;
  using GroupLab.iNetwork.Tcp;

  public static class Program {
    public static void Main() {
      Server server = new Server("ChatServer", 12345);
      server.Connection += (sender, e) => {
        if (e.ConnectionEvent == ConnectionEvents.Connected) {
          e.Connection.MessageReceived += (s, msg) => {
            if (msg.Name == "ChatMessage") {
              server.BroadcastMessage(msg);
            }
          };
        }
        Console.WriteLine(e.ConnectionEvent + ": " + e.Connection);
      };
      server.Start();
      Console.WriteLine("Chat server on port " + server.Configuration.Port + "; Enter stops it.");
      Console.ReadLine();
      server.Stop();
    }
  }
}
