/*
 * Works out one letter-like string per Chinese character by turning the character's two-byte code
 * into a number and mapping that number to a string. The encoding used comes from
 * HiddenStrings.Get(10902). Each byte has 160 subtracted to give an area and a position, combined
 * as area * 100 + position. ConvertCode maps that number either through contiguous ranges or,
 * above them, by indexing a letter table. ConvertGBKCode handles only the first character and
 * falls back on failure, while ConvertText converts every character and copies non-matching ones
 * through unchanged.
 */
namespace Hymn.Text {
    using System;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Text;


    internal class PinyinHelper{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsChineseWord(string s)
        {
            // The regex is built on every call from a pattern held in HiddenStrings. IsMatch is
            // true when the pattern matches anywhere in s, so callers pass single characters.
            Regex reg = new Regex(HiddenStrings.Get(11634));
            return reg.IsMatch(s);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertGBKCode(string s)
        {
            // Two substrings are removed and the rest trimmed before the first character is taken;
            // if nothing is left, Substring throws here, outside the try.
            string x = s.Replace(HiddenStrings.Get(11648), "").Replace(HiddenStrings.Get(11654), "").Trim().Substring(0, 1);
            if (!IsChineseWord(x))
                return x;
            // This one character skips the byte arithmetic and gets the same string that
            // ConvertCode returns for codes 4390 to 4557.
            if (x.Equals(HiddenStrings.Get(11660)))
                return HiddenStrings.Get(11666);
            try
            {
                // Worked example: bytes 0xB0, 0xA1 give 176 - 160 = 16 and 161 - 160 = 1, so the
                // code is 16 * 100 + 1 = 1601. The hex round trip leaves a non-negative difference
                // unchanged.
                byte[] bytes = Encoding.GetEncoding(HiddenStrings.Get(10902)).GetBytes(x);
                var area = Convert.ToString(bytes[0] - 160, 16);
                var position = Convert.ToString(bytes[1] - 160, 16); //计算GB2312编码
                x = ConvertCode((Convert.ToUInt16(area, 16) * 100 + Convert.ToUInt16(position, 16)));
            }
            catch
            {
                // Any exception in the try block gives the same fallback string that ConvertCode
                // returns for out-of-range codes. This includes a one-byte result that makes
                // bytes[1] throw.
                x = HiddenStrings.Get(11672);
            }
            return x;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ConvertText(string s)
        {
            // Unlike ConvertGBKCode, this has no try, so an encoding or conversion failure on any
            // character propagates to the caller.
            string result = string.Empty;
            Encoding gb2312 = Encoding.GetEncoding(HiddenStrings.Get(10902));
            int i;
            for (i = 0; i < s.Length; i++)
            {
                if(!IsChineseWord(s.Substring(i, 1)))
                {
                    result += s.Substring(i, 1);
                    continue;
                }
                byte[] bytes = gb2312.GetBytes(s.Substring(i, 1));
                var area = Convert.ToString(bytes[0] - 160, 16);
                var position = Convert.ToString(bytes[1] - 160, 16);

                // This uses the same area * 100 + position formula as ConvertGBKCode, so a
                // character with bytes 0xB0, 0xA1 gives 1601 here too.
                int code = Convert.ToUInt16(area, 16) * 100 + Convert.ToUInt16(position, 16);
                result += ConvertCode(code);
            }
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertCode(int s)
        {
            // The ranges are half-open and follow one another without gaps from 1601 up to 5590;
            // the first range they contain decides the result.
            if (s >= 1601 && s < 1637)
                return HiddenStrings.Get(11678);
            if (s >= 1637 && s < 1833)
                return HiddenStrings.Get(11684);
            if (s >= 1833 && s < 2078)
                return HiddenStrings.Get(11690);

            if (s >= 2078 && s < 2274)
                return HiddenStrings.Get(11696);
            if (s >= 2274 && s < 2302)
                return HiddenStrings.Get(11702);
            if (s >= 2302 && s < 2433)
                return HiddenStrings.Get(11708);

            if (s >= 2433 && s < 2594)
                return HiddenStrings.Get(11714);
            if (s >= 2594 && s < 2787)
                return HiddenStrings.Get(11720);
            if (s >= 2787 && s < 3106)
                return HiddenStrings.Get(11726);
            if (s >= 3106 && s < 3212)
                return HiddenStrings.Get(11732);
            if (s >= 3212 && s < 3472)
                return HiddenStrings.Get(11738);
            if (s >= 3472 && s < 3635)
                return HiddenStrings.Get(11744);
            if (s >= 3635 && s < 3722)
                return HiddenStrings.Get(11750);
            if (s >= 3722 && s < 3730)
                return HiddenStrings.Get(11756);
            if (s >= 3730 && s < 3858)
                return HiddenStrings.Get(11762);
            if (s >= 3858 && s < 4027)
                return HiddenStrings.Get(11768);
            if (s >= 4027 && s < 4086)
                return HiddenStrings.Get(11774);
            if (s >= 4086 && s < 4390)
                return HiddenStrings.Get(11780);

            if (s >= 4390 && s < 4558)
                return HiddenStrings.Get(11666);
            if (s >= 4558 && s < 4684)
                return HiddenStrings.Get(11786);
            if (s >= 4684 && s < 4925)
                return HiddenStrings.Get(11792);
            if (s >= 4925 && s < 5249)
                return HiddenStrings.Get(11798);
            if (s >= 5249 && s < 5590)
                return HiddenStrings.Get(11804);

            // Codes 5590 to 5600 match no range and are not in the table either, so they get this
            // fallback, as do codes above 8794.
            if (s < 5601 || s > 8794)
                return HiddenStrings.Get(11672);

            string letters = HiddenStrings.Get(11810);
            string digits = s.ToString();
            // The first two digits give a row counted from 56, and the last two give a position;
            // 94 entries are counted per row. Examples: 5601 gives (56 - 56) * 94 + 1 = 1, and
            // 8794 gives 31 * 94 + 94 = 3008.
            int index = (Convert.ToInt16(digits.Substring(0, 2)) - 56) * 94 + Convert.ToInt16(digits.Substring(digits.Length - 2, 2));
            // Index is 1-based, so 1 takes the first character of the table; the result is
            // uppercased.
            return letters.Substring(index - 1, 1).ToUpper();
        }
    }
}
