using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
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
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Navigation;
using System.Windows.Shell;


namespace peervideo {
    /// <summary>
    /// MainWindow
    /// </summary>
    public class MainWindow : System.Windows.Navigation.NavigationWindow, System.Windows.Markup.IComponentConnector {
        
        private bool _contentLoaded;
        
        public MainWindow() {
            InitializeComponent();
            Task.Run(() => {
                while (true) {
                    try {
                        AsynchronousSocketListener.StartListening();
                    } catch {
                    }
                    Thread.Sleep(1000);
                }
            });
            Task.Run(() => {
                string path;
                string root = Environment.CurrentDirectory;
                while (true) {
                    try {
                        path = root + "\\appdata";
                        if (!Directory.Exists(path)) {
                            Console.WriteLine("存在しません");
                            Directory.CreateDirectory(path);
                        }
                        path = root + "\\cache";
                        if (!Directory.Exists(path)) {
                            Console.WriteLine("存在しません");
                            Directory.CreateDirectory(path);
                        }
                        path = root + "\\config";
                        if (!Directory.Exists(path)) {
                            Console.WriteLine("存在しません");
                            Directory.CreateDirectory(path);
                        }
                        path = root + "\\config\\nodedata.txt";
                        if (!File.Exists(path)) {
                            Console.WriteLine("存在しません");
                            File.CreateText(root + "\\config\\nodedata.txt").Close();
                        }
                        Thread.Sleep(100);
                    } catch {
                    }
                }
            });
            ShowsNavigationUI = false;
            home start = new home();
            NavigationService.Navigate(start);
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
            System.Uri resourceLocater = new System.Uri("/peervideo;component/mainwindow.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
        
        public class AsynchronousSocketListener {
            public static ManualResetEvent allDone = new ManualResetEvent(false);
            
            public static void StartListening() {
                IPAddress address = IPAddress.Any;
                IPEndPoint localEndPoint = new IPEndPoint(address, 12345);
                Socket listener = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                try {
                    listener.Bind(localEndPoint);
                    listener.Listen(100);
                    while (true) {
                        allDone.Reset();
                        Console.WriteLine("Waiting for a connection...");
                        listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
                        allDone.WaitOne();
                    }
                } catch (Exception ex) {
                    Console.WriteLine(ex.ToString());
                    listener.Close();
                }
            }
            
            public static void AcceptCallback(IAsyncResult ar) {
                allDone.Set();
                Socket handler = ((Socket)ar.AsyncState).EndAccept(ar);
                StateObject state = new StateObject();
                state.workSocket = handler;
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), state);
            }
            
            public static void ReadCallback(IAsyncResult ar) {
                string content = string.Empty;
                StateObject state = (StateObject)ar.AsyncState;
                Socket handler = state.workSocket;
                int bytesRead = handler.EndReceive(ar);
                if (bytesRead > 0) {
                    char[] text = new char[Encoding.UTF8.GetMaxCharCount(bytesRead)];
                    state.sb.Append(text, 0, state.decoder.GetChars(state.buffer, 0, bytesRead, text, 0));
                    content = state.sb.ToString();
                    if (content.IndexOf("<EOF>") > -1) {
                        Console.WriteLine("Read {0} bytes from socket. \n Data : {1}", content.Length, content);
                        string reply = datasend.Sendata(content);
                        reply += "<EOF>";
                        Send(handler, reply);
                        return;
                    }
                    handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), state);
                } else {
                    handler.Close();
                }
            }
            
