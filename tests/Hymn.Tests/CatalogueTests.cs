/*
 * Exercises the catalogue and media side of the program against the test service and the shipped
 * databases. It covers book filtering and navigation, categories and song lists, page lookup,
 * lyric, title and online search, song texts and descriptions, lyrics files, offline-database
 * updates, catalogue sync and deleting a song's files. The book list, the offline database and the
 * settings are static and shared by all tests. Tests that change them put them back in finally
 * blocks: they reset a stored version and call Global.CopyFiles so the shipped files are extracted
 * again. Ids such as 1001 and 2001 come from the shipped data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Hymn.Common;
using Hymn.Models;
using Hymn.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// Catalogue, search, song texts, lyrics, the offline database, catalogue sync and local media files.
    /// </summary>
    public class CatalogueTests
    {
        // The media jobs need a root folder, which the program's settings hold (empty under WPF until chosen).
        private static async Task WithRoot(Func<string, Task> test)
        {
            // Each call gets a new, uniquely named folder under the test data home, so repeated
            // runs never see each other's files. The old root is restored even if the test throws.
            string old = Settings.RootPath, root = Path.Combine(TestSetup.DataHome, "root-" + Guid.NewGuid().ToString("N"));
            Settings.RootPath = root;
            try { await test(root); }
            finally { Settings.RootPath = old; }
        }

        /// <summary>
        /// Sorted ids let results be compared whatever order the search returns them in.
        /// </summary>
        private static int[] Ids(SearchViewModel vm) => vm.SearchResult.Select(s => s.Id).OrderBy(i => i).ToArray();

        [Fact]
        public void CatalogueFiltersBooksByTypeAndKey()
        {
            _ = TestService.Url;
            var vm = new CatalogueViewModel();
            // A type of -1 with a null key lists every book, in AllBooks order.
            vm.Refresh(-1, false, null);
            Assert.Equal(Book.AllBooks, vm.Books);
            // Type 2 alone keeps a single book, and an empty key filters nothing out.
            vm.Refresh(2, false, "");
            Assert.Equal(new[] { "补充本" }, vm.Books.Select(b => b.Name));
            // The key matches the name, then the remark.
            vm.Refresh(-1, false, "常用");
            Assert.Equal(new[] { "诗歌本" }, vm.Books.Select(b => b.Name));
            // Type and key combine. Type 1 with a key that only the type-2 book's name holds
            // leaves nothing.
            vm.Refresh(1, false, "补充");
            Assert.Empty(vm.Books);
        }

        [Fact]
        public void CatalogueStepsListCategoriesAndTheSongsOfACategoryOrKey()
        {
            _ = TestService.Url;
            var vm = new CatalogueViewModel();
            vm.Refresh(-1, false, null);
            // Selects book 1, whose categories come back in the listed order.
            vm.SearchBooks(1);
            Assert.Equal(new[] { "福音", "赞美", "圣诞" }, vm.Categories.Select(c => c.Name));
            vm.SearchCategory("赞美");
            Assert.Equal(new[] { 1002, 1003 }, vm.Songs.Select(s => s.Id));
            // The search box's key lists the book's songs holding it; one found alone is the one to open.
            vm.SearchSong("恩典");
            Assert.Equal(new[] { 1001 }, vm.Songs.Select(s => s.Id));
            Assert.Equal(1001, vm.SelectedSong.Id);
        }

        [Fact]
        public void NextAndPreviousBookWrapAround()
        {
            _ = TestService.Url;
            var vm = new MainPageModel();
            // ^1 is the last book. The wrap checks below need at least two books.
            Book first = Book.AllBooks[0], last = Book.AllBooks[^1];
            Assert.Same(Book.AllBooks[1], vm.GetNextBook(first.Songs[0]));
            // Past the last book the next one is the first, and before the first the previous one
            // is the last.
            Assert.Same(first, vm.GetNextBook(last.Songs[0]));
            Assert.Same(last, vm.GetPreviousBook(first.Songs[0]));
            // A song whose book name is in no catalogue book has no previous book.
            Assert.Null(vm.GetPreviousBook(new HymnSong { BookName = "无此书" }));
        }

        [Fact]
        public void SongByNumberAmongMainOrAddendumSongs()
        {
            _ = TestService.Url;
            // 诗歌本: main 1, 2a, 2b; addendum 1.
            var db = HymnDatabase.Instance;
            // HymnDatabase is a single shared instance; its Book must be set before page queries.
            db.Book = Book.FindByName("诗歌本");
            // Page counts go by number, not by song. 2a and 2b share page 2, so the main songs
            // give a maximum of 2 and the addendum gives 1.
            Assert.Equal(2, db.GetMaxPage(false));
            Assert.Equal(1, db.GetMaxPage(true));
            Assert.Equal(1001, db.GetHymnSongByPage(1, false).Id);
            Assert.Equal(1004, db.GetHymnSongByPage(1, true).Id);
            Assert.Equal(new[] { 1004 }, db.GetHymnSongs(true).Select(s => s.Id));
        }

        [Fact]
        public async Task SearchLyricsTitlesAndOnline()
        {
            _ = TestService.Url;
            var vm = new SearchViewModel();
            // Lyrics: every keyword, split on ASCII and full-width spaces.
            await vm.Search("奇异　恩典 甘甜", 1);
            Assert.Equal(new[] { "奇异", "恩典", "甘甜" }, vm.Keys);
            Assert.Equal(new[] { 1001, 2001 }, Ids(vm));
            Assert.Equal("补充本", vm.SearchResult.Single(s => s.Id == 2001).BookName);
            // Empty text changes nothing.
            Assert.Equal("", await vm.Search("", 1));
            // The empty query returned an empty message and left the previous two results in
            // place.
            Assert.Equal(2, vm.SearchResult.Count);
            // Lyric keywords combine with AND, and no lyric holds both of these.
            await vm.Search("恩典 圣婴", 1);
            Assert.Empty(vm.SearchResult);
            // A key of white space alone fails the query: the personal database is detached all the same.
            await vm.Search("\u00A0", 1);
            // Search attaches the personal database to the book connection under the name
            // Personal. This checks that it was detached even though the query failed.
            var db = Utils.SqliteUtils.GetConnection(Book.dbName);
            try { Assert.Equal(0, db.ExecuteScalar<int>("select count(*) from pragma_database_list where name = 'Personal'")); }
            finally { Utils.SqliteUtils.Close(Book.dbName); }

            // Titles in the offline database: any keyword, with name and number.
            await vm.Search("伟大 恩典", 2);
            // Title keywords combine with OR: 1001 matches one keyword and 2002 the other.
            Assert.Equal(new[] { 1001, 2002 }, Ids(vm));
            var song = vm.SearchResult.Single(s => s.Id == 2002);
            Assert.Equal("你真伟大", song.Name);
            // No is the song's number within its book.
            Assert.Equal(2, song.No);

            // Online: titles holding every keyword, kept when their book is known here.
            Assert.Equal("", await vm.Search("奇异恩典", 3));
            Assert.Contains(vm.SearchResult, s => s.Id == 1001 && s.BookName == "诗歌本");
            Assert.Contains(vm.SearchResult, s => s.Id == 2001);
            Assert.All(vm.SearchResult, s => Assert.Contains("奇异恩典", s.Name));

            // GetText's Result holds the song text. An unknown id gives a non-empty Msg instead.
            Assert.Contains("何等甘甜", (await vm.GetText(1001)).Result.ToString());
            Assert.False(string.IsNullOrEmpty((await vm.GetText(99999)).Msg));
        }

        [Fact]
        public async Task LyricSearchTakesDollarPercentAndQuotesLiterally()
        {
            _ = TestService.Url;
            var vm = new SearchViewModel();
            await vm.Search("'Twas grace", 1);
            Assert.Equal(new[] { 2001 }, Ids(vm));
            // '%' and '$' are no wildcards: "恩%典" and "恩$典" are in no lyric, though 恩…典 is.
            await vm.Search("恩%典", 1);
            Assert.Empty(vm.SearchResult);
            await vm.Search("恩$典", 1);
            Assert.Empty(vm.SearchResult);
        }

        [Fact]
        public async Task SongTextFetchedOnlineIsReadOffline()
        {
            _ = TestService.Url;
            // 1002's text is empty in the shipped offline database.
            var song = Book.GetSongById(1002);
            // The online fetch also writes the text into the offline database, which the next
            // assert reads back.
            string text = await new WordsViewModel().GetSongTextOnline(song);
            Assert.StartsWith("耶稣爱我我知道", text);
            Assert.Equal(text, OfflineDB.GetText(song));
            // An unknown id yields an empty string rather than an error.
            Assert.Equal("", await new WordsViewModel().GetSongTextOnline(new HymnSong { Id = 99999 }));
            Assert.Equal("约翰·牛顿作词，1779年首次发表。", OfflineDB.GetDescription(1001));
            Assert.Equal("", OfflineDB.GetDescription(1002));
        }

        [Fact]
        public async Task CachedLrcWinsOverTheDatabase()
        {
            _ = TestService.Url;
            await WithRoot(async root =>
            {
                var vm = new MainPageModel();
                var song = Book.GetSongById(1001);
                // With true the shipped database lyrics come back. With false, in this fresh root,
                // the result is empty.
                string db = vm.GetLrc(song, true);
                Assert.StartsWith("[ti:奇异恩典]", db);
                Assert.Equal("", vm.GetLrc(song, false));
                // Looking up by music id 501 returns the same lyrics as song 1001.
                Assert.Equal(db, vm.GetLrc(501));
                // The service is asked for the lyrics of this music id.
                Assert.NotEmpty(await vm.DownloadLrcAsync(501));
                Assert.Equal("", await vm.DownloadLrcAsync(99999));

                string path = Global.GetLrcPath(501);
                // Lyrics files go under root/music/0/<id>.lrc, so writing one here puts it where
                // GetLrc looks.
                Assert.Equal(Path.Combine(root, "music", "0", "501.lrc"), path);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "[00:00.00]缓存");
                // Once a file exists at that path, its content wins over the database.
                Assert.Equal("[00:00.00]缓存", vm.GetLrc(501));
            });
        }

        [Fact]
        public async Task OfflineUpdateRaisesTheLocalVersion()
        {
            _ = TestService.Url;
            var vm = new MainPageModel();
            try
            {
                // CheckUpdate's Result is JSON text carrying HasUpdate and VersionCode.
                var check = JObject.Parse((await vm.CheckUpdate()).Result.ToString());
                Assert.True((bool)check["HasUpdate"]);
                int server = (int)check["VersionCode"];

                // The download replaces the offline database and records the server's version in
                // the options under login.
                vm.DownloadOfflineDB();
                Assert.Equal(server, OfflineDB.GetLocalVer());
                Assert.Equal(server, OptionHelper.ReadInt("login", KeyNames.OfflineDBVersion, 0));
                // With the local version now equal to the server's, no update is offered, and the
                // new file is readable.
                Assert.False((bool)JObject.Parse((await vm.CheckUpdate()).Result.ToString())["HasUpdate"]);
                Assert.StartsWith("[ti:奇异恩典]", OfflineDB.GetLrc(501));
            }
            finally
            {
                // Back to the shipped data.db, the way a first run extracts it.
                OptionHelper.WriteInt("login", KeyNames.OfflineDBVersion, 0);
                Global.CopyFiles();
            }
            // After re-extraction the offline database must report the shipped version again.
            Assert.Equal(31, OfflineDB.GetLocalVer());
        }

        [Fact]
        public async Task BooksAndImagesSyncFromTheCatalogueHost()
        {
            _ = TestService.Url;
            var vm = new MainPageModel();
            // Version 0 asks for everything; int.MaxValue asks for changes newer than any that
            // exist, so the list is empty.
            var books = await vm.UpdateBooksAsync(0);
            Assert.Equal(new[] { "诗歌本", "补充本" }, books.OrderBy(b => b.Id).Select(b => b.Name));
            Assert.Empty(await vm.UpdateBooksAsync(int.MaxValue));

            var songs = await vm.UpdateImagesAsync(0);
            Assert.Equal("平安夜", songs.Single(s => s.Id == 1004).Name);
            // Every id returned must be one of the known songs.
            Assert.Subset(songs.Select(s => s.Id).ToHashSet(), new[] { 1001, 1002, 1003, 1004, 2001, 2002, 2003 }.ToHashSet());
            // Only what changed after the given version.
            Assert.All(await vm.UpdateImagesAsync(1700000000), s => Assert.True(s.Timestamp > 1700000000));
        }

        [Fact]
        public async Task DeletingASongsFilesRemovesMusicAndScore()
        {
            _ = TestService.Url;
            await WithRoot(async root =>
            {
                var song = Book.GetSongById(1001);
                // Music for id 501 lives in root/music/0.
                Assert.Equal(Path.Combine(root, "music", "0"), Global.GetMusicDir(501));
                // As after a download: the music's path stored, the accompaniment found by its id.
                song.MP3Path = Global.GetMusicPath(501);
                song.MidPath = null;
                foreach (int id in new[] { 501, 601 })
                {
                    Directory.CreateDirectory(Global.GetMusicDir(id));
                    File.WriteAllText(Global.GetMusicPath(id), "mp3");
                }
                // true searches the song's music and false its accompaniment, which is found as a
                // file named by its own id.
                Assert.Equal(Path.Combine(root, "music", "0", "501.mp3"), song.SearchMusicPath(true));
                Assert.Equal(Global.GetMusicPath(601), song.SearchMusicPath(false));
                string image = song.DestImagePath;
                // The score path is root, then book name, then the score folder, then
                // number_name.png.
                Assert.Equal(Path.Combine(root, "诗歌本", "曲谱", "1_奇异恩典.png"), image);
                Directory.CreateDirectory(Path.GetDirectoryName(image));
                File.WriteAllText(image, "png");

                // As the main window deletes a song's music, then its score.
                var vm = new MainPageModel();
                // & rather than && so both deletes run even if the first returns false.
                Assert.True(vm.DeleteFile(song, "ID") & vm.DeleteFile(song, "MP3"));
                Assert.False(File.Exists(Global.GetMusicPath(501)) || File.Exists(Global.GetMusicPath(601)));
                // After deletion the two searches report absence differently: an empty string for
                // the music and null for the accompaniment.
                Assert.Equal("", song.SearchMusicPath(true));
                Assert.Null(song.SearchMusicPath(false));
                song.SongPath = image;
                Assert.True(vm.DeleteFile(song, "Words"));
                Assert.False(File.Exists(image));
                // Deleting Words removes the image file and clears SongPath.
                Assert.Equal("", song.SongPath);
                // The song object belongs to the shared book list, so its paths are reset for
                // later tests.
                song.MP3Path = song.SongPath = null;
            });
        }

        [Fact]
        public async Task CatalogueSyncStoresNewBooksAndSongsAndKeepsLocalPaths()
        {
            _ = TestService.Url;
            // The service's store, taken from its dependency container, so the test can seed data
            // the next sync will fetch.
            var store = (HymnApi.Store)TestService.App.Services.GetService(typeof(HymnApi.Store));
            var book = new HymnApi.Book { Id = 9, Name = "新诗歌本", Remark = "", BookType = 3 };
            var song = new HymnApi.HymnSong { Id = 9001, No = 1, Name = "新歌", BookId = 9, MultiTag = "", Category = "赞美", Lyric = "新歌的歌词" };
            // Adds a new book and song on the service side. The same lock guards their removal in
            // finally.
            lock (store) { store.Books.Add(book); store.Songs.Add(song); store.Touch(song); }
            try
            {
                // Gives 1001 a local image path before the sync, so the check after it shows the
                // sync keeps local paths.
                Utils.SqliteUtils.Execute(Book.dbName, "update HymnSong set ip = 'p.png' where Id = 1001");
                // What 同步目录 does.
                var vm = new MainPageModel();
                // SaveBooksToDB writes the fetched books and songs into the book database and the
                // static book list.
                Assert.True(Book.SaveBooksToDB(await vm.UpdateBooksAsync(0), await vm.UpdateImagesAsync(0)));
                Assert.Equal("新歌", Book.FindById(9).Songs.Single().Name);
                // Checks the row itself: the new song is stored under book 9 with its name.
                Assert.True(Utils.SqliteUtils.Check(Book.dbName, "select Id as _id from HymnSong where Id = 9001 and bookid = 9 and n = '新歌'"));
                Assert.Equal("p.png", Book.GetSongById(1001).SongPath);
                // 在线获取歌词文本 on the new song: the fetched text is kept offline.
                Assert.Equal("新歌的歌词", await new WordsViewModel().GetSongTextOnline(Book.GetSongById(9001)));
                Assert.Equal("新歌的歌词", OfflineDB.GetText(Book.GetSongById(9001)));
            }
            finally
            {
                // Removes the seeded book, song and offline text before the shipped book database
                // is extracted again. The static list is then reloaded, so later tests see the
                // shipped catalogue.
                lock (store) { store.Books.Remove(book); store.Songs.Remove(song); }
                Utils.SqliteUtils.Execute(OfflineDB.dbName, "delete from text where id = 9001");
                // Back to the shipped book database, the way a first run extracts it.
                OptionHelper.WriteInt("login", "bookVer", 0);
                Global.CopyFiles();
                Book.LoadBooksFromDB();
                Book.RefreshCustomBooks();
            }
        }
    }
}
