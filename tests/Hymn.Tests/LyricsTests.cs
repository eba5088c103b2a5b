/*
 * Drives the lyric-timing, word-explanation and same-tune view models against the test service,
 * with a new account for each role. A call that succeeds returns an empty message. Each test signs
 * in one role, does its work and signs out, then signs in the next role, so the auditor sees what
 * the editor saved. TestService.Url is read and discarded first, so the test service is ready
 * before any model talks to it. Every test signs out in a finally block, so a failed assert does
 * not leave the next test signed in.
 */
using System.Linq;
using System.Threading.Tasks;
using Hymn.Models;
using Hymn.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// Lyric timing by editors and auditors, word explanations, and same-tune matches between books.
    /// </summary>
    public class LyricsTests
    {
        /// <summary>
        /// Registers the account and then logs in with the same password. A non-empty message from
        /// either call fails the test.
        /// </summary>
        private static async Task SignIn(string name)
        {
            var login = new LoginViewModel();
            Assert.True(string.IsNullOrEmpty(await login.AddAccount(name, "pw9")));
            Assert.True(string.IsNullOrEmpty(await login.Login(name, "", "pw9")));
        }

        [Fact]
        public async Task EditorLrcUploadWaitsForTheAuditorAndShowsInHistory()
        {
            _ = TestService.Url;
            // Book 2, song 2002 and music id 604 are data the test service already holds. The list
            // entry checked below links 604 to this song.
            Book book = Book.FindById(2);
            HymnSong song = Book.GetSongById(2002);
            var list = new LrcListWindowModel();
            try
            {
                await SignIn("u9lrcedit");
                Assert.Equal("", await list.GetTodo(book));
                Assert.Equal(2002, list.TodoList.Single(l => l.MusicId == 604).Song.Id);
                var maker = new LrcMakerModel();
                Assert.Equal("", await maker.Show(song, 604));
                // An editor does not get the audit mode.
                Assert.False(maker.IsModeVisible);
                maker.WordsText = "[00:01.00]主我神";
                // Text typed into WordsText survives a second Show of the same song and music, and
                // that text is what gets uploaded.
                Assert.Equal("", await maker.Show(song, 604));
                Assert.Equal("[00:01.00]主我神", maker.WordsText);
                // The editor's upload moves music 604 out of the to-do list and into the auditor's
                // to-check list, as the auditor's lists show below.
                Assert.Equal("", await maker.Upload(604, maker.WordsText));
                Global.Logout();

                await SignIn("u9lrcauditor");
                Assert.Equal("", await list.GetToCheck(book));
                Assert.Equal(2002, list.TocheckList.Single(l => l.MusicId == 604).Song.Id);
                Assert.Equal("", await list.GetTodo(book));
                Assert.DoesNotContain(list.TodoList, l => l.MusicId == 604);
                var audit = new LrcMakerModel();
                Assert.Equal("", await audit.Show(song, 604));
                Assert.True(audit.IsModeVisible);
                Assert.Equal("[00:01.00]主我神", audit.WordsText);
                // InfoText is built as a label, the editor's name and a trailing space. Once the
                // item is checked, the auditor's part is appended in the same way.
                Assert.Equal("编辑：u9lrcedit ", audit.InfoText);
                // An upload by an auditor counts as the check. Show with true then reads the entry
                // back, so InfoText names both people.
                Assert.Equal("", await audit.Upload(604, audit.WordsText));
                Assert.Equal("", await audit.Show(song, 604, true));
                Assert.Equal("编辑：u9lrcedit 审核：u9lrcauditor ", audit.InfoText);
                // A checked entry shows in DoneList.
                Assert.Equal("", await list.GetDone(book));
                Assert.Contains(list.DoneList, l => l.MusicId == 604);
                // A music id the service does not hold: its message comes back, asked again too.
                Assert.NotEmpty(await audit.Show(song, 999999));
                Assert.NotEmpty(await audit.Show(song, 999999));
            }
            finally
            {
                Global.Logout();
            }
        }

        [Fact]
        public async Task ExplanationIsSavedWithItsVersionStaleVersionRefusedThenChecked()
        {
            _ = TestService.Url;
            HymnSong song = Book.GetSongById(2003);
            try
            {
                await SignIn("u9wordedit");
                var edit = new SongWordsViewModel();
                Assert.Equal("", await edit.Show(song));
                Assert.False(edit.IsModeVisible);
                Assert.Contains(2003, edit.TodoList);
                Assert.Equal($"补充本 总计 要解释 {edit.TodoList.Count} 个词汇。", edit.TotalText);
                // The last argument is the version the edit is based on. The first save on version
                // 0 is accepted and sets InfoText to the saved message.
                Assert.Equal("", await edit.Upload(2003, "祷告：与神交通", 0));
                Assert.Equal("保存成功。", edit.InfoText);
                // A second save, still based on version 0, is refused because the stored
                // explanation has moved past that version.
                Assert.NotEmpty(await edit.Upload(2003, "旧版本上的修改", 0));
                // Show with true reads the saved text back. InfoText holds the explainer's name
                // followed by two spaces.
                Assert.Equal("", await edit.Show(song, true));
                Assert.Equal("祷告：与神交通", edit.WordsText);
                Assert.Equal("解释人：u9wordedit  ", edit.InfoText);
                // Only an auditor may mark it checked.
                Assert.NotEmpty(await edit.Check());
                Global.Logout();

                await SignIn("u9wordauditor");
                var audit = new SongWordsViewModel();
                Assert.Equal("", await audit.Show(song));
                Assert.True(audit.IsModeVisible);
                // CheckCount is filled in the background after Show, so the test polls it before
                // reading TocheckList.
                TestService.WaitUntil(() => audit.CheckCount > 0);
                Assert.Contains(audit.TocheckList, s => s.Id == 2003);
                Assert.Equal("", await audit.Check());
                Assert.Equal("", await audit.Show(song, true));
                Assert.Equal("解释人：u9wordedit  审核人：u9wordauditor  ", audit.InfoText);
            }
            finally
            {
                Global.Logout();
            }
        }

        [Fact]
        public async Task BookListIsRefilledNotAppended()
        {
            _ = TestService.Url;
            var vm = new SongWordsViewModel();
            // Calling GetBooklist twice leaves the count unchanged, so each call refills SWBs
            // rather than adding to it.
            Assert.Equal("", await vm.GetBooklist());
            int count = vm.SWBs.Count;
            Assert.Equal("", await vm.GetBooklist());
            Assert.Equal(count, vm.SWBs.Count);
            Assert.Contains(vm.SWBs, b => b.BookName == "补充本" && b.Num >= 3);
        }

        [Fact]
        public async Task NextSongWrapsAroundTheTodoAndCheckLists()
        {
            _ = TestService.Url;
            try
            {
                await SignIn("u9nextedit");
                var edit = new SongWordsViewModel();
                // Saving explanations for 1002 and 1004 moves them to the auditor's check list.
                // This leaves 1001 and 1003 at the head of the to-do list.
                Assert.Equal("", await edit.Upload(1002, "解释一", 0));
                Assert.Equal("", await edit.Upload(1004, "解释二", 0));
                Global.Logout();

                await SignIn("u9nextauditor");
                var vm = new SongWordsViewModel();
                Assert.Equal("", await vm.Show(Book.GetSongById(1001)));
                Assert.Equal(new[] { 1001, 1003 }, vm.TodoList.Take(2));
                // GetNext returns the to-do entry after the song shown. From the last entry it
                // wraps to the first, here 1001.
                Assert.Equal(1003, vm.GetNext().Id);
                Assert.Equal("", await vm.Show(Book.GetSongById(vm.TodoList.Last())));
                Assert.Equal(1001, vm.GetNext().Id);
                TestService.WaitUntil(() => vm.CheckCount == 2);
                // GetNextCheck works the same way over the check list of two: from 1004 it wraps
                // to 1002, and from 1002 it goes on to 1004.
                Assert.Equal("", await vm.Show(Book.GetSongById(1004)));
                Assert.Equal(1002, vm.GetNextCheck().Id);
                Assert.Equal("", await vm.Show(Book.GetSongById(1002)));
                Assert.Equal(1004, vm.GetNextCheck().Id);
            }
            finally
            {
                Global.Logout();
            }
        }

        [Fact]
        public void SearchFindsTheSampleMatchInOneBookAndInAllBooks()
        {
            _ = TestService.Url;
            var vm = new MusicMatchWindowModel();
            Book dest = Book.FindById(1), src = Book.FindById(2);
            // Book 2 holds exactly one song with the same tune as a song in book 1. The tuple
            // covers both sides and the tune id Gid.
            var one = Assert.Single(vm.Search(dest, src));
            Assert.Equal((1001, 1, "奇异恩典", "诗歌本", 2001, 1, "奇异恩典", "补充本", 503),
                (one.ImageId1, one.No1, one.Name1, one.BookName1, one.ImageId2, one.No2, one.Name2, one.BookName2, one.Gid));
            // A search against one named book colours the match #bdf0c8.
            Assert.Equal("#bdf0c8", one.ForegroundColor);
            // A source book with Id 0 searches all books. The match is the same, but the colour is
            // #ecfde2.
            var all = Assert.Single(vm.Search(dest, new Book { Id = 0 }));
            Assert.Equal((2001, "补充本", "#ecfde2"), (all.ImageId2, all.BookName2, all.ForegroundColor));
            // Searching a book against itself yields nothing.
            Assert.Empty(vm.Search(dest, dest));
        }

        [Fact]
        public async Task PostedMatchIsStoredByTheService()
        {
            _ = TestService.Url;
            try
            {
                await SignIn("u9match");
                var vm = new MusicMatchWindowModel();
                // The arguments are the destination image, the source image and the source music
                // id. Result carries the stored match as JSON.
                var ret = await vm.MatchMusic(1002, 2002, 504);
                Assert.True(string.IsNullOrEmpty(ret.Msg));
                var stored = JsonConvert.DeserializeObject<MatchSameMusic>(ret.Result.ToString());
                Assert.True(stored.Id > 0);
                // The service records the signed-in login name with the match.
                Assert.Equal((1002, 2002, 504, "u9match"), (stored.DestImageId, stored.SrcImageId, stored.SrcMusicId, stored.LoginName));
                // An image id the service does not know returns a message.
                Assert.NotEmpty((await vm.MatchMusic(1002, 999999, 504)).Msg);
            }
            finally
            {
                Global.Logout();
            }
        }
    }
}
