// Stand-in for "the internet": a loopback HTTP responder that answers every request (plain or
// proxied absolute-URI) with 204 No Content; point http_proxy at it so WWW requests reach it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public sealed class InternetResponder : IDisposable
    {
        static readonly byte[] Response = Encoding.ASCII.GetBytes("HTTP/1.1 204 No Content\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
        readonly int _port;
        TcpListener _listener;

        public InternetResponder(int port) { _port = port; }

        public bool IsRunning => _listener != null;

        /// <summary>The port of the http_proxy environment variable (e.g. http://127.0.0.1:18204), or 0 when unset.</summary>
        public static int PortFromProxy()
        {
            var proxy = Environment.GetEnvironmentVariable("http_proxy");
            if (string.IsNullOrEmpty(proxy)) return 0;
            return Uri.TryCreate(proxy.Contains("://") ? proxy : "http://" + proxy, UriKind.Absolute, out var uri) ? uri.Port : 0;
        }

        public void Start()
        {
            if (_listener != null) return;
            var listener = new TcpListener(IPAddress.Loopback, _port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _listener = listener;
            new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "InternetResponder" }.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            listener?.Stop();
        }

        public void Dispose() => Stop();

        static void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(client));
            }
        }

        static void Answer(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = client.SendTimeout = 5000;
                    var stream = client.GetStream();
                    var reader = new BufferedStream(stream);
                    var header = ReadHeader(reader);
                    if (header == null) return;
                    var contentLength = 0;
                    foreach (var line in header.Split("\r\n"))
                    {
                        var colon = line.IndexOf(':');
                        if (colon < 0) continue;
                        var name = line.Substring(0, colon).Trim();
                        var value = line.Substring(colon + 1).Trim();
                        if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) int.TryParse(value, out contentLength);
                        if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    }
                    var body = new byte[4096];
                    for (var left = contentLength; left > 0;)
                    {
                        var read = reader.Read(body, 0, Math.Min(body.Length, left));
                        if (read == 0) break;
                        left -= read;
                    }
                    stream.Write(Response);
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception e) when (e is IOException || e is SocketException)
                {
                }
            }
        }

        /// <summary>Reads up to and including the blank line that ends the request head; null if the peer closed first.</summary>
        static string ReadHeader(Stream stream)
        {
            var head = new StringBuilder();
            while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
            {
                var b = stream.ReadByte();
                if (b < 0) return null;
                head.Append((char)b);
                if (head.Length > 64 * 1024) return null;
            }
            return head.ToString();
        }
    }
}
