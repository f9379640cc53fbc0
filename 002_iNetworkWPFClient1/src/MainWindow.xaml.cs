using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using GroupLab.iNetwork.Tcp;
using GroupLab.iNetwork;

namespace iNetwork_WPF_Client1
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Create a variable to store the connection
        Connection _connection;

        // Create variables to store the IP address and port
        string _ipAddress = "127.0.0.1";
        int _port = 12345;

        public MainWindow()
        {
            InitializeComponent();
            // The connection is started before the Send handlers are attached, so _connection is
            // never null when SendMessage runs.
            InitializeConnection();
            sendButton.Click += new RoutedEventHandler(sendButton_Click);
            currentMessage.KeyUp += new System.Windows.Input.KeyEventHandler(currentMessage_KeyUp);
        }

        private void currentMessage_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Return sends; other keys leave the text being typed untouched.
            if (e.Key == System.Windows.Input.Key.Return) {
                SendMessage();
            }
        }
        
        void InitializeConnection() {
            // Create the TCP connection thread
            _connection = new Connection(_ipAddress, _port);

            // Register callback function for when the connection is connected and is ready to send/receive messages
            _connection.Connected += new ConnectionEventHandler(OnConnected);

            // Start the TCP connection thread
            _connection.Start();
        }

        // Called when the connection is opened and is ready to send/receive messages. 
        void OnConnected(object sender, ConnectionEventArgs e)
        {
            // Incoming messages are only handled once the connection reports Connected, so
            // anything arriving before that is not shown.
            _connection.MessageReceived += new ConnectionMessageEventHandler(OnMessageReceived);
        }

        // This function is called when the connection receives a message
        // Chat messages are appended to the conversation view
        void OnMessageReceived(object sender, Message msg)
        {
            try {
                if (msg != null) {
                    // Messages with any other name fall through the switch and are ignored.
                    switch (msg.Name) {
                        case "ChatMessage":
                            string username = msg.GetStringField("UserName");
                            string content = msg.GetStringField("Content");
                            // For example, user "Ann" sending "hi" becomes the line "Ann: hi"
                            // followed by a newline.
                            string message = username + ": " + content + "\n";

                            // MessageReceived is raised off the UI thread, so the append to
                            // chatMessages is marshalled onto the Dispatcher; touching the TextBox
                            // directly would throw.
                            Dispatcher.Invoke(new Action(delegate {
                                chatMessages.Text += message;
                            }));

                            break;
                    }
                }
            }
            catch (Exception exception) {
                // Failures while reading fields are written to the console instead of escaping the
                // network callback.
                Console.WriteLine(exception.Message + "\n" + exception.StackTrace);
            }
        }

        private void SendMessage() {
            // Create a new chat message
            Message message = new Message("ChatMessage");

            // Add some fields
            message.AddField("UserName", userNameTextbox.Text);
            message.AddField("Content", currentMessage.Text);

            // Post the message to the TCP connection thread (which will then send it)
            _connection.SendMessage(message);

            // The box is cleared only after the message has been handed to the connection, so the
            // text being sent is read first.
            currentMessage.Text = "";

        }

        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            SendMessage();
        }

    }
}
