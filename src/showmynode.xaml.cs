using System;
using System.Linq;
using System.Net;
using System.Windows;

namespace peervideo
{
    /// <summary>
    /// Interaction logic for showmynode.xaml: this machine's address and its node line.
    /// </summary>
    public partial class showmynode : Window
    {
        public showmynode()
        {
            InitializeComponent();
            // The same address that the node's v1&li reply encrypts.
            string hostAddress = Dns.GetHostAddresses(Dns.GetHostName()).Last().ToString();
            string iv = Guid.NewGuid().ToString("N").Substring(0, 16);
            myaddress.Content = hostAddress;
            mynode.Text = "v1@" + iv + "@" + MainWindow.Encrypt(hostAddress, iv, "YOUR_16_BYTE_KEY");
        }
    }
}
