namespace Hymn
{
	using System;
	using System.IO;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// This class provides some miscelaneous functions
	/// for Hymn to use, whether directly or indirectly
	/// </summary>
	public static class Misc
	{
		/// <summary>
		/// Finds the first position of a byte sequence within a byte array
		/// </summary>
		/// <param name="searchWithin">The array to search in</param>
		/// <param name="searchFor">The sequence to look for</param>
		/// <param name="startIndex">The index to start searching at</param>
		/// <returns>The index of the sequence, or -1 if it was not found</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int IndexOf(byte[] searchWithin, byte[] searchFor, int startIndex)
		{
			// searchFor must hold at least one byte, since its first byte is read before anything
			// else. Only positions holding that first byte are tried as match starts.
			int matchStart = Array.IndexOf(searchWithin, searchFor[0], startIndex);

			if (matchStart == -1)
			{
				return -1;
			}

			int matched = 0;

			// A match that would run past the end of searchWithin is never returned; the loop ends
			// and -1 follows.
			while (matchStart + matched < searchWithin.Length)
			{
				if (searchWithin[matchStart + matched] != searchFor[matched])
				{
					// On a mismatch the next try starts one past the current start. Searching
					// {1,2} in {1,1,2}: the try at 0 fails on its second byte, the try at 1
					// succeeds and returns 1.
					matchStart = Array.IndexOf(searchWithin, searchFor[0], matchStart + 1);

					if (matchStart == -1)
					{
						return -1;
					}

					matched = 0;
				}
				else
				{
					matched++;

					if (matched == searchFor.Length)
					{
						return matchStart;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Get a byte array from a stream
		/// </summary>
		/// <param name="stream">The stream to convert to a byte array</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ToByteArray(Stream stream)
		{
			// Copies in 32768-byte chunks.
			byte[] buffer = new byte[0x8000];

			using (MemoryStream memoryStream = new MemoryStream())
			{
				int count;

				// Reads from the stream's current position until Read returns 0. The stream is
				// left open.
				while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					memoryStream.Write(buffer, 0, count);
				}

				return memoryStream.ToArray();
			}
		}
	}
}
