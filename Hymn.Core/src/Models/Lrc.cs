/*
 * Holds one lyric record for a hymn, with editor, auditor, singer and size, and builds display
 * strings from the linked Song.
 */
using System;

namespace Hymn.Models
{
    /// <summary>
    /// 音桌歌詞
    /// </summary>
    public class Lrc
    {
       public int MusicId { get; set; }

        public int ImageId { get; set; }
        public string Content { get; set; }

        public string Editor { get; set; }
        public string EditorAccount { get; set; }

        public string Auditor { get; set; }

        public string AuditorAccount { get; set; }

        public int Type { get; set; }

        public string Singer { get; set; }

        public int Size { get; set; }

        public HymnSong Song { get; set; }

        /// <summary>
        /// Reads Song.No and Song.Name, so Song must be set first or this throws. Type 0 adds
        /// nothing and any other Type appends (翻唱): No 12, Name X, Type 1 gives 12.X(翻唱).
        /// </summary>
        public string DisplayName { get { string extend = Type == 0 ? "" : "(翻唱)"; return $"{Song.No}.{Song.Name}{extend}"; } }

        public string ExtendInfo { get { return $"演唱:{Singer} 大小:{Size}"; } }
    }
}
