namespace Hymn.Models
{
    /// <summary>
    /// 影像核心
    /// </summary>
    public class ImageCore
    {
        /// <summary>
        /// 圖片編號
        /// </summary>
        public int ImageId { get; set; }

        /// <summary>
        /// 圖片名稱英文或代號
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 僅數字的詩歌編號
        /// </summary>
        public int NO { get; set; }

        /// <summary>
        /// 多個不連續號碼字串 例如1,2,4,6-10 就限反序添加的詩歌補充
        /// </summary>
        public string MultiTag { get; set; }

        /// <summary>
        /// 是否補充詩歌
        /// </summary>
        public bool IsAddendum { get; set; }
        /// <summary>
        /// 詩集id
        /// </summary>
        public int GId { get; set; }
        /// <summary>
        /// 本集中詩歌所歸屬的書籍id
        /// </summary>
        public int BId { get; set; }

        /// <summary>
        /// 詩集名稱
        /// </summary>
        public string BookName { get; set; }
    }
}
