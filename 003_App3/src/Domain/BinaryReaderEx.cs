/*
 * Extension method that reads a BinaryReader from its current position to the end of the stream
 * into one byte array.
 */
using System.IO;

namespace App3.Domain
{
    public static class BinaryReaderEx
    {
        public static byte[] ReadAllBytes(this BinaryReader reader)
        {
            const int bufferSize = 4096;
            using (var ms = new MemoryStream())
            {
                byte[] buffer = new byte[bufferSize];
                int count;
                // Read returns zero only at the end of the stream, so short reads keep the loop
                // going.
                while ((count = reader.Read(buffer, 0, buffer.Length)) != 0)
                    ms.Write(buffer, 0, count);
                return ms.ToArray();
            }
        }
    }
}
