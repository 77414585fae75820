using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using System.IO.Compression;

namespace ALRATO.Shared.Util
{
    public class ByteArrayUtil
    {
        public static bool StartsWith(byte[] bytes, byte[] start)
        {
            // An empty or null prefix matches anything, even a null array.
            if (start == null || start.Length == 0)
                return true;
            if (bytes == null || bytes.Length == 0)
                return false;
            if (bytes.Length < start.Length)
                return false;

            for (int i = 0; i < start.Length; i++)
            {
                if (bytes[i] != start[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Quick comparison between byte arrays.
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="a2"></param>
        /// <returns></returns>
        public static unsafe bool Equals(byte[] a1, byte[] a2)
        {
            // The same reference, including both being null, counts as equal without comparing
            // contents.
            if (a1 == a2)
                return true;
            if (a1 == null || a2 == null || a1.Length != a2.Length)
                return false;

            // fixed pins both arrays so the GC cannot move them while they are read through
            // pointers.
            fixed (byte* p1 = a1, p2 = a2)
            {
                byte* x1 = p1;
                byte* x2 = p2;
                int l = a1.Length;
                // Compares 8 bytes per step, then a 4-, 2- and 1-byte tail chosen by the low bits
                // of the length. Example: length 15 = 8 + 4 + 2 + 1.
                for (int i = 0; i < l / 8; i++, x1 += 8, x2 += 8)
                    if (*((long*)x1) != *((long*)x2)) return false;
                if ((l & 4) != 0) { if (*((int*)x1) != *((int*)x2)) return false; x1 += 4; x2 += 4; }
                if ((l & 2) != 0) { if (*((short*)x1) != *((short*)x2)) return false; x1 += 2; x2 += 2; }
                if ((l & 1) != 0) if (*x1 != *x2) return false;
                return true;
            }
        }


        /// <summary>
        /// Compresses the <paramref name="array">byte array</paramref>.
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static byte[] ArrayToZip(byte[] array)
        {
            // Compress Array with GZIP to save space
            using (MemoryStream zippedStream = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray, because the last block and the
                // gzip trailer are written on dispose. Disposing it also closes zippedStream, and
                // ToArray still works on the closed stream.
                using (GZipStream ds = new GZipStream(zippedStream, CompressionMode.Compress))
                {
                    ds.Write(array, 0, array.Length);
                }
                return zippedStream.ToArray();
            }
        }

        /// <summary>
        /// Decompresses the <paramref name="ziparray"/> back to a byte[].
        /// </summary>
        /// <param name="ziparray">The ziparray.</param>
        /// <returns></returns>
        public static byte[] ZipToArray(byte[] ziparray)
        {
            // Decompress GZIP
            using (MemoryStream zippedStream = new MemoryStream(ziparray))
            using (GZipStream ds = new GZipStream(zippedStream, CompressionMode.Decompress))
            using (MemoryStream targetMemoryStream = new MemoryStream())
            {
                // Reads to the end of the gzip data, so the whole result is held in memory.
                ds.CopyTo(targetMemoryStream);

                return targetMemoryStream.ToArray();
            }
        }

        public static byte[] FileToZip(string path)
        {
            // Compress Array with GZIP to save space
            using (MemoryStream zippedStream = new MemoryStream())
            {
                using (GZipStream ds = new GZipStream(zippedStream, CompressionMode.Compress))
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.CopyTo(ds);
                }

                return zippedStream.ToArray();
            }
        }

        public static void ZipToFile(string path, byte[] ziparray)
        {
            // Decompress GZIP
            using (MemoryStream zippedStream = new MemoryStream(ziparray))
            {
                ZipToFile(path, zippedStream);
            }
        }

        public static void ZipToFile(string path, Stream zippedStream, int bufferLenth = 32768)
        {
            // The target folder is created first. An existing file is overwritten because of
            // FileMode.Create.
            FileUtil.CreateDirectory(Path.GetDirectoryName(path));

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                ZipToStream(fs, zippedStream, bufferLenth);
            }
        }

        public static void ZipToStream(Stream targetStream, Stream zippedStream, int bufferLenth = 32768)
        {
            // Disposing the GZipStream also closes zippedStream, so the caller's stream is closed
            // after this call. targetStream stays open. bufferLenth is the copy buffer size in
            // bytes.
            using (GZipStream ds = new GZipStream(zippedStream, CompressionMode.Decompress))
            {
                ds.CopyTo(targetStream, bufferLenth);
            }
        }

        public static XElement ZipToXElement(byte[] ziparray)
        {
            // Null or empty input gives null instead of a decompression error.
            if (ziparray == null || ziparray.Length == 0)
                return null;

            // Decompress GZIP
            using (MemoryStream zippedStream = new MemoryStream(ziparray))
            using (GZipStream ds = new GZipStream(zippedStream, CompressionMode.Decompress))
            {
                // Mirrors the writer settings in XElementToZip. Characters that are invalid in XML
                // are accepted, whitespace-only nodes are dropped, and a null XmlResolver keeps
                // external resources from being loaded.
                var settings = new XmlReaderSettings { CheckCharacters = false, IgnoreWhitespace = true, XmlResolver = null };
                using (var reader = XmlReader.Create(ds, settings))
                {
                    return XElement.Load(reader);
                }
            }
        }

        public static byte[] XElementToZip(XElement xe)
        {
            if (xe == null)
                return null;

            // Compress Array with GZIP to save space
            using (MemoryStream zippedStream = new MemoryStream())
            {
                // Dispose order matters. The XmlWriter flushes into the GZipStream, which writes
                // its trailer on dispose, and only then does ToArray read the buffer.
                using (var ds = new GZipStream(zippedStream, CompressionMode.Compress))
                {
                    var settings = new XmlWriterSettings() { CheckCharacters = false, Indent = false };
                    using (var writer = XmlWriter.Create(ds, settings))
                    {
                        xe.Save(writer);
                    }
                }

                return zippedStream.ToArray();
            }
        }
    }
}
