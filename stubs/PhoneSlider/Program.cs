// Stand-in for the phone or tablet slider that the sliders window serves: each number typed is sent
// as ClientSlider, and each ServerSlider value received is printed.
namespace PhoneSlider {
  using System;
  using System.Globalization;
  using GroupLab.iNetwork;
  using GroupLab.iNetwork.Tcp;

  public static class Program {
    /// <summary>
    /// Arguments: the server's address and port as the sliders window shows them.
    /// </summary>
    public static void Main(string[] args) {
      Connection connection = new Connection(
        args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 12345);
      connection.Connected += (sender, e) => Console.WriteLine("Connected to " + connection);
      connection.MessageReceived += (sender, msg) => {
        if (msg.Name == "ServerSlider") {
          Console.WriteLine("ServerSlider: " + msg.GetDoubleField("Value").ToString(CultureInfo.InvariantCulture));
        }
      };
      connection.Start();
      string line;
      while ((line = Console.ReadLine()) != null) {
        double value;
        if (double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
          Message msg = new Message("ClientSlider");
          msg.AddField("Value", value);
          connection.SendMessage(msg);
        } else {
          Console.WriteLine("Type a number, such as 30.");
        }
      }
    }
  }
}
