using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace System.AutoUpdate.Tests
{
    /// <summary>
    /// An update feed served on 127.0.0.1: Files maps a path under the feed's Uri to its content.
    /// </summary>
    public sealed class Feed : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public string Uri { get; }

        public Feed()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Uri);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] content;
                lock (Files)
                    Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out content);
                if (content == null)
                    context.Response.StatusCode = 404;
                else
                {
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
