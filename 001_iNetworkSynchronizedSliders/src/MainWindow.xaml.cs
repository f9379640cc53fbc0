/*
 * Runs a discoverable TCP server that keeps sliders in step between this window and connected
 * devices. Connection events add or remove clients from a locked list and attach or detach the
 * message handler. Incoming "ClientSlider" messages move the client slider on the UI thread, and
 * moving the server slider broadcasts its value to all clients. The server starts in the
 * constructor and stops when the window closes.
 */
namespace iNetwork_Synchronized_Sliders {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using GroupLab.iNetwork;
  using GroupLab.iNetwork.Tcp;

  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window {
    #region Server

    private Server _server;
    private List<Connection> _clients;

    public void InitializeServer() {
      _clients = new List<Connection>();
      _server = new Server("SyncSlidersPhone", 12345);
      _server.IsDiscoverable = true;
      _server.Connection += OnServerConnection;
      _server.Start();
      this.NetInfo.Content = "IP: " + _server.Configuration.IPAddress.ToString() + ", Port: " + _server.Configuration.Port.ToString();
    }

    private void OnServerConnection(object sender, ConnectionEventArgs e) {
      if (e.ConnectionEvent == ConnectionEvents.Connected) {
        // The lock guards the client list against connect and disconnect events racing each other,
        // and list box changes are marshalled to the UI thread through the Dispatcher.
        lock (_clients) {
          // The Contains check keeps a repeated Connected event from subscribing the handler
          // twice.
          if (!_clients.Contains(e.Connection)) {
            _clients.Add(e.Connection);
            e.Connection.MessageReceived += this.OnMessageReceived;
            // display connection info in list
            this.Dispatcher.Invoke(new Action(() => this.clientList.Items.Add(e.Connection.ToString())));
          }
        }
      } else if (e.ConnectionEvent == ConnectionEvents.Disconnected) {
        lock (_clients) {
          if (_clients.Contains(e.Connection)) {
            _clients.Remove(e.Connection);
            // Detaching stops a dropped connection from still reaching this window.
            e.Connection.MessageReceived -= this.OnMessageReceived;
            // remove connection info in list
            this.Dispatcher.Invoke(new Action(() => this.clientList.Items.Remove(e.Connection.ToString())));
          }
        }
      }
    }

    private void OnMessageReceived(object sender, Message msg) {
      this.Dispatcher.Invoke(new Action(() => {
        if (msg != null) {
          // Every message name is logged, including names the switch ignores.
          this.messages.Text += msg.Name + "\n";
          switch (msg.Name) {
            case "ClientSlider": // message from the phone/tablet slider
              this.clientSlider.Value = msg.GetDoubleField("Value");
              break;
            default:
              break;
          }
        }
      }));
    }
    
    #endregion

    public MainWindow() {
      InitializeComponent();

      InitializeServer();

      this.Closing += OnClosing;
      this.serverSlider.ValueChanged += this.OnSliderChanged;
    }

    private void OnSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      Message msg = new Message("ServerSlider"); // user-defined name
      msg.AddField("Value", this.serverSlider.Value);
      // Sent on every value change, so dragging sends a stream of messages.
      _server.BroadcastMessage(msg);
    }

    private void OnClosing(object sender, CancelEventArgs e) {
      // teardown server
      if (_server != null && _server.IsRunning) {
        _server.Stop();
      }
    }
  }
}
