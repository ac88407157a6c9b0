/*
 * Describes one request: URL, HTTP method, headers and an optional body held as bytes. The factory
 * methods turn a string, a form dictionary, a WWWForm or raw bytes into the body. Every Post
 * variant ends in the byte overload, which falls back to GET when there is no body.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using ZENRIVAN.Common.Extensions;

namespace ZENRIVAN.Common.Net
{
    public class NetRequestData
    {
        public readonly string Url;
        public string Method;

        public string ContentType;
        /// <summary>
        /// Never null. A non-empty dictionary from the caller is kept by reference, so the caller's
        /// later changes show up in every later request.
        /// </summary>
        public readonly Dictionary<string, string> Headers;

        public byte[] PostData;
        /// <summary>
        /// Decoded again on each read.
        /// </summary>
        public string PostDataString { get { return PostData == null ? null : Encoding.UTF8.GetString(PostData); } }


        public NetRequestData(string url, string method, Dictionary<string, string> headers = null)
        {
            Url = url;
            Method = method;
            if (!headers.IsNullOrEmpty())
            {
                Headers = headers;
            }
            else
            {
                // An empty or null dictionary is replaced by a new one rather than shared.
                Headers = new Dictionary<string, string>();
            }
        }

        public static NetRequestData Get(string url, Dictionary<string, string> headers = null)
        {
            return new NetRequestData(url, WebRequestMethods.Http.Get, headers);
        }

        public static NetRequestData Post(string url, string postData, Dictionary<string, string> headers = null)
        {
            byte[] finalPostData = null;
            if (!postData.IsNullOrEmpty())
            {
                // A null or empty string leaves the body null, which gives a GET request.
                finalPostData = Encoding.UTF8.GetBytes(postData);
            }
            return Post(url, finalPostData, headers);
        }

        public static NetRequestData Post(string url, Dictionary<string, string> postData, Dictionary<string, string> headers = null)
        {
            byte[] finalPostData = null;
            if (!postData.IsNullOrEmpty())
            {
                // Unity encodes the dictionary as a simple form body.
                finalPostData = UnityEngine.Experimental.Networking.UnityWebRequest.SerializeSimpleForm(postData);
            }
            return Post(url, finalPostData, headers);
        }

        public static NetRequestData Post(string url, UnityEngine.WWWForm postData)
        {
            // Uses the form's bytes and the headers the form supplies. A null form gives a GET
            // request.
            return Post(url, postData == null ? null : postData.data, postData == null ? null : postData.headers);
        }

        public static NetRequestData Post(string url, byte[] postData, Dictionary<string, string> headers = null)
        {
            if(postData == null)
            {
                return Get(url, headers);
            }
            return new NetRequestData(url, WebRequestMethods.Http.Post, headers) { ContentType = "application/octet-stream", PostData = postData };
        }
    }
}
