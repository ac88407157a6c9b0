using System;
using System.Collections.Generic;
using System.IO;

namespace ZENRIVAN.Common.Utils
{
	/// <summary>
	/// Reads only the central directory (entry names, sizes, offsets, comments), not entry data.
	/// </summary>
	public class ZipHeaderReader
	{
		public string Comment { get; private set; }
		
		public List<ZipEntry> Entries { get; private set; }

		private readonly Stream _baseStream;

		public ZipHeaderReader(string zipPath)
		{
			if (zipPath == null)
			{
				throw new ArgumentNullException("zipPath");
			}

			_baseStream = File.Open(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read);
			try
			{
				ReadEntries();
			}
			finally
			{
				_baseStream.Dispose();
			}
		}

		private void ReadEntries()
		{
			if (!_baseStream.CanSeek)
			{
				throw new Exception("ZipFile stream must be seekable");
			}

			// The end record lies at least its base size before the end of the file. Its comment
			// can be up to 0xffff bytes, so the search goes back at most that far.
			long locatedEndOffset = LocateBlockWithSignature(ZipConstants.EndOfCentralDirectorySignature, _baseStream.Length, ZipConstants.EndOfCentralRecordBaseSize, 0xffff);

			if (locatedEndOffset < 0)
			{
				throw new Exception("Cannot find central directory");
			}

			// Read the End of Central Directory.
			ushort thisDiskNumber = ReadLEUshort();
			// The stream is now just past the signature. These fields must be read in the end
			// record's order.
			ushort startCentralDirDisk = ReadLEUshort();
			ulong entriesForThisDisk = ReadLEUshort();
			ulong entriesForWholeCentralDir = ReadLEUshort();
			ulong centralDirSize = ReadLEUint();
			long offsetOfCentralDir = ReadLEUint();
			uint commentSize = ReadLEUshort();

			// The archive comment follows the fixed fields directly.
			if (commentSize > 0)
			{
				byte[] comment = new byte[commentSize];
				StreamUtils.ReadFully(_baseStream, comment);
				Comment = ZipConstants.ConvertToString(comment);
			}
			else
			{
				Comment = string.Empty;
			}

			// Check if zip64 header information is required.
			bool isZip64 =
				thisDiskNumber == 0xffff ||
				startCentralDirDisk == 0xffff ||
				entriesForThisDisk == 0xffff ||
				entriesForWholeCentralDir == 0xffff ||
				centralDirSize == 0xffffffff ||
				offsetOfCentralDir == 0xffffffff;

			// A field at its all-ones maximum means the real value is kept in the Zip64 end
			// record.
			if (isZip64)
			{
				// The Zip64 locator sits before the end record. The search starts at the end
				// record and goes back up to 0x1000 bytes.
				if (LocateBlockWithSignature(ZipConstants.Zip64CentralDirLocatorSignature, locatedEndOffset, 0, 0x1000) < 0)
				{
					throw new Exception("Cannot find Zip64 locator");
				}

				// number of the disk with the start of the zip64 end of central directory 4 bytes
				// relative offset of the zip64 end of central directory record 8 bytes
				// total number of disks 4 bytes
				ReadLEUint();
				// Absolute file offset of the Zip64 end record.
				ulong end64Offset = ReadLEUlong();
				ReadLEUint();

				_baseStream.Position = (long)end64Offset;
				if (ReadLEUint() != ZipConstants.Zip64CentralFileHeaderSignature)
				{
					throw new Exception(string.Format("Invalid Zip64 Central directory signature at {0:X}", end64Offset));
				}

				// size of zip64 end of central directory record 8 bytes
				// version made by 2 bytes
				// version needed to extract 2 bytes
				// number of this disk 4 bytes
				// number of the disk with the start of the central directory 4 bytes
				// total number of entries in the central directory on this disk 8 bytes
				// total number of entries in the central directory 8 bytes
				// size of the central directory 8 bytes
				// offset of start of central directory with respect to the
				// starting disk number 8 bytes
				ReadLEUlong(); // SizeZip64CentralDirectoryEndRecord - size of zip64 end of central directory record
				ReadLEUshort(); // VersionMadeBy - version made by
				ReadLEUshort(); // VersionNeededToExtract - version needed to extract
				ReadLEUint(); // NumberOfThisDisk - number of this disk
				ReadLEUint(); // NumberOfTheDiskWithTheStartOfTheCentralDirectory - number of the disk with the start of the central directory
				// These 64-bit values replace the 16- and 32-bit values read from the end record.
				entriesForThisDisk = ReadLEUlong(); // totalEntryCountThisDisk - total number of entries in the central directory on this disk
				entriesForWholeCentralDir = ReadLEUlong(); // totalEntryCount - total number of entries in the central directory
				centralDirSize = ReadLEUlong(); // sizeCentralDirectory - size of the central directory
				offsetOfCentralDir = (long)ReadLEUlong(); // offsetStartCentralDirectory - offset of start of central directory with respect to the starting disk number
			}

			Entries = new List<ZipEntry>((int)entriesForThisDisk);

			long centralDirOffset = 0;
			// Finds an archive with extra data in front of it. The directory ends just before the
			// 4-byte end signature. E.g. stored offset 500, size 200, locatedEndOffset 1704: the
			// real start is 1500, so the prefix is 1704 - (4 + 200 + 500) = 1000.
			if (!isZip64 && (offsetOfCentralDir < locatedEndOffset - (4 + (long)centralDirSize)))
			{
				centralDirOffset = locatedEndOffset - (4 + (long)centralDirSize + offsetOfCentralDir);
				// A zero or negative prefix means the stored offset and size disagree.
				if (centralDirOffset <= 0)
				{
					throw new Exception("Invalid embedded zip archive");
				}
			}

			_baseStream.Seek(centralDirOffset + offsetOfCentralDir, SeekOrigin.Begin);

			// Each record must be read completely, with name, extra field and comment in that
			// order, so the next record starts at the right place.
			for (ulong entryIndex = 0; entryIndex < entriesForThisDisk; ++entryIndex)
			{
				if (ReadLEUint() != ZipConstants.CentralHeaderSignature)
				{
					throw new Exception("Wrong Central Directory signature");
				}

				int versionMadeBy = ReadLEUshort();
				int versionToExtract = ReadLEUshort();
				int bitFlags = ReadLEUshort();
				int method = ReadLEUshort();
				uint dostime = ReadLEUint();
				uint crc = ReadLEUint();
				var compressedSize = (long)ReadLEUint();
				var size = (long)ReadLEUint();
				int nameLength = ReadLEUshort();
				int extraLength = ReadLEUshort();
				int commentLength = ReadLEUshort();
				int diskStartNumber = ReadLEUshort(); // diskNumberStart
				int internalAttributes = ReadLEUshort();
				uint externalAttributes = ReadLEUint();
				long offset = ReadLEUint();

				// Sized to the longer of name and comment so one buffer serves both.
				byte[] buffer = new byte[Math.Max(nameLength, commentLength)];

				StreamUtils.ReadFully(_baseStream, buffer, 0, nameLength);

				string name = ZipConstants.ConvertToStringExt(bitFlags, buffer, nameLength);

				var entry = new ZipEntry(name, versionToExtract, versionMadeBy, (ZipConstants.CompressionMethod)method)
				{
					Crc = crc & 0xffffffffL,
					Size = size & 0xffffffffL,
					CompressedSize = compressedSize & 0xffffffffL,
					Flags = bitFlags,
					DosTime = dostime,
					ZipFileIndex = (long)entryIndex, // as this is created as we read the directory the index is the current entry count, could have also used Entries.Count
					Offset = offset,
					ExternalFileAttributes = (int)externalAttributes,
				};

				if (extraLength > 0)
				{
					byte[] extra = new byte[extraLength];
					StreamUtils.ReadFully(_baseStream, extra);
					entry.ExtraData = extra;
				}

				if (commentLength > 0)
				{
					StreamUtils.ReadFully(_baseStream, buffer, 0, commentLength);
					entry.Comment = ZipConstants.ConvertToStringExt(bitFlags, buffer, commentLength);
				}

				// General purpose bit 3 means CRC and sizes come after the data. The check byte
				// then comes from the DOS time high byte, not the CRC's top byte.
				if ((bitFlags & 8) == 0)
				{
					entry.CryptoCheckValue = (byte)(crc >> 24);
				}
				else
				{
					entry.CryptoCheckValue = (byte)((dostime >> 8) & 0xff);
				}

				Entries.Add(entry);
			}
		}

