/*
 * Fetches and edits a remote catalogue of uploaded music for the hymn app and keeps the results in
 * five observable lists for the views to bind to. Each Show method empties its list, sends a
 * request through the base class's NewRestRequest and ExecuteAsync, and refills the list from the
 * JSON in Result. An empty or null Msg is treated as success, and Msg is handed back to the
 * caller. Requests tied to the current user carry Global.LoginName in a header.
 */
using Hymn.Models;
using Hymn.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Hymn.ViewModels
{
    /// <summary>
    /// Holds one list per kind of listing, so loading one listing leaves the others unchanged.
    /// </summary>
    public class CloudViewModel : BaseViewModel
    {
        /// <summary>
        /// 当前上传的诗歌
        /// </summary>
        public ObservableCollection<Music> CurrentMusics { get; private set; }

        /// <summary>
        /// 最近上传的诗歌
        /// </summary>
        public ObservableCollection<Music> RecentMusics { get; private set; }

        /// <summary>
        /// 推荐的诗歌
        /// </summary>
        public ObservableCollection<Music> RecommendedMusics { get; private set; }

        /// <summary>
        /// 最热门的
        /// </summary>
        public ObservableCollection<Music> HottestMusics { get; private set; }

        /// <summary>
        /// 我上传的
        /// </summary>
        public ObservableCollection<Music> MyMusics { get; private set; }

        /// <summary>
        /// All five lists are created here and never reassigned by this class, so views can bind to
        /// them once.
        /// </summary>
        public CloudViewModel()
        {
            CurrentMusics = new ObservableCollection<Music>();
            RecentMusics = new ObservableCollection<Music>();
            RecommendedMusics = new ObservableCollection<Music>();
            HottestMusics = new ObservableCollection<Music>();
            MyMusics = new ObservableCollection<Music>();
        }

        /// <summary>
        /// 点赞
        /// </summary>
        public async Task<string> Zan(int musicId)
        {
            // The music id goes into ZAN_PATH through String.Format rather than into a header,
            // unlike the other calls.
            var request = NewRestRequest(String.Format(Strings.ZAN_PATH, musicId), RestSharp.Method.GET);
            request.AddHeader(Strings.HEAD_X_LOGIN_name, Global.LoginName);

            return (await ExecuteAsync(request)).Msg;
        }

        /// <summary>
        /// 删除歌曲
        /// </summary>
        public async Task<string> DeleteMusic(Music music)
        {
            var request = NewRestRequest(Strings.DELETE_MINE, RestSharp.Method.POST);
            request.AddHeader(Strings.HEAD_X_LOGIN_name, Global.LoginName);
            request.AddHeader(Strings.HEAD_MUSIC_ID, music.MusicId.ToString());
            var result = await ExecuteAsync(request);
            // The item leaves MyMusics only when Msg is empty, so the list still matches the
            // server after a failed delete.
            if (string.IsNullOrEmpty(result.Msg)) MyMusics.Remove(music);

            return result.Msg;
        }

        /// <summary>
        /// 显示当前诗歌下上传的歌谱、音频等
        /// </summary>
        public async Task<string> ShowCurrent(HymnSong song)
        {
            // The list is cleared before the await, so it shows empty while the request runs and
            // stays empty if Msg reports an error.
            CurrentMusics.Clear();
            var request = NewRestRequest(Strings.FIND_BY_ID_PATH, RestSharp.Method.GET);
            request.AddHeader(Strings.HEAD_SONG_ID, song.Id.ToString());
            var result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                // Result is turned back into a JSON string and parsed as a list of Music; this
                // runs only after the Msg check.
                var list = (JsonConvert.DeserializeObject<List<Music>>(result.Result.ToString()));
                // Unlike the other listings, this one adds every item without checking its book.
                foreach (var item in list)
                {
                    CurrentMusics.Add(item);
                }
            }

            return result.Msg;
        }

        /// <summary>
        /// 显示最近
        /// </summary>
        public async Task<string> ShowRecent()
        {
            RecentMusics.Clear();
            var request = NewRestRequest(Strings.RECENT_PATH, RestSharp.Method.GET);
            var result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                var list = (JsonConvert.DeserializeObject<List<Music>>(result.Result.ToString()));
                foreach (var item in list)
                {
                    // Items whose BookId is not found by Book.FindById are skipped, so the list
                    // shows only music for known books.
                    if (Book.FindById(item.BookId) == null) continue;
                    RecentMusics.Add(item);
                }
            }
            return result.Msg;
        }

        /// <summary>
        /// 显示推荐
        /// </summary>
        public async Task<string> ShowRecommended()
        {
            RecommendedMusics.Clear();
            var request = NewRestRequest(Strings.RECOMMENDED_PATH, RestSharp.Method.GET);
            var result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                var list = (JsonConvert.DeserializeObject<List<Music>>(result.Result.ToString()));
                foreach (var item in list)
                {
                    if (Book.FindById(item.BookId) == null) continue;
                    RecommendedMusics.Add(item);
                }
            }
            return result.Msg;
        }

        /// <summary>
        /// 显示最热门的
        /// </summary>
        public async Task<string> ShowHottest()
        {
            HottestMusics.Clear();
            var request = NewRestRequest(Strings.HOTTEST_PATH, RestSharp.Method.GET);
            var result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                var list = (JsonConvert.DeserializeObject<List<Music>>(result.Result.ToString()));
                foreach (var item in list)
                {
                    if (Book.FindById(item.BookId) == null) continue;
                    HottestMusics.Add(item);
                }
            }
            return result.Msg;
        }

        /// <summary>
        /// 我上传的
        /// </summary>
        public async Task<string> ShowMyMusic()
        {
            MyMusics.Clear();
            var request = NewRestRequest(Strings.MINE_PATH, RestSharp.Method.GET);
            // Sends the login header so the server returns only this user's uploads.
            request.AddHeader(Strings.HEAD_X_LOGIN_name, Global.LoginName);
            var result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                var list = (JsonConvert.DeserializeObject<List<Music>>(result.Result.ToString()));
                foreach (var item in list)
                {
                    if (Book.FindById(item.BookId) == null) continue;
                    MyMusics.Add(item);
                }
            }

            return result.Msg;
        }

        /// <summary>
        /// Returns the whole ActionResult rather than just Msg, and MyMusics is emptied until
        /// ShowMyMusic is called again.
        /// </summary>
        public async Task<ActionResult> Upload(HymnSong song, int type, byte[] bytes)
        {
            MyMusics.Clear();
            var request = NewRestRequest(Strings.UPLOAD_PATH, RestSharp.Method.POST);
            // The file name is the song name plus the suffix for the type; if Music.Suffix gave
            // mp3 for a song named Praise, the name would be Praise.mp3.
            request.AddFile(Strings.PARAM_PARH, bytes, $"{song.Name}.{Music.Suffix(type)}", Strings.CONTENT_TYPE);
            request.AddHeader(Strings.HEAD_X_LOGIN_name, Global.LoginName);
            request.AddHeader(Strings.HEAD_SONG_ID, song.Id.ToString());
            request.AddHeader(Strings.HEAD_TYPE, type.ToString());
            // A new RestClient on the upload host is passed in, so this request goes to a
            // different server from the other calls.
            return await ExecuteAsync(request, new RestSharp.RestClient(Hosts.Default.UploadHost));
        }

        /// <summary>
        /// Runs synchronously through Execute and blocks the caller until the server replies,
        /// unlike the other methods.
        /// </summary>
        public string ModifySinger(int musicId, string singer)
        {
            MyMusics.Clear();
            var request = NewRestRequest(Strings.MODIFY_SINGER_PATH, RestSharp.Method.POST);
            request.AddHeader(Strings.HEAD_X_LOGIN_name, Global.LoginName);
            // The body is a Music object with only MusicId and Singer set.
            request.AddJsonBody(new Music { MusicId = musicId, Singer = singer });

            return Execute(request).Msg;
        }
    }
}
