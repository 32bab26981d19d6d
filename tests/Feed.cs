/*
 * Serves an in-memory file map over HTTP for tests, on a free loopback port, from a background
 * thread. Add puts a zipped package under files/ and rewrites versions.txt from every entry added
 * so far. Register points SourceManager at this feed and nothing else. Dispose closes the
 * listener, which makes the serving loop's GetContext throw so the thread ends.
 */
using System.AutoUpdate.Managers;
using System.AutoUpdate.Security;
using System.AutoUpdate.Sources;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Ionic.Zip;

namespace System.AutoUpdate.Tests
{
    /// <summary>
    /// An update feed served on 127.0.0.1: Files maps a path under the feed's Uri to its content.
    /// </summary>
    public sealed class Feed : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Every versions.txt line added so far, kept so each Add can rewrite the whole listing.
        /// </summary>
        private readonly List<string> _versions = new List<string>();

        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public string Uri { get; }

        public Feed()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped so HttpListener can bind
            // that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Uri);
            _listener.Start();
            // A background thread does not keep the test process alive after Dispose.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Publishes a package in files/ and lists it in versions.txt with its hash, or with the
        /// hash given.
        /// </summary>
        public void Add(string version, byte[] package, HashAlgorithmType hashType, string hash = null)
        {
            var name = "app-" + version + ".zip";
            Files["files/" + name] = package;
            // By default the hash is the package's digest as uppercase hex without dashes; the
            // enum name is upper-cased for HashAlgorithm.Create, e.g. Sha256 becomes "SHA256".
            hash = hash ?? BitConverter.ToString(HashAlgorithm.Create(hashType.ToString().ToUpperInvariant()).ComputeHash(package)).Replace("-", "");
            // Each entry uses the file name alone; the source resolves it under files/.
            _versions.Add(version + "|2026-11-01|" + name + "|" + hash + "|" + hashType);
            Files["versions.txt"] = Encoding.ASCII.GetBytes(string.Join(";", _versions));
        }

        /// <summary>
        /// Makes this feed the only source of SourceManager.
        /// </summary>
        public TextWebSource Register()
        {
            var source = new TextWebSource(Uri, "versions.txt", "files");
            // Clearing drops sources left by earlier tests, so only this feed answers.
            SourceManager.Instance.Sources.Clear();
            SourceManager.Instance.Sources.Add(source);
            return source;
        }

        /// <summary>
        /// A zip of the given path and content pairs.
        /// </summary>
        public static byte[] Zip(params string[] pathsAndContents)
        {
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                // Arguments come in pairs, path at even index and content at the next one, so the
                // count must be even.
                for (var i = 0; i < pathsAndContents.Length; i += 2)
                    zip.AddEntry(pathsAndContents[i], pathsAndContents[i + 1]);
                zip.Save(stream);
                return stream.ToArray();
            }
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
                    // Close makes GetContext throw, which ends the loop.
                    return;
                }
                byte[] content;
                // The leading slash is trimmed so "/versions.txt" finds the key "versions.txt"; an
                // unknown path gets 404.
                Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out content);
                if (content == null)
                    context.Response.StatusCode = 404;
                else
                {
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                }
                // Closing sends the response, including the empty 404 body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
