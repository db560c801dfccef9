using System.IO;
using System.Text;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Rewinds first, so the stream must be seekable. The reader is left open and undisposed,
        /// which keeps the stream open.
        /// </summary>
        public static string ReadAsString(this Stream stream, Encoding encoding)
        {
            stream.Position = 0;
            return new StreamReader(stream, encoding).ReadToEnd();
        }
        public static byte[] ReadAllBytes(this Stream stream)
        {
            stream.Position = 0;

            var bytes = new byte[stream.Length];
            // A single Read may return fewer bytes than requested, so reads repeat until the
            // array is full or the stream ends. The checked cast throws for streams over 2 GB.
            var length = checked((int)stream.Length);
            var offset = 0;
            while (offset < length)
            {
                var read = stream.Read(bytes, offset, length - offset);
                if (read == 0)
                    break;
                offset += read;
            }

            return bytes;
        }

    }
}
