/*
 * Holds the fixed names the rest of the program shares: server API paths, HTTP header names,
 * stored-setting key names and the interface's Chinese label texts. The classes are separate
 * holders and do not call each other. Only LanguageSettings has state, as settable label
 * properties on one shared Default instance.
 */
namespace Hymn
{
    /// <summary>
    /// 主机列表、测速及接口切换用到的名称
    /// </summary>
    public static class Constant
    {
        public const string CMD_GetHosts = "api/hosts";
        public const string CMD_Ping = "api/ping";
        public const string HEADER_SOURCE = "Source";
        // Global reads the failing ApiHost back from ("mode", "url").
        public const string OPTION_FILENAME = "mode";
        public const string OPTION_Hosts_RESPONSETIME = "url";
    }

    public static class Constants
    {
        public const string MediaFontSizeCode = "MediaFontSizeCode";
        public const string SessionLoginNameHeader = "Session-Login-Name";
    }

    public static class KeyNames
    {
        // CopyFiles reads the offline database version from login/localVer.
        public const string OfflineDBVersion = "localVer";
    }

    /// <summary>
    /// 云端音乐的接口路径与请求头
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// The {0} slot makes this a composite format string, so it must go through string.Format
        /// before use. The other paths here are complete as written.
        /// </summary>
        public const string ZAN_PATH = "api/music/zan/{0}";
        public const string DELETE_MINE = "api/music/delete";
        public const string FIND_BY_ID_PATH = "api/music/song";
        public const string RECENT_PATH = "api/music/recent";
        public const string RECOMMENDED_PATH = "api/music/recommended";
        public const string HOTTEST_PATH = "api/music/hottest";
        public const string MINE_PATH = "api/music/mine";
        public const string UPLOAD_PATH = "api/music/upload";
        public const string MODIFY_SINGER_PATH = "api/music/singer";
        public const string HEAD_X_LOGIN_name = "X-Login-Name";
        public const string HEAD_MUSIC_ID = "MusicId";
        public const string HEAD_SONG_ID = "SongId";
        public const string HEAD_TYPE = "MusicType";
        public const string PARAM_PARH = "file";
        public const string CONTENT_TYPE = "audio/mpeg";
    }

    /// <summary>
    /// 界面文字
    /// </summary>
    public class LanguageSettings
    {
        /// <summary>
        /// Created once when the class initialises. Because the label properties are settable, a
        /// change made through Default is seen by every later reader of it.
        /// </summary>
        public static LanguageSettings Default { get; } = new LanguageSettings();

        public string SongImageFolder { get; set; } = "曲谱";
        public string SongMusicFound { get; set; } = "已下载音乐";
        public string SongMusicToDownload { get; set; } = "可下载音乐";
        public string SongMidjFound { get; set; } = "已下载伴奏";
        public string SongMidjToDownload { get; set; } = "可下载伴奏";
        public string StateDeleted { get; set; } = "已删除";
    }
}
