using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Navigation;
using System.Windows.Shell;


namespace peervideo {
    /// <summary>
    /// home
    /// </summary>
    public partial class home : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {
        
        private int stopper;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal peervideo.home homepage;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Menu Menu;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Label connectbutton;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Label changenode;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Label moviepost;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Label checkmyip;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.DataGrid dataGrid;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Image images;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.Label statusmessage;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Controls.TextBox movieex;
        
        private bool _contentLoaded;
        
        private static readonly HashAlgorithm hashProvider = new SHA1CryptoServiceProvider();
        
        private void addnode_Click(object sender, RoutedEventArgs e) {
            Console.WriteLine("click!!");
            Nodeconfig dialog = new Nodeconfig();
            dialog.ShowDialog();
        }
        
        public static string ComputeFileHash(string filePath) {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                return BitConverter.ToString(hashProvider.ComputeHash(stream)).ToLower().Replace("-", "");
            }
        }
        
        private async void DataGrid_mouseDoubleClick(object sender, MouseButtonEventArgs e) {
            DataGrid grid = sender as DataGrid;
            if (grid == null) {
                return;
            }
            Person person = grid.SelectedItem as Person;
            if (person != null) {
                try {
                    if (stopper == 0) {
                        stopper = 1;
                        statusmessage.Content = "ノードと通信中";
                        string[] pathParts = person.moviepath.Split('|');
                        string root = Environment.CurrentDirectory;
                        int index = 0;
                        while (File.Exists(root + "\\appdata\\mv" + index.ToString() + ".mvd")) {
                            Console.WriteLine("存在します");
                            index++;
                        }
                        Console.WriteLine("存在しません");
                        try {
                            string[] addressParts = pathParts[0].Split('@');
                            if (addressParts[0] == "v1") {
                                string ip = Decrypt(addressParts[2], addressParts[1], "YOUR_16_BYTE_KEY");
                                Task<string> request = Task.Run(() => SynchronousSocketClient.StartClient("v1&mo&" + pathParts[1], ip));
                                int dots = 0;
                                string loading = "";
                                while (true) {
                                    dots++;
                                    if (dots == 4) {
                                        dots = 0;
                                    }
                                    if (dots == 0) {
                                        loading = "";
                                    }
                                    if (dots == 1) {
                                        loading = "・";
                                    }
                                    if (dots == 2) {
                                        loading = "・・";
                                    }
                                    if (dots == 3) {
                                        loading = "・・・";
                                    }
                                    statusmessage.Content = "動画データの受信中" + loading;
                                    if (request.IsCompleted) {
                                        break;
                                    }
                                    await Task.Delay(100);
                                }
                                string response = request.Result;
                                string[] received = response.Split('?');
                                int duplicate = 0;
                                try {
                                    if (received[0] == "v1") {
                                        string playPath = "cache\\play" + received[6];
                                        string cacheDir = Path.GetFullPath("cache").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                        if (!Path.GetFullPath(playPath).StartsWith(cacheDir, StringComparison.OrdinalIgnoreCase)) {
                                            throw new IOException();
                                        }
                                        Base64.SaveWithDecode(received[7], playPath);
                                        Task.Run(() => {
                                            foreach (string stored in Directory.GetFiles(root + "\\appdata", "*.mvd", SearchOption.TopDirectoryOnly)) {
                                                StreamReader reader = new StreamReader(stored, Encoding.GetEncoding("UTF-8"));
                                                string content = reader.ReadToEnd();
                                                reader.Close();
                                                string[] fields = content.Split('?');
                                                if (fields.Length > 8 && fields[8] == received[8]) {
                                                    duplicate = 1;
                                                }
                                            }
                                            if (duplicate == 0) {
                                                File.WriteAllText(root + "\\appdata\\mv" + index.ToString() + ".mvd", response);
                                            }
                                        });
                                        NavigationWindow window = (NavigationWindow)Application.Current.MainWindow;
                                        window.Navigate(new Uri("player.xaml", UriKind.Relative));
                                        statusmessage.Content = "受信完了！";
                                    } else {
                                        MessageBox.Show("通信相手とのバージョンが違います。");
                                        statusmessage.Content = "受信は一応完了";
                                    }
                                } catch {
                                    MessageBox.Show("動画のデータがおかしいなどの問題が発生しました。");
                                }
                            }
                        } catch {
                            FileInfo broken = new FileInfo(root + "\\appdata\\mv" + index.ToString() + ".mvd");
                            if ((broken.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                                broken.Attributes = FileAttributes.Normal;
                            }
                            broken.Delete();
                            MessageBox.Show("送られてきたデータがおかしいか通信状況が悪いかです");
                        }
                        stopper = 0;
                    } else {
                        MessageBox.Show("現在通信中です。しばらくお待ちください");
                    }
                } catch {
                    MessageBox.Show("送られてきたデータがおかしいか通信状況が悪いかです");
                    stopper = 0;
                }
            }
        }
        
        private async void nodeconnect_Click(object sender, RoutedEventArgs e) {
            if (stopper == 0) {
                stopper = 1;
                statusmessage.Content = "ノードと通信中・・・";
                int attempts = 0;
                try {
                    while (true) {
                        string node = Ipselect();
                        string[] nodeParts = node.Split('@');
                        if (nodeParts[0] == "v1") {
                            node = Decrypt(nodeParts[2], nodeParts[1], "YOUR_16_BYTE_KEY");
                            try {
                                Task<string> request = Task.Run(() => SynchronousSocketClient.StartClient("v1&li", node));
                                int dots = 0;
                                string loading = "";
                                while (true) {
                                    dots++;
                                    if (dots == 4) {
                                        dots = 0;
                                    }
                                    if (dots == 0) {
                                        loading = "";
                                    }
                                    if (dots == 1) {
                                        loading = "・";
                                    }
                                    if (dots == 2) {
                                        loading = "・・";
                                    }
                                    if (dots == 3) {
                                        loading = "・・・";
                                    }
                                    statusmessage.Content = "リストデータの受信中" + loading;
                                    if (request.IsCompleted) {
                                        break;
                                    }
                                    await Task.Delay(100);
                                }
                                string received = await request;
                                if (received == "") {
                                    throw new IOException();
                                }
                                OnRecieve(received);
                                statusmessage.Content = "受信完了！";
                                break;
                            } catch {
                                MessageBox.Show("エラーが発生しました");
                            }
                        }
                        if (attempts == 10) {
                            MessageBox.Show("ノードリストからランダムに10回つないでみようとしましたがすべてうまくいきませんでした。");
                            break;
                        }
                        attempts++;
                    }
                } catch {
                    MessageBox.Show("エラーが発生しました。ノードを確認してみてください。");
                    statusmessage.Content = "完了";
                }
                stopper = 0;
            } else {
                MessageBox.Show("現在通信中です。しばらくお待ちください。");
            }
        }
        
        public string Ipselect() {
            int count = 0;
            string line;
            List<string> lines = new List<string>();
            StreamReader reader = new StreamReader("config\\nodedata.txt");
            while ((line = reader.ReadLine()) != null) {
                lines.Add(line);
                count++;
            }
            reader.Close();
            Console.WriteLine("There were {0} lines.", count);
            int choice = new Random().Next(1, count + 1);
            choice--;
            return lines[choice];
        }
        
        private void OnRecieve(string data) {
            data = data.Replace("<EOF>", "");
            string[] parts = data.Split('&');
            string root = Environment.CurrentDirectory;
            if (parts[0] == "v1") {
                Console.WriteLine("ok1");
                if (parts[1] == "li") {
                    Console.WriteLine("ok2");
                    string[] entries = parts[2].Split('#');
                    ObservableCollection<Person> people = new ObservableCollection<Person>();
                    int number = 0;
                    foreach (string entry in entries) {
                        try {
                            number++;
                            string[] fields = entry.Split('?');
                            int position = 0;
                            foreach (string field in fields) {
                                fields[position] = Sendformat.Decode(field);
                                position++;
                            }
                            Base64.SaveWithDecode(fields[4], "cache\\data" + number.ToString() + ".jpg");
                            people.Add(new Person() {
                                title = fields[0],
                                numberofviews = fields[1],
                                moviepath = fields[3],
                                thumbnailimagepath = root + "\\cache\\data" + number.ToString() + ".jpg",
                                explanation = fields[2]
                            });
                        } catch {
                        }
                    }
                    dataGrid.ItemsSource = people;
                }
                if (parts[1] == "po") {
                    int index = 0;
                    while (File.Exists(root + "\\appdata\\mv" + index.ToString() + ".mvd")) {
                        Console.WriteLine("存在します");
                        index++;
                    }
                    Console.WriteLine("存在しません");
                    File.WriteAllText(root + "\\appdata\\mv" + index.ToString() + ".mvd", parts[2] + parts[3] + parts[4] + parts[5] + parts[6] + parts[7] + parts[8] + parts[9]);
                }
            }
        }
        
        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e) {
            Person person = (sender as DataGrid).SelectedItem as Person;
            if (person == null) {
                return;
            }
            try {
                BitmapImage thumbnail = new BitmapImage();
                thumbnail.BeginInit();
                thumbnail.UriSource = new Uri(person.thumbnailimagepath);
                thumbnail.EndInit();
                images.Source = thumbnail;
                movieex.Text = person.explanation;
            } catch {
            }
        }
        