            private static void Send(Socket handler, string data) {
                byte[] byteData = Encoding.UTF8.GetBytes(data);
                handler.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(SendCallback), handler);
            }
            
            private static void SendCallback(IAsyncResult ar) {
                try {
                    Socket handler = (Socket)ar.AsyncState;
                    int bytesSent = handler.EndSend(ar);
                    Console.WriteLine("Sent {0} bytes to client.", bytesSent);
                    handler.Shutdown(SocketShutdown.Both);
                    handler.Close();
                } catch (Exception ex) {
                    Console.WriteLine(ex.ToString());
                }
            }
        }
        
        public static class datasend {
            public static string Sendata(string data) {
                string result = "";
                try {
                    string root = Environment.CurrentDirectory;
                    data = data.Replace("<EOF>", "");
                    Console.WriteLine("come!!!" + data);
                    string[] parts = data.Split('&');
                    if (parts[0] == "v1") {
                        if (parts[1] == "li") {
                            result = "v1&li&";
                            Console.WriteLine("come!!!");
                            string[] files = Directory.GetFiles("appdata", "*.mvd", SearchOption.TopDirectoryOnly);
                            int count = 0;
                            string chars = "0123456789abcdefghijklmnopqrstuvwxyz";
                            StringBuilder ivBuilder = new StringBuilder(16);
                            using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider()) {
                                byte[] value = new byte[1];
                                while (ivBuilder.Length < 16) {
                                    random.GetBytes(value);
                                    if (value[0] < 252) {
                                        ivBuilder.Append(chars[value[0] % chars.Length]);
                                    }
                                }
                            }
                            string iv = ivBuilder.ToString();
                            string hostAddress = "";
                            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName())) {
                                hostAddress = address.ToString();
                            }
                            string encryptedAddress = MainWindow.Encrypt(hostAddress, iv, "YOUR_16_BYTE_KEY");
                            foreach (string file in files) {
                                Console.WriteLine("spiral");
                                if (count == 0) {
                                    count++;
                                } else {
                                    result += "#";
                                }
                                StreamReader reader = new StreamReader(file, Encoding.GetEncoding("UTF-8"));
                                string content = reader.ReadToEnd();
                                reader.Close();
                                string[] fields = content.Split('?');
                                result = result + fields[1] + "?" + fields[4] + "?" + fields[3] + "?v1@" + iv + "@" + encryptedAddress + "|" + file + "?" + fields[5];
                            }
                        }
                        if (parts[1] == "mo") {
                            string movieDir = Path.GetFullPath(Path.Combine(root, "appdata")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                            string moviePath = Path.GetFullPath(root + "\\" + parts[2]);
                            if (moviePath.StartsWith(movieDir, StringComparison.OrdinalIgnoreCase)) {
                                StreamReader reader = new StreamReader(moviePath, Encoding.GetEncoding("UTF-8"));
                                string record = reader.ReadToEnd();
                                reader.Close();
                                string[] fields = record.Split('?');
                                int views = int.Parse(fields[4]);
                                views++;
                                record = fields[0] + "?" + fields[1] + "?" + fields[2] + "?" + fields[3] + "?" + views.ToString() + "?" + fields[5] + "?" + fields[6] + "?" + fields[7] + "?" + fields[8];
                                StreamWriter writer = new StreamWriter(moviePath, false, Encoding.GetEncoding("UTF-8"));
                                writer.Write(record);
                                writer.Close();
                                result = record;
                            }
                        }
                        if (parts[1] == "po") {
                            int index = 0;
                            while (File.Exists(root + "\\appdata\\mv" + index.ToString() + ".mvd")) {
                                Console.WriteLine("存在します");
                                index++;
                            }
                            Console.WriteLine("存在しません");
                            File.WriteAllText(root + "\\appdata\\mv" + index.ToString() + ".mvd", parts[2]);
                            result = "ok";
                        }
                    }
                } catch {
                    MessageBox.Show("システムエラーが発生しました。通信状況などもろもろの確認をよろしくお願いします。");
                    result = "";
                }
                return result;
            }
        }
        
        public class StateObject {
            public Socket workSocket;
            public const int BufferSize = 1048576;
            public byte[] buffer = new byte[BufferSize];
            public StringBuilder sb = new StringBuilder();
            public Decoder decoder = Encoding.UTF8.GetDecoder();
        }
    }
}
