using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// LZMA helper used by utils.compress/decompress. Stored form: 5 property bytes, the 8-byte
    /// plain length, the 4-byte CRC-32 of the plain bytes, then the LZMA data; the whole of it is
    /// scrambled with a byte stream drawn from the key given to initKey, so data written under one
    /// key does not read back under another.
    /// </summary>
    public static class Helper
    {
        const int HEAD_LEN = 5 + 8 + 4;
        static byte[] sKey;

        public static void initKey(byte[] key)
        {
            sKey = key != null && key.Length > 0 ? (byte[])key.Clone() : null;
        }

        static void scramble(byte[] bytes)
        {
            if (sKey == null) return;
            uint x = mitevex.utils.crc(sKey) ^ (uint)sKey.Length;
            for (int i = 0; i < bytes.Length; ++i) {
                x = x * 1664525 + 1013904223;
                bytes[i] ^= (byte)((x >> 24) ^ sKey[i % sKey.Length]);
            }
        }

        public static byte[] compress(byte[] bytes)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(new byte[HEAD_LEN], 0, HEAD_LEN);
            byte[] props;
            using (LzmaStream lz = new LzmaStream(new LzmaEncoderProperties(), false, ms)) {
                lz.Write(bytes, 0, bytes.Length);
                props = lz.Properties;
            }
            byte[] ret = ms.ToArray();
            Array.Copy(props, ret, 5);
            Array.Copy(BitConverter.GetBytes((long)bytes.Length), 0, ret, 5, 8);
            Array.Copy(BitConverter.GetBytes(mitevex.utils.crc(bytes)), 0, ret, 13, 4);
            scramble(ret);
            return ret;
        }

        /// <summary>Null when the bytes are not in this form or were written under another key.</summary>
        public static byte[] decompress(byte[] bytes)
        {
            if (bytes == null || bytes.Length < HEAD_LEN) return null;
            byte[] src = (byte[])bytes.Clone();
            scramble(src);
            byte[] props = new byte[5];
            Array.Copy(src, props, 5);
            long len = BitConverter.ToInt64(src, 5);
            try {
                byte[] ret = new byte[len];
                using (LzmaStream lz = new LzmaStream(props, new MemoryStream(src, HEAD_LEN, src.Length - HEAD_LEN), src.Length - HEAD_LEN, len)) {
                    int n = 0, r;
                    while (n < ret.Length && (r = lz.Read(ret, n, ret.Length - n)) > 0) n += r;
                    if (n != ret.Length) return null;
                }
                return mitevex.utils.crc(ret) == BitConverter.ToUInt32(src, 13) ? ret : null;
            } catch (Exception) {
                return null;
            }
        }
    }
}
