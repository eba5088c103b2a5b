/*
 * Checks the start-up load chain against the test service: the databases, the books, the hosts and
 * the remote config. It also checks a second start over existing databases, a load whose service
 * has gone away, ZIP extraction and text encoding detection. TestService.Url is read first, and
 * TestService.LoadEnded shows that reading it has already run the whole load. The
 * unreachable-service test points the config at a second server and stops that server. It then
 * restores the first server's config and clears the recorded host, so later tests load normally.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Hymn.Models;
using Hymn.Utils;
using Hymn.ViewModels;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// The load chain the LoadPage runs at start: remote config, hosts, the three databases, the books.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void FirstRunLoadsDatabasesBooksHostsAndConfig()
        {
            string url = TestService.Url;
            Assert.True(TestService.LoadEnded);
            // Each of the three databases opens and is closed again.
            foreach (var db in new[] { Book.dbName, Personal.dbName, OfflineDB.dbName })
            {
                Assert.NotNull(SqliteUtils.GetConnection(db));
                SqliteUtils.Close(db);
            }
            Assert.Equal(new[] { "诗歌本", "补充本" }, Book.AllBooks.Select(b => b.Name));
            // The first book has four songs, and every song in the second book carries that book's
            // name.
            Assert.Equal(4, Book.AllBooks[0].Songs.Count);
            Assert.All(Book.AllBooks[1].Songs, s => Assert.Equal("补充本", s.BookName));
            // Download host and score host are both taken from the test service's address.
            Assert.Equal(url, Hosts.Default.DownloadHost);
            Assert.Equal(url, Hosts.Default.PDownloadHost.Url);
            // Stored compressed, read back plain.
            Assert.NotEqual(url, OptionHelper.ReadString("SYSTEM", "url_1", ""));
            Assert.Equal(url, OnlineConfig.Get("url_1"));
            Assert.Equal(url, Global.CatalogueHost);

            // The archives are extracted by ZipUtils; a file's folder need not have an entry of its own.
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("sub/x.txt").Open()))
                writer.Write("x");
            string dest = Path.Combine(TestSetup.DataHome, "unzip");
            ZipUtils.ExtractToDirectory(zip, dest);
            Assert.Equal("x", File.ReadAllText(Path.Combine(dest, "sub", "x.txt")));
        }

        [Fact]
        public void SecondRunKeepsTheDatabases()
        {
            // A marker table is created in each database before CopyFiles runs again. If the table
            // is still there afterwards, the existing files were kept. It is dropped afterwards,
            // so runs start alike.
            _ = TestService.Url;
            foreach (var db in new[] { Book.dbName, Personal.dbName, OfflineDB.dbName })
                SqliteUtils.Execute(db, "create table if not exists kept (x)");
            Global.CopyFiles();
            foreach (var db in new[] { Book.dbName, Personal.dbName, OfflineDB.dbName })
            {
                Assert.True(SqliteUtils.Check(db, "select 1 as _id from sqlite_master where name = 'kept'"));
                SqliteUtils.Execute(db, "drop table kept");
            }
        }

        [Fact]
        public void LoadWithServiceUnreachableStillEndsAndRecordsTheFailingHost()
        {
            string good = TestService.Url;
            // A second stand-in hands out its own hosts, then goes away.
            var other = TestService.StartServer();
            string gone = other.Urls.First();
            Settings.TestApiHost = gone;
            // Resetting the stored Timestamp to 0 makes Update fetch the config again, and the
            // fetched url_2 points at the second server. That server is stopped before loading.
            OptionHelper.WriteInt("DATA", "Timestamp", 0);
            OnlineConfig.Update();
            TestService.WaitUntil(() => OnlineConfig.Get("url_2") == gone);
            other.StopAsync().Wait();

            bool ended = false;
            // Load still calls its end callback, and it records the unreachable address under
            // mode/url. Both books are loaded all the same.
            new LoadPageModel().Load(() => ended = true);
            TestService.WaitUntil(() => ended && OptionHelper.ReadString("mode", "url", "") == gone);
            Assert.Equal(2, Book.AllBooks.Count);

            // Points the config back at the working service and clears the recorded host.
            Settings.TestApiHost = good;
            OptionHelper.WriteInt("DATA", "Timestamp", 0);
            OnlineConfig.Update();
            TestService.WaitUntil(() => OnlineConfig.Get("url_2") == good);
            OptionHelper.WriteString("mode", "url", "");
        }

        [Fact]
        public void TextFilesAreReadAsUtf8Utf16OrGb18030()
        {
            // As the program's start does: FileUtils reads GB18030 text.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var gb = Encoding.GetEncoding("GB18030");
            string path = Path.Combine(TestSetup.DataHome, "text.lrc");
            // Writes the text with the encoding's byte order mark, if it has one, and returns the
            // detected code page: 65001 for UTF-8, 54936 for GB18030 and 1200 for UTF-16
            // little-endian.
            int Detect(Encoding encoding)
            {
                File.WriteAllBytes(path, encoding.GetPreamble().Concat(encoding.GetBytes("奇异恩典")).ToArray());
                return FileUtils.GetEncoding(path).CodePage;
            }
            Assert.Equal(65001, Detect(new UTF8Encoding(false)));
            Assert.Equal(54936, Detect(gb));
            Assert.Equal(1200, Detect(Encoding.Unicode));

            // Only a later line shows that the file is not UTF-8.
            File.WriteAllBytes(path, gb.GetBytes("[ti:Amazing Grace]\n奇异恩典"));
            Assert.Equal(new[] { "[ti:Amazing Grace]", "奇异恩典" }, FileUtils.ReadLines(path));
        }
    }
}
