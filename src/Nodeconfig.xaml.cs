using System.IO;
using System.Windows;

namespace peervideo
{
    /// <summary>
    /// Interaction logic for Nodeconfig.xaml: the node list, one node line a line of config\nodedata.txt.
    /// </summary>
    public partial class Nodeconfig : Window
    {
        public Nodeconfig()
        {
            InitializeComponent();
            nodelist.Text = File.ReadAllText("config\\nodedata.txt");
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            File.WriteAllText("config\\nodedata.txt", nodelist.Text);
            Close();
        }
    }
}
