/*
 * Tests the networking library end to end over loopback. The constructor starts a server on port
 * 0, so the system picks a free port that Start writes back to Configuration.Port. Its handler
 * queues every server connection event and, on Connected, queues that client's messages. Each test
 * connects clients through Connect, sends messages both ways, and waits on the queues through
 * Take.
 */
namespace Tests {
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Linq;
  using GroupLab.iNetwork;
  using GroupLab.iNetwork.Tcp;
  using Xunit;

  /// <summary>
  /// Drives the library the way the two windows do: a server whose handler subscribes each client's
  /// MessageReceived on Connected, and clients that send once Connected has come.
  /// </summary>
  public class NetworkTests {
    private readonly BlockingCollection<ConnectionEventArgs> _serverEvents = new BlockingCollection<ConnectionEventArgs>();
    private readonly BlockingCollection<Message> _atServer = new BlockingCollection<Message>();
    private readonly BlockingCollection<Message> _atClients = new BlockingCollection<Message>();
    private readonly Server _server = new Server("Tests", 0);

    public NetworkTests() {
      _server.Connection += (sender, e) => {
        if (e.ConnectionEvent == ConnectionEvents.Connected) {
          // Serve raises Connected before Receive reads anything, so subscribing here catches
          // every message from this client.
          e.Connection.MessageReceived += (s, msg) => _atServer.Add(msg);
        }
        _serverEvents.Add(e);
      };
      _server.Start();
    }

    [Fact]
    public void SlidersExchangeValuesAndDisconnectOnStop() {
      Connection[] clients = { this.Connect(), this.Connect() };
      // The two server Connected events can come in either order, so they are checked together,
      // not matched to clients.
      ConnectionEventArgs[] connected = { Take(_serverEvents), Take(_serverEvents) };
      Assert.All(connected, e => Assert.Equal(ConnectionEvents.Connected, e.ConnectionEvent));
      Assert.All(connected, e => Assert.StartsWith("127.0.0.1:", e.Connection.ToString()));

      Message clientSlider = new Message("ClientSlider");
      clientSlider.AddField("Value", 42.5);
      clients[0].SendMessage(clientSlider);
      Message received = Take(_atServer);
      Assert.Equal("ClientSlider", received.Name);
      Assert.Equal(42.5, received.GetDoubleField("Value"));

      Message serverSlider = new Message("ServerSlider");
      // The int 7 goes through the double overload and is stored as 7.0, so GetDoubleField reads
      // it back.
      serverSlider.AddField("Value", 7);
      _server.BroadcastMessage(serverSlider);
      // Both clients feed _atClients, so one take per client shows each got the broadcast once.
      for (int i = 0; i < clients.Length; i++) {
        Assert.Equal(7, Take(_atClients).GetDoubleField("Value"));
      }

      _server.Stop();
      Assert.False(_server.IsRunning);
      // Stop returns before the Disconnected events, so the test waits for them and compares end
      // points sorted.
      ConnectionEventArgs[] disconnected = { Take(_serverEvents), Take(_serverEvents) };
      Assert.All(disconnected, e => Assert.Equal(ConnectionEvents.Disconnected, e.ConnectionEvent));
      Assert.Equal(
        connected.Select(e => e.Connection.ToString()).OrderBy(s => s),
        disconnected.Select(e => e.Connection.ToString()).OrderBy(s => s));
    }

    [Fact]
    public void ChatFieldsArriveAsSentAndMissingFieldsThrow() {
      Message chat = new Message("ChatMessage");
      chat.AddField("UserName", "Ann");
      // Write marks a field as a string by a null test, so an empty string still travels as a
      // string field.
      chat.AddField("Content", "");
      this.Connect().SendMessage(chat);

      Message received = Take(_atServer);
      Assert.Equal("Ann", received.GetStringField("UserName"));
      Assert.Equal("", received.GetStringField("Content"));
      Assert.Throws<KeyNotFoundException>(() => received.GetStringField("Missing"));
      Assert.Throws<InvalidCastException>(() => received.GetDoubleField("UserName"));
      // xUnit builds a new instance for each test, so each test has its own server and must stop
      // it.
      _server.Stop();
    }

    /// <summary>
    /// Starts a client to the server and returns it once its Connected event has come.
    /// </summary>
    private Connection Connect() {
      BlockingCollection<ConnectionEventArgs> connected = new BlockingCollection<ConnectionEventArgs>();
      Connection client = new Connection("127.0.0.1", _server.Configuration.Port);
      client.Connected += (sender, e) => {
        // Start raises Connected before Receive begins, so no broadcast reaches this client
        // unheard.
        client.MessageReceived += (s, msg) => _atClients.Add(msg);
        connected.Add(e);
      };
      client.Start();
      Assert.Same(client, Take(connected).Connection);
      return client;
    }

    private static T Take<T>(BlockingCollection<T> events) {
      // A missing event fails this assert after five seconds instead of hanging the test.
      Assert.True(events.TryTake(out T item, TimeSpan.FromSeconds(5)), "timed out waiting for an event");
      return item;
    }
  }
}
