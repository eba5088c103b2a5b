/*
 * Encrypts and decrypts strings with DES and converts strings to and from Base64. Encrypt and
 * Decrypt share one pattern: rebuild the 8-byte key from keySeed, pair it with the fixed iv, push
 * the bytes through a CryptoStream into memory, and move between UTF-8 text and Base64 text. The
 * Base64 helpers feed the bytes through ToBase64Transform or FromBase64Transform in small groups.
 * Instances are reached through GetInstance, which creates a single shared object on first use and
 * returns it afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Hymn.Security
{
    internal class CryptoHelper
    {
        /// <summary>
        /// DES needs an 8-byte IV. Encrypt and Decrypt must use the same value, or decryption fails
        /// or yields different text.
        /// </summary>
        private byte[] iv = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        private static CryptoHelper instance = null;
        /// <summary>
        /// Source bytes for BuildKey. Changing any of them changes the key, so text encrypted
        /// earlier can no longer be decrypted.
        /// </summary>
        private byte[] keySeed = { 0x48, 0x79, 0x6D, 0x6E };

        public static CryptoHelper GetInstance()
        {
            if (instance == null)
            {
                instance = new CryptoHelper();
            }

            return instance;
        }

        /// <summary>
        /// Builds the 8-byte DES key by picking seed bytes by index and adding fixed offsets to
        /// some of them. The byte casts wrap any result outside 0 to 255. Each call returns the
        /// same bytes.
        /// </summary>
        private byte[] BuildKey()
        {
            return new byte[]
            {
                this.keySeed[0],
                this.keySeed[2],
                this.keySeed[3],
                this.keySeed[3],
                (byte)(this.keySeed[0] + 0x7),
                (byte)(this.keySeed[3] - 11),
                (byte)(this.keySeed[3] - 10),
                (byte)(this.keySeed[0] - 0x5)
            };
        }

        /// <summary>
        /// Returns "" for null or empty input and null when any step throws, so callers must handle
        /// both. The default PKCS7 padding rounds the ciphertext up to whole 8-byte blocks, so 5
        /// UTF-8 bytes become 8 cipher bytes and 12 Base64 characters, while 8 bytes become 16.
        /// </summary>
        public String Encrypt(String s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            byte[] key = null;
            try
            {
                key = BuildKey();
                var des = new DESCryptoServiceProvider();
                var bt = Encoding.UTF8.GetBytes(s);

                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateEncryptor(key, this.iv), CryptoStreamMode.Write);
                cs.Write(bt, 0, bt.Length);
                // Writes the final padded block. Without this call the last partial block would be
                // missing from ms.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                
                return null;
            }
        }

        /// <summary>
        /// Reverses Encrypt with the same key and IV. It returns "" for null or empty input and
        /// null for text that is not valid Base64 or whose padding does not check out.
        /// </summary>
        public String Decrypt(String s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            byte[] key = null;
            try
            {
                key = BuildKey();
                var ms = new MemoryStream();

                var data = Convert.FromBase64String(s);
                var des = new DESCryptoServiceProvider();
                var cs = new CryptoStream(ms, des.CreateDecryptor(key, this.iv), CryptoStreamMode.Write);
                cs.Write(data, 0, data.Length);
                cs.FlushFinalBlock();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                
                return null;
            }
        }
        private byte[] ToBase64Bytes(byte[] inArray)
        {
            if (inArray == null || inArray.Length == 0)
            {
                throw new ArgumentException("The byte array is null or empty");
            }
            ToBase64Transform toBase64Transform = new ToBase64Transform();
            MemoryStream memoryStream = new MemoryStream();
            int offset;
            // The loop stops while 1 to 3 bytes remain, so the last group always goes through the
            // call after it. For 7 bytes the loop encodes offsets 0 and 3, and the single byte at
            // offset 6 becomes a padded 4-character block, 12 characters in all.
            for (offset = 0; offset + 3 < inArray.Length; offset += 3)
            {
                byte[] block = toBase64Transform.TransformFinalBlock(inArray, offset, 3);
                memoryStream.Write(block, 0, block.Length);
            }
            byte[] lastBlock = toBase64Transform.TransformFinalBlock(inArray, offset, inArray.Length - offset);
            memoryStream.Write(lastBlock, 0, lastBlock.Length);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Null input throws from GetBytes, and empty input throws ArgumentException from
        /// ToBase64Bytes. The output is plain ASCII, so reading it as UTF-8 keeps it unchanged.
        /// </summary>
        public String ToBase64(String s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            return Encoding.UTF8.GetString(ToBase64Bytes(bytes));
        }

        private byte[] FromBase64Bytes(byte[] inArray)
        {
            if (inArray == null || inArray.Length == 0)
            {
                throw new ArgumentException("The byte array is null or empty");
            }
            FromBase64Transform fromBase64Transform = new FromBase64Transform();
            MemoryStream memoryStream = new MemoryStream();
            int offset;
            // Works through 4-character groups the same way. For "QUJD" the loop does not run and
            // the whole group is decoded by the final call into 3 bytes.
            for (offset = 0; offset + 4 < inArray.Length; offset += 4)
            {
                byte[] block = fromBase64Transform.TransformFinalBlock(inArray, offset, 4);
                memoryStream.Write(block, 0, block.Length);
            }
            byte[] lastBlock = fromBase64Transform.TransformFinalBlock(inArray, offset, inArray.Length - offset);
            memoryStream.Write(lastBlock, 0, lastBlock.Length);
            return memoryStream.ToArray();
        }

        public String FromBase64(String s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            return Encoding.UTF8.GetString(FromBase64Bytes(bytes));
        }
    }
}
