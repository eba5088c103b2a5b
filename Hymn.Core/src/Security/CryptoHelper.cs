using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Hymn.Security
{
    internal class CryptoHelper
    {
        private byte[] iv = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        private static CryptoHelper instance = null;
        private byte[] keySeed = { 0x48, 0x79, 0x6D, 0x6E };

        public static CryptoHelper GetInstance()
        {
            if (instance == null)
            {
                instance = new CryptoHelper();
            }

            return instance;
        }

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
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                
                return null;
            }
        }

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
            int num;
            for (num = 0; num + 3 < inArray.Length; num += 3)
            {
                byte[] array = toBase64Transform.TransformFinalBlock(inArray, num, 3);
                memoryStream.Write(array, 0, array.Length);
            }
            byte[] array2 = toBase64Transform.TransformFinalBlock(inArray, num, inArray.Length - num);
            memoryStream.Write(array2, 0, array2.Length);
            return memoryStream.ToArray();
        }

        public String ToBase64(String s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            byte[] array = ToBase64Bytes(bytes);
            return Encoding.UTF8.GetString(array);
        }

        private byte[] FromBase64Bytes(byte[] inArray)
        {
            if (inArray == null || inArray.Length == 0)
            {
                throw new ArgumentException("The byte array is null or empty");
            }
            FromBase64Transform fromBase64Transform = new FromBase64Transform();
            MemoryStream memoryStream = new MemoryStream();
            int num;
            for (num = 0; num + 4 < inArray.Length; num += 4)
            {
                byte[] array = fromBase64Transform.TransformFinalBlock(inArray, num, 4);
                memoryStream.Write(array, 0, array.Length);
            }
            byte[] array2 = fromBase64Transform.TransformFinalBlock(inArray, num, inArray.Length - num);
            memoryStream.Write(array2, 0, array2.Length);
            return memoryStream.ToArray();
        }

        public String FromBase64(String s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            byte[] array = FromBase64Bytes(bytes);
            return Encoding.UTF8.GetString(array);
        }
    }
}
