/*
 * Computes MD5 digests of strings (as UTF-8), byte arrays or whole files, returning lowercase hex
 * text. It uses one lazily created hash provider shared across calls.
 */
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace ZENRIVAN.Common.Utils
{
    public class MD5
    {
        static MD5CryptoServiceProvider _cryptoServiceProvider;

        static MD5CryptoServiceProvider CryptoServiceProvider
        {
            get
            {
                return _cryptoServiceProvider ?? (_cryptoServiceProvider = new MD5CryptoServiceProvider());
            }
        }

        public static string CalculateStringMD5(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            return CalculateDataMD5(bytes);
        }

        public static string CalculateFileMD5(string filePath)
        {
            string md5;
            // A missing file yields null rather than an exception, so callers must check for it.
            if (FileTools.IsFileExists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    md5 = MD5HashToString(CryptoServiceProvider.ComputeHash(fs));
                }
            } else
            {
                return null;
            }
            return md5;
        }

        public static string CalculateDataMD5(byte[] bytes)
        {
            return MD5HashToString(CryptoServiceProvider.ComputeHash(bytes));
        }
        
        static string MD5HashToString(byte[] hash)
        {
            StringBuilder sb = new StringBuilder();
            var length = hash.Length;
            for (int i = 0; i < length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits: byte 0x0A becomes "0a", and a
                // 16-byte digest becomes 32 characters.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