        public static string Encrypt(string text, string iv, string key) {
            using (RijndaelManaged aes = new RijndaelManaged()) {
                aes.BlockSize = 128;
                aes.KeySize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.IV = Encoding.UTF8.GetBytes(iv);
                aes.Key = Encoding.UTF8.GetBytes(key);
                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                byte[] encrypted;
                using (MemoryStream memory = new MemoryStream()) {
                    using (CryptoStream crypto = new CryptoStream(memory, encryptor, CryptoStreamMode.Write)) {
                        using (StreamWriter writer = new StreamWriter(crypto)) {
                            writer.Write(text);
                        }
                        encrypted = memory.ToArray();
                    }
                }
                return Convert.ToBase64String(encrypted);
            }
        }
        
        public static string Decrypt(string cipher, string iv, string key) {
            using (RijndaelManaged aes = new RijndaelManaged()) {
                aes.BlockSize = 128;
                aes.KeySize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.IV = Encoding.UTF8.GetBytes(iv);
                aes.Key = Encoding.UTF8.GetBytes(key);
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                string plain = string.Empty;
                using (MemoryStream memory = new MemoryStream(Convert.FromBase64String(cipher))) {
                    using (CryptoStream crypto = new CryptoStream(memory, decryptor, CryptoStreamMode.Read)) {
                        using (StreamReader reader = new StreamReader(crypto)) {
                            plain = reader.ReadLine();
                        }
                    }
                }
                return plain;
            }
        }
        
