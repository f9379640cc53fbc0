// Part of the replacement for the networking library that both windows import, written from their calls.
namespace GroupLab.iNetwork.Tcp {
  using System;
  using System.IO;
  using System.Net.Sockets;
  using System.Threading;

  /// <summary>
  /// One TCP connection: a client made with an address and port, or the server's end of one.
  /// </summary>
  public class Connection {
    private readonly object _sendLock = new object();
    private readonly string _ipAddress;
    private readonly int _port;
    private TcpClient _client;
    private volatile NetworkStream _stream;
    private string _remote;

    public Connection(string ipAddress, int port) {
      _ipAddress = ipAddress;
      _port = port;
      _remote = ipAddress + ":" + port;
    }

    internal Connection(TcpClient client) {
      _remote = client.Client.RemoteEndPoint.ToString();
      this.Open(client);
    }

    public event ConnectionEventHandler Connected;

    public event ConnectionMessageEventHandler MessageReceived;

    /// <summary>
    /// Returns at once; a background thread connects, raises Connected, then raises MessageReceived
    /// for each message. If nothing listens there, the thread ends and raises nothing.
    /// </summary>
    public void Start() {
      new Thread(() => {
        try {
          this.Open(new TcpClient(_ipAddress, _port));
        } catch (SocketException) {
          return;
        }
        this.Connected?.Invoke(this, new ConnectionEventArgs(ConnectionEvents.Connected, this));
        this.Receive();
      }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Never throws: before the connection is open, or after it closed, the message is dropped.
    /// </summary>
    public void SendMessage(Message msg) {
      MemoryStream buffer = new MemoryStream();
      msg.Write(new BinaryWriter(buffer));
      byte[] data = buffer.ToArray();
      lock (_sendLock) {
        try {
          _stream?.Write(data, 0, data.Length);
        } catch (IOException) {
        } catch (ObjectDisposedException) {
        }
      }
    }

    /// <summary>
    /// The far end as address:port, kept after the connection closes.
    /// </summary>
    public override string ToString() {
      return _remote;
    }

    /// <summary>
    /// Raises MessageReceived for each message until the connection ends, then closes it.
    /// </summary>
    internal void Receive() {
      try {
        BinaryReader reader = new BinaryReader(_stream);
        while (true) {
          this.MessageReceived?.Invoke(this, Message.Read(reader));
        }
      } catch (IOException) {
      } catch (ObjectDisposedException) {
      } finally {
        this.Close();
      }
    }

    internal void Close() {
      _client.Close();
    }

    private void Open(TcpClient client) {
      _client = client;
      _stream = client.GetStream();
    }
  }
}
