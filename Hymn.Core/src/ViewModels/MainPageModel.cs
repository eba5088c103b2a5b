/*
 * Backs the main page with server sync and local file handling. Online calls build a request with
 * NewRestRequest and run it through ExecuteAsync; an empty Msg on the returned ActionResult counts
 * as success, and Result then holds the payload. Version, lyric, image and book calls return data
 * to the caller, while DownloadOfflineDB extracts a downloaded archive beside the offline
 * database. The local helpers move between books in Book.AllBooks order, delete a song's cached
 * files, and read lyrics from a cached file or the offline database.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;
using Hymn.Models;
using Hymn.Utils;
using System.Collections.Generic;
using Hymn.Services;
using Newtonsoft.Json;
using Hymn.Core;

namespace Hymn.ViewModels
{
    public class MainPageModel : BaseViewModel
    {
        #region OnlineUpdate

        public async Task<ActionResult> CheckUpdate()
        {
            // Sends the current offline database version as a header so the server can compare it
            // with its own.
            var request = NewRestRequest("sync/version_check", Method.GET);
            request.AddHeader("local_version", OfflineDB.GetLocalVer().ToString());

            return await ExecuteAsync(request);
        }

        public void DownloadOfflineDB()
        {
            while (true)
            {
                var request = NewRestRequest("sync/updated_db", Method.GET);

                RestClient client = new RestClient(Hosts.Default.DownloadHost);

                // The download goes to Hosts.Default.DownloadHost, not the client ExecuteAsync
                // uses by default, and the response bytes are treated as a zip archive.
                var bytes = client.DownloadData(request);

                var zipFileStream = new MemoryStream(bytes);

                // Extracts into the folder holding the database file, so the archive's entries
                // replace files next to it.
                var destDir = new FileInfo(OfflineDB.dbName).Directory.FullName;

                ZipUtils.ExtractToDirectory(zipFileStream, destDir);

                // Reads the version back after extraction, so the stored value reflects the newly
                // extracted database.
                OptionHelper.WriteInt("login", KeyNames.OfflineDBVersion, OfflineDB.GetLocalVer());
                break;
            }

        }

        #endregion

        #region 【本地文件操作】
        public Book GetNextBook(HymnSong currentSong)
        {
            if (currentSong == null)
                return null;
            // Returns null when the song is null, there are fewer than two books, or the song's
            // book is not found.
            if (Book.AllBooks.Count <= 1)
                return null;
            Book currentBook = Book.FindByName(currentSong.BookName);
            if (currentBook == null)
                return null;
            int index = Book.AllBooks.IndexOf(currentBook);
            index = index + 1;
            // Wraps around: with 3 books and the current one at index 2, index becomes 3, which is
            // past 2, so it returns the first book.
            if (index > Book.AllBooks.Count - 1)
            {
                index = 0;
            }
            return Book.AllBooks[index];
        }

        public Book GetPreviousBook(HymnSong currentSong)
        {
            if (currentSong == null)
                return null;
            if (Book.AllBooks.Count <= 1)
                return null;
            Book currentBook = Book.FindByName(currentSong.BookName);
            if (currentBook == null)
                return null;
            int index = Book.AllBooks.IndexOf(currentBook);
            index = index - 1;
            if (index < 0)
            {
                // Wraps backwards: from index 0 it moves to the last book.
                index = Book.AllBooks.Count - 1;
            }
            return Book.AllBooks[index];
        }

        /// <summary>
        /// Each case prefers the path stored on the song and clears it after deleting; otherwise it
        /// deletes the file derived from the id. An unrecognised type deletes nothing and returns
        /// true.
        /// </summary>
        public bool DeleteFile(HymnSong song, string type)
        {
            bool result = true;
            switch (type)
            {
                case "ID":
                    if (!string.IsNullOrEmpty(song.MP3Path))
                    {
                        result = FileUtils.DeleteFile(song.MP3Path);
                        song.MP3Path = string.Empty;
                    }
                    //通过id获取文件
                    else
                        result = FileUtils.DeleteFile(Global.GetMusicPath(song.GId));
                    break;
                case "MP3":
                    // The "MP3" case works on MidPath and BId, while "ID" works on MP3Path and
                    // GId.
                    if (!string.IsNullOrEmpty(song.MidPath))
                    {
                        result = FileUtils.DeleteFile(song.MidPath);
                        song.MidPath = string.Empty;
                    }
                    //通过id获取文件
                    else
                        result = FileUtils.DeleteFile(Global.GetMusicPath(song.BId));
                    break;
                case "Words":
                    result = FileUtils.DeleteFile(song.SongPath);
                    song.SongPath = string.Empty;
                    break;
                default:
                    break;
            }
            return result;
        }
        #endregion

        #region 【Lrc操作】

        public string GetLrc(HymnSong song, bool isMP3Type)
        {
            // Reads from the offline database directly, skipping the cached file that GetLrc(int)
            // checks first.
            return OfflineDB.GetLrc(isMP3Type ? song.GId : song.BId);
        }

        public string GetLrc(int musicId)
        {
            //优先使用歌词缓存
            var lrcPath = Global.GetLrcPath(musicId);
            if (File.Exists(lrcPath))
            {
                return FileUtils.ReadString(lrcPath);
            }
            //匹配本地数据库中歌词内容
            return OfflineDB.GetLrc(musicId);
        }

        public async Task<string> DownloadLrcAsync(int musicId)
        {
            var request = NewRestRequest($"sync/lrc?musicId={musicId}", Method.GET);
            var result = await ExecuteAsync(request);
          
            // Any non-empty Msg means failure, and the caller gets an empty string instead of
            // null.
            if (string.IsNullOrEmpty(result.Msg))
                return result.Result.ToString();
            else
                return "";
        }
        #endregion

        #region 【图片缓存】

        public async Task<List<HymnSong>> UpdateImagesAsync(int imageTimestamp)
        {
            var imageUpdateRequest = NewRestRequest($"sync/image_lib?version={imageTimestamp}", Method.GET);

            // The login header is added only when a login name is set.
            if (!string.IsNullOrEmpty(Global.LoginName))
            {
                imageUpdateRequest.AddHeader("Login-Name", Global.LoginName);
            }
            // Goes to the catalogue host. It returns null on failure, so callers must tell that
            // apart from an empty list.
            var anResult = await ExecuteAsync(imageUpdateRequest, new RestClient(Global.CatalogueHost));
            if (string.IsNullOrEmpty(anResult.Msg))
            {
                var jsonResult = anResult.Result.ToString();
                return JsonConvert.DeserializeObject<List<HymnSong>>(jsonResult);
            }
            return null;
        }
        #endregion
         
        #region 诗歌目录

        public async Task<List<Book>> UpdateBooksAsync(int bookTimestamp)
        {
            List<Book> lBooks = null;
            var bookUpdateRequest = NewRestRequest($"sync/book?version={bookTimestamp}", Method.GET);

            // Like the image update, a failed request leaves lBooks null.
            var anResult = await ExecuteAsync(bookUpdateRequest, new RestClient(Global.CatalogueHost));

            if (string.IsNullOrEmpty(anResult.Msg))
            {
                string jsonResult = anResult.Result.ToString();
                lBooks = JsonConvert.DeserializeObject<List<Book>>(jsonResult);
            }

            return lBooks;
        }

        #endregion
    }
}
