using System.Text;

namespace ZENRIVAN.Common.Utils
{
	/// <summary>
	/// Signatures, sizes and text encodings of the zip format that ZipHeaderReader needs.
	/// </summary>
	public static class ZipConstants
	{
		public enum CompressionMethod
		{
			Stored = 0,
			Deflated = 8
		}

		// Each signature is "PK" and two more bytes, read as a little-endian int.
		public const int CentralHeaderSignature = 0x02014b50;
		public const int EndOfCentralDirectorySignature = 0x06054b50;
		public const int Zip64CentralFileHeaderSignature = 0x06064b50;
		public const int Zip64CentralDirLocatorSignature = 0x07064b50;

		// The end record without its comment: signature 4, four counts 2 each, size 4, offset 4,
		// comment length 2.
		public const int EndOfCentralRecordBaseSize = 22;

		// Names and comments are code page 437 unless flag bit 11 marks them as UTF-8.
		private const int UnicodeTextFlag = 0x800;

		public static string ConvertToString(byte[] data)
		{
			return Encoding.GetEncoding(437).GetString(data);
		}

		public static string ConvertToStringExt(int flags, byte[] data, int count)
		{
			var encoding = (flags & UnicodeTextFlag) != 0 ? Encoding.UTF8 : Encoding.GetEncoding(437);
			return encoding.GetString(data, 0, count);
		}
	}
}
