// Part of the replacement for the networking library that both windows import, written from their calls.
namespace GroupLab.iNetwork {
  using System;
  using GroupLab.iNetwork.Tcp;

  public enum ConnectionEvents {
    Connected,
    Disconnected
  }

  public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs e);

  public delegate void ConnectionMessageEventHandler(object sender, Message msg);

  public class ConnectionEventArgs : EventArgs {
    public ConnectionEventArgs(ConnectionEvents connectionEvent, Connection connection) {
      this.ConnectionEvent = connectionEvent;
      this.Connection = connection;
    }

    public ConnectionEvents ConnectionEvent { get; }

    public Connection Connection { get; }
  }
}
