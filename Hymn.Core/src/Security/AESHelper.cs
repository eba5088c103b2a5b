using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Hymn
{
    /// <summary>
    /// The LAN transfer's AES (CBC), used by both sides: the transfer view (through Tools) and HttpServer.
    /// </summary>
    public static class AESHelper
    {
        /// <summary>
        /// The transfer key (Settings.Default.Safety_TransferKey) as an AES key of length bytes.
        /// </summary>
        public static byte[] GetAESKey(string key, int length)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(key ?? "");
            Array.Resize(ref bytes, length);
            return bytes;
        }

        public static byte[] AESEncrypt(byte[] data, byte[] key, sbyte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.EncryptCbc(data, iv.Select(b => (byte)b).ToArray());
            }
        }

        public static byte[] AESDecrypt(byte[] data, byte[] key, sbyte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.DecryptCbc(data, iv.Select(b => (byte)b).ToArray());
            }
        }
    }
}
