/*
 * Checks core pieces that work without the view models. These are the options file in the personal
 * folder with its encrypted saved password, the song comparers used for sorting, and the choice of
 * upload and download hosts from a parsed host list. The host test overwrites the shared
 * Hosts.Default. It therefore ends by reloading the service's list and waiting until the download
 * host points back at the test service.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Hymn.Models;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// Preferences, the saved login, song orders and the choice of download host.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// Reads a node straight from Options.xml under the SNM root, bypassing OptionHelper, so
        /// the test sees what is on disk. It returns null when the node is absent.
        /// </summary>
        private static string ReadOption(string path)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(Settings.PersonalPath, "Options.xml"));
            return doc.SelectSingleNode("SNM/" + path)?.InnerText;
        }

        [Fact]
        public void SavedPasswordIsEncryptedAndReadBack()
        {
            Global.SaveLogin("alice", "秘密 pass");
            Assert.True(Global.IsLogin);
            Assert.Equal("alice", ReadOption("login/name"));
            var stored = ReadOption("login/pass");
            Assert.False(string.IsNullOrEmpty(stored));
            // The stored text must not hold the plain password, yet Global.Password decrypts it
            // back.
            Assert.DoesNotContain("pass", stored);
            Assert.Equal("秘密 pass", Global.Password);
            // A setting that can't be stored is reported so.
            Assert.False(OptionHelper.WriteString("login", "1st", "x"));

            Global.Logout();
            Assert.False(Global.IsLogin);
            Assert.Equal("", Global.LoginName);
            Assert.Equal("", Global.Password);
        }

        [Fact]
        public void ComparersOrderSongs()
        {
            var a = new HymnSong { Name = "a", No = 3, MultiTag = "", FirstLetter = "B", NumberOfStrokes = 9, Category = "赞美" };
            var b = new HymnSong { Name = "b", No = 1, MultiTag = "b", FirstLetter = "A", NumberOfStrokes = 9, Category = "祷告" };
            var c = new HymnSong { Name = "c", No = 1, MultiTag = "a", FirstLetter = "C", NumberOfStrokes = 4, Category = "赞美" };
            var d = new HymnSong { Name = "d", No = 1, MultiTag = "", FirstLetter = "A", NumberOfStrokes = 4, IsAddendum = true, Category = "祷告" };
            var e = new HymnSong { Name = "e", No = 2, MultiTag = "", FirstLetter = null };
            string Order(IComparer<HymnSong> comparer, params HymnSong[] more)
            {
                var list = new List<HymnSong> { a, b, c, d };
                list.AddRange(more);
                list.Sort(comparer);
                return string.Concat(list.Select(s => s.Name));
            }

            // Ordered by number, then tag: c (1, a), then b (1, b), then a (3). The addendum song
            // d comes last despite its number 1.
            Assert.Equal("cbad", Order(new SongComparer()));
            // By first letter: the two A songs come first, with b before d, then a (B), then c
            // (C).
            Assert.Equal("bdac", Order(new LetterComparer()));
            // A song with no first letter goes first, wherever it stood.
            Assert.Equal("ebdac", Order(new LetterComparer(), e));
            // Fewer strokes first. Within each equal pair the order matches the number order
            // above: c before d, b before a.
            Assert.Equal("cdba", Order(new StrokeComparer()));
            // Categories follow the given list, so both songs of the first category come first.
            // Inside each category the order is again b before d and c before a.
            Assert.Equal("bdca", Order(new CategoryComparer(new List<string> { "祷告", "赞美" })));
        }

        [Fact]
        public void DownloadHostFollowsGroupSpeedResponseAndErrors()
        {
            string url = TestService.Url;
            // DefaultGroup 2 makes the three g2 hosts the candidates for DownloadHost.
            Hosts.Parse(@"{DefaultGroup:2, GroupNames:'一AA二', UploadHost:'http://up', DownloadHosts:[
                {Url:'http://g1', Group:1, Type:1, ResponseTime:10},
                {Url:'http://g2a', Group:2, Type:1, ResponseTime:30},
                {Url:'http://g2b', Group:2, Type:3, ResponseTime:20},
                {Url:'http://g2slow', Group:2, Type:1, ResponseTime:99999},
                {Url:'http://p', Group:1, Type:2, ResponseTime:5}]}");
            var hosts = Hosts.Default;
            Assert.Equal("http://up", hosts.UploadHost);
            // Same speed in the default group: the faster answer wins; a host that never answered is out.
            Assert.Equal("http://g2b", hosts.DownloadHost);
            // A measured speed on the host matched by the URL's prefix outranks the response
            // times.
            hosts.SetSpeed("http://g2a/music/1.png", 500);
            Assert.Equal("http://g2a", hosts.DownloadHost);
            // The third error drops the measured speed again.
            for (int i = 0; i < 3; i++) hosts.SetError("http://g2a/x");
            // Index 1 is g2a, the host the errors were reported against.
            Assert.Equal(3, hosts.DownloadHosts[1].ErrorCount);
            Assert.Equal(0, hosts.DownloadHosts[1].Speed);
            // P-type downloads take types 2 and 3 only.
            Assert.Equal("http://p", hosts.PDownloadHost.Url);

            // The stand-in's list again, for the other tests.
            new ViewModels.LoadPageModel().UpdateHosts();
            TestService.WaitUntil(() => Hosts.Default.DownloadHost == url);
        }
    }
}
