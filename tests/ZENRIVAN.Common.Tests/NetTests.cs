/*
 * Tests the HTTP helpers against a local TestServer. The helpers covered are NetClient requests
 * and their callbacks, ExWebClient settings, NetUri file names, and NetHelper.DownloadFile with
 * checksums and resumes through NetConfig sidecar files. Callbacks are posted to a FrameContext
 * that Run pumps, as on an engine main thread. Each test gets its own server and temp folder, and
 * Dispose removes both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using ZENRIVAN.Common.Example;
using ZENRIVAN.Common.Net;
using ZENRIVAN.Common.Utils;

namespace ZENRIVAN.Common.Tests
{
    /// <summary>
    /// Target type for DeserializeXML, matching the &lt;Item&gt;&lt;Name&gt; layout served at
    /// /item.xml.
    /// </summary>
    public class Item
    {
        public string Name;
    }

    public class NetTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        /// <summary>
        /// A new GUID folder per test keeps the "only the final file remains" checks free of other
        /// tests' files.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string> { { "X-Token", "abc" }, { "Content-Type", "text/plain" } };

        public NetTests()
        {
            _server.Files["/file.txt"] = Encoding.UTF8.GetBytes("hello");
            _server.Files["/item.xml"] = Encoding.UTF8.GetBytes("<Item><Name>box</Name></Item>");
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        // Starts a request with the two callbacks on a thread that runs what is posted to it in
        // order, as the engine's main thread does, and tells whether the successful one came.
        static bool Run(Action<Action<NetClient>, Action<NetClient>> start)
        {
            var previous = SynchronizationContext.Current;
            var frameContext = new FrameContext();
            // The previous context is restored in finally, so one test's FrameContext never leaks
            // into the next test on the same thread.
            SynchronizationContext.SetSynchronizationContext(frameContext);
            try
            {
                bool? result = null;
                // Whichever callback fires first sets result. null means no answer yet.
                start(client => result = true, client => result = false);
                // Pumps up to 1000 frames of 10 ms, about ten seconds, and stops at the first
                // frame after a callback came.
                for (var frame = 0; result == null && frame < 1000; frame++)
                {
                    Thread.Sleep(10);
                    frameContext.Update();
                }
                Assert.True(result.HasValue, "no callback");
                return result.Value;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Wires the success and error callbacks before SendData, so no answer can come before they
        /// are attached.
        /// </summary>
        static bool Send(NetClient client)
        {
            return Run((ok, error) =>
            {
                client.OnSuccessful += ok;
                client.OnError += error;
                client.SendData();
            });
        }

        [Fact]
        public void GetReachesOnSuccessful()
        {
            NetClient client = null;
            long total = 0;
            // total is taken from the progress callback. The five bytes of "hello" give 5, and
            // externalData comes back through GetExternalData<int>.
            Assert.True(Run((ok, error) => client = NetHelper.SendRequest(_server.Url + "file.txt", ok, error, c => total = c.Total, externalData: 7)));
            Assert.Equal("hello", client.Text);
            Assert.Equal(HttpStatusCode.OK, client.StatusCode);
            Assert.Equal("OK", client.StatusDescription);
            Assert.Equal(5, total);
            Assert.Equal(7, client.GetExternalData<int>());
            Assert.Equal("GET", _server.Last.Method);

            var path = Path.Combine(_folder, "saved.txt");
            client.SaveResponse(path);
            Assert.Equal("hello", File.ReadAllText(path));
        }

        [Fact]
        public void PostsCarryBodyAndHeaders()
        {
            // An empty file makes /post answer 200 with no body, so only the request side is
            // checked.
            _server.Files["/post"] = new byte[0];
            var url = _server.Url + "post";
            var form = new UnityEngine.WWWForm();
            form.AddField("a", "1");
            form.AddField("b", "x y");
            var clients = new[]
            {
                new NetClient(url, "text", _headers),
                new NetClient(url, new Dictionary<string, string> { { "a", "1" }, { "b", "x y" } }, _headers),
                new NetClient(url, form),
            };
            // Both form encodings turn the space in "x y" into "+". The plain string body is sent
            // as it is.
            var bodies = new[] { "text", "a=1&b=x+y", "a=1&b=x+y" };
            for (var i = 0; i < clients.Length; i++)
            {
                Assert.True(Send(clients[i]));
                Assert.Equal("POST", _server.Last.Method);
                Assert.Equal(bodies[i], _server.Last.Body);
            }
            // After the loop, Last is the WWWForm client, which was given no headers, so the
            // form's own content type is sent.
            Assert.Equal("application/x-www-form-urlencoded", _server.Last.Headers["Content-Type"]);

            Assert.True(Run((ok, error) => NetHelper.SendRequest(url, ok, error, postData: new byte[] { 65, 66 }, headers: _headers)));
            Assert.Equal("AB", _server.Last.Body);
            // The three requests carrying _headers are the string client, the dictionary client
            // and the byte post, so the dictionary body kept the caller's text/plain.
            Assert.Equal(3, _server.Requests.Count(r => r.Headers["X-Token"] == "abc" && r.Headers["Content-Type"] == "text/plain"));

            // A client sent again carries each of its headers once.
            Assert.True(Send(clients[0]));
            // The listener joins repeated headers with commas, so a header added twice would not
            // read back as plain "abc".
            Assert.Equal("abc", _server.Last.Headers["X-Token"]);
        }

        [Fact]
        public void MissingPageReachesOnError()
        {
            NetClient client = null;
            // /none has no entry in Files, so the server answers 404.
            Assert.False(Run((ok, error) => client = NetHelper.SendRequest(_server.Url + "none", ok, error)));
            Assert.NotNull(client.Error);

            // A cancel that came after the data, with no error, reaches OnError as a cancel.
            var late = new LateCancelClient(_server.Url + "file.txt");
            var failed = false;
            late.OnError += c => failed = true;
            late.CompleteCancelled();
            Assert.True(failed);
            // With no error but the cancelled flag set, the client builds a WebException with
            // status RequestCanceled.
            Assert.Equal(WebExceptionStatus.RequestCanceled, ((WebException)late.Error).Status);
        }

        class LateCancelClient : NetClient
        {
            public LateCancelClient(string url) : base(url)
            {
            }

            // Completes as WebClient does when CancelAsync comes after the last byte.
            public void CompleteCancelled()
            {
                // The event args constructor is non-public, so it is built through reflection. The
                // arguments are the result bytes {65}, no error, cancelled true and no user state.
                OnDownloadDataCompleted((DownloadDataCompletedEventArgs)Activator.CreateInstance(typeof(DownloadDataCompletedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new byte[] { 65 }, null, true, null }, null));
            }
        }

        [Fact]
        public void DeserializeXmlReadsItsRootOnly()
        {
            var client = new NetClient(_server.Url + "item.xml");
            Assert.True(Send(client));
            Assert.Equal("box", client.DeserializeXML<Item>().Name);
            // The string overload parses the given text. A root other than Item gives null rather
            // than throwing.
            Assert.Null(client.DeserializeXML<Item>("<Other />"));
        }

        /// <summary>
        /// Keeps the WebRequest that ExWebClient builds, so Timeout can be checked on the client
        /// side, where the server cannot see it.
        /// </summary>
        class ProbeWebClient : ExWebClient
        {
            public WebRequest Request;

            protected override WebRequest GetWebRequest(Uri uri)
            {
                return Request = base.GetWebRequest(uri);
            }
        }

        [Fact]
        public void WebClientSettingsReachTheRequest()
        {
            var client = new ProbeWebClient { Method = "DELETE", UserAgent = "agent/1", Timeout = 4321 };
            client.Headers["Accept"] = "text/xml";
            client.Headers["Referer"] = "http://127.0.0.1/from";
            client.Headers["X-Sig"] = "s";
            Assert.Equal("hello", client.DownloadString(_server.Url + "file.txt"));
            Assert.Equal(4321, client.Request.Timeout);
            var received = _server.Last;
            Assert.Equal("DELETE", received.Method);
            Assert.Equal("agent/1", received.Headers["User-Agent"]);
            Assert.Equal("text/xml", received.Headers["Accept"]);
            Assert.Equal("http://127.0.0.1/from", received.Headers["Referer"]);
            Assert.Equal("s", received.Headers["X-Sig"]);
        }

        [Fact]
        public void UriFileNames()
        {
            var uri = new NetUri("http://127.0.0.1/dir/data.bin?v=2");
            Assert.Equal("data", uri.FileName);
            Assert.Equal("data.bin", uri.FileFullName);
            Assert.Equal(".bin", uri.FileExtension);
            // The dot in the query "name=a.b" does not count as an extension; only the path's last
            // segment "data" is used.
            Assert.Equal("data", new NetUri("http://127.0.0.1/get/data?name=a.b").FileName);
            Assert.True(uri.CheckIsHttpURLValid("http://a/b"));
            Assert.True(uri.CheckIsHttpURLValid("https://a/b"));
            Assert.False(uri.CheckIsHttpURLValid("ftp://a/b"));
            // Only absolute http and https URLs pass. Other schemes and relative paths are
            // rejected.
            Assert.False(uri.CheckIsHttpURLValid("dir/data.bin"));
        }

        byte[] ServeBigFile()
        {
            // 1000 bytes whose values wrap from 0 to 255 through the byte cast, so any misplaced
            // range shows up in the compare.
            var content = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            _server.Files["/big.bin"] = content;
            return content;
        }

        bool Download(string path, string checkSum, byte[] postData = null)
        {
            return Run((ok, error) => NetHelper.DownloadFile(_server.Url + "big.bin", path, ok, error, postData: postData, checkSum: checkSum));
        }

        [Fact]
        public void DownloadWritesTheWholeFileAndCleansUp()
        {
            var content = ServeBigFile();
            var path = Path.Combine(_folder, "big.bin");
            // After the checksum passes, only the final file is left: no part file or sidecar
            // remains.
            Assert.True(Download(path, MD5.CalculateDataMD5(content)));
            Assert.Equal(content, File.ReadAllBytes(path));
            Assert.Equal(new[] { path }, Directory.GetFiles(_folder));

            // A second download with postData goes out as POST with that body and replaces the
            // existing file.
            Assert.True(Download(path, null, Encoding.UTF8.GetBytes("q=1")));
            Assert.Equal("POST", _server.Last.Method);
            Assert.Equal("q=1", _server.Last.Body);
            Assert.Equal(content, File.ReadAllBytes(path));
        }

        [Fact]
        public void DownloadWithWrongChecksumFails()
        {
            ServeBigFile();
            var path = Path.Combine(_folder, "big.bin");
            NetClient client = null;
            // "0" can never equal an MD5 digest, so the download fails with this client's checksum
            // message.
            Assert.False(Run((ok, error) => client = NetHelper.DownloadFile(_server.Url + "big.bin", path, ok, error, checkSum: "0")));
            Assert.Equal("NO CHECK MD5 SUM", client.Error.Message);
        }

        [Fact]
        public void DownloadResumesWithTheRest()
        {
            var content = ServeBigFile();
            var path = Path.Combine(_folder, "big.bin");
            // The part file and the "_config.xml" sidecar follow the names DownloadFile looks for,
            // so this run resumes from 400 bytes already on disk.
            var part = path + "_part_0.tmp";
            File.WriteAllBytes(part, content.Take(400).ToArray());
            var config = new NetConfig { Url = _server.Url + "big.bin", Total = content.Length };
            config.AddPart(part);
            config.Save(path + "_config.xml");

            // The sidecar's Total is read from OnProgress, which runs after it is saved.
            long recorded = 0;
            Assert.True(Run((ok, error) => NetHelper.DownloadFile(_server.Url + "big.bin", path, ok, error, c => recorded = (long)XElement.Load(path + "_config.xml").Attribute("Total"))));
            Assert.Equal(content.Length, recorded);
            // The 400 bytes in the part give "bytes=400-". The server answers 206 with bytes 400
            // to 999, and the joined file must equal the original.
            Assert.Equal("bytes=400-", _server.Last.Headers["Range"]);
            Assert.Equal(content, File.ReadAllBytes(path));
            Assert.Equal(new[] { path }, Directory.GetFiles(_folder));

            // A resume past 2 GB asks for the bytes after its parts. Nothing is served there.
            var huge = Path.Combine(_folder, "huge.bin");
            using (var stream = File.Create(huge + "_part_0.tmp"))
            {
                // 2147484648 is 2^31 + 1000, past int.MaxValue, so the Range offset has to be
                // built from a 64-bit length.
                stream.SetLength(2147484648L);
            }
            config = new NetConfig { Url = _server.Url + "huge.bin" };
            config.AddPart(huge + "_part_0.tmp");
            config.Save(huge + "_config.xml");
            // huge.bin has no entry in Files, so the server answers 404 before it ever parses the
            // Range, and the run fails.
            Assert.False(Run((ok, error) => NetHelper.DownloadFile(_server.Url + "huge.bin", huge, ok, error)));
            Assert.Equal("bytes=2147484648-", _server.Last.Headers["Range"]);
        }

        [Fact]
        public void DownloadOverASidecarOfAnotherUrlStartsAfresh()
        {
            var content = ServeBigFile();
            var path = Path.Combine(_folder, "big.bin");
            var part = path + "_part_0.tmp";
            File.WriteAllBytes(part, new byte[500]);
            // The sidecar's Url differs from the requested one, so its 500-byte part must be
            // discarded, not resumed.
            var config = new NetConfig { Url = _server.Url + "elsewhere.bin" };
            config.AddPart(part);
            config.Save(path + "_config.xml");

            Assert.True(Download(path, null));
            // No Range header was sent, and only the final file remains, so the stale part and
            // sidecar were removed.
            Assert.Null(_server.Last.Headers["Range"]);
            Assert.Equal(content, File.ReadAllBytes(path));
            Assert.Equal(new[] { path }, Directory.GetFiles(_folder));
        }
    }
}
