using System;
using System.IO;
using System.Threading.Tasks;

namespace MisaNor.UWP.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads up to length bytes. A single ReadAsync may return fewer bytes than requested, so
        /// reading repeats until the buffer is full or the stream ends; the result holds only the
        /// bytes read.
        /// </summary>
        public static async Task<byte[]> ReadFullyAsync(this Stream stream, long length)
        {
            var buffer = new byte[length];

            int read = 0, count;
            while (read < buffer.Length && (count = await stream.ReadAsync(buffer, read, buffer.Length - read)) > 0)
            {
                read += count;
            }

            Array.Resize(ref buffer, read);
            return buffer;
        }
    }
}