        private void moviepost_MouseDown(object sender, MouseButtonEventArgs e) {
            postpage dialog = new postpage();
            dialog.ShowDialog();
        }
        
        private void checkmyip_MouseDown(object sender, MouseButtonEventArgs e) {
            showmynode dialog = new showmynode();
            dialog.ShowDialog();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/peervideo;component/home.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.homepage = ((peervideo.home)(target));
            return;
            case 2:
            this.Menu = ((System.Windows.Controls.Menu)(target));
            return;
            case 3:
            this.connectbutton = ((System.Windows.Controls.Label)(target));
            
            this.connectbutton.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.nodeconnect_Click);
            
            return;
            case 4:
            this.changenode = ((System.Windows.Controls.Label)(target));
            
            this.changenode.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.addnode_Click);
            
            return;
            case 5:
            this.moviepost = ((System.Windows.Controls.Label)(target));
            
            this.moviepost.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.moviepost_MouseDown);
            
            return;
            case 6:
            this.checkmyip = ((System.Windows.Controls.Label)(target));
            
            this.checkmyip.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.checkmyip_MouseDown);
            
            return;
            case 7:
            this.dataGrid = ((System.Windows.Controls.DataGrid)(target));
            
            this.dataGrid.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.DataGrid_mouseDoubleClick);
            
            this.dataGrid.SelectedCellsChanged += new System.Windows.Controls.SelectedCellsChangedEventHandler(this.dataGrid_SelectedCellsChanged);
            
            return;
            case 8:
            this.images = ((System.Windows.Controls.Image)(target));
            return;
            case 9:
            this.statusmessage = ((System.Windows.Controls.Label)(target));
            return;
            case 10:
            this.movieex = ((System.Windows.Controls.TextBox)(target));
            return;
            case 11:
            
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.movieexit_Click);
            
            return;
            }
            this._contentLoaded = true;
        }
        
        public static class Base64 {
            public static string ReadWithEncode(string filePath) {
                return Convert.ToBase64String(File.ReadAllBytes(filePath));
            }
            
            public static void SaveWithDecode(string base64Str, string savePath) {
                byte[] bytes = Convert.FromBase64String(base64Str);
                using (FileStream stream = new FileStream(savePath, FileMode.Create)) {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }
        
        public class Sendformat {
            public static string Encode(string before) {
                before = before.Replace("?", "<WAT>");
                before = before.Replace("&", "<AND>");
                before = before.Replace("#", "<SHA>");
                return before;
            }
            
            public static string Decode(string before) {
                before = before.Replace("<WAT>", "?");
                before = before.Replace("<AND>", "&");
                before = before.Replace("<SHA>", "#");
                return before;
            }
        }
        
        public class SynchronousSocketClient {
            public static string StartClient(string data, string ip) {
                byte[] buffer = new byte[MainWindow.StateObject.BufferSize];
                string response = "";
                try {
                    IPAddress address = IPAddress.Parse(ip);
                    IPEndPoint remoteEndPoint = new IPEndPoint(address, 12345);
                    Socket client = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    try {
                        client.Connect(remoteEndPoint);
                        Console.WriteLine("Socket connected to {0}", client.RemoteEndPoint.ToString());
                        byte[] message = Encoding.UTF8.GetBytes(data + "<EOF>");
                        client.Send(message);
                        try {
                            Decoder decoder = Encoding.UTF8.GetDecoder();
                            int firstCount = client.Receive(buffer);
                            char[] text = new char[Encoding.UTF8.GetMaxCharCount(firstCount)];
                            response = new string(text, 0, decoder.GetChars(buffer, 0, firstCount, text, 0));
                            byte[] chunk = new byte[MainWindow.StateObject.BufferSize];
                            while (response.IndexOf("<EOF>") == -1 || response == "") {
                                int count = client.Receive(chunk);
                                if (count == 0) {
                                    break;
                                }
                                text = new char[Encoding.UTF8.GetMaxCharCount(count)];
                                response += new string(text, 0, decoder.GetChars(chunk, 0, count, text, 0));
                            }
                            response = response.Replace("<EOF>", "");
                        } catch {
                            response = "";
                        }
                    } catch (ArgumentNullException ane) {
                        Console.WriteLine("ArgumentNullException : {0}", ane.ToString());
                    } catch (SocketException se) {
                        Console.WriteLine("SocketException : {0}", se.ToString());
                    } catch (Exception ex) {
                        Console.WriteLine("Unexpected exception : {0}", ex.ToString());
                    } finally {
                        client.Close();
                    }
                } catch (Exception ex) {
                    Console.WriteLine(ex.ToString());
                }
                return response;
            }
        }
        
        public class Person {
            public string title { get; set; }
            public string numberofviews { get; set; }
            public string explanation { get; set; }
            public string moviepath { get; set; }
            public string thumbnailimagepath { get; set; }
        }
        
        public class StateObject {
            public Socket workSocket;
            public const int BufferSize = 536870912;
            public byte[] buffer = new byte[BufferSize];
            public StringBuilder sb = new StringBuilder();
        }
    }
}
