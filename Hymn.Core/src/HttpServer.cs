/*
 * Serves a folder tree over HTTP as JSON listings, static files and file transfers. Start begins
 * listening and hands each request from the accept loop to HandleRequest. HandleRequest sends
 * "/file/…" routes to TransferFile, POST bodies to disk, and GET paths to a folder listing or a
 * file's bytes. Folder listings come from GetInfo and are cached in _infoMap; every upload empties
 * that cache. Every path taken from a request is checked with IsInsideRoot before any disk access,
 * and uploads and resume events are reported through BroadcastUtils.SendMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Hymn.Utils;
using Newtonsoft.Json.Linq;

namespace Hymn
{
    public class HttpServer
    {
        public const int DefaultPort = 1218;
        
        /// <summary>
        /// Start adds the listening prefix and starts this listener; Stop stops it, which also ends
        /// the accept loop.
        /// </summary>
        private HttpListener _httpListener;
        
        /// <summary>
        /// Read only when Start adds its prefix, so a change after Start has no effect on the
        /// running listener.
        /// </summary>
        private int _port = DefaultPort;
        
        /// <summary>
        /// Gates both the POST upload in HandleRequest and the PUT upload in TransferFile; either
        /// answers 405 while it is false.
        /// </summary>
        private bool _acceptPost;
        
        /// <summary>
        /// When true, an upload to a file that already exists is answered "exists!" and the file on
        /// disk is left untouched.
        /// </summary>
        private bool _ignoreExist;
        
        /// <summary>
        /// Cache of folder listings keyed by the exact full-path string that was requested, so two
        /// spellings of one folder are cached apart. Start refills it with Root's listing, and
        /// every successful upload clears it.
        /// </summary>
        private Dictionary<string, JArray> _infoMap;

        // root is the client-tree folder the program serves from; it only allows its top (""), so the
        // server always serves Settings.RootPath.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpServer(int port, string root)
        {
            _port = port;
            _httpListener = new HttpListener();
            _infoMap = new Dictionary<string, JArray>();
            // Both flags start from TransferManager.Shared's settings and can later be changed
            // through AcceptPost and IgnoreExist.
            _acceptPost = TransferManager.Shared.AcceptPost;
            _ignoreExist = TransferManager.Shared.IgnoreWhenExists;
            // Registers this instance as the shared manager's server.
            TransferManager.Shared.Server = this;
        }

        // The program calls it between the constructor and Start; the listing is built by Start.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void bytes()
        {
        }

        public bool IsActive => _httpListener.IsListening;
        public int Port
        {
            get => _port;
            set => _port = value;
        }

        public bool AcceptPost
        {
            get => _acceptPost;
            set => _acceptPost = value;
        }

        public bool IgnoreExist
        {
            get => _ignoreExist;
            set => _ignoreExist = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Start()
        {
            _httpListener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
            // The "*" host makes the listener answer on every host name for this port.
            _httpListener.Prefixes.Add($"http://*:{Port}/");
            try
            {
                _httpListener.Start();
                // Not awaited: the accept loop runs on its own while Start goes on to build the
                // first listing.
                ListenClientAPIAsync();
                _infoMap.Clear();
                // Any exception in this block, including one from building the listing after the
                // listener has started, makes Start return false.
                var root = GetInfo(new DirectoryInfo(Root), true);
                _infoMap.Add(Root, root);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            _httpListener.Stop();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void ListenClientAPIAsync()
        {
            // After Stop, the pending GetContextAsync fails; the catch logs it and this condition
            // then ends the loop.
            while (_httpListener.IsListening)
            {
                try
                {
                    var context = await _httpListener.GetContextAsync();
                    // Not awaited, so the loop goes straight back to accept the next request.
                    HandleRequest(context);
                }
                catch (Exception ex)
                {
                    LogUtils.Error("Failed => ListenClientAPIAsync", ex);
                }
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void HandleRequest(HttpListenerContext context)
        {
            HttpListenerResponse response = null;
            FileInfo file = null;
            try
            {
                response = context.Response;
                // Defaults for every answer; the file branches below replace the content type.
                response.StatusCode = 200;
                response.ContentType = "application/json";
                response.ContentEncoding = System.Text.Encoding.UTF8;
                var request = context.Request;
                if (request.Url.ToString().ToLower().Contains("favicon"))
                {
                    // The finally block still closes the response, so the client receives an empty
                    // 200.
                    return;
                }

                // The transfer view's routes: dir/ and file/ with the path from the root, escaped whole.
                var route = Regex.Match(request.RawUrl, "^/(dir|file)/([^/]*)$");
                // When the regex does not match, group 2 is empty and routePath is just Root. With
                // a match such as "/file/%2Fa%2Fb.txt", group 2 unescapes to "/a/b.txt", giving
                // Root + "/a/b.txt", the form the listing's paths take.
                var routePath = Root + Uri.UnescapeDataString(route.Groups[2].Value);
                if (route.Success && !IsInsideRoot(routePath))
                {
                    response.StatusCode = 403;
                    WriteJsonResponse(response, "forbidden!");
                    return;
                }

                // Group 1 is empty unless the regex matched, so only a real "/file/…" route
                // reaches TransferFile, whatever the HTTP method.
                if (route.Groups[1].Value == "file")
                {
                    await TransferFile(request, response, new FileInfo(routePath));
                    return;
                }

                switch (request.HttpMethod)
                {
                    case "POST":
                    {
                        if (!_acceptPost)
                        {
                            response.StatusCode = 405;
                            WriteJsonResponse(response, "POST disabled!");
                            return;
                        }

                        var headerCollection = context.Request.Headers;
                        string unescapeFilePath = string.Empty;
                        string saveFile = string.Empty;
                        // The header name is compared exactly. If several keys equal "path", the
                        // last one wins.
                        foreach (var key in headerCollection.AllKeys)
                        {
                            if (key.Equals("path"))
                            {
                                // The header carries the path as Base64 text; once decoded it is
                                // appended to Root, just as the listing's paths are.
                                unescapeFilePath = Base64.Decode(headerCollection[key]);
                                saveFile = Root + unescapeFilePath;
                            }
                        }

                        if (string.IsNullOrEmpty(saveFile))
                        {
                            // A POST with no "path" header gets an empty 200 once finally closes
                            // the response.
                            return;
                        }

                        if (!IsInsideRoot(saveFile))
                        {
                            response.StatusCode = 403;
                            WriteJsonResponse(response, "forbidden!");
                            return;
                        }

                        var dest = new FileInfo(saveFile);
                        if (dest.Exists && _ignoreExist)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            dic.Add("method", "file_download_ignore");
                            dic.Add("path", unescapeFilePath);
                            dic.Add("full-path", saveFile);
                            // The skip is reported under the same "file.download" event that the
                            // other branches use, with "method" telling the cases apart.
                            BroadcastUtils.SendMessage("file.download", dic);
                            WriteJsonResponse(response, "exists!");
                            return;
                        }

                        // Parent folders are created first, since Open cannot create a file in a
                        // missing folder.
                        if (!dest.Directory.Exists) dest.Directory.Create();

                        // FileMode.Create truncates an existing file, so the upload replaces it
                        // entirely.
                        var writer = dest.Open(FileMode.Create);
                        // The body is read once, so a body that is not multipart is still stored as it is.
                        var body = Misc.ToByteArray(request.InputStream);
                        var parser = new HttpMultipartParser(new MemoryStream(body), "info");
                        var data = parser.Success ? parser.FileContents : body;
                        writer.Write(data, 0, data.Length);
                        writer.Close();
                        writer.Dispose();
                        // The new file changes the listings of the folders above it.
                        _infoMap.Clear();
                        
                        Dictionary<string, object> info = new Dictionary<string, object>();
                        info.Add("method", "file_download_start");
                        info.Add("path", unescapeFilePath);
                        info.Add("full-path", saveFile);
                        BroadcastUtils.SendMessage("file.download", info);
                        // The file has already been written at this point; the client is answered
                        // "pending!" in the same JSON shape as the other replies.
                        WriteJsonResponse(response, "pending!");
                        break;
                    }
                    case "GET":
                    {
                        // The URL's path itself: the port's digits may also stand in the host name, or
                        // be left out (port 80).
                        string query = request.Url.LocalPath.ToLower();
                        // "/" lists Root itself; a "/dir/…" route uses its unescaped path; any
                        // other path, lowercased, is appended to Root.
                        var rootPath = Root;
                        if (route.Success) rootPath = routePath;
                        else if (!query.Equals("/")) rootPath = Root + query;
                        if (!IsInsideRoot(rootPath))
                        {
                            response.StatusCode = 403;
                            WriteJsonResponse(response, "forbidden!");
                            break;
                        }

                        var dir = new DirectoryInfo(rootPath);
                        file = new FileInfo(rootPath);
                        if (dir.Exists)
                        {
                            JArray info;
                            // A cached listing is reused until an upload clears the cache, so
                            // files added on disk by other means do not show up before then.
                            if (_infoMap.ContainsKey(rootPath))
                            {
                                info = _infoMap[rootPath];
                            }
                            else
                            {
                                info = GetInfo(dir, true);
                                _infoMap.Add(rootPath, info);
                            }

                            var streamWriter = new StreamWriter(response.OutputStream, Encoding.UTF8);
                            streamWriter.Write(info.ToString());
                            streamWriter.Close();
                            // Closing the writer flushes the JSON into the output stream before
                            // the response is closed.
                            response.Close();
                            break;
                        }

                        if (file.Exists)
                        {
                            string type;
                            var name = file.Name.ToLower();
                            // Only .html, .css and .js get their own types; every other file is
                            // sent as text/plain.
                            if (name.EndsWith(".html")) type = "text/html";
                            else if (name.EndsWith(".css")) type = "text/css";
                            else if (name.EndsWith(".js")) type = "text/javascript";
                            else type = "text/plain";
                            // The length is set before copying so that the response is sent with a
                            // known size instead of chunked.
                            response.ContentLength64 = file.Length;
                            response.ContentType = type;
                            var reader = file.OpenRead();
                            await reader.CopyToAsync(response.OutputStream);
                            reader.Close();
                            reader.Dispose();
                            response.Close();

                            Dictionary<string, object> sent = new Dictionary<string, object>();
                            sent.Add("method", "file_upload_finish");
                            // The path reported is the lowercased URL path, not the file's own
                            // spelling; the real file appears under "full-path".
                            sent.Add("path", query);
                            sent.Add("full-path", file.FullName);
                            BroadcastUtils.SendMessage("file.download", sent);
                            break;
                        }

                        // Neither a folder nor a file: a 404 with an empty body, closed by
                        // finally.
                        response.StatusCode = 404;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends up here, including a malformed "skip" header or a file that
                // cannot be opened.
                LogUtils.Error("Dispose failed!", ex);
            }
            finally
            {
                // Every answer ends here, so no client waits on a request left open.
                response?.Close();
            }
        }
        
        // file/: GET answers the bytes held (where an upload resumes); POST sends the file gzip'd then
        // AES-encrypted, or with as-slice its rest from skip as it is; PUT stores an upload's rest from skip.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task TransferFile(HttpListenerRequest request, HttpListenerResponse response, FileInfo file)
        {
            // A missing "skip" header counts as 0. A value that is not a number makes long.Parse
            // throw, and HandleRequest's catch logs it.
            long skip = long.Parse(request.Headers["skip"] ?? "0");
            var key = AESHelper.GetAESKey(Settings.Default.Safety_TransferKey, 16);
            switch (request.HttpMethod)
            {
                case "GET":
                {
                    // The answer is the file's current length as decimal text, for example "4096",
                    // or "0" when the file does not exist, so a client knows how many bytes to
                    // skip.
                    var data = Encoding.UTF8.GetBytes((file.Exists ? file.Length : 0).ToString());
                    await response.OutputStream.WriteAsync(data, 0, data.Length);
                    break;
                }
                case "POST":
                {
                    if (!file.Exists)
                    {
                        response.StatusCode = 404;
                        break;
                    }

                    // The client counts the file's own bytes against compress-size in both forms.
                    response.Headers.Add("compress-size", file.Length.ToString());
                    using (var reader = file.OpenRead())
                    {
                        // Hashing reads the whole stream, so the following Seek must set the
                        // position again: to skip for a slice, or to 0 for the compressed form.
                        response.Headers.Add("Full-File-MD5", Convert.ToBase64String(MD5.Create().ComputeHash(reader)));
                        bool slice = request.Headers["as-slice"] == "1";
                        // For a slice of a 1000-byte file with skip 600, the reader starts at byte
                        // 600 and the last 400 bytes are sent uncompressed.
                        reader.Seek(slice ? skip : 0, SeekOrigin.Begin);
                        if (slice)
                        {
                            await reader.CopyToAsync(response.OutputStream);
                            break;
                        }

                        var gzipped = new MemoryStream();
                        // The gzip stream is disposed before ToArray so that its final block is
                        // written; ToArray still works on the MemoryStream once it is closed.
                        using (var gzip = new GZipStream(gzipped, CompressionMode.Compress)) await reader.CopyToAsync(gzip);
                        // The whole file is compressed and encrypted in memory before sending, so
                        // memory use grows with the file's size.
                        var data = AESHelper.AESEncrypt(gzipped.ToArray(), key, new sbyte[16]);
                        await response.OutputStream.WriteAsync(data, 0, data.Length);
                    }
                    break;
                }
                case "PUT":
                {
                    if (!_acceptPost)
                    {
                        response.StatusCode = 405;
                        WriteJsonResponse(response, "POST disabled!");
                        break;
                    }

                    if (file.Exists && _ignoreExist)
                    {
                        WriteJsonResponse(response, "exists!");
                        break;
                    }

                    // The body must be the inverse of POST's form, encrypted with the same key and
                    // gzip'd inside, or the decrypt or the decompress fails.
                    var body = AESHelper.AESDecrypt(Misc.ToByteArray(request.InputStream), key, new sbyte[16]);
                    // Creating a folder that already exists does nothing, so this runs without a
                    // check.
                    file.Directory.Create();
                    using (var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
                    using (var writer = file.Open(FileMode.OpenOrCreate))
                    {
                        // SetLength(skip) makes the file exactly skip bytes long, dropping
                        // anything past it, and the decompressed rest is written from there. A
                        // 600-byte resume point on a 1000-byte file keeps bytes 0–599.
                        writer.SetLength(skip);
                        writer.Seek(skip, SeekOrigin.Begin);
                        await gzip.CopyToAsync(writer);
                    }
                    // The listing may now show a new file, so every cached listing is dropped.
                    _infoMap.Clear();
                    break;
                }
            }
        }

        // WPF keeps RootPath empty, meaning the working folder; the listing's paths need it in full.
        internal static string Root => string.IsNullOrEmpty(Settings.RootPath) ? Path.GetFullPath(".") : Settings.RootPath;

        private static bool IsInsideRoot(string path)
        {
            // An empty RootPath means the working folder, matching Root.
            var basePath = string.IsNullOrEmpty(Settings.RootPath) ? "." : Settings.RootPath;
            var root = Path.GetFullPath(basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // GetFullPath resolves "." and ".." segments, so "Root/../other" becomes a path
            // outside the root and fails the test.
            var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? basePath : path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The separator added to the prefix keeps a sibling such as "/srv/hymn2" from passing
            // for the root "/srv/hymn". The root itself and an empty path both pass.
            return full.Equals(root, StringComparison.Ordinal)
                   || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteJsonResponse(HttpListenerResponse resp, string text)
        {
            JObject json = new JObject();
            // Every JSON reply has the single form {"method": text}.
            json["method"] = text;
            byte[] data = System.Text.Encoding.UTF8.GetBytes(json.ToString());
            resp.ContentLength64 = data.Length;
            Stream stream = resp.OutputStream;
            stream.Write(data, 0, data.Length);
            // Both the stream and the response are closed here, so callers must write nothing
            // after this call.
            stream.Close();
            resp.Close();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static JArray GetInfo(DirectoryInfo dir, bool asServer)
        {
            JArray json = new JArray();
            // The walk is depth-first: each subfolder's entry comes first, then everything below
            // it, and finally the files directly in dir.
            var dirs = dir.GetDirectories();
            foreach (var subDir in dirs)
            {
                JObject info = new JObject();
                try
                {
                    info["name"] = subDir.Name;
                    // Every occurrence of Root is removed from the full name and backslashes
                    // become slashes; with Root "C:\data", "C:\data\a\b" becomes "/a/b".
                    info["path"] = subDir.FullName.Replace(Root, "").Replace(@"\", "/");
                    info["type"] = "folder";
                    json.Add(info);
                }
                catch (Exception ex)
                {
                    LogUtils.Error("Failed to get info", ex);
                }

                // Recursing outside the try means an unreadable subfolder throws out of the whole
                // listing instead of being logged.
                foreach (var datum in GetInfo(subDir, asServer))
                {
                    json.Add(datum);
                }
            }
            
            var fileInfos = dir.GetFiles();
            foreach (var fileInfo in fileInfos)
            {
                JObject info = new JObject();
                try
                {
                    // In server mode, files directly in Root are left out; only folders and files
                    // below them are listed.
                    if (asServer && fileInfo.Directory.FullName.Equals(Root))
                    {
                        continue;
                    }
                    
                    info["name"] = fileInfo.Name;
                    info["path"] = fileInfo.FullName.Replace(Root, "").Replace(@"\", "/");
                    // Files are tagged "info" and folders "folder"; this tag is the only way a
                    // client can tell the two apart.
                    info["type"] = "info";
                    json.Add(info);
                }
                catch (Exception ex)
                {
                    LogUtils.Error("Failed to get info", ex);
                }
            }
            
            return json;
        }
    }
}
