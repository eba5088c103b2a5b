using SQLite;

namespace Hymn.Models
{
    /// <summary>
    /// 匹配之后的查询结果.
    /// </summary>
    public class MatchResult
    {
        /// <summary>
        /// Columns prefixed "a" map the first hymnbook's hymn and those prefixed "b" the second, so
        /// a query must alias its columns with exactly these names.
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
        /// Without a Column attribute this maps to a column named BookName1.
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

        /// <summary>
        /// Not mapped to a named column; presumably set after loading for display.
        /// </summary>
        public string ForegroundColor { get; set; }

    }
}
