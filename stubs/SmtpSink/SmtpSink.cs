// Stand-in for the mail server: accepts SMTP on a loopback port and writes each message, as received, to a .eml file in a folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpSink
{
    public sealed class Sink : IDisposable
    {
        readonly TcpListener listener;
        public Sink(string folder, int port = 0)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }
        public string Folder { get; private set; }
        public int Port { get; private set; }

        void Accept()
        {
            try { while (true) { TcpClient c = listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Serve(c)); } }
            catch (SocketException) { } catch (ObjectDisposedException) { }
        }

        // One session: greeting, then 250 to every command but DATA (the message up to "." is written out) and QUIT.
        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.UTF8);
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost SMTP sink");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "QUIT") { writer.WriteLine("221 Bye"); return; }
                    // Every command other than DATA and QUIT, even an empty or unknown one, gets
                    // 250 here, where a real SMTP server answers unrecognised commands with a
                    // 500-series error.
                    if (verb != "DATA") { writer.WriteLine("250 OK"); continue; }
                    // DATA is accepted even with no MAIL or RCPT before it, which a real server
                    // refuses with 503.
                    writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    var message = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                        message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                    string name = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml";
                    File.WriteAllText(Path.Combine(Folder, name), message.ToString());
                    writer.WriteLine("250 OK");
                }
            }
        }

        public void Dispose() { listener.Stop(); }

        // SmtpSink.exe <port> <folder>: runs until killed.
        static void Main(string[] args)
        {
            var sink = new Sink(args[1], int.Parse(args[0]));
            Console.WriteLine("SMTP sink on 127.0.0.1:" + sink.Port + ", messages in " + sink.Folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
