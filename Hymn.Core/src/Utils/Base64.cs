/*
 * Converts strings to and from Base64, encoding the text with a named character encoding that
 * defaults to UTF-8.
 */
using System;
using System.Text;

namespace Hymn.Utils
{
    /// <summary>
    /// Base64编码
    /// </summary>
    public class Base64
    {
        /// <summary>
        /// 编码
        /// </summary>
        public static string Encode(string s, string encoding = "utf-8")
        {
            string result = "";
            // An unknown encoding name throws here, outside the try. Only the conversion itself is
            // guarded.
            byte[] bytes = Encoding.GetEncoding(encoding).GetBytes(s);
            try
            {
                result = Convert.ToBase64String(bytes);
            }
            catch (Exception e)
            {
            }
            return result;
        }


        /// <summary> 
        /// 解码
        /// </summary>
        public static string Decode(string s, string encoding = "utf-8")
        {
            string result = "";
            // Invalid Base64 throws here to the caller. Only the text decoding step below falls
            // back to "".
            byte[] bytes = Convert.FromBase64String(s);
            try
            {
                result = Encoding.GetEncoding(encoding).GetString(bytes);                
            }
            catch (Exception e)
            {

            }
            return result;
        }
    }

}
