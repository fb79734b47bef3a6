using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace peervideo
{
    /// <summary>
    /// Interaction logic for player.xaml: plays the video that the double-click on the list just saved.
    /// </summary>
    public partial class player : Page
    {
        public player()
        {
            InitializeComponent();
            FileInfo newest = new DirectoryInfo("cache").GetFiles("play*").OrderByDescending(file => file.LastWriteTimeUtc).First();
            movieplayer.Source = new Uri(newest.FullName);
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
