using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Hymn.Utils;
using Hymn.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// LAN transfer: the file server on a data folder and the transfer client, on 127.0.0.1.
    /// </summary>
    public class TransferTests
    {
        /// <summary>
        /// One HttpClient is shared by all tests in this class.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        // Serves a fresh data folder (Settings.RootPath) on a free port, then stops and restores it.
        private static void Serve(Action<HttpServer, string, string> test, bool acceptPost = false, bool ignoreExist = false)
        {
            string old = Settings.RootPath;
            string root = Path.Combine(TestSetup.DataHome, "transfer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "music", "1"));
            File.WriteAllText(Path.Combine(root, "song.txt"), "root");
            File.WriteAllText(Path.Combine(root, "music", "a.mp3"), "abc");
            File.WriteAllText(Path.Combine(root, "music", "1", "b.html"), "<p>b</p>");
            Settings.RootPath = root;
            // The port comes from TestService.FreePort, and the base URL handed to the test ends
            // in a slash.
            int port = TestService.FreePort();
            var server = new HttpServer(port, "") { AcceptPost = acceptPost, IgnoreExist = ignoreExist };
            try
            {
                server.bytes();
                Assert.True(server.Start());
                test(server, $"http://127.0.0.1:{port}/", root);
            }
            finally
            {
                server.Stop();
                Settings.RootPath = old;
            }
        }

        private static (HttpStatusCode, string) Post(string url, string path, HttpContent content)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            // The target path travels Base64-encoded in a "path" header, not in the URL.
            request.Headers.Add("path", Base64.Encode(path));
            var response = client.Send(request);
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        private static HttpContent Multipart(string text)
        {
            var body = new MultipartFormDataContent();
            // A plain field plus a file part. The server stores only the file part's bytes.
            body.Add(new StringContent("x"), "\"name\"");
            body.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "\"info\"", "\"f.txt\"");
            return body;
        }

        [Fact]
        public void ListingIsReadBackThroughConnect()
        {
            Serve((server, url, root) =>
            {
                Assert.True(server.IsActive);
                // Connect lists the tree recursively, folders before files at each level.
                // Connecting to a subfolder's URL lists only that folder's entries.
                var items = new TransferViewModel().Connect(url);
                // Files at the top of the data folder are not served; everything below is, with '/' paths.
                Assert.Equal(new[] { "/music:folder", "/music/1:folder", "/music/1/b.html:info", "/music/a.mp3:info" },
                    items.Select(i => i.Path + ":" + i.Type));
                Assert.Equal(new[] { "b.html" }, new TransferViewModel().Connect(url + "music/1").Select(i => i.Name));
                // Stop clears IsActive.
                server.Stop();
                Assert.False(server.IsActive);
            });
        }

        [Fact]
        public void FileIsFetchedWithTypeByExtension()
        {
            Serve((server, url, root) =>
            {
                Assert.Equal("abc", TransferViewModel.Get(url + "music/a.mp3"));
                var response = client.GetAsync(url + "music/1/b.html").Result;
                Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
                Assert.Equal("<p>b</p>", response.Content.ReadAsStringAsync().Result);
                // Reached under a machine name that holds the port's digits, the path asked for is served.
                var named = new HttpRequestMessage(HttpMethod.Get, url + "music/a.mp3");
                // The Host header is a machine name that ends in the port number.
                named.Headers.Host = "pc" + new Uri(url).Port;
                Assert.Equal("abc", client.Send(named).Content.ReadAsStringAsync().Result);
                // A missing path is answered, not left open.
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync(url + "music/none.mp3").Result.StatusCode);
            });
        }

        [Fact]
        public void PostedFileIsStored()
        {
            Serve((server, url, root) =>
            {
                // The reply contains "pending!", and the file part's text is written under upload,
                // which did not exist before.
                var (status, text) = Post(url, "/upload/new.txt", Multipart("新的"));
                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Contains("pending!", text);
                Assert.Equal("新的", File.ReadAllText(Path.Combine(root, "upload", "new.txt")));
                // A body that is not multipart is stored as it is.
                Post(url, "/upload/raw.bin", new ByteArrayContent(new byte[] { 1, 2, 3 }));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(root, "upload", "raw.bin")));
            }, acceptPost: true);
        }

        [Fact]
        public void PostIsRefusedWhenDisabled()
        {
            Serve((server, url, root) =>
            {
                var (status, text) = Post(url, "/upload/new.txt", Multipart("x"));
                Assert.Equal(HttpStatusCode.MethodNotAllowed, status);
                Assert.Contains("POST disabled!", text);
                Assert.False(File.Exists(Path.Combine(root, "upload", "new.txt")));
            });
        }

        [Fact]
        public void ExistingFileIsKeptWhenIgnoreExist()
        {
            Serve((server, url, root) =>
            {
                // With IgnoreExist, the server answers "exists!" and the file keeps its old
                // content.
                var (status, text) = Post(url, "/music/a.mp3", Multipart("new"));
                Assert.Contains("exists!", text);
                Assert.Equal("abc", File.ReadAllText(Path.Combine(root, "music", "a.mp3")));
            }, acceptPost: true, ignoreExist: true);
        }

        [Fact]
        public void PathOutsideRootIsRefused()
        {
            Serve((server, url, root) =>
            {
                // A path that climbs above the root gets 403 with "forbidden!", and nothing is
                // written beside the data folder.
                var (status, text) = Post(url, "/../outside.txt", Multipart("x"));
                Assert.Equal(HttpStatusCode.Forbidden, status);
                Assert.Contains("forbidden!", text);
                Assert.False(File.Exists(Path.Combine(TestSetup.DataHome, "outside.txt")));
            }, acceptPost: true);
        }

        [Fact]
        public void ListFilesListsLocalFolder()
        {
            Serve((server, url, root) =>
            {
                var items = new TransferViewModel().ListFiles(root);
                // Locally the files at the top are listed too.
                Assert.Contains(items, i => i.Path == "/song.txt" && i.Type == "info");
                Assert.Contains(items, i => i.Path == "/music/1" && i.Type == "folder");
                // Five entries: song.txt, music, music/1, b.html and a.mp3.
                Assert.Equal(5, items.Count);
            });
        }

        [Fact]
        public void EmptyRootPathServesWorkingFolder()
        {
            // WPF keeps RootPath empty: the data folder is then the working folder.
            string old = Settings.RootPath, cwd = Environment.CurrentDirectory;
            string root = Path.Combine(TestSetup.DataHome, "transfer-cwd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "music"));
            File.WriteAllText(Path.Combine(root, "music", "a.mp3"), "abc");
            int port = TestService.FreePort();
            var server = new HttpServer(port, "");
            try
            {
                Settings.RootPath = "";
                Environment.CurrentDirectory = root;
                Assert.True(server.Start());
                Assert.Equal(new[] { "/music", "/music/a.mp3" }, new TransferViewModel().Connect($"http://127.0.0.1:{port}/").Select(i => i.Path));
            }
            finally
            {
                server.Stop();
                Environment.CurrentDirectory = cwd;
                Settings.RootPath = old;
            }
        }

        /// <summary>
        /// The key is derived from the transfer key setting at 16 bytes, as the server does for the
        /// file route.
        /// </summary>
        private static readonly byte[] key = AESHelper.GetAESKey(Settings.Default.Safety_TransferKey, 16);

        [Fact]
        public void FileIsDownloadedWholeWithItsMD5()
        {
            Serve((server, url, root) =>
            {
                string path = Path.Combine(root + "-client", "b.html");
                Directory.CreateDirectory(root + "-client");
                // A POST on the file route returns the whole file, gzip-compressed and then
                // encrypted. The test decrypts it, decompresses it and writes it out.
                var request = new HttpRequestMessage(HttpMethod.Post, url + "file/" + Uri.EscapeDataString("/music/1/b.html"));
                using (var resp = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result)
                {
                    using (var gstream = new GZipStream(new MemoryStream(AESHelper.AESDecrypt(Misc.ToByteArray(resp.Content.ReadAsStreamAsync().Result), key, new sbyte[16])), CompressionMode.Decompress))
                    using (var fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
                        gstream.CopyTo(fileStream);
                    // Compress-size equals the length written to disk, and Full-File-MD5 is the
                    // Base64 MD5 of the complete file.
                    Assert.Equal(new FileInfo(path).Length, long.Parse(resp.Headers.GetValues("compress-size").First()));
                    Assert.Equal(resp.Headers.GetValues("Full-File-MD5").First(), Convert.ToBase64String(MD5.Create().ComputeHash(File.ReadAllBytes(path))));
                }
                Assert.Equal("<p>b</p>", File.ReadAllText(path));
            });
        }

        [Fact]
        public void PartialDownloadIsResumedWithSkip()
        {
            Serve((server, url, root) =>
            {
                File.WriteAllText(Path.Combine(root, "music", "a.mp3"), "the whole song");
                string path = Path.Combine(root + "-client", "a.mp3");
                Directory.CreateDirectory(root + "-client");
                File.WriteAllText(path, "the wh");
                using (var writer = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, url + "file/" + Uri.EscapeDataString("/music/a.mp3"));
                    // The client already holds "the wh" (6 characters), so skip is 6. With
                    // as-slice, the remaining 8 characters come back as plain bytes and are
                    // appended at the end, making 14 characters in all.
                    request.Headers.Add("skip", writer.Length.ToString());
                    request.Headers.Add("as-slice", "1");
                    writer.Seek(0, SeekOrigin.End);
                    using (var resp = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result)
                    {
                        resp.Content.ReadAsStreamAsync().Result.CopyTo(writer);
                        Assert.Equal(writer.Length, long.Parse(resp.Headers.GetValues("compress-size").First()));
                    }
                }
                Assert.Equal("the whole song", File.ReadAllText(path));
            });
        }

        [Fact]
        public void FolderTreeIsCreated()
        {
            Serve((server, url, root) =>
            {
                // The connect check lists the root.
                Assert.Equal(4, JToken.Parse(client.GetStringAsync(url + "dir/").Result).Count());
                var listing = JToken.Parse(client.GetStringAsync(url + "dir/" + Uri.EscapeDataString("/music")).Result);
                // Directory.Create makes the folders in this machine's data folder.
                Settings.RootPath = root + "-client";
                Models.TransferModel.Directory.FromJToken(listing).Create("music");
                Assert.True(Directory.Exists(Path.Combine(root + "-client", "music", "1")));
            });
        }

        [Fact]
        public void FileIsUploadedWithPutAndResumed()
        {
            Serve((server, url, root) =>
            {
                string path = Path.Combine(root + "-client", "up.txt");
                Directory.CreateDirectory(root + "-client");
                File.WriteAllText(path, "sent from the client");
                Directory.CreateDirectory(Path.Combine(root, "up"));
                File.WriteAllText(Path.Combine(root, "up", "held.txt"), "sent f");
                // A new file sent whole, then one an interrupted upload left in part.
                foreach (var (name, held) in new[] { ("new.txt", 0), ("held.txt", 6) })
                {
                    string file = url + "file/" + Uri.EscapeDataString("/up/" + name);
                    // A GET on the file route returns how much of the file the server already
                    // holds: 0 for the new file, 6 for held.txt.
                    var start = long.Parse(JToken.Parse(client.GetStringAsync(file).Result).ToString());
                    Assert.Equal(held, start);
                    var wStream = new HttpRequestMessage(HttpMethod.Put, file);
                    wStream.Headers.Add("skip", start.ToString());
                    using (var fileStream = new FileStream(path, FileMode.Open))
                    using (var outStream = new MemoryStream())
                    {
                        // Only the part after that offset is compressed and sent. Size is the
                        // compressed length, and full-size is the whole file's length.
                        fileStream.Seek(start, SeekOrigin.Begin);
                        using (var gzip = new GZipStream(outStream, CompressionMode.Compress))
                            fileStream.CopyTo(gzip);
                        var buffer = outStream.ToArray();
                        wStream.Content = new ByteArrayContent(AESHelper.AESEncrypt(buffer, key, new sbyte[16]));
                        wStream.Headers.Add("size", buffer.LongLength.ToString());
                        wStream.Headers.Add("full-size", fileStream.Length.ToString());
                        // CopyTo left the stream at its end, so it is rewound before the whole
                        // file's MD5 is taken.
                        fileStream.Seek(0, SeekOrigin.Begin);
                        wStream.Headers.Add("full-file-md5", Convert.ToBase64String(MD5.Create().ComputeHash(fileStream)));
                        Assert.Equal(HttpStatusCode.OK, client.Send(wStream).StatusCode);
                    }
                    Assert.Equal("sent from the client", File.ReadAllText(Path.Combine(root, "up", name)));
                }
            }, acceptPost: true);
        }

        [Fact]
        public void TransferRoutesRefuseUploadsAndPathsOutsideRoot()
        {
            Serve((server, url, root) =>
            {
                // Sends an encrypted empty body to the file route and returns only the status
                // code.
                HttpStatusCode Send(HttpMethod method, string path) =>
                    client.Send(new HttpRequestMessage(method, url + "file/" + Uri.EscapeDataString(path)) { Content = new ByteArrayContent(AESHelper.AESEncrypt(new byte[0], key, new sbyte[16])) }).StatusCode;
                // With AcceptPost off, PUT is refused with 405 and no file is made.
                Assert.Equal(HttpStatusCode.MethodNotAllowed, Send(HttpMethod.Put, "/up/new.txt"));
                Assert.False(File.Exists(Path.Combine(root, "up", "new.txt")));
                server.AcceptPost = true;
                Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Put, "/../outside.txt"));
                Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Post, "/../outside.txt"));
                Assert.False(File.Exists(Path.Combine(TestSetup.DataHome, "outside.txt")));
                // A file already there is kept while IgnoreExist.
                server.IgnoreExist = true;
                Send(HttpMethod.Put, "/music/a.mp3");
                Assert.Equal("abc", File.ReadAllText(Path.Combine(root, "music", "a.mp3")));
            });
        }
    }
}
