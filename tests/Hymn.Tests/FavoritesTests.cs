/*
 * Tests the personal side of the program: favourite songs in collections, favourite books, their
 * sync through the test service, legacy favourites and the play history. Each installation is
 * simulated by pointing Personal.dbName at its own folder and extracting a fresh database there.
 * Switching between two such folders under one account shows how sync merges them. Every test
 * restores the previous Personal.dbName and signs out in finally, because both are static and
 * shared with the other tests.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Hymn.Models;
using Hymn.Utils;
using Hymn.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// Favourite songs and collections, favourite books, their sync between installations, and the history.
    /// Each installation is its own data folder: Personal.dbName points into it, the start extracts its database.
    /// </summary>
    public class FavoritesTests
    {
        private static HymnSong Song(int id) => Book.GetSongById(id);

        /// <summary>
        /// Points the personal database at DataHome/name/data/data.db3 and lets CopyFiles extract
        /// it there, as on a first start. It returns the old path for the caller to restore.
        /// </summary>
        private static string Install(string name)
        {
            string old = Personal.dbName;
            Personal.dbName = Path.Combine(TestSetup.DataHome, name, "data", "data.db3");
            Global.CopyFiles();
            return old;
        }

        private static async Task SignUp(string name)
        {
            // A fresh view model is used. IsNullOrEmpty accepts either an empty or a null message
            // as success.
            Assert.True(string.IsNullOrEmpty(await new LoginViewModel().AddAccount(name, "pw")));
        }

        private static void Sync()
        {
            // Sync reports through a callback. Only a report of true satisfies the wait, so a sync
            // reporting false never passes.
            bool? done = null;
            Personal.Default.Sync(ok => done = ok);
            TestService.WaitUntil(() => done == true);
        }

        /// <summary>What the service holds, read the way the core's sync reads it.</summary>
        private static JToken Server(string path, string user)
        {
            // The user is named by a request header, and the JSON's Result field is returned. The
            // call blocks on .Result.
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("X-Valronex-Username", user);
                return JObject.Parse(client.GetStringAsync(TestService.Url + "/" + path).Result)["Result"];
            }
        }

        [Fact]
        public async Task FavouriteIsListedInItsCollectionMovedAndRemoved()
        {
            _ = TestService.Url;
            string old = Install("u5fav");
            try
            {
                await SignUp("u5fav");
                var vm = new FavoriteViewModel();
                vm.GetFavoriteImages(vm.ImageCollections[0]);
                var coll = new ImageCollection { Name = "赞美" };
                Assert.Equal("", await vm.UpdateCollection(coll));
                // The service assigns the new collection an id above 0, and it appears in the view
                // model's list.
                Assert.True(coll.Id > 0);
                Assert.Contains(coll, vm.ImageCollections);
                Assert.Contains("已加入最爱", await vm.SetFavorite(Song(1001), coll));
                await vm.SetFavorite(Song(1002), vm.ImageCollections[0]);
                // Index 1 lists favourites that are in no collection: only 1002, since 1001 sits
                // in coll.
                vm.ShowFavorite(vm.ImageCollections[1], null);
                Assert.Equal(new[] { 1002 }, vm.FavoriteSource.Select(x => x.Id));

                vm.GetFavoriteImages(coll);
                Assert.Equal(new[] { 1001 }, vm.FavoriteSource.Select(x => x.Id));
                vm.ShowFavorite(vm.ImageCollections[1], null);
                Assert.Equal(new[] { 1002 }, vm.FavoriteSource.Select(x => x.Id));
                // Index 0 spans every favourite, and the key narrows it to the one whose name
                // holds it.
                vm.ShowFavorite(vm.ImageCollections[0], "恩典");
                Assert.Equal("奇异恩典", vm.FavoriteSource.Single().Name);
                Assert.Equal("", await vm.GetHottest());
                Assert.Contains(vm.HottestSource, x => x.ImageId == 1001);
                Assert.Equal("", await vm.GetRecommended());

                // Moved to no collection.
                await Personal.Default.AddFavorite(Song(1001), 0);
                // Collection id 0 means none, so 1001 leaves coll and joins 1002 at index 1.
                vm.GetFavoriteImages(coll);
                Assert.Empty(vm.FavoriteSource);
                vm.ShowFavorite(vm.ImageCollections[1], null);
                Assert.Equal(new[] { 1001, 1002 }, vm.FavoriteSource.Select(x => x.Id).OrderBy(x => x));

                Assert.Contains("移除", await vm.SetFavorite(vm.FavoriteSource.First(x => x.Id == 1001), null));
                vm.GetFavoriteImages(vm.ImageCollections[1]);
                Assert.Equal(new[] { 1002 }, vm.FavoriteSource.Select(x => x.Id));
                // Reload refreshes in the background, hence the wait before the asserts.
                vm.Reload();
                TestService.WaitUntil(() => vm.IsFavorite(Song(1002)) && vm.ImageCollections.Any(c => c.Id == coll.Id));
                Assert.False(vm.IsFavorite(Song(1001)));
                Assert.False(Personal.IsFavorite(Song(1001)));

                Assert.Equal("", await vm.DeleteCollection(vm.ImageCollections.First(c => c.Id == coll.Id)));
                Assert.DoesNotContain(vm.ImageCollections, c => c.Id == coll.Id);
            }
            finally
            {
                Personal.dbName = old;
                Global.Logout();
            }
        }

        [Fact]
        public async Task TwoInstallationsConvergeAfterSync()
        {
            _ = TestService.Url;
            string old = Install("u5syncA");
            try
            {
                await SignUp("u5sync");
                var p = Personal.Default;
                // 1002 is added, then deleted, leaving a deletion on the server for the other
                // installation.
                await p.AddFavorite(Song(1001), 0);
                await p.AddFavorite(Song(2001), 0);
                await p.AddFavorite(Song(1002), 0);
                await p.DeleteFavorite(Song(1002));

                // Switches to a second, empty installation of the same signed-in account and syncs
                // it down.
                Install("u5syncB");
                Sync();
                Assert.True(Personal.IsFavorite(Song(1001)));
                Assert.True(Personal.IsFavorite(Song(2001)));
                // A server delete it never had is not inserted.
                Assert.False(Personal.IsFavorite(Song(1002)));
                // Changes made on B that A must pick up at its next sync.
                await p.DeleteFavorite(Song(2001));
                await p.AddFavorite(Song(1004), 0);

                Install("u5syncA");
                Sync();
                Assert.True(Personal.IsFavorite(Song(1001)));
                Assert.False(Personal.IsFavorite(Song(2001)));
                Assert.True(Personal.IsFavorite(Song(1004)));
            }
            finally
            {
                Personal.dbName = old;
                Global.Logout();
            }
        }

        [Fact]
        public async Task NewerLocalEditWinsOverTheServerAtSignIn()
        {
            _ = TestService.Url;
            string old = Install("u5mergeA");
            try
            {
                await SignUp("u5merge");
                await Personal.Default.AddFavorite(Song(1003), 0);
                await Personal.Default.DeleteFavorite(Song(1003));
                Global.Logout();
                // Sleeps past a second so the later add on B carries a timestamp newer than A's
                // delete.
                Thread.Sleep(1100);

                // Signed out on the other installation: the favourite stays local until the sign-in syncs.
                Install("u5mergeB");
                await Personal.Default.AddFavorite(Song(1003), 0);
                Assert.Equal("", await new LoginViewModel().Login("u5merge", "", "pw"));
                // The service now lists 1003 as not deleted, so the newer local add won over the
                // server's delete.
                TestService.WaitUntil(() => Server("api/image/collection/0", "u5merge").Any(f => (int)f["ImageId"] == 1003 && !(bool)f["IsDeleted"]));
                Assert.True(Personal.IsFavorite(Song(1003)));
            }
            finally
            {
                Personal.dbName = old;
                Global.Logout();
            }
        }

        [Fact]
        public async Task FavouriteBooksSurviveReloadAndReachTheOtherInstallation()
        {
            _ = TestService.Url;
            string old = Install("u5bookA");
            try
            {
                await SignUp("u5book");
                var book = Book.FindById(2);
                book.IsFavorite = true;
                book.CustomOrder = 1;
                // Saves the book as a favourite with custom order 1. After reloading, it comes
                // first in AllBooks.
                Personal.Default.UpdateBook(book);
                Book.LoadBooksFromDB();
                Book.RefreshCustomBooks();
                Assert.Equal(2, Book.AllBooks[0].Id);
                Assert.True(Book.AllBooks[0].IsFavorite);
                // Waits until the service holds the custom book before signing out.
                TestService.WaitUntil(() => Server("api/book/custom/0", "u5book").Any(b => (int)b["BookId"] == 2));
                Global.Logout();

                Install("u5bookB");
                Book.RefreshCustomBooks();
                // The fresh installation starts without the favourite book, and signing in brings
                // it down.
                Assert.False(Book.FindById(2).IsFavorite);
                Assert.Equal("", await new LoginViewModel().Login("u5book", "", "pw"));
                TestService.WaitUntil(() => Book.FindById(2).IsFavorite && Book.FindById(2).CustomOrder == 1);
            }
            finally
            {
                Personal.dbName = old;
                Global.Logout();
                // Reloads the book list from the shipped data so the favourite flag and order
                // don't leak into other tests.
                Book.LoadBooksFromDB();
                Book.RefreshCustomBooks();
            }
        }

        [Fact]
        public void LegacyPageFavouriteIsListedWithBookNumberTagAndName()
        {
            _ = TestService.Url;
            string old = Install("u5legacy");
            try
            {
                // Inserts a favourite whose image id is the old text form. The view model must
                // split it into book name, number, tag and name.
                SqliteUtils.Execute(Personal.dbName, "insert into favorite_image(image_id, ts) values(?, 1)", "诗歌本12c2-奇异恩典");
                var vm = new FavoriteViewModel();
                vm.GetFavoriteImages(vm.ImageCollections[0]);
                var x = vm.FavoriteSource.Single();
                Assert.Equal(("诗歌本", 12, "2", "奇异恩典"), (x.BookName, x.No, x.MultiTag, x.Name));
            }
            finally
            {
                Personal.dbName = old;
            }
        }

        [Fact]
        public void HistoryKeepsOneEntryPerSongNewestFirst()
        {
            _ = TestService.Url;
            // Starts from an empty history.
            History.Clear();
            History.AddToHistory(Song(1001));
            History.AddToHistory(Song(2001));
            // Over a second apart, so the second entry for 1001 is strictly newer than that for
            // 2001.
            Thread.Sleep(1100);
            History.AddToHistory(Song(1001));
            // Load rereads the stored history: one entry per song, with 1001 newest, so its book
            // comes first.
            History.Load();
            Assert.Equal(new[] { "诗歌本", "补充本" }, History.All.Select(h => h.BookName));
            History.Clear();
            History.Load();
            Assert.Empty(History.All);
        }
    }
}
