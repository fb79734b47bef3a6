/*
 * A WPF page whose exit button deletes a named movie's folder and everything in it, then shows the
 * result in a status label.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;

namespace peervideo
{
    /// <summary>
    /// Interaction logic for home.xaml
    /// </summary>
    public partial class home : Page
    {

        public home()
        {
            InitializeComponent();
        }



        private void movieexit_Click(object sender, RoutedEventArgs e)         
        {
            string moviename=movieex.Text;
            // Blank input stops here; otherwise the path would be the movieInfo folder itself.
            if (string.IsNullOrWhiteSpace(moviename))
            {
                return;
            }
            // The path is relative to the process's current working directory.
            string deletelocation = @".\peersystem\movieInfo\" + moviename;
            //If EXIT button is clicked, directory for the movie is deleted.
            try
            {
                // Recursive delete; any exception, such as a missing folder, goes to the catch.
                Directory.Delete(deletelocation, true);
            }
            catch
            {
                statusmessage.Content = "Movie:" + moviename + " を削除できませんでした";
                return;
            }
            statusmessage.Content = "Movie:"+moviename+" has been deleted";
        }
    }
}
