/*
 * Checks the library's non-engine helpers against small hand-made inputs whose expected results
 * are written out in full. Tests that need files or directories make them under the temp path and
 * delete them at the end. The zip test builds its archive byte by byte in MakeZip, so names,
 * comments, encodings, CRC and offsets are known in advance, both with and without bytes in front.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZENRIVAN.Common.Collections;
using ZENRIVAN.Common.Extensions;
using ZENRIVAN.Common.Responses;
using ZENRIVAN.Common.Responses.Extensions;
using ZENRIVAN.Common.Utils;

namespace ZENRIVAN.Common.Tests
{
    public interface IShape
    {
    }

    public class Square : IShape
    {
    }

    public abstract class Figure : IShape
    {
    }

    public class CoreTests
    {
        [Fact]
        public void ResponsesCarryTheirValueOrError()
        {
            ObjectResponse<int> got = null;
            Action<ObjectResponse<int>> onValue = response => got = response;
            onValue.Call(5);
            Assert.True(got.Success);
            Assert.Equal(5, got.Object);
            // An error response carries no value, so Object falls back to int's default, 0.
            onValue.Call(new Exception("no"));
            Assert.True(got.HasErrors);
            Assert.Equal("no", got.Error.Message);
            Assert.Equal(0, got.Object);

            SimpleResponse simple = null;
            Action<SimpleResponse> onSimple = response => simple = response;
            // The cast selects the exception overload, and a null exception still gives a success.
            onSimple.Call((Exception)null);
            Assert.True(simple.Success);
        }

        [Fact]
        public void ListPositionFollowsTheItem()
        {
            var list = new List<string> { "a", "b", "c" };
            var position = new ListPositionController<string>("a", list);
            Assert.True(position.IsFirst);
            Assert.False(position.IsLast);
            // Moving a from index 0 to 2 shifts b and c down one place, giving b, c, a, and the
            // controller's Index follows the item.
            position.ChangeIndex(2);
            Assert.Equal(new[] { "b", "c", "a" }, list);
            Assert.Equal(2, position.Index);
            Assert.True(position.IsLast);
            // Once the item has left the list, Index reports -1.
            position.Remove();
            Assert.Equal(-1, position.Index);
        }

        [Fact]
        public void Md5OfStringBytesAndFile()
        {
            // The string, its ASCII bytes and a file holding those bytes all give the same
            // lowercase hex digest.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5.CalculateStringMD5("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5.CalculateDataMD5(Encoding.ASCII.GetBytes("abc")));
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            // A file that is open for reading elsewhere is read too.
            using (File.OpenRead(path))
            {
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5.CalculateFileMD5(path));
            }
            File.Delete(path);
            Assert.Null(MD5.CalculateFileMD5(path));
        }

        [Fact]
        public void RelativePathsBothWays()
        {
            // A fresh GUID-named directory keeps runs apart, and the space in "my dir" checks that
            // names come back unescaped.
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            var sub = root.CreateSubdirectory("my dir/sub");
            var file = new FileInfo(Path.Combine(sub.FullName, "f.txt"));
            Assert.Equal("my dir/sub/f.txt", root.GetRelativePathTo(file));
            Assert.Equal("my dir/sub/", root.GetRelativePathTo(sub));
            // The path from sub back to root climbs two levels, through my dir and sub.
            Assert.Equal("../../", sub.GetRelativePathTo(root));
            Assert.Equal("my dir/sub/f.txt", file.GetRelativePathFrom(root));
            Assert.Equal(new List<string> { "a/b", "c" }, PathUtils.CorrectPaths(new List<string> { "a\\b", "c" }));
            root.Delete(true);
        }

        [Fact]
        public void ImplementorsLeaveOutTheTypeAndAbstractOnes()
        {
            // Both the interface itself and the abstract Figure are left out.
            Assert.Equal(new[] { typeof(Square) }, ReflectionUtils.CollectImplementorTypes(typeof(IShape)));
        }

        [Fact]
        public void StreamsReadFullyAndCopy()
        {
            var buffer = new byte[3];
            // ReadFully fills exactly the buffer's length, so only the first three of the four
            // bytes land in it.
            StreamUtils.ReadFully(new MemoryStream(new byte[] { 1, 2, 3, 4 }), buffer);
            Assert.Equal(new byte[] { 1, 2, 3 }, buffer);
            // Two bytes cannot fill a three-byte buffer, so the call throws rather than returning
            // a partial read.
            Assert.Throws<EndOfStreamException>(() => StreamUtils.ReadFully(new MemoryStream(new byte[2]), buffer));

            var source = new MemoryStream(Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
            var destination = new MemoryStream();
            // 300 bytes through a 128-byte buffer take several passes (128, 128 and 44), and every
            // byte must arrive in order.
            StreamUtils.Copy(source, destination, new byte[128]);
            Assert.Equal(source.ToArray(), destination.ToArray());
            Assert.Throws<ArgumentException>(() => StreamUtils.Copy(source, destination, new byte[127]));
        }

        [Fact]
        public void ZipDirectoryWithCommentsAndBytesInFront()
        {
            var path = Path.GetTempFileName();
            // With no prefix the archive starts at the beginning of the file, and the entry's
            // offset is 0.
            File.WriteAllBytes(path, MakeZip(new byte[0]));
            var reader = new ZipHeaderReader(path);
            // The archive comment has no UTF-8 flag, so byte 0x82 reads as the code page 437 é.
            Assert.Equal("é!", reader.Comment);
            var entry = Assert.Single(reader.Entries);
            Assert.Equal("файл.txt", entry.Name);
            Assert.Equal("note", entry.Comment);
            Assert.Equal(ZipConstants.CompressionMethod.Stored, entry.CompressionMethod);
            // The CRC's top bit is set, so this checks that it is read as unsigned rather than
            // sign-extended to a negative long.
            Assert.Equal(0xCAFEBABEL, entry.Crc);
            Assert.Equal(5, entry.Size);
            Assert.Equal(0, entry.Offset);

            // With 1000 bytes in front, the end record is still found, and offsets are still
            // counted from the archive's start.
            File.WriteAllBytes(path, MakeZip(new byte[1000]));
            Assert.Equal("файл.txt", new ZipHeaderReader(path).Entries.Single().Name);

            File.WriteAllBytes(path, new byte[100]);
            // 100 zero bytes hold no end record, so the reader throws a plain Exception with this
            // message.
            Assert.Equal("Cannot find central directory", Assert.Throws<Exception>(() => new ZipHeaderReader(path)).Message);
            // The reader that failed has closed the file.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            File.Delete(path);
        }

        // One stored entry with a UTF-8 name (flag bit 11) and a comment, and a code page 437 archive
        // comment, behind the prefix. Offsets count from the archive's start, as when an archive is
        // appended to another file.
        static byte[] MakeZip(byte[] prefix)
        {
            var name = Encoding.UTF8.GetBytes("файл.txt");
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(prefix);
            writer.Write(0x04034b50);
            writer.Write((short)20);
            writer.Write((short)0x800);
            writer.Write(0L);
            writer.Write(5);
            writer.Write(5);
            writer.Write((short)name.Length);
            writer.Write((short)0);
            writer.Write(name);
            writer.Write(Encoding.ASCII.GetBytes("hello"));
            // central is the directory's offset from the archive's start, so the prefix is not
            // counted in it.
            var central = stream.Length - prefix.Length;
            // Central header: made-by and needed versions of 20, flags with bit 11 set, method 0
            // (Stored), and a zero DOS time and date.
            writer.Write(0x02014b50);
            writer.Write((short)20);
            writer.Write((short)20);
            writer.Write((short)0x800);
            writer.Write((short)0);
            writer.Write(0);
            writer.Write(0xCAFEBABE);
            writer.Write(5);
            writer.Write(5);
            writer.Write((short)name.Length);
            writer.Write((short)0);
            // Comment length 4, for "note". The 8 zero bytes after it are the disk number and the
            // internal and external attributes, followed by local header offset 0.
            writer.Write((short)4);
            writer.Write(0L);
            writer.Write(0);
            writer.Write(name);
            writer.Write(Encoding.ASCII.GetBytes("note"));
            var size = stream.Length - prefix.Length - central;
            // End record, 22 bytes before its comment: two zero disk numbers, one entry on this
            // disk and one in all, the directory size and offset, then a 2-byte comment.
            writer.Write(0x06054b50);
            writer.Write(0);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write((int)size);
            writer.Write((int)central);
            writer.Write((short)2);
            writer.Write(new byte[] { 0x82, (byte)'!' });
            return stream.ToArray();
        }

        [Fact]
        public void InvokeSafeRunsEverySubscriber()
        {
            var got = new List<int>();
            Action<int> one = value => { throw new Exception("first"); };
            one += value => got.Add(value);
            // The first subscriber throws, yet the second still receives 1.
            one.InvokeSafe(1);
            one.InvokeSafeCondition(false, 2);
            one.InvokeSafeCondition(true, 3);
            Assert.Equal(new[] { 1, 3 }, got);

            Action<int, int, int, int> four = (a, b, c, d) => got.Add(a * 1000 + b * 100 + c * 10 + d);
            // 1*1000 + 2*100 + 3*10 + 4 = 1234, which shows the four arguments arrive in order.
            four.InvokeSafe(1, 2, 3, 4);
            Assert.Equal(1234, got.Last());

            ((Action)null).InvokeSafe();
            ((Action<int>)null).InvokeSafeCondition(true, 5);
        }

        [Fact]
        public void CollectionsAndStringsCountNullAsEmpty()
        {
            Assert.True(((List<int>)null).IsNullOrEmpty());
            Assert.True(new List<int>().IsNullOrEmpty());
            Assert.False(new List<int> { 1 }.IsNullOrEmpty());
            Assert.True(((string)null).IsNullOrEmpty());
            Assert.False("a".IsNullOrEmpty());
            Assert.True(new List<int> { 1, 2 }.EqualsCount(2));
            // Null counts as empty above, but here it matches no count, not even 0.
            Assert.False(((List<int>)null).EqualsCount(0));
        }

        [Fact]
        public void UnixTimeCountsSecondsFromTheEpoch()
        {
            // One day of 86400 seconds plus one second after the epoch gives 86401.
            Assert.Equal(86401, new DateTime(1970, 1, 2, 0, 0, 1).GetUnixTimeStamp());
            Assert.InRange(DateTimeExtensions.GetUnixTimeStamp(), 1700000000, int.MaxValue);
        }

        [Fact]
        public void ReadableNamesSplitAtCapitals()
        {
            Assert.Equal("Hello World", "HelloWorld".ToHumanReadableFormat());
            // A run of capitals stays together, and the break comes before the last capital, which
            // starts the next word.
            Assert.Equal("HTTP Server", "HTTPServer".ToHumanReadableFormat());
            Assert.Equal("Hello World", "Hello World".ToHumanReadableFormat());
            Assert.Equal(string.Empty, ((string)null).ToHumanReadableFormat());
        }

        [Fact]
        public void ProgressSlices()
        {
            // Slice 1 of 4 spans 0.25 to 0.5, and halfway through that slice is 0.375.
            Assert.Equal(0.375f, 0.5f.LerpProgress(1, 4));
            Assert.Equal(0.5f, 2f.LerpProgress(1, 4));
            Assert.Equal(1f, 1f.LerpProgress(3, 4, 2));
        }

        [Fact]
        public void ObservableListRaisesOncePerChangeAndOncePerBatch()
        {
            var list = new ObservableList<int>();
            var raised = 0;
            list.ListModified += () => raised++;
            list.Add(1);
            // Removing an item that is not in the list still raises the event once, so two calls
            // give 2.
            list.Remove(5);
            Assert.Equal(2, raised);
            using (list.BatchOperation())
            {
                list.AddRange(new[] { 2, 3 });
                list.Insert(0, 0);
                list.RemoveAt(0);
            }
            // The three changes inside the batch raise a single event, once the batch is disposed.
            Assert.Equal(3, raised);
            Assert.Equal(new[] { 1, 2, 3 }, list);
        }

        [Fact]
        public void UrlParams()
        {
            var uri = new Uri("http://host/p?a=b=c&flag&empty=&x=1");
            // The value of a runs only to the next '=', so a=b=c gives b.
            Assert.Equal("b", uri.GetUrlParam("a"));
            Assert.Equal("1", uri.GetUrlParam("x"));
            Assert.Null(uri.GetUrlParam("flag"));
            Assert.True(uri.ContainsUrlParam("x"));
            // empty= has no value, so it does not count as contained.
            Assert.False(uri.ContainsUrlParam("empty"));
            Assert.Null(new Uri("http://host/p").GetUrlParam("a"));
        }
    }
}
