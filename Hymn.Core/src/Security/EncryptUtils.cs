using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Hymn.Security;

namespace Hymn
{
    /// <summary>
    /// The DES helper (GetInstance().Encrypt/Decrypt, from CryptoHelper) plus a reversible
    /// compression of text into UTF-16 characters that an XML file can hold.
    /// </summary>
    internal class EncryptUtils : CryptoHelper
    {
        /// <summary>
        /// Deflates the UTF-8 text and packs the bytes 15 bits to a character from U+0020 up, so
        /// no control or surrogate character is written.
        /// </summary>
        public static string CompressToUtf16(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var ms = new MemoryStream();
            using (var deflate = new DeflateStream(ms, CompressionLevel.Optimal))
            {
                var bytes = Encoding.UTF8.GetBytes(s);
                deflate.Write(bytes, 0, bytes.Length);
            }
            var sb = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (var b in ms.ToArray())
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                if (bits >= 15)
                {
                    bits -= 15;
                    sb.Append((char)(((buffer >> bits) & 0x7FFF) + 32));
                }
            }
            if (bits > 0) sb.Append((char)(((buffer << (15 - bits)) & 0x7FFF) + 32));
            return sb.ToString();
        }

        public static string DecompressFromUtf16(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var bytes = new MemoryStream();
            int buffer = 0, bits = 0;
            foreach (var c in s)
            {
                buffer = (buffer << 15) | (c - 32);
                bits += 15;
                while (bits >= 8)
                {
                    bits -= 8;
                    bytes.WriteByte((byte)(buffer >> bits));
                }
                buffer &= (1 << bits) - 1;
            }
            // Padding bits of the last character make at most one extra zero byte, which the
            // deflate reader ignores after the end of its stream.
            bytes.Position = 0;
            using (var reader = new StreamReader(new DeflateStream(bytes, CompressionMode.Decompress), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// 本地保存的密码加解密
    /// </summary>
    public static class Secure
    {
        public static string DESEncode(string s)
        {
            return CryptoHelper.GetInstance().Encrypt(s);
        }

        public static string DESDecode(string s)
        {
            return CryptoHelper.GetInstance().Decrypt(s);
        }
    }
}
