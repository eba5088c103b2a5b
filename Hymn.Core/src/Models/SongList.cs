/*
 * Plain record for a song list with a login name, a book id, system and private flags, a tag,
 * song, hit and love counts, and a creation time.
 */
using System;

namespace Hymn.Models
{
	public class SongList
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public string Singer { get; set; }

		public int ImageId { get; set; }

		public string LoginName { get; set; }

		public int BookId { get; set; }

		public bool IsSystem { get; set; }

		public bool IsPrivate { get; set; }

		public string Tag { get; set; }

		public int SongCount { get; set; }

		public int HitCount { get; set; }

		public int LoveCount { get; set; }

		public DateTime CreateTime { get; set; }
	}
}
