/*
 * Exercises cloud music, contributors' uploads, song-list covers, bulk downloads and the
 * same-title view against the test service, with a newly signed-in user each time. Files come only
 * from the uploads each test makes. Upload bytes are built deterministically, so every downloaded
 * file can be compared byte for byte with what was sent. Tests that write to disk run inside
 * InRoot. InRoot points Settings.RootPath at a throwaway folder, then clears the paths cached on
 * every song, so no later test sees a file from a deleted folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Hymn.Models;
using Hymn.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// Cloud music, contributors' uploads, song-list covers, bulk downloads and same-title songs, against the
    /// stand-in with a fresh signed-in user. The stand-in holds no files until the tests upload them.
    /// </summary>
    public class SharedContentTests
    {
        /// <summary>
        /// 3000 bytes that are the same on every run, so an uploaded music file can be compared
        /// with its downloaded copy.
        /// </summary>
        static readonly byte[] Mp3 = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();

        /// <summary>
        /// The id offsets every byte, so each song's image differs from the others. The default
        /// size is 2000 bytes, and callers pass a larger size when a file must exceed a threshold.
        /// </summary>
        static byte[] Png(int id, int size = 2000) => Enumerable.Range(0, size).Select(i => (byte)(i + id)).ToArray();

        /// <summary>
        /// Passes the message as the assert text, so a failure shows what the service answered.
        /// </summary>
        static void Ok(string msg) => Assert.True(string.IsNullOrEmpty(msg), msg);

        /// <summary>Signs in a new account as the login window does.</summary>
        static async Task SignIn(string name)
        {
            _ = TestService.Url;
            var login = new LoginViewModel();
            Ok(await login.AddAccount(name, "pw8"));
            Ok(await login.Login(name, "", "pw8"));
        }

        /// <summary>Runs a job with the data folder in a fresh temporary folder, then signs out and restores it.</summary>
        static async Task InRoot(Func<Task> job)
        {
            // The folder name carries a new GUID, so concurrent or repeated runs never share a
            // data folder.
            string old = Settings.RootPath, root = Path.Combine(TestSetup.DataHome, "root" + Guid.NewGuid().ToString("N"));
            Settings.RootPath = root;
            try { await job(); }
            finally
            {
                // Signs out first, then restores RootPath. The cached SongPath, MP3Path and
                // MidPath on every song of every book are reset, because they would otherwise
                // point into the folder deleted next.
                Global.Logout();
                Settings.RootPath = old;
                foreach (var s in Book.AllBooks.SelectMany(b => b.Songs)) s.SongPath = s.MP3Path = s.MidPath = null;
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        [Fact]
        public async Task CloudMusicIsUploadedListedLikedAndDeleted()
        {
            await SignIn("u8cloud");
            try
            {
                var cloud = new CloudViewModel();
                var song = Book.GetSongById(2002);
                var up = await cloud.Upload(song, 1, Mp3);
                Ok(up.Msg);
                // The upload's Result is a Music in JSON, and its MusicId identifies the entry in
                // every list below.
                int id = JsonConvert.DeserializeObject<Music>(up.Result.ToString()).MusicId;
                Ok(await cloud.ShowMyMusic());
                // Music the user uploaded shows the ban control in My music.
                Assert.True(cloud.MyMusics.Single(m => m.MusicId == id).IsBanVisible);
                Ok(await cloud.ShowCurrent(song));
                Assert.Contains(cloud.CurrentMusics, m => m.MusicId == id);
                Ok(await cloud.ShowRecent());
                Assert.Contains(cloud.RecentMusics, m => m.MusicId == id);
                // One Zan from this user makes the hottest list show a count of "1".
                Ok(await cloud.Zan(id));
                Ok(await cloud.ShowRecommended());
                Assert.Contains(cloud.RecommendedMusics, m => m.MusicId == id);
                Ok(await cloud.ShowHottest());
                Assert.Equal("1", cloud.HottestMusics.Single(m => m.MusicId == id).Zan);
                // ModifySinger returns its message directly. The new singer appears only after
                // ShowMyMusic reloads the list.
                Ok(cloud.ModifySinger(id, "小明"));
                Ok(await cloud.ShowMyMusic());
                var mine = cloud.MyMusics.Single(m => m.MusicId == id);
                Assert.Equal("小明", mine.Singer);
                // DeleteMusic removes the entry from MyMusics at once, and the music is also gone
                // from the current song's list.
                Ok(await cloud.DeleteMusic(mine));
                Assert.DoesNotContain(mine, cloud.MyMusics);
                Ok(await cloud.ShowCurrent(song));
                Assert.DoesNotContain(cloud.CurrentMusics, m => m.MusicId == id);
            }
            finally { Global.Logout(); }
        }

        [Fact]
        public async Task CloudListsDropUnknownBooksAndKeepWhatTheServiceRefusesToDelete()
        {
            await SignIn("u8cloud2");
            var cloud = new CloudViewModel();
            try
            {
                Ok((await cloud.Upload(Book.GetSongById(2001), 0, Mp3)).Msg);
                var book = Book.FindById(2);
                // Book 2 is taken out of AllBooks so that music on its songs has no known book.
                // The lists must then drop such entries, and My music ends up empty because the
                // only upload is on song 2001. The book is put back at its old index, so other
                // tests see the same order.
                int at = Book.AllBooks.IndexOf(book);
                Book.AllBooks.Remove(book);
                try
                {
                    Ok(await cloud.ShowRecent());
                    Ok(await cloud.ShowHottest());
                    Ok(await cloud.ShowMyMusic());
                    Assert.Empty(cloud.MyMusics);
                    Assert.DoesNotContain(cloud.RecentMusics.Concat(cloud.HottestMusics), m => m.BookId == 2);
                }
                finally { Book.AllBooks.Insert(at, book); }
                Ok(await cloud.ShowMyMusic());
                var mine = Assert.Single(cloud.MyMusics);
                // Signed out, the service refuses: the entry stays in My music.
                Global.Logout();
                // Signed out, the delete returns a message. The entry stays in MyMusics.
                Assert.NotEqual("", await cloud.DeleteMusic(mine));
                Assert.Contains(mine, cloud.MyMusics);
            }
            finally { Global.Logout(); }
        }

        [Fact]
        public async Task ContributorImageIsAddedRenamedFoundAndDeletedAndMusicUploaded()
        {
            await SignIn("u8ccm");
            try
            {
                var vm = new UploadWindowModel();
                Ok(await vm.GetUploadBooksAsync());
                var book = vm.Books.Single(b => b.Name == "补充本");
                // The arguments are the book, name, number, multi tag, addendum flag and image
                // bytes. The tuple assert below reads them back from the listing.
                var add = await vm.AddImage(book, "新歌 上传", 9, "c", true, Png(1));
                Ok(add.Msg);
                int id = JsonConvert.DeserializeObject<HymnSong>(add.Result.ToString()).Id;
                Ok(await vm.GetMyUploadImagesAsync(book.Id));
                var s = Assert.Single(vm.AllSongs);
                Assert.Equal((id, "新歌 上传", 9, "c", true, "补充本"), (s.Id, s.Name, s.No, s.MultiTag, s.IsAddendum, s.BookName));
                // Uploads a second image file to the song just added.
                Ok((await vm.Upload(s, Png(2))).Msg);
                Ok(vm.Rename(id, "更名之歌").Msg);
                Ok(await vm.GetMyUploadImagesAsync(book.Id));
                // Refresh filters AllSongs into ShowSongs by text. The new name matches, the old
                // name no longer does, and "9" matches the song's number.
                vm.Refresh("更名");
                Assert.Equal(id, Assert.Single(vm.ShowSongs).Id);
                vm.Refresh("新歌");
                Assert.Empty(vm.ShowSongs);
                vm.Refresh("9");
                Assert.Single(vm.ShowSongs);
                // A deleted image stays in the listing with the state "已删除".
                Ok((await vm.DeleteMyImage(id)).Msg);
                Ok(await vm.GetMyUploadImagesAsync(book.Id));
                Assert.Equal("已删除", Assert.Single(vm.AllSongs).State);

                var mu = await vm.UploadMusic(Book.GetSongById(2003), 0, Mp3);
                Ok(mu.Msg);
                // For music, Result is the plain id rather than JSON. A second delete of the same
                // id is refused.
                int musicId = int.Parse(mu.Result.ToString());
                Ok((await vm.DeleteMyMusic(musicId)).Msg);
                Assert.NotEqual("", (await vm.DeleteMyMusic(musicId)).Msg);
                // Signed out, the book list comes back empty, not stale.
                Global.Logout();
                Assert.NotEqual("", await vm.GetUploadBooksAsync());
                Assert.Empty(vm.Books);
            }
            finally { Global.Logout(); }
        }

        [Fact]
        public async Task CoverIsUploadedToASongList()
        {
            await SignIn("u8cover");
            try
            {
                var vm = new FrontCoverViewModel();
                Ok(await vm.GetSongListAsync());
                // Refresh with "补充" narrows the song lists to one.
                Assert.True(vm.SongLists.Count >= 2);
                vm.Refresh("补充");
                var list = Assert.Single(vm.SongLists);
                // A successful upload sets ImageId on the same list object, and a fresh
                // GetSongListAsync returns the same id.
                Ok((await vm.Upload(list, Png(3))).Msg);
                int imageId = list.ImageId;
                Assert.True(imageId > 0);
                Ok(await vm.GetSongListAsync());
                Assert.Equal(imageId, vm.AllLists.Single(x => x.Id == list.Id).ImageId);
                // A refused upload leaves the list's image as it was.
                Global.Logout();
                Assert.NotEqual("", (await vm.Upload(list, Png(4))).Msg);
                Assert.Equal(imageId, list.ImageId);
            }
            finally { Global.Logout(); }
        }

        [Fact]
        public async Task BookIsDownloadedIntoTheDataFolder()
        {
            await SignIn("u8dl");
            await InRoot(async () =>
            {
                var songs = Book.FindByName("补充本").Songs;
                var up = new UploadWindowModel();
                // Each song gets a distinct image. Music of type 0 is uploaded when the song has a
                // GId, and music of type 1 when it has a BId, so the book offers both kinds.
                foreach (var s in songs)
                {
                    Ok((await up.Upload(s, Png(s.Id))).Msg);
                    if (s.GId > 0) Ok((await up.UploadMusic(s, 0, Mp3)).Msg);
                    if (s.BId > 0) Ok((await up.UploadMusic(s, 1, Mp3)).Msg);
                }
                var vm = new DownloadViewModel();
                Ok(await vm.GetDownloadBooks());
                vm.ShowDownload("补充");
                var book = Assert.Single(vm.DownloadBooks);
                // The G and B options are visible because music of both kinds was uploaded above.
                Assert.True(book.IsGVisible && book.IsBVisible);
                var calls = new List<(int i, int n, string title)>();
                string error = null;
                book.PChecked = book.GChecked = true;
                // Progress reports index, total and title, and errors go to the second callback.
                // All calls have arrived by the time Download returns, since the asserts follow
                // directly.
                vm.Download((i, n, t) => calls.Add((i, n, t)), e => error = e);
                Assert.Null(error);
                // Three scores and the two songs that have music; 2003 has none.
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, calls.Select(c => c.i));
                Assert.Equal((5, 5, "下载完成..."), calls.Last());
                Assert.Contains("本机", calls[0].title);
                // The download records a speed on the score download host.
                Assert.True(Hosts.Default.PDownloadHost.Speed > 0);
                foreach (var s in songs)
                {
                    // Each saved score becomes the song's SongPath, and its bytes match what was
                    // uploaded for that id.
                    Assert.Equal(s.DestImagePath, s.SongPath);
                    Assert.Equal(Png(s.Id), File.ReadAllBytes(s.SongPath));
                }
                var g = songs.Single(s => s.Id == 2002);
                Assert.Equal(Mp3, File.ReadAllBytes(Global.GetMusicPath(g.GId)));
                Assert.Equal(Global.GetMusicPath(g.GId), g.SearchMusicPath(true));

                // The accompaniment afterwards, though the song's music is already there.
                calls.Clear();
                book.PChecked = book.GChecked = false;
                // With only B checked, one file is fetched, so the run ends at (1, 1, ...). The
                // accompaniment path is then found and MidPath points at an existing file.
                book.BChecked = true;
                vm.Download((i, n, t) => calls.Add((i, n, t)), e => error = e);
                Assert.Null(error);
                Assert.Equal((1, 1, "下载完成..."), calls.Last());
                Assert.Equal(Global.GetMusicPath(g.BId), g.SearchMusicPath(false));
                Assert.True(File.Exists(g.MidPath));
            });
        }

        [Fact]
        public async Task MissingFileOnTheServiceStopsTheDownload()
        {
            await SignIn("u8dlmiss");
            await InRoot(async () =>
            {
                // 1003 is never uploaded: the run stops there, before 1004.
                var up = new UploadWindowModel();
                // Only 1001 and 1002 get an image on the service.
                foreach (int id in new[] { 1001, 1002 })
                    Ok((await up.Upload(Book.GetSongById(id), Png(id))).Msg);
                var vm = new DownloadViewModel();
                Ok(await vm.GetDownloadBooks());
                vm.ShowDownload("诗歌本");
                vm.DownloadBooks.Single().PChecked = true;
                var calls = new List<(int i, int n)>();
                string error = null;
                vm.Download((i, n, t) => calls.Add((i, n)), e => error = e);
                // The error callback fires and IsDownloading is reset. No progress call reaches
                // its total.
                Assert.NotNull(error);
                Assert.False(vm.IsDownloading);
                Assert.DoesNotContain(calls, c => c.i == c.n);
                var missing = Book.GetSongById(1003);
                // The missing song keeps a null SongPath and no file is written for it. 1004,
                // which comes after it, is never fetched, while 1002, fetched earlier, is on disk.
                Assert.Null(missing.SongPath);
                Assert.False(File.Exists(missing.DestImagePath));
                Assert.False(File.Exists(Book.GetSongById(1004).DestImagePath));
                Assert.True(File.Exists(Book.GetSongById(1002).SongPath));
            });
        }

        [Fact]
        public async Task SameTitleSongsAcrossBooksFetchTheMissingImage()
        {
            await SignIn("u8same");
            await InRoot(async () =>
            {
                // 150 KB, so the image is above the 100 KB size at which a speed is recorded.
                var big = Png(9, 150 * 1024);
                Ok((await new UploadWindowModel().Upload(Book.GetSongById(1001), big)).Msg);
                var host = Hosts.Default.DownloadHosts.First(h => h.Type == 1);
                // The type-1 host's speed is reset to 0 and its error count is noted, so the waits
                // below see only this test's download and failure.
                host.Speed = 0;
                int errors = host.ErrorCount;

                var vm = new SameViewModel();
                // Songs titled like 2001 are gathered across books. Name is built from the book
                // name and number, and the other song's image is fetched in the background.
                vm.Show(Book.GetSongById(2001), true);
                Assert.Equal("补充本1", vm.Name);
                Assert.Equal(new[] { 1001, 2001 }, vm.Songs.Select(s => s.Id).OrderBy(i => i));
                var other = Book.GetSongById(1001);
                // Over 100 KB, so the speed is recorded on the host once the file is saved.
                TestService.WaitUntil(() => host.Speed > 0);
                Assert.Equal(big, File.ReadAllBytes(other.DestImagePath));
                // Shown again, the image on disk is taken instead of a new download.
                new SameViewModel().Show(Book.GetSongById(2001), true);
                Assert.Equal(other.DestImagePath, other.SongPath);

                // 1003 has no image on the service: an error on the host.
                vm.Show(Book.GetSongById(1002), true);
                TestService.WaitUntil(() => host.ErrorCount > errors);
                Assert.False(File.Exists(Book.GetSongById(1003).DestImagePath));
                // Next steps to 1003, then on to 1004, which stands alone in Songs. A further Next
                // followed by Back leaves 1004 current.
                vm.Next();
                Assert.Equal(1003, vm.CurrentSong.Id);
                vm.Next();
                Assert.Equal(1004, Assert.Single(vm.Songs).Id);
                vm.Next();
                vm.Back();
                Assert.Equal(1004, vm.CurrentSong.Id);
            });
        }
    }
}
