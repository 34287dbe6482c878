/*
 * Converts strings or byte arrays to gzip byte arrays and back, and always encodes text as UTF-8.
 * The string overloads only wrap the byte-array versions, so Compress(string) followed by
 * DecompressToString gives back the original text.
 */
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

namespace TorvaRa.Networking
{
    /// <summary>
    /// Gzip helpers whose strings are always UTF-8, matching the encoding MinoLio uses for
    /// uncompressed bodies.
    /// </summary>
    public static class CompressionUtils
    {
        public static byte[] Compress(string value)
        {
            return Compress(Encoding.UTF8.GetBytes(value));
        }

        public static string DecompressToString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(DecompressToBytes(bytes));
        }

        public static byte[] Compress(byte[] bytes)
        {
            using (MemoryStream output = new MemoryStream())
            {
                // Disposing the gzip stream finishes the gzip data before output.ToArray is read.
                // Reading output inside this block would return an incomplete stream.
                using (GZipOutputStream compressor = new GZipOutputStream(output))
                {
                    compressor.Write(bytes, 0, bytes.Length);
                }

                return output.ToArray();
            }
        }

        public static byte[] DecompressToBytes(byte[] bytes)
        {
            // A null input returns null rather than reaching the gzip reader.
            if (bytes == null)
            {
                return null;
            }

            MemoryStream input = new MemoryStream(bytes);
            MemoryStream output = new MemoryStream();

            using (GZipInputStream decompressor = new GZipInputStream(input))
            {
                byte[] buff = new byte[4096];
                int read;
                // Reads in 4096-byte chunks until Read returns 0, which marks the end of the
                // decompressed data. Only the count actually read is copied, so a short last chunk
                // is handled.
                while ((read = decompressor.Read(buff, 0, buff.Length)) != 0)
                {
                    output.Write(buff, 0, read);
                }

                return output.ToArray();
            }
        }
    }
}
