/*
 * Holds the fields of one central directory record. Name, version needed, made-by version and
 * compression method are set once by the constructor and are read-only outside the class, while
 * the remaining properties have public setters and are filled in after construction.
 */
namespace ZENRIVAN.Common.Utils
{
	/// <summary>
	/// One central directory record, as ZipHeaderReader reads it.
	/// </summary>
	public class ZipEntry
	{
		public string Name { get; private set; }
		public int Version { get; private set; }
		public int VersionMadeBy { get; private set; }
		public ZipConstants.CompressionMethod CompressionMethod { get; private set; }

		public long Crc { get; set; }
		public long Size { get; set; }
		public long CompressedSize { get; set; }
		public int Flags { get; set; }
		public long DosTime { get; set; }
		public long ZipFileIndex { get; set; }
		public long Offset { get; set; }
		public int ExternalFileAttributes { get; set; }
		public byte[] ExtraData { get; set; }
		public string Comment { get; set; }
		public byte CryptoCheckValue { get; set; }

		public ZipEntry(string name, int versionRequiredToExtract, int madeByInfo, ZipConstants.CompressionMethod method)
		{
			Name = name;
			Version = versionRequiredToExtract;
			VersionMadeBy = madeByInfo;
			CompressionMethod = method;
		}
	}
}
