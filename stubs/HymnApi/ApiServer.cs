// Stand-in for the program's web service (the core's ServiceHost, catalogue, upload and download hosts),
// so the core's remote calls run against 127.0.0.1. State lives in memory only; the catalogue and the
// offline database are the program's own Hymn.Core/Data/book.sql and data.sql, loaded at start.
// Answers: JSON {Code, Msg, Result}, Msg "" on success, a message and no Result on failure (HTTP 200);
// raw downloads answer bytes or 404. AppId/TimeStamp/Token headers and URL signatures are ignored.
// Decisions: auditors (roles, User/GetAdmin, User/AddCheck) are login names containing "auditor";
// sync/lrc takes the music id as query `musicId` or header `MusicId`; sync/version_check answers
// {VersionCode, HasUpdate}; a word explanation's version is SongWord.Id (If-Match: "<Id>");
// the SMS code is the one the client sends, and the user types it whole or its last 5 digits;
// a password reset sets the password to those 5 digits; the remote config's page_* keys point at plain
// pages under pages/.
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HymnApi
{
    public static class ApiServer
    {
        static readonly JsonSerializerOptions Out = new JsonSerializerOptions { PropertyNamingPolicy = null };
        static readonly JsonSerializerOptions In = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        const string NoLogin = "请先登录";

        /// <summary>Builds, maps and starts the service on url (e.g. "http://127.0.0.1:0"); returns the started app.</summary>
        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = typeof(ApiServer).Assembly.GetName().Name, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var s = new Store();
            // Tests read and add to the stand-in's state through app.Services.
            builder.Services.AddSingleton(s);
            var app = builder.Build();
            Map(app, s);
            UpdateServer.Map(app, s);
            app.Start();
            // The actual address (a port 0 is bound by now) goes into the config and the host list.
            s.SetBase(app.Urls.First());
            return app;
        }

        #region helpers

        static IResult Ok(object result = null) => Results.Json(new { Code = "0", Msg = "", Result = result }, Out);
        static IResult Fail(string msg) => Results.Json(new { Code = "1", Msg = msg, Result = (object)null }, Out);
        static IResult Raw(Dictionary<int, byte[]> files, int id, string type) => files.TryGetValue(id, out var b) ? Results.Bytes(b, type) : Results.NotFound();
        static string H(HttpRequest r, string name) => r.Headers[name].ToString();
        static int HInt(HttpRequest r, string name) => int.TryParse(H(r, name), out var i) ? i : 0;
        static async Task<T> Body<T>(HttpRequest r) => await JsonSerializer.DeserializeAsync<T>(r.Body, In);

        static async Task<byte[]> FileOf(HttpRequest r)
        {
            var f = (await r.ReadFormAsync()).Files.FirstOrDefault();
            if (f == null) return null;
            using (var ms = new MemoryStream())
            {
                await f.CopyToAsync(ms);
                return ms.ToArray();
            }
        }

        static object Core(HymnSong x) => new { ImageId = x.Id, x.Name, NO = x.No, x.MultiTag, x.IsAddendum, x.GId, x.BId, x.BookName };

        #endregion

        static void Map(WebApplication app, Store s)
        {
            #region config, hosts, ping

            app.MapGet("/Config/GetAppConfig/{appId:int}", (int appId, int? timestamp) => { lock (s)
                return Ok(s.Config.Where(c => c.Ts > (timestamp ?? 0)).Select(c => new { c.Id, AppId = appId, c.Key, c.Value, UpdateTime = DateTimeOffset.FromUnixTimeSeconds(c.Ts).LocalDateTime, Timestamp = c.Ts }).ToList()); });
            app.MapGet("api/hosts", () => { lock (s)
                return Ok(new { DefaultGroup = 1, GroupNames = "默认AA本机", UploadHost = s.Base, DownloadHosts = new[] {
                    new { Url = s.Base, Group = 1, GroupName = "本机", Type = 1 }, new { Url = s.Base, Group = 1, GroupName = "本机", Type = 2 } } }); });
            app.MapGet("api/ping", () => Ok("pong"));
            app.MapGet("pages/{name}", (string name) => Store.Pages.TryGetValue(name, out var title)
                ? Results.Content($"<html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h3>诗歌本 · {title}</h3></body></html>", "text/html; charset=utf-8") : Results.NotFound());

            #endregion

            #region accounts

            app.MapGet("api/user/login", (HttpRequest r) => { lock (s) {
                string name = H(r, "LoginName"), phone = H(r, "PhoneNumber");
                var a = name != "" ? s.Account(name) : phone != "" ? s.Accounts.FirstOrDefault(x => x.PhoneNumber == phone) : null;
                if (a == null) return Fail("账号不存在");
                return a.Password != H(r, "Password") ? Fail("密码错误") : Ok(a.Public()); } });
            app.MapPost("api/user/info", async (HttpRequest r) => { var d = await Body<LoginResult>(r); lock (s) {
                if (d.Id == 0)
                {
                    if (string.IsNullOrEmpty(d.LoginName)) return Fail("登录名不能为空");
                    if (s.Account(d.LoginName) != null) return Fail("该账号已存在");
                    var n = new LoginResult { Id = s.Accounts.Count + 1, LoginName = d.LoginName, Password = d.Password, Name = d.Name, QQ = d.QQ, Email = d.Email, PhoneNumber = "" };
                    s.Accounts.Add(n);
                    return Ok(n.Public());
                }
                var a = s.Accounts.FirstOrDefault(x => x.Id == d.Id);
                if (a == null) return Fail("账号不存在");
                a.Name = d.Name; a.QQ = d.QQ; a.Email = d.Email;
                return Ok(a.Public()); } });
            app.MapPost("api/user/password", (HttpRequest r) => { lock (s) {
                var a = s.Account(H(r, "LoginName"));
                if (a == null) return Fail("账号不存在");
                if (a.Password != H(r, "Password")) return Fail("原密码错误");
                a.Password = H(r, "NewPassword");
                return Ok(); } });
            app.MapPost("api/user/password/reset", (HttpRequest r) => { lock (s) {
                string phone = H(r, "PhoneNumber");
                var a = s.Accounts.FirstOrDefault(x => phone != "" && x.PhoneNumber == phone);
                if (a == null) return Fail("该手机号码未绑定账号");
                if (!s.Sms.TryGetValue(phone, out var code)) return Fail("请先获取验证码");
                a.Password = code.Substring(Math.Max(0, code.Length - 5));
                return Ok(); } });
            app.MapGet("api/user/phone", (HttpRequest r) => { lock (s) { string p = H(r, "PhoneNumber"); return Ok(p != "" && s.Accounts.Any(x => x.PhoneNumber == p)); } });
            app.MapPost("api/user/phone/binding", (HttpRequest r) => { lock (s) {
                var a = s.Account(H(r, "LoginName"));
                string phone = H(r, "PhoneNumber");
                if (a == null) return Fail("账号不存在");
                if (phone == "") return Fail("手机号码不能为空");
                if (s.Accounts.Any(x => x != a && x.PhoneNumber == phone)) return Fail("该手机号码已被绑定");
                a.PhoneNumber = phone;
                return Ok(); } });
            app.MapPost("api/user/phone/unbinding", (HttpRequest r) => { lock (s) {
                var a = s.Account(H(r, "LoginName"));
                if (a == null) return Fail("账号不存在");
                if (string.IsNullOrEmpty(a.PhoneNumber) || a.PhoneNumber != H(r, "PhoneNumber")) return Fail("手机号码不匹配");
                a.PhoneNumber = "";
                return Ok(); } });
            app.MapGet("api/user/smscode", (HttpRequest r) => { lock (s) {
                string phone = H(r, "PhoneNumber"), code = H(r, "SmsCode");
                if (phone == "" || code == "") return Fail("手机号码不能为空");
                s.Sms[phone] = code;
                return Ok(); } });
            app.MapGet("api/user/smscode/verify", (HttpRequest r) => { lock (s) {
                string typed = H(r, "VerificationCode");
                return s.Sms.TryGetValue(H(r, "PhoneNumber"), out var code) && typed != "" && (typed == code || typed.Length == 5 && code.EndsWith(typed)) ? Ok() : Fail("验证码错误"); } });
            app.MapPost("api/user/device", (HttpRequest r) => { lock (s) {
                var a = s.Account(H(r, "LoginName"));
                if (a == null) return Fail("账号不存在");
                a.Devices.Add(H(r, "MachineSN"));
                return Ok(); } });

            #endregion

            #region per login name: book settings, favourite images, collections

            app.MapPost("api/book/custom", async (HttpRequest r) => { var d = await Body<BookCustom>(r); lock (s) {
                if (string.IsNullOrEmpty(d.LoginName)) return Fail(NoLogin);
                var c = s.Customs.FirstOrDefault(x => x.LoginName == d.LoginName && x.BookId == d.BookId);
                if (c == null) s.Customs.Add(c = new BookCustom { LoginName = d.LoginName, BookId = d.BookId });
                c.IsMarked = d.IsMarked; c.CustomOrder = d.CustomOrder; c.Timestamp = s.Tick();
                return Ok(c); } });
            app.MapGet("api/book/custom/{ts:long}", (long ts, HttpRequest r) => { lock (s) {
                string user = H(r, "X-Valronex-Username");
                return Ok(s.Customs.Where(x => x.LoginName == user && x.Timestamp > ts).OrderBy(x => x.Timestamp).ToList()); } });
            app.MapGet("api/image/collection/{ts:long}", (long ts, HttpRequest r) => { lock (s) {
                string user = H(r, "X-Valronex-Username");
                return Ok(s.Favs.Where(x => x.LoginName == user && x.UploadTimestamp > ts).OrderBy(x => x.UploadTimestamp).ToList()); } });
            Func<FavoriteImage, FavoriteImage> findFav = d => s.Favs.FirstOrDefault(x => x.LoginName == d.LoginName && (d.ImageId != 0 ? x.ImageId == d.ImageId : x.ImageId == 0 && x.ImageCode == d.ImageCode));
            app.MapPost("api/image/add", async (HttpRequest r) => { var d = await Body<FavoriteImage>(r); lock (s) {
                if (string.IsNullOrEmpty(d.LoginName)) return Fail(NoLogin);
                var f = findFav(d);
                if (f == null) s.Favs.Add(f = new FavoriteImage { LoginName = d.LoginName, ImageId = d.ImageId, ImageCode = d.ImageCode ?? "" });
                f.CollectionId = d.CollectionId; f.LocalTimestamp = d.LocalTimestamp; f.IsDeleted = false; f.UploadTimestamp = s.Tick();
                return Ok(f); } });
            app.MapPost("api/image/delete", async (HttpRequest r) => { var d = await Body<FavoriteImage>(r); lock (s) {
                var f = findFav(d);
                if (f == null) return Fail("收藏不存在");
                f.IsDeleted = true; f.LocalTimestamp = d.LocalTimestamp; f.UploadTimestamp = s.Tick();
                return Ok(f); } });
            app.MapGet("api/listicde", (HttpRequest r) => { lock (s) { string user = H(r, "LoginName"); return Ok(s.Collections.Where(x => x.LoginName == user).ToList()); } });
            app.MapPost("api/updateicd", async (HttpRequest r) => { var d = await Body<ImageCollection>(r); lock (s) {
                if (string.IsNullOrEmpty(d.LoginName)) return Fail(NoLogin);
                var c = d.Id == 0 ? new ImageCollection { Id = s.NextId++, LoginName = d.LoginName } : s.Collections.FirstOrDefault(x => x.Id == d.Id && x.LoginName == d.LoginName);
                if (c == null) return Fail("收藏夹不存在");
                if (d.Id == 0) s.Collections.Add(c);
                c.Name = d.Name; c.Remark = d.Remark;
                return Ok(c); } });
            app.MapPost("api/delicd", (HttpRequest r) => { lock (s) {
                string user = H(r, "LoginName");
                int id = HInt(r, "CollectionId");
                var c = s.Collections.FirstOrDefault(x => x.Id == id && x.LoginName == user);
                if (c == null) return Fail("收藏夹不存在");
                s.Collections.Remove(c);
                // Its favourites go too, as deletions the other installations sync.
                foreach (var f in s.Favs.Where(x => x.LoginName == user && x.CollectionId == id && !x.IsDeleted))
                {
                    f.IsDeleted = true; f.LocalTimestamp = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); f.UploadTimestamp = s.Tick();
                }
                return Ok(); } });

            #endregion

            #region cloud music

            app.MapPost("api/music/upload", async (HttpRequest r) => { var bytes = await FileOf(r); lock (s) {
                string user = H(r, "X-Login-Name");
                var song = s.Song(HInt(r, "SongId"));
                if (user == "") return Fail(NoLogin);
                if (song == null || song.IsDeleted) return Fail("诗歌不存在");
                if (bytes == null || bytes.Length == 0) return Fail("文件为空");
                var m = new Music { MusicId = s.NextMusic++, Type = HInt(r, "MusicType"), Singer = "", Zan = "0", ImageId = song.Id, ReferredBy = user,
                    ReferredTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), BookId = song.BookId, MusicName = song.Name };
                s.Cloud.Add(m);
                s.Musics[m.MusicId] = bytes;
                return Ok(m); } });
            app.MapGet("api/music/song", (HttpRequest r) => { lock (s) { int id = HInt(r, "SongId"); return Ok(s.Cloud.Where(x => x.ImageId == id).ToList()); } });
            app.MapGet("api/music/recent", () => { lock (s) return Ok(s.Cloud.OrderByDescending(x => x.MusicId).Take(20).ToList()); });
            // Recommended: recordings liked at least once, newest first; hottest: most liked.
            app.MapGet("api/music/recommended", () => { lock (s) return Ok(s.Cloud.Where(x => x.Likers.Count > 0).OrderByDescending(x => x.MusicId).Take(20).ToList()); });
            app.MapGet("api/music/hottest", () => { lock (s) return Ok(s.Cloud.OrderByDescending(x => x.Likers.Count).ThenByDescending(x => x.MusicId).Take(20).ToList()); });
            app.MapGet("api/music/mine", (HttpRequest r) => { lock (s) { string user = H(r, "X-Login-Name"); return Ok(s.Cloud.Where(x => x.ReferredBy == user).ToList()); } });
            app.MapGet("api/music/zan/{id:int}", (int id, HttpRequest r) => { lock (s) {
                string user = H(r, "X-Login-Name");
                var m = s.Cloud.FirstOrDefault(x => x.MusicId == id);
                if (user == "") return Fail(NoLogin);
                if (m == null) return Fail("音乐不存在");
                if (!m.Likers.Add(user)) return Fail("已经赞过了");
                m.Zan = m.Likers.Count.ToString();
                return Ok(m.Zan); } });
            Func<HttpRequest, int, Music> mine = (r, id) => s.Cloud.FirstOrDefault(x => x.MusicId == id && x.ReferredBy == H(r, "X-Login-Name"));
            app.MapPost("api/music/delete", (HttpRequest r) => { lock (s) {
                var m = mine(r, HInt(r, "MusicId"));
                if (m == null) return Fail("音乐不存在");
                s.Cloud.Remove(m); s.Musics.Remove(m.MusicId); s.Lrcs.Remove(m.MusicId);
                return Ok(); } });
            app.MapPost("api/music/singer", async (HttpRequest r) => { var d = await Body<Music>(r); lock (s) {
                var m = mine(r, d.MusicId);
                if (m == null) return Fail("音乐不存在");
                m.Singer = d.Singer;
                return Ok(m); } });

            #endregion

            #region catalogue

            app.MapGet("sync/book", (int? version) => { lock (s) return Ok(s.Books.Where(b => b.Timestamp > (version ?? 0)).ToList()); });
            app.MapGet("sync/image_lib", (int? version) => { lock (s) return Ok(s.Songs.Where(x => x.Timestamp > (version ?? 0)).OrderBy(x => x.Timestamp).ToList()); });
            app.MapGet("sync/version_check", (HttpRequest r) => { lock (s) {
                int local = int.TryParse(H(r, "local_version"), out var v) ? v : 0;
                return Ok(new { VersionCode = s.Version, HasUpdate = local < s.Version }); } });
            app.MapGet("sync/updated_db", () => Results.Bytes(s.DbZip, "application/zip"));
            app.MapGet("sync/lrc", (int? musicId, HttpRequest r) => { lock (s) {
                int id = musicId ?? HInt(r, "MusicId");
                return s.Lrcs.TryGetValue(id, out var l) && !string.IsNullOrEmpty(l.Published) ? Ok(l.Published) : Fail("歌词不存在"); } });
            app.MapGet("download/books", () => { lock (s)
                return Ok(s.Books.Select(b => { var songs = s.Songs.Where(x => x.BookId == b.Id && !x.IsDeleted).ToList();
                    return new { BookName = b.Name, BSize = s.Size(songs.Select(x => x.BId), s.Musics), GSize = s.Size(songs.Select(x => x.GId), s.Musics), PSize = s.Size(songs.Select(x => x.Id), s.Images) }; }).ToList()); });
            // Recommended: songs with cloud recordings, newest first; hottest: songs in most users' favourites.
            app.MapGet("api/GetRecommended", () => { lock (s)
                return Ok(s.Cloud.OrderByDescending(m => m.MusicId).GroupBy(m => m.ImageId).Select(g => (m: g.First(), x: s.Song(g.Key))).Where(p => p.x != null && !p.x.IsDeleted)
                    .Select(p => new { ImageId = p.x.Id, p.x.Name, NO = p.x.No, p.x.MultiTag, p.x.IsAddendum, p.x.GId, p.x.BId, p.x.BookName, p.m.ReferredBy, p.m.ReferredTime }).ToList()); });
            app.MapGet("api/GetHottest", () => { lock (s)
                return Ok(s.Favs.Where(f => !f.IsDeleted && f.ImageId > 0).GroupBy(f => f.ImageId).OrderByDescending(g => g.Count()).ThenBy(g => g.Key)
                    .Select(g => s.Song(g.Key)).Where(x => x != null && !x.IsDeleted).Take(50).Select(Core).ToList()); });
            app.MapPost("api/favorite", async (HttpRequest r) => { var keys = await Body<List<string>>(r) ?? new List<string>(); lock (s) {
                keys = keys.Select(k => k?.Trim()).Where(k => !string.IsNullOrEmpty(k)).ToList();
                return Ok(s.Songs.Where(x => keys.Count > 0 && !x.IsDeleted && keys.All(k => (x.Name ?? "").Contains(k))).ToList()); } });
            app.MapGet("api/Image/{id:int}", (int id) => { lock (s) { var x = s.Song(id); return x == null ? Fail("诗歌不存在") : Ok(x.Lyric ?? ""); } });
            app.MapGet("api/HymnBook/Lyric/{id:int}", (int id) => { lock (s) { var x = s.Song(id); return x == null ? Fail("诗歌不存在") : Ok(new SongWord { Id = id, Content = x.Lyric }); } });

            #endregion

            #region contributors (api/CCM)

            app.MapGet("api/CCM/GetUploadBooks", (HttpRequest r) => { lock (s) return H(r, "loginname") == "" ? Fail(NoLogin) : Ok(s.Books); });
            app.MapGet("api/CCM/GetMyUploadImages", (HttpRequest r) => { lock (s) {
                string user = H(r, "loginname");
                int book = HInt(r, "bookId");
                return Ok(s.Songs.Where(x => x.BookId == book && s.ImageOwner.TryGetValue(x.Id, out var o) && o == user).ToList()); } });
            app.MapPost("api/CCM/AddImage", async (HttpRequest r) => { var bytes = await FileOf(r); lock (s) {
                var p = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(H(r, "jsonparam")))).RootElement;
                string Str(string n) => p.TryGetProperty(n, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;
                int Int(string n) => p.TryGetProperty(n, out var e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : 0;
                string user = Str("loginname");
                var book = s.BookOf(Int("bookId"));
                if (string.IsNullOrEmpty(user)) return Fail(NoLogin);
                if (book == null) return Fail("诗本不存在");
                if (bytes == null || bytes.Length == 0) return Fail("文件为空");
                int no = p.TryGetProperty("no", out _) ? Int("no") : s.Songs.Where(x => x.BookId == book.Id).Select(x => x.No).DefaultIfEmpty().Max() + 1;
                var song = new HymnSong { Id = s.NextImage++, No = no, Name = Str("name"), BookId = book.Id, BookName = book.Name, MultiTag = Str("multiTag") ?? "",
                    IsAddendum = Int("isAddendum") == 1, FirstLetter = "", Category = "", FileSize = bytes.Length };
                s.Songs.Add(song);
                s.Images[song.Id] = bytes;
                s.ImageOwner[song.Id] = user;
                s.Touch(song);
                return Ok(song); } });
            app.MapPost("api/CCM/UploadImage", async (HttpRequest r) => { var bytes = await FileOf(r); lock (s) {
                string user = H(r, "loginname");
                var song = s.Song(HInt(r, "imageId"));
                if (user == "") return Fail(NoLogin);
                if (song == null || song.IsDeleted) return Fail("诗歌不存在");
                if (bytes == null || bytes.Length == 0) return Fail("文件为空");
                s.Images[song.Id] = bytes;
                s.ImageOwner[song.Id] = user;
                song.FileSize = bytes.Length;
                s.Touch(song);
                return Ok(song); } });
            Func<HttpRequest, int, HymnSong> myImage = (r, id) => s.ImageOwner.TryGetValue(id, out var o) && o == H(r, "loginname") ? s.Song(id) : null;
            app.MapPost("api/CCM/RenameImage", async (HttpRequest r) => { var d = await Body<HymnSong>(r); lock (s) {
                var song = myImage(r, d.Id);
                if (song == null) return Fail("只能修改自己上传的诗歌");
                song.Name = d.Name;
                s.Touch(song);
                return Ok(song); } });
            app.MapPost("api/CCM/DeleteMyImage", (HttpRequest r) => { lock (s) {
                var song = myImage(r, HInt(r, "imageId"));
                if (song == null) return Fail("只能删除自己上传的诗歌");
                song.IsDeleted = true;
                s.Images.Remove(song.Id);
                s.Touch(song);
                return Ok(); } });
            // musicId = the song's Id; type 1 = accompaniment (BId), otherwise the music (GId). Answers the music id.
            app.MapPost("api/CCM/UploadMusic", async (HttpRequest r) => { var bytes = await FileOf(r); lock (s) {
                string user = H(r, "loginname");
                var song = s.Song(HInt(r, "musicId"));
                if (user == "") return Fail(NoLogin);
                if (song == null || song.IsDeleted) return Fail("诗歌不存在");
                if (bytes == null || bytes.Length == 0) return Fail("文件为空");
                bool ban = HInt(r, "type") == 1;
                int id = ban ? song.BId : song.GId;
                if (id <= 0) id = s.NextMusic++;
                if (ban) song.BId = id; else song.GId = id;
                s.Musics[id] = bytes;
                s.MusicOwner[id] = user;
                s.Touch(song);
                return Ok(id); } });
            // musicId here = the music id (GId/BId) that this login uploaded.
            app.MapPost("api/CCM/DeleteMyMusic", (HttpRequest r) => { lock (s) {
                int id = HInt(r, "musicId");
                if (!s.MusicOwner.TryGetValue(id, out var o) || o != H(r, "loginname")) return Fail("只能删除自己上传的音乐");
                s.Musics.Remove(id);
                s.MusicOwner.Remove(id);
                foreach (var song in s.Songs.Where(x => x.GId == id || x.BId == id))
                {
                    if (song.GId == id) song.GId = 0; else song.BId = 0;
                    s.Touch(song);
                }
                return Ok(); } });

            #endregion

            #region song lists and covers

            app.MapGet("SongListApi/GetAll", (HttpRequest r) => { lock (s) { string user = H(r, "Authorization"); return Ok(s.Lists.Where(x => !x.IsPrivate || x.LoginName == user).ToList()); } });
            app.MapPost("SongListApi/UploadCover/{id:int}", async (int id, HttpRequest r) => { var bytes = await FileOf(r); lock (s) {
                var l = s.Lists.FirstOrDefault(x => x.Id == id);
                if (H(r, "Authorization") == "") return Fail(NoLogin);
                if (l == null) return Fail("歌单不存在");
                if (bytes == null || bytes.Length == 0) return Fail("文件为空");
                l.ImageId = s.NextImage++;
                s.Images[l.ImageId] = bytes;
                return Ok(l.ImageId); } });

            #endregion

            #region lyric timing (LRC)

            app.MapGet("/api/lrcs/book/old/{bookId:int}", (int bookId, string state) => { lock (s)
                return Ok(s.MusicIdsOf(bookId).Distinct().Select(s.LrcOf).Where(l => l != null && l.State == (state ?? "todo")).ToList()); });
            app.MapGet("roles", (HttpRequest r) => Ok(Store.IsAuditor(H(r, "Session-Login-Name"))));
            app.MapGet("history/{musicId:int}", (int musicId) => { lock (s) { var l = s.LrcOf(musicId); return l == null ? Fail("音乐不存在") : Ok(l); } });
            // An editor's text waits for check; an auditor's text is published (done).
            app.MapPost("history/{musicId:int}", async (int musicId, HttpRequest r) => { var text = await Body<string>(r); lock (s) {
                string user = H(r, "Session-Login-Name");
                var l = s.LrcOf(musicId);
                if (user == "") return Fail(NoLogin);
                if (l == null) return Fail("音乐不存在");
                l.Content = text;
                if (Store.IsAuditor(user))
                {
                    l.Auditor = s.Who(user); l.AuditorAccount = user; l.State = "done"; l.Published = text;
                }
                else
                {
                    l.Editor = s.Who(user); l.EditorAccount = user; l.Auditor = null; l.AuditorAccount = null; l.State = "wait_check";
                }
                return Ok(); } });

            #endregion

            #region word explanations

            Func<int, List<HymnSong>> bookSongs = id => s.Songs.Where(x => x.BookId == id && !x.IsDeleted).ToList();
            Func<int, SongWord> word = id => s.Words.TryGetValue(id, out var w) ? w : null;
            app.MapGet("Organization/GetToTodoWords", () => { lock (s)
                return Ok(s.Books.Select(b => { var ws = bookSongs(b.Id).Select(x => word(x.Id)).Where(w => w != null).ToList();
                    return new { BookName = b.Name, WordsTime = ws.Select(w => w.Time).DefaultIfEmpty().Max(), Num = bookSongs(b.Id).Count, FinishedNum = ws.Count(w => w.State == 2) }; }).ToList()); });
            app.MapGet("Organization/GetTodoIdsWithOrg", (int book) => { lock (s) return Ok(bookSongs(book).Where(x => (word(x.Id)?.State ?? 0) == 0).Select(x => x.Id).ToList()); });
            app.MapGet("Organization/GetToCheckWordsWithOrg", (int book) => { lock (s) return Ok(bookSongs(book).Where(x => word(x.Id)?.State == 1).Select(x => x.Id).ToList()); });
            app.MapGet("User/GetAdmin", (HttpRequest r) => Ok(Store.IsAuditor(H(r, "Authorization"))));
            app.MapGet("User/AddCheck/{id:int}", (int id, HttpRequest r) => { lock (s) {
                string user = H(r, "Authorization");
                var w = word(id);
                if (!Store.IsAuditor(user)) return Fail("没有审核权限");
                if (w == null || w.State == 0) return Fail("没有待审核的解释");
                w.State = 2; w.Auditor = s.Who(user); w.AuditorAccount = user; w.Time = DateTime.Now;
                return Ok(); } });
            app.MapGet("Org/Save/{id:int}", (int id) => { lock (s)
                return s.Song(id) == null ? Fail("诗歌不存在") : Ok(word(id) ?? new SongWord { Content = "" }); });
            app.MapPost("Org/Save/{id:int}", async (int id, HttpRequest r) => { var text = await Body<string>(r); lock (s) {
                string user = H(r, "Authorization");
                var w = word(id);
                if (s.Song(id) == null) return Fail("诗歌不存在");
                if (!int.TryParse(H(r, "If-Match").Trim('"'), out var version) || version != (w?.Id ?? 0)) return Fail("解释已被他人修改，请刷新后再保存");
                if (w == null) s.Words[id] = w = new SongWord();
                w.Id = version + 1; w.Content = text; w.Editor = s.Who(user); w.EditorAccount = user; w.Auditor = null; w.AuditorAccount = null; w.State = 1; w.Time = DateTime.Now;
                return Ok(w); } });

            #endregion

            #region same-tune matches

            app.MapPost("user/match/same/music", async (HttpRequest r) => { var d = await Body<MatchSameMusic>(r); lock (s) {
                if (s.Song(d.DestImageId) == null || s.Song(d.SrcImageId) == null) return Fail("诗歌不存在");
                d.Id = s.Matches.Count + 1;
                s.Matches.Add(d);
                return Ok(d); } });

            #endregion

            #region downloads (raw bytes, 404 when not held)

            app.MapGet("music/{id:int}/{file}", (int id) => { lock (s) return Raw(s.Images, id, "image/png"); });
            app.MapGet("{id:int}/{file}", (int id) => { lock (s) return Raw(s.Musics, id, "audio/mpeg"); });
            app.MapGet("download/song/{id:int}/{t}/{sig}", (int id) => { lock (s) return Raw(s.Images, id, "image/png"); });
            app.MapGet("download/song_music/{id:int}/{t}/{sig}", (int id) => { lock (s) return Raw(s.Musics, id, "audio/mpeg"); });

            #endregion
        }
    }
}
