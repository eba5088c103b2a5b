namespace Hymn
{
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Text;

	/// <summary>
	/// This class is used to parse query parameters
	/// </summary>
	public class HttpContentParser
	{
		public IDictionary<string, string> Parameters = new Dictionary<string, string>();

		/// <summary>
		/// True if parsing was successful, false otherwise
		/// </summary>
		private bool success;

		/// <summary>
		/// Reads the stream and splits its content into key/value pairs
		/// </summary>
		/// <param name="stream">The stream holding the content</param>
		/// <param name="encoding">The encoding of the content</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Parse(Stream stream, Encoding encoding)
		{
			// Cleared first, so Success stays false unless at least one pair is added.
			this.Success = false;

			byte[] data = Misc.ToByteArray(stream);
			string raw = encoding.GetString(data);
			char c;
			string key = string.Empty;
			string value = string.Empty;
			bool copy = false;

			for (int i = 0; i < raw.Length; i++)
			{
				c = raw[i];

				switch (c)
				{
					// Every '=' only switches to value mode, so further '=' signs are dropped:
					// "a=b=c" gives key "a" and value "bc".
					case '=':
					{
						copy = true;
						break;
					}
					case '&':
					{
						copy = false;
						this.AddKeyPair(key, value);
						key = string.Empty;
						value = string.Empty;
						break;
					}
					// No URL decoding is done, so '+' and '%' escapes are kept exactly as
					// received.
					default:
					{
						if (!copy)
						{
							key += c.ToString();
						}
						else
						{
							value += c.ToString();
						}

						break;
					}
				}
			}

			// The last pair has no closing '&', so it is added here.
			this.AddKeyPair(key, value);

			if (this.Parameters.Count != 0)
			{
				this.Success = true;
			}
		}

		/// <summary>
		/// Adds a key/value pair when both parts hold text
		/// </summary>
		/// <param name="key">The parameter name</param>
		/// <param name="value">The parameter value</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddKeyPair(string key, string value)
		{
			// Pairs with an empty or blank key or value are skipped, so "a=&&b=2" yields only b.
			// Trimming happens after this check, so " a = 1 " gives "a" and "1". A key that
			// repeats goes to Add again, which rejects duplicate keys.
			if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value))
			{
				this.Parameters.Add(key.Trim(), value.Trim());
			}
		}

		/// <summary>
		/// True if parsing was successful, false otherwise
		/// </summary>
		public bool Success
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.success;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				this.success = value;
			}
		}
	}
}
