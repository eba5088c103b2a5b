/*
 * A music record with image, book and referrer fields, and two read-only flags derived from Type
 * and Singer.
 */
namespace Hymn.Models
{
    public class Music
    {
        public int MusicId { get; set; }
        public int Type { get; set; } //1 ban
        public string Singer { get; set; }
        public string Zan { get; set; }
        public int ImageId { get; set; }
        public string ReferredBy { get; set; }
        public string ReferredTime { get; set; }
        public int BookId { get; set; }
        public string MusicName { get; set; }

        /// <summary>
        /// 上传文件的扩展名：歌曲和伴奏都是 MP3
        /// </summary>
        public static string Suffix(int type)
        {
            return "mp3";
        }

        public bool IsBanVisible
        {
            get
            {
                // Only a Type of exactly 1 yields true, so the default 0 gives false.
                return Type == 1;
            }
        }

        public bool IsSignerVisible
        {
            get
            {
                // Null and empty names give false, while whitespace-only names still count as
                // present.
                return !string.IsNullOrEmpty(Singer);
            }
        }
    }
}