		private long LocateBlockWithSignature(int signature, long endLocation, int minimumBlockSize, int maximumVariableData)
		{
			// Scans backwards one byte at a time, starting minimumBlockSize before endLocation.
			long pos = endLocation - minimumBlockSize;

			if (pos < 0) {
				return -1;
			}

			// Never looks before offset 0, nor more than maximumVariableData bytes back.
			long giveUpMarker = Math.Max(pos - maximumVariableData, 0);

			do {
				if (pos < giveUpMarker) {
					return -1;
				}

				_baseStream.Seek(pos--, SeekOrigin.Begin);
			} while (ReadLEInt() != signature);

			// Position just after the 4-byte signature.
			return _baseStream.Position;
		}

		private int ReadLEShort()
		{
			int byteValue1 = _baseStream.ReadByte();

			if (byteValue1 < 0)
			{
				throw new EndOfStreamException();
			}

			int byteValue2 = _baseStream.ReadByte();

			if (byteValue2 < 0)
			{
				throw new EndOfStreamException();
			}

			// Little-endian: bytes 0x34, 0x12 give 0x1234.
			return byteValue1 | (byteValue2 << 8);
		}

		private int ReadLEInt()
		{
			// C# evaluates operands left to right, so the first short read is the low half.
			return ReadLEShort() | (ReadLEShort() << 16);
		}

		private long ReadLELong()
		{
			// The uint cast stops the low half from sign-extending into the high 32 bits.
			return (uint)ReadLEInt() | ((long)ReadLEInt() << 32);
		}

		private ushort ReadLEUshort()
		{
			int byteValue1 = _baseStream.ReadByte();

			if (byteValue1 < 0)
			{
				throw new EndOfStreamException("End of stream");
			}

			int byteValue2 = _baseStream.ReadByte();

			if (byteValue2 < 0)
			{
				throw new EndOfStreamException("End of stream");
			}

			return (ushort)(byteValue1 | (byteValue2 << 8));
		}

		private uint ReadLEUint()
		{
			return (uint)(ReadLEUshort() | (ReadLEUshort() << 16));
		}

		private ulong ReadLEUlong()
		{
			return (ulong)(ReadLEUint() | ((long)ReadLEUint() << 32));
		}
	}
}
