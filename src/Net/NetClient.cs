/*
 * Wraps WebClient around one NetRequestData and sends it asynchronously, as bytes or as a string.
 * It downloads when there is no post data and uploads otherwise. GetWebRequest merges the request
 * data's headers into the client and moves those that HttpWebRequest exposes as properties onto
 * the request. GetWebResponse keeps the HTTP response so StatusCode can read it. The four
 * completion overrides all call OnCompleted, which stores the event args that Bytes, Text, Error
 * and UserState read and then calls OnError or OnSuccessful. Progress events update Progress and
 * Total and call OnProgress. Callers attach the callbacks before calling SendData or SendString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using ZENRIVAN.Common.Extensions;

namespace ZENRIVAN.Common.Net
{
    public class NetClient : WebClient
    {
        /// <summary>
        /// In milliseconds. Init gives every client this value, so Timeout starts at five seconds.
        /// </summary>
        private const int TimeoutDefault = 5000;

        /// <summary>
        /// The URI actually sent. The SendData and SendString overloads that take a NetUri replace
        /// it, which also changes what Url returns.
        /// </summary>
        protected NetUri _uri;

        /// <summary>
        /// Caller data kept only for GetExternalData. Requests never read it.
        /// </summary>
        private Object _externalData;

        private DownloadProgressChangedEventArgs _downloadProgressChanged;
        /// <summary>
        /// Null until the first completion. It is protected so that NetClientDownload can replace
        /// it with its own outcome.
        /// </summary>
        protected AsyncCompletedEventArgs _dataCompleted;

        private bool _isDebug;

        public int Timeout {get; set;}
        public bool PreAuthenticate {get; set;}
        public string UserAgent {get; set;}
        public string Url { get { return _uri.OriginalString; } }
        /// <summary>
        /// Progress is the percentage (0 to 100) from the last progress event, and 0 before any
        /// event. Total is in bytes and is -1 when the response gives no length.
        /// </summary>
        public long Progress {get { return _downloadProgressChanged != null ? _downloadProgressChanged.ProgressPercentage : 0; } }
        public long Total {get { return _downloadProgressChanged == null ? 0 : _downloadProgressChanged.TotalBytesToReceive; } }
        /// <summary>
        /// Only data operations fill this. After a string download or upload it is null.
        /// </summary>
        public byte[] Bytes { get { return _dataCompleted is DownloadDataCompletedEventArgs ? ((DownloadDataCompletedEventArgs)_dataCompleted).Result : (_dataCompleted is UploadDataCompletedEventArgs ? ((UploadDataCompletedEventArgs)_dataCompleted).Result : null);} }
        /// <summary>
        /// Prefers a string result, then a UTF-8 decoding of Bytes, then an empty string. Reading
        /// Result throws for a failed or cancelled operation, so this is meaningful only after a
        /// success.
        /// </summary>
        public string Text
        {
            get
            {
                if (_dataCompleted is DownloadStringCompletedEventArgs)
                {
                    return ((DownloadStringCompletedEventArgs)_dataCompleted).Result;
                }
                if (_dataCompleted is UploadStringCompletedEventArgs)
                {
                    return ((UploadStringCompletedEventArgs)_dataCompleted).Result;
                }
                if (Bytes != null)
                {
                    return Encoding.UTF8.GetString(Bytes);
                }
                return string.Empty;
            }
        }
        public object UserState { get { return _dataCompleted == null ? null : _dataCompleted.UserState;} }
        public Exception Error { get { return _dataCompleted == null ? null : _dataCompleted.Error; } }

        /// <summary>
        /// The value lives on RequestData, so setting it changes the shared NetRequestData as well.
        /// </summary>
        public string Method { get { return RequestData.Method; } set { RequestData.Method = value; } }
        /// <summary>
        /// Reports OK until a response has been stored, including when a request failed before any
        /// response arrived.
        /// </summary>
        public HttpStatusCode StatusCode {get { return Response == null ? HttpStatusCode.OK : Response.StatusCode; } }
        public string StatusDescription { get { return Response == null ? string.Empty : Response.StatusDescription; } }
        public WebHeaderCollection RequestHeaders { get { return Headers; } }

        public NetRequestData RequestData { get; private set; }
        public HttpWebRequest Request { get; private set; }
        public HttpWebResponse Response { get; private set; }

        /// <summary>
        /// The callbacks start as empty delegates, so they can be invoked without a null check and
        /// += simply adds handlers.
        /// </summary>
        public Action<NetClient> OnSuccessful = delegate(NetClient a){};
        public Action<NetClient> OnError = delegate(NetClient a){};
        public Action<NetClient> OnProgress = delegate(NetClient a){};


        public NetClient(string urlRequest, bool isDebug = false)
        {
            Init(NetRequestData.Get(urlRequest), isDebug);
        }

        public NetClient(string urlRequest, Dictionary<string, string> headers, bool isDebug = false)
        {
            Init(NetRequestData.Get(urlRequest, headers), isDebug);
        }

        /// <summary>
        /// A null or empty string makes NetRequestData.Post fall back to a GET request.
        /// </summary>
        public NetClient(string urlRequest, string postData, Dictionary<string, string> headers = null, bool isDebug = false)
        {
            Init(NetRequestData.Post(urlRequest, postData, headers), isDebug);
        }

        public NetClient(string urlRequest, Dictionary<string, string> postData, Dictionary<string, string> headers = null, bool isDebug = false)
        {
            Init(NetRequestData.Post(urlRequest, postData, headers), isDebug);
        }

        public NetClient(string urlRequest, UnityEngine.WWWForm form, bool isDebug = false)
        {
            Init(NetRequestData.Post(urlRequest, form), isDebug);
        }

        /// <summary>
        /// A null array gives a GET request. An empty array still gives a POST with an empty body.
        /// </summary>
        public NetClient(string urlRequest, byte[] postData, Dictionary<string, string> headers = null, bool isDebug = false)
        {
            Init(NetRequestData.Post(urlRequest, postData, headers), isDebug);
        }

        public NetClient(NetRequestData netRequestData, bool isDebug = false)
        {
            Init(netRequestData, isDebug);
        }

        /// <summary>
        /// Every constructor calls this. Building the NetUri here means a malformed URL throws from
        /// the constructor.
        /// </summary>
        private void Init(NetRequestData netRequestData, bool isDebug)
        {
            Timeout = TimeoutDefault;

            RequestData = netRequestData;
            _uri = new NetUri(RequestData.Url);

            _isDebug = isDebug;
            // WebClient raises OnDownloadProgressChanged only while this event has a handler.
            DownloadProgressChanged += delegate {};
        }

        /// <summary>
        /// PostData alone chooses between download and upload. The userToken comes back later as
        /// UserState.
        /// </summary>
        public virtual void SendData(System.Object userToken = null)
        {
            if (RequestData.PostData == null)
            {
                Log("DownloadDataAsync " + Url + "\n" + Method);
                DownloadDataAsync(_uri, userToken);
            }
            else
            {
                Log("UploadDataAsync " + Url + "\n" + Method);
                UploadDataAsync(_uri, Method, RequestData.PostData, userToken);
            }
        }

        public void SendData(NetUri uri, System.Object userToken = null)
        {
            _uri = uri;
            SendData(userToken);
        }

        /// <summary>
        /// The upload body is the UTF-8 decoding of PostData. WebClient encodes it again using its
        /// Encoding property.
        /// </summary>
        public virtual void SendString(System.Object userToken = null)
        {
            if (RequestData.PostData == null)
            {
                Log("DownloadStringAsync " + Url + "\n" + Method);
                DownloadStringAsync(_uri, userToken);
            }
            else
            {
                Log("UploadStringAsync " + Url + "\n" + Method);
                UploadStringAsync(_uri, Method, RequestData.PostDataString, userToken);
            }
        }

        public void SendString(NetUri uri, System.Object userToken = null)
        {
            _uri = uri;
            SendString(userToken);
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            // RequestData headers are added to the client's Headers on every request, before
            // base.GetWebRequest copies them into the request.
            if (!RequestData.Headers.IsNullOrEmpty()) 
            {
                foreach (var item in RequestData.Headers)
                {
                    Headers[item.Key] = item.Value;
                }
            }
            // Base copies the client's Headers, including the merged ones, into the request.
            WebRequest wRequest = base.GetWebRequest(uri);
            if (wRequest != null)
            {
                // The timeout is applied whatever its value, unlike ExWebClient, which skips
                // values of zero or less.
                wRequest.Timeout = Timeout;
                wRequest.Proxy = Proxy;
                wRequest.Credentials = Credentials;
            }
            // Request is kept so that NetClientDownload can add a Range header after this method
            // returns.
            Request = wRequest as HttpWebRequest;
            if (Request != null)
            {
                Request.PreAuthenticate = PreAuthenticate;
                // The method from RequestData is set on every HTTP request. This lets a file
                // download in NetClientDownload go out as POST and carry a body.
                Request.Method = Method;
                Request.UserAgent = UserAgent ?? Request.UserAgent;
                string expect = Headers["Expect"];
                string accept = Headers["Accept"];
                string connection = Headers["Connection"];
                string referer = Headers["Referer"];
                string contentType = Headers["Content-Type"];
                // After removal, a header supplied through RequestData comes back on every request
                // through the loop above. One set directly on RequestHeaders applies only to the
                // first request.
                Headers.Remove("Expect");
                Headers.Remove("Content-Type");
                Headers.Remove("Accept");
                Headers.Remove("Connection");
                Headers.Remove("Referer");
                Headers.Remove("User-Agent");
                if (!expect.IsNullOrEmpty())
                {
                    Request.Expect = expect;
                }
                if (!contentType.IsNullOrEmpty())
                {
                    Request.ContentType = contentType;
                }
                if (!accept.IsNullOrEmpty())
                {
                    Request.Accept = accept;
                }
                if (!connection.IsNullOrEmpty())
                {
                    Request.Connection = connection;
                }
                if (!referer.IsNullOrEmpty())
                {
                    Request.Referer = referer;
                }
            }
            return wRequest;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            // Response holds the most recent HTTP response and is replaced on each later request.
            Response = response as HttpWebResponse;
            return response;
        }

        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            WebResponse response = base.GetWebResponse(request, result);
            Response = response as HttpWebResponse;
            return response;
        }

        protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs args)
        {
            // The base call runs first, so handlers on WebClient's own completed events run before
            // OnError or OnSuccessful.
            base.OnDownloadStringCompleted(args);
            OnCompleted(args);
        }

        protected override void OnUploadStringCompleted(UploadStringCompletedEventArgs args)
        {
            base.OnUploadStringCompleted(args);
            OnCompleted(args);
        }

        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs args)
        {
            base.OnDownloadDataCompleted(args);
            OnCompleted(args);
        }

        protected override void OnUploadDataCompleted(UploadDataCompletedEventArgs args)
        {
            base.OnUploadDataCompleted(args);
            OnCompleted(args);
        }

        /// <summary>
        /// Shared completion path. The args are stored first so that Bytes, Text, Error and
        /// UserState reflect this call, then the result is routed by Error. A cancel that came after
        /// the data, with no error, is stored with the error WebClient gives other cancels, because
        /// Result throws for any cancelled operation.
        /// </summary>
        private void OnCompleted(AsyncCompletedEventArgs args)
        {
            _dataCompleted = args.Cancelled && args.Error == null ? new AsyncCompletedEventArgs(new WebException("The request was aborted: The request was canceled.", WebExceptionStatus.RequestCanceled), true, args.UserState) : args;
            if (_dataCompleted.Error != null)
            {
                Log ("OnError: " + Url + "\n" + Method + "\n" + Error.Message);
                OnError.InvokeSafe(this);
            }
            else
            {
                Log ("OnSuccessful: " + Url + "\n" + StatusCode + "\n" + Text);
                OnSuccessful.InvokeSafe(this);
            }
        }

        /// <summary>
        /// The args are stored before OnProgress runs, so the callback reads the current Progress
        /// and Total.
        /// </summary>
        protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs args)
        {
            base.OnDownloadProgressChanged(args);
            _downloadProgressChanged = args;
            OnProgress.InvokeSafe(this);
        }

        /// <summary>
        /// Writes Bytes, which is null after a string operation.
        /// </summary>
        public void SaveResponse(string path)
        {
            ZENRIVAN.Common.Utils.FileTools.WriteAllBytes(path, Bytes);
        }

        public void SetExternalData(Object value)
        {
            _externalData = value;
        }

        /// <summary>
        /// The cast throws if the stored value is not a T, and also throws for a value type T when
        /// nothing was stored.
        /// </summary>
        public T GetExternalData<T>()
        {
            return (T)_externalData;
        }

        public T DeserializeXML<T>() where T : class
        {
            return DeserializeXML<T>(Text);
        }

        /// <summary>
        /// Returns null when the serializer cannot read the document's root element or when the
        /// result is not a T.
        /// </summary>
        public T DeserializeXML<T>(string text) where T : class
        {
            T result = null;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (System.IO.StringReader textReader = new System.IO.StringReader(text))
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(textReader))
                {
                    if (serializer.CanDeserialize(reader))
                    {
                        result = serializer.Deserialize(reader) as T;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Messages appear only in debug mode, and they go to Unity's error log.
        /// </summary>
        protected void Log(string value)
        {
            if(_isDebug)
            {
                UnityEngine.Debug.LogError("[NetClient] " + value);
            }
        }
    }
}
