using System.IO.Compression;
using System.Text.Json.Serialization;
using SQLite;

namespace HymnApi
{
    #region Models (JSON names = the core's property names)

    public class Book
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public int BookType { get; set; }
        public int OrderIndex { get; set; }
        // Not in the book database: the newest change of the book's songs, for sync/book?version=.
        [Ignore] public int Timestamp { get; set; }
    }

    public class HymnSong
    {
        public int Id { get; set; }
        public int No { get; set; }
        [Column("n")] public string Name { get; set; }
        [Column("bookid")] public int BookId { get; set; }
        [Ignore] public string BookName { get; set; }
        [Column("mt")] public string MultiTag { get; set; }
        [Column("a")] public bool IsAddendum { get; set; }
        public int GId { get; set; }
        public int BId { get; set; }
        public int NumberOfStrokes { get; set; }
        public string FirstLetter { get; set; }
        public string Category { get; set; }
        public bool IsDeleted { get; set; }
        public int Timestamp { get; set; }
        [Column("fs")] public int FileSize { get; set; }
        [JsonIgnore] public string Lyric { get; set; }
    }

    public class TextRow
    {
        public int Id { get; set; }
        public string Content { get; set; }
    }

    public class LoginResult
    {
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string QQ { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public float Money { get; set; }
        public string QQId { get; set; }
        [JsonIgnore] public HashSet<string> Devices { get; } = new HashSet<string>();

        // What the service answers: the account without its password.
        public LoginResult Public()
        {
            var r = (LoginResult)MemberwiseClone();
            r.Password = null;
            return r;
        }
    }

    public class BookCustom
    {
        public int BookId { get; set; }
        public bool IsMarked { get; set; }
        public int CustomOrder { get; set; }
        public long Timestamp { get; set; }
        public string LoginName { get; set; }
    }

    public class FavoriteImage
    {
        public int ImageId { get; set; }
        public string ImageCode { get; set; }
        public int CollectionId { get; set; }
        public bool IsDeleted { get; set; }
        public int LocalTimestamp { get; set; }
        public int UploadTimestamp { get; set; }
        public string LoginName { get; set; }
    }

    public class ImageCollection
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string LoginName { get; set; }
    }

    public class Music
    {
        public int MusicId { get; set; }
        public int Type { get; set; }
        public string Singer { get; set; }
        public string Zan { get; set; }
        public int ImageId { get; set; }
        public string ReferredBy { get; set; }
        public string ReferredTime { get; set; }
        public int BookId { get; set; }
        public string MusicName { get; set; }
        [JsonIgnore] public HashSet<string> Likers { get; } = new HashSet<string>();
    }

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
        // todo | wait_check | done; Published = the last audited text, served by sync/lrc.
        [JsonIgnore] public string State { get; set; } = "todo";
        [JsonIgnore] public string Published { get; set; }
    }

    /// <summary>Word explanation of a song; Id is its version, the value If-Match must carry.</summary>
    public class SongWord
    {
        public int Id { get; set; }
        public string Content { get; set; }
        public string Editor { get; set; }
        public string EditorAccount { get; set; }
        public string Auditor { get; set; }
        public string AuditorAccount { get; set; }
        // 0 none, 1 to check, 2 checked
        public int State { get; set; }
        [JsonIgnore] public DateTime Time { get; set; }
    }

    public class MatchSameMusic
    {
        public int Id { get; set; }
        public int DestImageId { get; set; }
        public int SrcImageId { get; set; }
        public int SrcMusicId { get; set; }
        public string LoginName { get; set; }
    }

    #endregion

    /// <summary>All the stand-in's state, in memory; every handler runs under lock(store).</summary>
    public class Store
    {
        public string Base;
        public List<Book> Books;
        public List<HymnSong> Songs;
        public int Version;
        public byte[] DbZip;
        public List<(int Id, string Key, string Value, int Ts)> Config = new List<(int, string, string, int)>();
        /// <summary>The pages Global reads from the config (page_help, page_home, ...): plain pages served under pages/.</summary>
        public static readonly Dictionary<string, string> Pages = new Dictionary<string, string> { ["help"] = "帮助", ["home"] = "主页", ["pay"] = "支付", ["android"] = "Android", ["ios"] = "iOS", ["wp"] = "Windows Phone" };

        public List<LoginResult> Accounts = new List<LoginResult>();
        public Dictionary<string, string> Sms = new Dictionary<string, string>();
        public List<BookCustom> Customs = new List<BookCustom>();
        public List<FavoriteImage> Favs = new List<FavoriteImage>();
        public List<ImageCollection> Collections = new List<ImageCollection>();
        public List<Music> Cloud = new List<Music>();
        public List<SongList> Lists = new List<SongList>();
        public List<MatchSameMusic> Matches = new List<MatchSameMusic>();
        public Dictionary<int, Lrc> Lrcs = new Dictionary<int, Lrc>();
        public Dictionary<int, SongWord> Words = new Dictionary<int, SongWord>();
        // Files by image id (scores, covers) and by music id; who uploaded them.
        public Dictionary<int, byte[]> Images = new Dictionary<int, byte[]>();
        public Dictionary<int, byte[]> Musics = new Dictionary<int, byte[]>();
        public Dictionary<int, string> ImageOwner = new Dictionary<int, string>();
        public Dictionary<int, string> MusicOwner = new Dictionary<int, string>();

        public int NextImage, NextMusic, NextId = 1;
        int last;

        public Store()
        {
            using (var c = Open(":memory:", "HymnApi.book.sql"))
            {
                Books = c.Query<Book>("SELECT * FROM Book ORDER BY OrderIndex, Id");
                Songs = c.Query<HymnSong>("SELECT * FROM HymnSong ORDER BY Id");
            }
            foreach (var b in Books)
            {
                var songs = Songs.Where(x => x.BookId == b.Id).ToList();
                songs.ForEach(x => x.BookName = b.Name);
                b.Timestamp = songs.Count == 0 ? 0 : songs.Max(x => x.Timestamp);
                Lists.Add(new SongList { Id = b.Id, Name = b.Name, Singer = "", LoginName = "", BookId = b.Id, IsSystem = true, Tag = b.Remark, SongCount = songs.Count, CreateTime = DateTime.Now });
            }
            last = Songs.Select(x => x.Timestamp).DefaultIfEmpty().Max();
            NextImage = Songs.Select(x => x.Id).DefaultIfEmpty(1000).Max() + 1;
            NextMusic = Songs.Select(x => Math.Max(x.GId, x.BId)).DefaultIfEmpty(500).Max() + 1;

            // data.db for sync/updated_db: the shipped offline database with the stand-in's version,
            // one above the shipped one, so a fresh installation sees an update.
            string tmp = Path.Combine(Path.GetTempPath(), $"hymnapi-{Guid.NewGuid():N}.db");
            using (var c = Open(tmp, "HymnApi.data.sql"))
            {
                foreach (var t in c.Query<TextRow>("SELECT id, content FROM lrc"))
                    Lrcs[t.Id] = new Lrc { MusicId = t.Id, Content = t.Content, Published = t.Content, State = "done" };
                Version = c.ExecuteScalar<int>("SELECT VersionCode FROM Details LIMIT 1") + 1;
                c.Execute("UPDATE Details SET VersionCode = ?, GenerateTime = ?", Version, DateTime.Now.Ticks);
            }
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (var e = zip.CreateEntry("data.db").Open())
                using (var f = File.OpenRead(tmp))
                    f.CopyTo(e);
                DbZip = ms.ToArray();
            }
            File.Delete(tmp);
        }

        static SQLiteConnection Open(string path, string resource)
        {
            var c = new SQLiteConnection(path);
            using (var r = new StreamReader(typeof(Store).Assembly.GetManifestResourceStream(resource)))
            {
                // sqlite3_exec runs the whole script; Execute would stop after its first statement.
                if (SQLitePCL.raw.sqlite3_exec(c.Handle, r.ReadToEnd()) != 0)
                    throw new InvalidOperationException(resource + ": " + SQLitePCL.raw.sqlite3_errmsg(c.Handle).utf8_to_string());
            }
            return c;
        }

        public void SetBase(string url)
        {
            Base = url.TrimEnd('/');
            foreach (var key in new[] { "url_1", "url_2", "url_3", "url_4", "book_url" })
                Config.Add((Config.Count + 1, key, Base, Tick()));
            foreach (var page in Pages.Keys)
                Config.Add((Config.Count + 1, "page_" + page, Base + "/pages/" + page, Tick()));
        }

        /// <summary>Server timestamp: Unix seconds, strictly increasing.</summary>
        public int Tick()
        {
            return last = Math.Max(last + 1, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        public void Touch(HymnSong s)
        {
            s.Timestamp = Tick();
            var b = BookOf(s.BookId);
            if (b != null) b.Timestamp = s.Timestamp;
        }

        public Book BookOf(int id) => Books.FirstOrDefault(b => b.Id == id);
        public HymnSong Song(int id) => Songs.FirstOrDefault(s => s.Id == id);
        public LoginResult Account(string login) => string.IsNullOrEmpty(login) ? null : Accounts.FirstOrDefault(a => a.LoginName == login);

        // Display name of a login: the account's name when it has one.
        public string Who(string login)
        {
            var n = Account(login)?.Name;
            return string.IsNullOrEmpty(n) ? login : n;
        }

        // Auditor / word-explanation admin: any login name containing "auditor".
        public static bool IsAuditor(string login) => login != null && login.Contains("auditor", StringComparison.OrdinalIgnoreCase);

        /// <summary>The lyric-timing record of a music id (catalogue GId/BId or a cloud upload), or null.</summary>
        public Lrc LrcOf(int musicId)
        {
            var s = Songs.FirstOrDefault(x => !x.IsDeleted && (x.GId == musicId || x.BId == musicId));
            var m = Cloud.FirstOrDefault(x => x.MusicId == musicId);
            if (s == null && m == null) return null;
            if (!Lrcs.TryGetValue(musicId, out var l)) Lrcs[musicId] = l = new Lrc { MusicId = musicId, Content = "" };
            l.ImageId = s?.Id ?? m.ImageId;
            l.Type = s != null ? 0 : 1;
            l.Singer = m?.Singer ?? "";
            l.Size = Musics.TryGetValue(musicId, out var b) ? b.Length : 0;
            return l;
        }

        public IEnumerable<int> MusicIdsOf(int bookId)
        {
            foreach (var s in Songs.Where(x => x.BookId == bookId && !x.IsDeleted))
            {
                if (s.GId > 0) yield return s.GId;
                if (s.BId > 0) yield return s.BId;
            }
            foreach (var m in Cloud.Where(x => x.BookId == bookId)) yield return m.MusicId;
        }

        public string Size(IEnumerable<int> ids, Dictionary<int, byte[]> files)
        {
            long n = ids.Where(i => i > 0 && files.ContainsKey(i)).Sum(i => (long)files[i].Length);
            return n == 0 ? "" : n < 1048576 ? $"{n / 1024.0:0.#}K" : $"{n / 1048576.0:0.##}M";
        }
    }
}
