/*
 * The XML-serialized state of one resumable download: the target path, the URL, the expected total
 * size and the ordered list of part files. NetClientDownload loads it, prunes missing parts with
 * InitParts, sums their sizes with GetSize, appends new parts with AddPart and writes it back with
 * Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ZENRIVAN.Common.Net
{
    [XmlRoot("Root")]
    public class NetConfig
    {
        [XmlArray("Parts"), XmlArrayItem("Part")]
        public List<string> Parts = new List<string>();

        [XmlAttribute("Total")]
        public long Total;

        [XmlAttribute("Url")]
        public string Url;

        [XmlAttribute("Path")]
        public string Path;

        public void InitParts()
        {
            // Iterates over a copy, because removing from the list while enumerating it would
            // throw.
            foreach (var item in Parts.ToArray())
            {
                if(!File.Exists(item))
                {
                    Parts.Remove(item);
                }
            }
        }

        public void AddPart(string path)
        {
            Parts.Add(path);
        }

        /// <summary>
        /// Missing part files count as zero bytes.
        /// </summary>
        public long GetSize()
        {
            long size = 0;
            foreach (var item in Parts)
            {
                if(File.Exists(item))
                {
                    FileInfo fileInfo = new FileInfo(item);
                    size += fileInfo.Length;
                }
            }
            return size;
        }

        public bool ValidateUrl(string url)
        {
            // An exact, case-sensitive match. A difference from the saved URL makes
            // NetClientDownload discard its parts.
            return Url.Equals(url);
        }

        public void Save(string path)
        {
            // FileMode.Create overwrites the previous sidecar, and FileShare.Read lets other
            // readers open it while it is written.
            var stream = ZENRIVAN.Common.Utils.FileTools.CreateStreamWriter(path, FileMode.Create, FileAccess.Write, FileShare.Read);
            XmlSerializer serializer = new XmlSerializer(typeof(NetConfig));
            serializer.Serialize(stream, this);
            stream.Close();
        }
    }
}
