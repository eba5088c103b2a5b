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
            string b = "";
            byte[] bytes = Encoding.GetEncoding(encoding).GetBytes(s);
            try
            {
                b = Convert.ToBase64String(bytes);
            }
            catch (Exception e)
            {
            }
            return b;
        }


        /// <summary> 
        /// 解码
        /// </summary>
        public static string Decode(string s, string encoding = "utf-8")
        {
            string b = "";
            byte[] outputb = Convert.FromBase64String(s);
            try
            {
                b = Encoding.GetEncoding(encoding).GetString(outputb);                
            }
            catch (Exception e)
            {

            }
            return b;
        }
    }

}
