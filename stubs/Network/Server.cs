// Part of the replacement for the networking library that both windows import, written from their calls.
namespace GroupLab.iNetwork.Tcp {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Net.NetworkInformation;
  using System.Net.Sockets;
  using System.Threading;

  /// <summary>
  /// A TCP server on all interfaces. Its events come on background threads, and no lock of its own
  /// is held while it raises them.
  /// </summary>
  public class Server {
    private readonly List<Connection> _connections = new List<Connection>();
    private TcpListener _listener;

    /// <summary>
    /// The name is what discovery would announce; this replacement does no discovery.
    /// </summary>
    public Server(string name, int port) {
      this.Configuration = new ServerConfiguration { Port = port };
    }

    /// <summary>
    /// Connected for each client before any of its messages is read, Disconnected with the same
    /// object when it goes or the server stops.
    /// </summary>
    public event ConnectionEventHandler Connection;

    public ServerConfiguration Configuration { get; }

    public bool IsDiscoverable { get; set; }

    public bool IsRunning { get; private set; }

    public void Start() {
      _listener = new TcpListener(IPAddress.Any, this.Configuration.Port);
      _listener.Start();
      this.Configuration.Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
      this.Configuration.IPAddress = NetworkInterface.GetAllNetworkInterfaces()
        .Where(i => i.OperationalStatus == OperationalStatus.Up)
        .SelectMany(i => i.GetIPProperties().UnicastAddresses)
        .Select(a => a.Address)
        .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
        ?? IPAddress.Loopback;
      this.IsRunning = true;
      new Thread(this.Accept) { IsBackground = true }.Start();
    }

    public void BroadcastMessage(Message msg) {
      foreach (Connection connection in this.Connections()) {
        connection.SendMessage(msg);
      }
    }

    /// <summary>
    /// Stops listening and closes every client; returns without waiting for their Disconnected events.
    /// </summary>
    public void Stop() {
      this.IsRunning = false;
      _listener.Stop();
      foreach (Connection connection in this.Connections()) {
        connection.Close();
      }
    }

    private void Accept() {
      try {
        while (true) {
          Connection connection = new Connection(_listener.AcceptTcpClient());
          lock (_connections) {
            _connections.Add(connection);
          }
          new Thread(() => this.Serve(connection)) { IsBackground = true }.Start();
        }
      } catch (SocketException) {
      } catch (InvalidOperationException) {
      }
    }

    private void Serve(Connection connection) {
      this.Connection?.Invoke(this, new ConnectionEventArgs(ConnectionEvents.Connected, connection));
      connection.Receive();
      lock (_connections) {
        _connections.Remove(connection);
      }
      this.Connection?.Invoke(this, new ConnectionEventArgs(ConnectionEvents.Disconnected, connection));
    }

    private Connection[] Connections() {
      lock (_connections) {
        return _connections.ToArray();
      }
    }
  }

  public class ServerConfiguration {
    /// <summary>
    /// This machine's first IPv4 address that is not loopback, else loopback.
    /// </summary>
    public IPAddress IPAddress { get; internal set; }

    public int Port { get; internal set; }
  }
}
