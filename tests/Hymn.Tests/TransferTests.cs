using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Hymn.Utils;
using Hymn.ViewModels;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// LAN transfer: the file server on a data folder and the transfer client, on 127.0.0.1.
    /// </summary>
    public class TransferTests
    {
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
            request.Headers.Add("path", Base64.Encode(path));
            var response = client.Send(request);
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        private static HttpContent Multipart(string text)
        {
            var body = new MultipartFormDataContent();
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
                var items = new TransferViewModel().Connect(url);
                // Files at the top of the data folder are not served; everything below is, with '/' paths.
                Assert.Equal(new[] { "/music:folder", "/music/1:folder", "/music/1/b.html:info", "/music/a.mp3:info" },
                    items.Select(i => i.Path + ":" + i.Type));
                Assert.Equal(new[] { "b.html" }, new TransferViewModel().Connect(url + "music/1").Select(i => i.Name));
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
                // A missing path is answered, not left open.
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync(url + "music/none.mp3").Result.StatusCode);
            });
        }

        [Fact]
        public void PostedFileIsStored()
        {
            Serve((server, url, root) =>
            {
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
    }
}
