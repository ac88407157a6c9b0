/*
 * Normalises paths to forward slashes and builds the relative path between two file-system entries
 * through Uri.MakeRelativeUri. Results always use '/', and directory targets end in '/'.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace ZENRIVAN.Common.Utils
{
    public static class PathUtils
    {
        public static List<string> CorrectPaths(List<string> paths)
        {
            int count = paths.Count;
            var result = new List<string>(count);

            for (int i = 0; i < count; i++)
            {
                result.Add(CorrectPath(paths[i]));
            }

            return result;
        }

        public static string CorrectPath(string path)
        {
            return path.Replace("\\", "/");
        }

        public static string GetRelativePathFrom(this FileSystemInfo to, FileSystemInfo from)
        {
            return GetRelativePathTo(from, to);
        }

        public static string GetRelativePathTo(this FileSystemInfo from, FileSystemInfo to)
        {
            Func<FileSystemInfo, string> GetPath = (fsi) =>
            {
                var di = fsi as DirectoryInfo;
                // A directory gets exactly one trailing backslash so Uri treats it as a folder and
                // resolves against its contents. A file keeps its name, so it resolves against its
                // folder.
                return null != di ? di.FullName.TrimEnd('\\') + "\\" : fsi.FullName;
            };

            var fromPath = GetPath(from);
            var toPath = GetPath(to);

            var fromUri = new Uri(fromPath);
            var toUri = new Uri(toPath);

            var relativeUri = fromUri.MakeRelativeUri(toUri);
            // Unescaping turns sequences such as %20 back into spaces. Example: from directory
            // C:\a to file C:\a\b\c.txt gives b/c.txt.
            var relativePath = Uri.UnescapeDataString(relativeUri.ToString());
            relativePath = CorrectPath(relativePath);

            if (!relativePath.EndsWith("/") && to is DirectoryInfo)
            {
                relativePath += "/";
            }

            return relativePath;
        }
    }
}
