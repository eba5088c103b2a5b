/*
 * Loads a song's lyric record from a REST service, exposes its text and its editor and auditor
 * names to a bound view, and posts edited lyrics back. CurrentMusicId gates reloading: Show only
 * fetches when the id changes or a refresh is forced. isAuditor is cached in a nullable field, so
 * the roles request runs at most once per instance and decides whether the mode controls are
 * shown. Each request is treated as successful only when its Msg is empty.
 */
using System.Threading.Tasks;
using Hymn.Models;
using Newtonsoft.Json;
using RestSharp;

namespace Hymn.ViewModels
{
    public class LrcMakerModel : WordsViewModel
    {

        #region 编辑器属性

        /// <summary>
        /// 当前编辑歌本
        /// </summary>
        public Book CurrentBook { get; private set; }
        /// <summary>
        /// 当前编辑歌曲内码
        /// </summary>
        public int CurrentMusicId { get; set; }
        /// <summary>
        /// 当前编辑歌曲
        /// </summary>
        public HymnSong CurrentSong { get; private set; }
        /// <summary>
        /// 歌词文字字号
        /// </summary>
        public int SongWordsFontSize
        {
            // The value is kept in the option store, under the MediaFontSizeCode section name and
            // this property's name, so it persists beyond this object.
            get => OptionHelper.ReadInt(nameof(Constants.MediaFontSizeCode), nameof(SongWordsFontSize), 20);
            set
            {
                OptionHelper.WriteInt(nameof(Constants.MediaFontSizeCode), nameof(SongWordsFontSize), value);
                // The change is announced by hand because no backing field in this class changes.
                OnPropertyChanged(nameof(SongWordsFontSize));
            }
        }
        /// <summary>
        /// 打标计数
        /// </summary>
        public int CheckCount { get; private set; }
        /// <summary>
        /// 当前打标行
        /// </summary>
        public int NoteIndex { get; set; }
        /// <summary>
        /// Null means the roles request has not run yet; Show fills it on its first load.
        /// </summary>
        private bool? isAuditor;
        /// <summary>
        /// Holds the record from the last successful load.
        /// </summary>
        private Lrc currentLrc;
        /// <summary>
        /// 是否显示模式
        /// </summary>
        public bool IsModeVisible { get; set; }
        #endregion

        #region 网页绑定部分

        /// <summary>
        /// 代码段显示
        /// </summary>
        public string TotalText { get; set; }
        /// <summary>
        /// 信息显示
        /// </summary>
        public string InfoText { get; set; }
        /// <summary>
        /// 信息显示框是否可见
        /// </summary>
        public bool IsInfoVisible { get; set; }
        /// <summary>
        /// 歌词编辑框
        /// </summary>
        public string WordsText { get; set; }
        #endregion

        /// <summary>
        /// 判断当前用户是否歌词审核员
        /// </summary>
        /// <returns>是，返回<code>true</code>，否则返回<code>false</code></returns>
        public async Task<bool> IsAuditor()
        {
            var request = NewRestRequest("roles", Method.GET);
            request.AddHeader(Constants.SessionLoginNameHeader, Global.LoginName);
            var result = await ExecuteAsync(request, null);
            // Any error message yields false; otherwise Result must print as a boolean word, or
            // bool.Parse throws.
            return !string.IsNullOrEmpty(result.Msg) ? false : bool.Parse(result.Result.ToString());
        }

        private async Task<ActionResult> GetLrcHistory(int musicId)
            => await ExecuteAsync(NewRestRequest($"history/{musicId}", Method.GET), null);

        /// <summary>
        /// 展示歌曲歌词
        /// </summary>
        /// <param name="song">歌曲</param>
        /// <param name="musicId">当前选择歌曲内码</param>
        /// <param name="refresh">强制刷新</param>
        /// <returns>正确返回空字符串，否则返回错误信息</returns>
        public async Task<string> Show(HymnSong song, int musicId, bool refresh = false)
        {
            // Calling again with the same id and no refresh returns an empty string and leaves
            // every property as it was.
            if (CurrentMusicId != musicId || refresh)
            {
                CurrentMusicId = musicId;
                CurrentSong = song;
                // Uses the cached answer first, so visibility is already right when the roles
                // request is skipped.
                IsModeVisible = isAuditor == true;
                if (isAuditor is null)
                {
                    isAuditor = await IsAuditor();
                    IsModeVisible = isAuditor == true;
                    OnPropertyChanged("IsModeVisible");
                }
                var result = await GetLrcHistory(musicId);
                if (!string.IsNullOrEmpty(result.Msg))
                {
                    // No id is kept for a failed load, so the next call for the song loads again.
                    CurrentMusicId = 0;
                    return result.Msg;
                }
                // The record is read from Result's string form, so Result must hold the JSON of an
                // Lrc.
                currentLrc = JsonConvert.DeserializeObject<Lrc>(result.Result.ToString());
                WordsText = currentLrc.Content;
                InfoText = "";
                // With editor X and auditor Y, InfoText becomes "编辑：X 审核：Y " with a trailing
                // space; with neither name it stays empty and the info box is hidden.
                if (!string.IsNullOrEmpty(currentLrc.Editor))
                {
                    InfoText = string.Concat(InfoText, string.Format("编辑：{0} ", currentLrc.Editor));
                }
                if (!string.IsNullOrEmpty(currentLrc.Auditor))
                {
                    InfoText = string.Concat(InfoText, string.Format("审核：{0} ", currentLrc.Auditor));
                }
                IsInfoVisible = !string.IsNullOrEmpty(InfoText);
                // CheckCount and TotalText are not changed here, but their notifications are still
                // raised so bound views read them again.
                OnPropertyChanged("WordsText");
                OnPropertyChanged("CheckCount");
                OnPropertyChanged("TotalText");
                // Msg is empty on this path, so this returns an empty string.
                return result.Msg;
            }
            return "";
        }

        /// <summary>
        /// 上传歌词新版
        /// </summary>
        /// <param name="musicId">歌曲内码</param>
        /// <param name="text">歌词内容</param>
        /// <returns>正确返回空字符串，否则返回错误信息</returns>
        public async Task<string> Upload(int musicId, string text)
        {
            // Posts to the same history path that Show reads; currentLrc and CurrentMusicId are
            // not updated, so the uploaded text is shown again only after Show runs with a new id
            // or a refresh.
            var request = NewRestRequest($"history/{musicId}", Method.POST);
            request.AddHeader(Constants.SessionLoginNameHeader, Global.LoginName);
            request.AddJsonBody(text);
            var result = await ExecuteAsync(request, null);
            if (string.IsNullOrEmpty(result.Msg))
            {
                // Status text and visibility change only on success; on failure the error message
                // is returned to the caller instead.
                InfoText = "已修改";
                IsInfoVisible = true;
                OnPropertyChanged("CheckCount");
                OnPropertyChanged("TotalText");
            }
            return result.Msg;
        }
    }
}
