// Stand-in for the Unity engine: only the members that ZENRIVAN.Common calls.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public byte[] data
        {
            get { return Experimental.Networking.UnityWebRequest.SerializeSimpleForm(_fields); }
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }
}

namespace UnityEngine.Experimental.Networking
{
    public class UnityWebRequest
    {
        /// <summary>
        /// The fields URL-form-encoded in UTF-8.
        /// </summary>
        public static byte[] SerializeSimpleForm(IEnumerable<KeyValuePair<string, string>> formFields)
        {
            var pairs = formFields.Select(field => WebUtility.UrlEncode(field.Key) + "=" + WebUtility.UrlEncode(field.Value));
            return Encoding.UTF8.GetBytes(string.Join("&", pairs));
        }
    }
}
