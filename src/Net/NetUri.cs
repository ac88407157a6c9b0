using System;
using System.IO;

namespace ZENRIVAN.Common.Net
{
    public class NetUri : Uri
    {
        public readonly string FileName;
        public readonly string FileFullName;
        public readonly string FileExtension;


        public NetUri(string uriString) : base(uriString)
        {
            FileName = Path.GetFileNameWithoutExtension(LocalPath);
            FileFullName = Path.GetFileName(LocalPath);
            FileExtension = Path.GetExtension(LocalPath);
        }

        /// <summary>
        /// Does not use this instance. It checks only that the argument is an absolute http or
        /// https URI.
        /// </summary>
        public bool CheckIsHttpURLValid(string url)
        {
            Uri newUri;
            return (Uri.TryCreate(url, UriKind.Absolute, out newUri) && (newUri.Scheme == Uri.UriSchemeHttp || newUri.Scheme == Uri.UriSchemeHttps));
        }

        public override string ToString()
        {
            return "NetUri [" + OriginalString + "]";
        }
    }
}
