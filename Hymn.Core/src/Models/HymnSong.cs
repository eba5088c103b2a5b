/*
 * Describes one hymn as a row of the book database, where the SQLite column attributes map short
 * column names, and derives from it the names, paths and server URLs the views use. Local paths
 * for the score image and the two music files are built from the book name, number, tag and name.
 * When no music path is stored, the music path can instead be looked up by music id. A positive Id
 * marks a song as online; such songs get signed image URLs built from Id and an empty ImageCode.
 */
using Hymn.Utils;

namespace Hymn.Models
{
    public class HymnSong
    {
        public HymnSong() { }

        /// <summary>
        /// An entry holding only a text, such as the search view's not-found message.
        /// </summary>
        public HymnSong(string name)
        {
            Name = name;
        }

        public int Id { get; set; }
        public int No { get; set; }
        [SQLite.Column("n")]
        public string Name { get; set; }
        [SQLite.Column("bookid")]
        public int BookId { get; set; }
        public string BookName { get; set; }
        [SQLite.Column("mt")]
        public string MultiTag { get; set; }
        [SQLite.Column("a")]
        public bool IsAddendum { get; set; }
        [SQLite.Column("ip")]
        public string SongPath { get; set; }
        public int GId { get; set; }
        [SQLite.Column("gp")]
        public string MP3Path { get; set; }
        public int BId { get; set; }
        [SQLite.Column("bp")]
        public string MidPath { get; set; }
        public int NumberOfStrokes { get; set; }
        public string FirstLetter { get; set; }
        public string Category { get; set; }
        public bool IsDeleted { get; set; }
        public int Timestamp { get; set; }
        [SQLite.Column("fs")]
        public int FileSize { get; set; }
        public bool IsFavorite { get; set; }
        /// <summary>
        /// An Id above zero means the server knows the song. Zero or a negative Id counts as local
        /// only, which also makes ImageCode non-empty.
        /// </summary>
        public bool IsOnline { get { return Id > 0; } }
        public bool ShouldUpdate { get; set; }
        [SQLite.Ignore]
        public bool IsEmpty { get { return string.IsNullOrEmpty(Name); } }
        /// <summary>
        /// The song's page on the server: its score image.
        /// </summary>
        [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
        public string Url { get { return ImageUrl; } }

        /// <summary>
        /// Builds RootPath, then BookName, then the image folder, then a file named from an
        /// optional 增_ prefix, No, an underscore, MultiTag and Name, plus .png. Any exception, such
        /// as Path.Combine refusing a null part, yields an empty string instead.
        /// </summary>
        public string DestImagePath
        {
            get
            {
                try
                {
                    return System.IO.Path.Combine(Settings.RootPath, BookName, LanguageSettings.Default.SongImageFolder, string.Format("{0}{1}_{2}{3}.png", IsAddendum ? "增_" : "", No, MultiTag, Name));
                }
                catch { }
                return "";
            }
        }
        /// <summary>
        /// Uses the MP3 fields when isG is true and the Mid fields otherwise. A stored path wins.
        /// Only when it is empty and the id is positive is the Global path for that id tried, and
        /// it is used only if the file exists, so the result may still be null or empty.
        /// </summary>
        public string SearchMusicPath(bool isG)
        {
            string musicPath = isG ? MP3Path : MidPath;
            int musicId = isG ? GId : BId;
            if (string.IsNullOrEmpty(musicPath) && musicId > 0)
            {
                var path = Global.GetMusicPath(musicId);
                if (System.IO.File.Exists(path))
                {
                    musicPath = path;
                }
            }
            return musicPath;
        }
        public string DisplayNo { get { return string.Format("{0}{1}", IsAddendum ? "增_" : "", No); } }
        public string DisplayNo2 { get { return string.Format("{0}{1}", IsAddendum ? "补_" : "", No); } }

        /// <summary>
        /// Gives the found text when a local MP3 path is stored, the download text when only GId is
        /// positive, and an empty string otherwise, which IsMP3DescVisible reads as hidden.
        /// </summary>
        public string MP3Desc
        {
            get
            {
                string desc = "";
                if (!string.IsNullOrEmpty(MP3Path))
                {
                    desc = LanguageSettings.Default.SongMusicFound;
                }
                else if (HasMP3)
                {
                    desc = LanguageSettings.Default.SongMusicToDownload;
                }
                return desc;
            }
        }
        public bool HasMP3 { get { return GId > 0; } }
        public bool IsMP3DescVisible { get { return !string.IsNullOrEmpty(MP3Desc); } }
        /// <summary>
        /// Same three cases as MP3Desc, driven by MidPath and BId.
        /// </summary>
        public string MidDesc
        {
            get
            {
                string desc = "";
                if (!string.IsNullOrEmpty(MidPath))
                {
                    desc = LanguageSettings.Default.SongMidjFound;
                }
                else if (HasMid)
                {
                    desc = LanguageSettings.Default.SongMidjToDownload;
                }
                return desc;
            }
        }
        public bool HasMid { get { return BId > 0; } }
        public bool IsMidDescVisible { get { return !string.IsNullOrEmpty(MidDesc); } }
        /// <summary>
        /// Stand-in: nothing the program holds marks a song as registered under 人称唱歌 (the match
        /// window's warning), so no song is.
        /// </summary>
        public bool IsPersons { get { return false; } }
        public string ImageCode
        {
            get
            {
                if (IsOnline)
                    return "";
                // Example: BookName A, addendum, No 12, MultiTag b and Name X give A_增_12_bX.
                return string.Format("{0}_{1}{2}_{3}{4}", BookName, IsAddendum ? "增_" : "", No, MultiTag, Name);
            }
        }
        public string ImageUrl
        {
            get
            {
                // Every read takes a new timestamp, so two reads can give different URLs, and each
                // read is logged. The sign is characters 12 to 15 of the MD5 string of the
                // timestamp followed by Id; for example, timestamp 100 and Id 7 hash the text
                // 1007.
                long timestamp = DateUtils.GetMyTimestamp();
                string sign = MD5.GetMd5String(string.Format("{0}{1}", timestamp, Id)).Substring(12, 4);
                string url = string.Format("{0}/music/{1}/{2}-{3}.png", Hosts.Default.DownloadHost, Id, timestamp, sign);

                LogUtils.Debug("Image Url: " + url);
                return url;
            }
        }
        public string UploadImageUrl
        {
            get
            {
                // Same signing as ImageUrl, only on the upload host.
                long timestamp = DateUtils.GetMyTimestamp();
                string sign = MD5.GetMd5String(string.Format("{0}{1}", timestamp, Id)).Substring(12, 4);
                string url = string.Format("{0}/music/{1}/{2}-{3}.png", Hosts.Default.UploadHost, Id, timestamp, sign);

                LogUtils.Debug("Upload Image Url: " + url);
                return url;
            }
        }

        /// <summary>
        /// The song's music (the MP3 of GId), as the lyric maker names it.
        /// </summary>
        public Music Music { get { return new Music { MusicId = GId, ImageId = Id, BookId = BookId, MusicName = Name }; } }
        /// <summary>
        /// The book database's song of that image id, or null.
        /// </summary>
        public static HymnSong TryParse(int imageId) { return Book.GetSongById(imageId); }

        public string State { get { return IsDeleted ? LanguageSettings.Default.StateDeleted : ""; } }
        public string FullName { get {
                // Unlike DisplayNo and DestImagePath, the addendum prefix here is 补_. Example: No
                // 5, empty MultiTag and Name Y, not an addendum, give 5_Y.
                string prefix = IsAddendum ? "补_" : "";
                return string.Format("{0}{1}_{2}{3}", prefix, No, MultiTag, Name);
            } }
    }
}
