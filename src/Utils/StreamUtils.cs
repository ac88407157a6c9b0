/*
 * Offers two stream helpers. ReadFully fills an exact byte range or throws, and Copy pumps one
 * stream into another through a caller-supplied buffer until the source ends.
 */
using System;
using System.IO;

namespace ZENRIVAN.Common.Utils
{
    public sealed class StreamUtils
    {
        public static void ReadFully(Stream stream, byte[] buffer)
        {
            ReadFully(stream, buffer, 0, buffer.Length);
        }

        public static void ReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            // offset may equal buffer.Length only with count 0. Example: with a 10-byte buffer,
            // offset 4 with count 6 passes, and count 7 throws.
            if ((offset < 0) || (offset > buffer.Length))
                throw new ArgumentOutOfRangeException("offset");
            if ((count < 0) || (offset + count > buffer.Length))
                throw new ArgumentOutOfRangeException("count");
            
            // Read may return fewer bytes than asked, so the loop keeps reading. A result of 0
            // before count reaches 0 means the stream ended early.
            while (count > 0)
            {
                int got = stream.Read(buffer, offset, count);
                if (got <= 0)
                    throw new EndOfStreamException();
                offset += got;
                count -= got;
            }
        }

        public static void Copy(Stream source, Stream destination, byte[] buffer)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (destination == null)
                throw new ArgumentNullException("destination");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            
            if (buffer.Length < 128)
                throw new ArgumentException("Buffer is too small", "buffer");
            
            bool copying = true;
            
            while (copying)
            {
                // Each pass copies at most one buffer. A zero-byte read ends the copy and flushes
                // the destination, leaving both streams open.
                int bytesRead = source.Read(buffer, 0, buffer.Length);
                if (bytesRead > 0)
                    destination.Write(buffer, 0, bytesRead);
                else
                {
                    destination.Flush();
                    copying = false;
                }
            }
        }
    }
}
