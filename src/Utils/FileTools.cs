using System.IO;

namespace ZENRIVAN.Common.Utils
{
    public static class FileTools
    {
        public static bool IsFileExists(this string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// A missing file is not an error.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        public static string ReadAllText(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// The caller closes the writer, which closes the file.
        /// </summary>
        public static StreamWriter CreateStreamWriter(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new StreamWriter(new FileStream(path, mode, access, share));
        }
    }
}
