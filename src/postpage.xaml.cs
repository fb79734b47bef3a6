/*
 * Lets the user pick a movie and a thumbnail file, then posts them as one record to the node at
 * 127.0.0.1. The two chosen paths live in fields between clicks, and the post button sends nothing
 * until both are set. The record holds the encoded title, file name and explanation, a view count
 * of 0, the base64 thumbnail, the extension, the base64 movie and its hash. Reading, encoding and
 * sending run on a worker task, so the window stays responsive.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace peervideo
{
    /// <summary>
    /// Interaction logic for postpage.xaml: posts a movie record to this machine's own node.
    /// </summary>
    public partial class postpage : Window
    {
        /// <summary>
        /// Stays null until a dialog returns true, and a cancelled dialog keeps the earlier choice.
        /// </summary>
        private string moviepath;
        private string thumbnailpath;

        public postpage()
        {
            InitializeComponent();
        }

        private void choosemovie_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                moviepath = dialog.FileName;
                moviefile.Content = moviepath;
            }
        }

        private void choosethumbnail_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                thumbnailpath = dialog.FileName;
                thumbnailfile.Content = thumbnailpath;
            }
        }

        private async void post_Click(object sender, RoutedEventArgs e)
        {
            if (moviepath == null || thumbnailpath == null)
            {
                poststatus.Content = "動画とサムネイルを選んでください";
                return;
            }
            // The lambda reads these locals, so a new choice made during the await does not change
            // which files are sent.
            string movie = moviepath;
            string thumbnail = thumbnailpath;
            // Fields: v1 ? title ? file name ? explanation ? views ? thumbnail ? extension ? video ? hash of the video
            string head = "v1?" + home.Sendformat.Encode(movietitle.Text) + "?" + home.Sendformat.Encode(Path.GetFileName(movie)) + "?" + home.Sendformat.Encode(movieexplanation.Text) + "?0?";
            poststatus.Content = "投稿中・・・";
            try
            {
                // Any reply other than exactly "ok" counts as a failure.
                string reply = await Task.Run(() => home.SynchronousSocketClient.StartClient("v1&po&" + head + home.Base64.ReadWithEncode(thumbnail) + "?" + Path.GetExtension(movie) + "?" + home.Base64.ReadWithEncode(movie) + "?" + home.ComputeFileHash(movie), "127.0.0.1"));
                poststatus.Content = reply == "ok" ? "投稿しました" : "投稿できませんでした";
            }
            catch
            {
                // Any exception from reading, hashing or sending ends up here.
                poststatus.Content = "ファイルを読めませんでした";
            }
        }
    }
}
