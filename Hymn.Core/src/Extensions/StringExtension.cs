/*
 * String helpers that double single quotes for SQL text literals, replace the first regex match,
 * and replace the last literal occurrence.
 */
using System.Text.RegularExpressions;
using System.Text;

namespace Hymn.Extensions
{
	public static class StringExtension
	{
		public static string SqlParam(this string s)
		{
			return s.Replace("'", "''");
		}

		public static string ReplaceFirst(this string s, string oldValue, string newValue)
		{
			// oldValue is a regex pattern, not literal text; a null newValue inserts nothing.
			var reg = new Regex(oldValue, RegexOptions.Multiline);
			return reg.Replace(s, newValue ?? "", 1);
		}

		public static string ReplaceLast(this string s, string oldValue, string newValue)
		{
			// Matches literal text; for example "a-b-c" with "-" and "+" gives "a-b+c", and no
			// match returns the input unchanged.
			var index = s.LastIndexOf(oldValue);
			if (index < 0) return s;

			var result = new StringBuilder(s.Length - oldValue.Length + newValue.Length);
			result.Append(s.Substring(0, index));
			result.Append(newValue);
			result.Append(s.Substring(index + oldValue.Length, s.Length - index - oldValue.Length));
			return result.ToString();
		}
	}
}
