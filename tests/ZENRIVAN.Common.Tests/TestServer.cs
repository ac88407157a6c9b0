/*
 * Serves byte arrays over HTTP on the loopback address for tests. A background thread takes one
 * request at a time, records its method, headers and body, then answers from Files by path. Tests
 * read the recorded requests through Requests and Last, which share a lock with that thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZENRIVAN.Common.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 at a free port. It answers with Files by path, a Range request
    /// with 206 and the rest of the file, anything else with 404, and keeps what it received.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        /// <summary>
        /// One request as recorded: method, header collection and body read as text.
        /// </summary>
        public class Received
        {
            public string Method;
            public NameValueCollection Headers;
            public string Body;
        }

        private readonly HttpListener _listener = new HttpListener();

        public readonly string Url;
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<Received> Requests = new List<Received>();

        public TestServer()
        {
            // Port 0 lets the system pick a free port. The probe then stops so HttpListener can
            // bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // A background thread, so a server that is still listening does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Received Last
        {
            // Takes the same lock that Serve uses when it adds a request. With no request yet, the
            // index -1 throws.
            get { lock (Requests) return Requests[Requests.Count - 1]; }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, and the catch then ends
                    // the loop.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = context.Request;
                var response = context.Response;
                lock (Requests)
                {
                    // The whole body is read before answering, so Last is complete as soon as the
                    // client sees the response.
                    Requests.Add(new Received { Method = request.HttpMethod, Headers = request.Headers, Body = new StreamReader(request.InputStream).ReadToEnd() });
                }
                byte[] content;
                // Lookup uses AbsolutePath, so query strings do not affect which file is served.
                if (!Files.TryGetValue(request.Url.AbsolutePath, out content))
                {
                    response.StatusCode = 404;
                    response.Close();
                    continue;
                }
                var range = request.Headers["Range"];
                // Only the open-ended form is parsed. For example, "bytes=400-" gives start 400,
                // which must fit in an int.
                var start = range == null ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                if (range != null)
                {
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, content.Length - 1, content.Length));
                }
                // For a 1000-byte file from 400, this sends 600 bytes with Content-Range "bytes
                // 400-999/1000".
                response.ContentLength64 = content.Length - start;
                response.OutputStream.Write(content, start, content.Length - start);
                response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
