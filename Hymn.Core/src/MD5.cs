using System;
using System.Security.Cryptography;
using System.Text;

namespace Hymn
{
    /// <summary>
    /// MD5 under the program's own name: a working hash algorithm, so MD5.Create() and ComputeHash
    /// still work where this name hides the framework's, plus the hex text used in signatures.
    /// </summary>
    public class MD5 : HashAlgorithm
    {
        private readonly IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);

        public MD5()
        {
            HashSizeValue = 128;
        }

        public static new MD5 Create()
        {
            return new MD5();
        }

        /// <summary>
        /// Lower-case, zero-padded hex of the MD5 of the UTF-8 text (32 characters).
        /// </summary>
        public static string GetMd5String(string s)
        {
            using (var md5 = Create())
            {
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).ToLower();
            }
        }

        public override void Initialize()
        {
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            hash.AppendData(array, ibStart, cbSize);
        }

        protected override byte[] HashFinal()
        {
            return hash.GetHashAndReset();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) hash.Dispose();
            base.Dispose(disposing);
        }
    }
}
