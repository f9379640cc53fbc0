using System.Windows;

namespace iNetwork_WPF_Client1
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
