/*
 * Extends WebClient so that each request it builds picks up an optional timeout, the client's
 * proxy and credentials, and, for HTTP requests, an optional pre-authentication flag, method and
 * user agent. WebClient calls GetWebRequest once per request. It applies the timeout and passes
 * the request to SetupRequest. SetupRequest moves the Expect, Content-Type, Accept, Connection,
 * Referer and User-Agent entries out of the client's Headers collection and onto the matching
 * HttpWebRequest properties.
 */
using System;
using System.Net;

namespace ZENRIVAN.Common.Net
{
    public class ExWebClient : WebClient
    {
        public const string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.4506.2152; InfoPath.2; .NET CLR 3.5.21022; .NET CLR 3.5.30729; .NET4.0C; .NET4.0E)";

        private bool _preAuthenticate;
        /// <summary>
        /// Records whether PreAuthenticate was ever assigned, so SetupRequest overrides the
        /// request's own setting only when it was. The constructor always assigns it, so any
        /// instance built through it has this set to true.
        /// </summary>
        private bool _setPreAuthenticate;


        public string Method
        {
            get;
            set;
        }
        public string UserAgent
        {
            get;
            set;
        }
        public bool PreAuthenticate
        {
            get
            {
                return _preAuthenticate;
            }
            set
            {
                _setPreAuthenticate = true;
                _preAuthenticate = value;
            }
        }
        /// <summary>
        /// In milliseconds. Zero or a negative value leaves the request's own timeout unchanged.
        /// </summary>
        public int Timeout
        {
            get;
            set;
        }


        /// <summary>
        /// A null userAgent means the request keeps its own user agent at first. DefaultUserAgent
        /// is applied only when the client has at least one header.
        /// </summary>
        public ExWebClient(bool preAuthenticate = false, string userAgent = null)
        {
            PreAuthenticate = preAuthenticate;
            UserAgent = userAgent;
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            // The base call builds the request for the URI and has already copied the client's
            // Headers into it.
            WebRequest request = base.GetWebRequest(uri);
            if(request != null)
            {
                if(Timeout > 0)
                {
                    request.Timeout = Timeout;
                }
                request = SetupRequest(request);
            }
            return request;
        }

        private WebRequest SetupRequest(WebRequest request)
        {
            if(Proxy != null)
            {
                request.Proxy = Proxy;
            }
            // Credentials are copied even when null.
            request.Credentials = Credentials;

            // A request that is not HTTP, such as one for a file: URI, returns here with only the
            // proxy and credentials set.
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest == null)
            {
                return request;
            }

            if(_setPreAuthenticate)
            {
                httpRequest.PreAuthenticate = PreAuthenticate;
            }
            if(!string.IsNullOrEmpty(Method))
            {
                httpRequest.Method = Method;
            }

            // A null UserAgent keeps whatever user agent the request already had.
            httpRequest.UserAgent = UserAgent ?? httpRequest.UserAgent;

            // With an empty header collection the method returns before DefaultUserAgent is used.
            // A client with no headers and a null UserAgent therefore never sends
            // DefaultUserAgent.
            if (Headers == null || Headers.Count == 0)
            {
                return request;
            }

            string expect = Headers["Expect"];
            string contentType = Headers["Content-Type"];
            string accept = Headers["Accept"];
            string connection = Headers["Connection"];
            string referer = Headers["Referer"];
            // A User-Agent entry in Headers is never read; the property or DefaultUserAgent is
            // used instead. Example: UserAgent null with Headers holding only Accept "text/html"
            // sets Accept to "text/html" and the user agent to DefaultUserAgent.
            string userAgent = UserAgent ?? DefaultUserAgent;

            Headers.Remove("Expect");
            Headers.Remove("Content-Type");
            Headers.Remove("Accept");
            Headers.Remove("Connection");
            Headers.Remove("Referer");
            Headers.Remove("User-Agent");

            // base.GetWebRequest has already copied the other headers into the request. The
            // removals change the client's own Headers, so these values do not carry to a later
            // request.

            if(!string.IsNullOrEmpty(expect))
            {
                httpRequest.Expect = expect;
            }
            if(!string.IsNullOrEmpty(accept))
            {
                httpRequest.Accept = accept;
            }
            if (!string.IsNullOrEmpty(contentType))
            {
                httpRequest.ContentType = contentType;
            }
            if (!string.IsNullOrEmpty(connection))
            {
                httpRequest.Connection = connection;
            }
            // Only an empty-string UserAgent is skipped here, which leaves the value set earlier
            // in place.
            if (!string.IsNullOrEmpty(userAgent))
            {
                httpRequest.UserAgent = userAgent;
            }
            if(!string.IsNullOrEmpty(referer))
            {
                httpRequest.Referer = referer;
            }
            return request;
        }
    }
}
