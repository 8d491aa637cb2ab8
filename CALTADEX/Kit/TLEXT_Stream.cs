using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CALTADEX.Kit
{
    public static class TLEXT_Stream
    {
        /// <summary>
        /// read all bytes from Stream
        /// </summary>
        public static byte[] readAll(this Stream s)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                byte[] data = new byte[1024];
                int size = s.Read(data, 0, 1024);
                while (size > 0)
                {
                    memoryStream.Write(data, 0, size);
                    size = s.Read(data, 0, 1024);
                }
                // The buffer is copied out whole; the int cast limits the result to 2 GB.
                byte[] bytesReturned = new byte[memoryStream.Length];
                memoryStream.Position = 0;
                memoryStream.Read(bytesReturned, 0, (int)memoryStream.Length);
                return bytesReturned;
            }
        }

        /// <summary>
        /// read all UTF-8 text from stream
        /// </summary>
        public static string readAllText(this Stream s) => s.readAllText(Encoding.UTF8);

        /// <summary>
        /// read all text from stream
        /// </summary>
        public static string readAllText(this Stream s, Encoding enc)
        {
            // A byte-order mark in the data is decoded as text; it is not stripped.
            byte[] data = s.readAll();
            return enc.GetString(data);
        }

        /// <summary>
        /// read all lines of UTF-8 text from stream
        /// </summary>
        public static string[] readAllLines(this Stream s) => s.readAllLines(Encoding.UTF8);

        /// <summary>
        /// read all lines of text from stream
        /// </summary>
        public static string[] readAllLines(this Stream s, Encoding enc)
        {
            var str = s.readAllText(enc);
            // Splits on '\n' only, so CRLF lines keep a trailing '\r', and a final newline adds an
            // empty last line.
            return str.Split('\n');
        }
    }
}
