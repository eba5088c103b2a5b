/*
 * Describes one row of a SQLite query that pairs two hymn images, side a and side b, read through
 * the Column attributes. Fields marked Ignore carry match-window state that the mapper leaves out.
 */
using System.Collections.Generic;
using SQLite;

namespace Hymn.Models
{
    /// <summary>
    /// 匹配之后的查询结果.
    /// </summary>
    public class MatchResult
    {
        /// <summary>
        /// Properties ending in 1 take the a-prefixed columns and those ending in 2 take the
        /// b-prefixed ones, so a query's column aliases must match these names.
        /// </summary>
        [Column("aid")]
        public int ImageId1 { get; set; }

        [Column("ano")]
        public int No1 { get; set; }

        [Column("amt")]
        public string MultiTag1 { get; set; }

        [Column("aa")]
        public bool IsAddendum1 { get; set; }

        [Column("an")]
        public string Name1 { get; set; }

        /// <summary>
        /// Has no Column attribute, so sqlite-net maps it by the property name itself.
        /// </summary>
        public string BookName1 { get; set; }

        [Column("bid")]
        public int ImageId2 { get; set; }

        [Column("bno")]
        public int No2 { get; set; }

        [Column("bmt")]
        public string MultiTag2 { get; set; }

        [Column("ba")]
        public bool IsAddendum2 { get; set; }

        [Column("bn")]
        public string Name2 { get; set; }

        [Column("name")]
        public string BookName2 { get; set; }

        [Column("gid")]
        public int Gid { get; set; }

        public string ForegroundColor { get; set; }

        #region 同曲匹配窗口（不映射）
        [Ignore] public string Src { get; set; }
        [Ignore] public HymnSong SrcSong { get; set; }
        [Ignore] public System.Uri SrcTrack { get; set; }
        [Ignore] public string Dest { get; set; }
        [Ignore] public HymnSong DestSong { get; set; }
        [Ignore] public HymnProgram DestProgram { get; set; }
        [Ignore] public MatchStatus Status { get; set; }
        #endregion
    }

    public enum MatchStatus { Normal }

    /// <summary>
    /// The destination a song is expected to match: Songs[0].Book and .SongNumber, the song's place
    /// in its book counted from 1 (the window selects list index SongNumber - 1).
    /// </summary>
    public class HymnProgram
    {
        public List<HymnProgramSong> Songs { get; } = new List<HymnProgramSong>();
    }

    public class HymnProgramSong
    {
        /// <summary>
        /// Kept as text, so it must be parsed to a number before 1 is subtracted.
        /// </summary>
        public string SongNumber { get; set; }
        public string Book { get; set; }
    }
}
