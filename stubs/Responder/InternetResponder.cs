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

        // The port of the http_proxy environment variable (e.g. http://127.0.0.1:18204), or 0 when unset.
        public static int PortFromProxy()
        {
            var proxy = Environment.GetEnvironmentVariable("http_proxy");
            if (string.IsNullOrEmpty(proxy)) return 0;
            return new Uri(proxy).Port;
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
                    if (ReadHead(new BufferedStream(stream)) == null) return;
                    stream.Write(Response);
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception e) when (e is IOException || e is SocketException)
                {
                }
            }
        }

        // The request line and headers, up to the blank line; null if the peer closed first.
        static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal) && head.Length < 65536)
            {
                var b = stream.ReadByte();
                if (b < 0) return null;
                head.Append((char)b);
            }
            return head.ToString();
        }
    }
}
