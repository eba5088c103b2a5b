/*
 * Static settings hub: resolves service hosts and page addresses from OnlineConfig values with
 * fixed fallbacks, keeps login state and flags in OptionHelper storage, builds music file paths
 * and download URLs, and unpacks bundled database files. Host choice runs through ServiceHost,
 * which takes a test host or ApiHost and then switches to SecondaryApiHost when the chosen host
 * equals the one stored under mode/url. ApiHost and SecondaryApiHost each pick between two
 * configured sets by comparing InstallTime with the deadline from OnlineConfig. The static
 * constructor runs before any member is first used and installs a certificate check for
 * ServicePointManager connections.
 */
using System;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Hymn.Models;
using Hymn.Utils;

namespace Hymn
{
    /// <summary>
    /// 全局常量
    /// </summary>
    public class Global
    {
        /// <summary>
        /// Assigned in the static constructor, which runs before the first read of this field.
        /// </summary>
        public static string Ver;

        static Global()
        {
            Ver = "2.12";

            #region HTTPS证书

            // Added to the process-wide ServicePointManager callback, so from the first use of
            // Global it applies to HTTPS requests made through that manager; a certificate passes
            // only when SslPolicyErrors is None, meaning the chain, name and presence checks all
            // succeeded.
            ServicePointManager.ServerCertificateValidationCallback += delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors errors)
            {
                return errors == SslPolicyErrors.None;
            };

            #endregion
        }

        #region 基本属性

        /// <summary>
        /// 获取临时目录的路径
        /// </summary>
        public static string TempPath
        {
            // Read on every access, so it follows the temp-folder environment variables of the
            // current process.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Path.GetTempPath(); }
        }

        /// <summary>
        /// 在线接口域名
        /// </summary>
        public static string ServiceHost
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                string host;
                //如果设置了域名则使用
                if (!string.IsNullOrEmpty(Settings.TestApiHost))
                {
                    host = Settings.TestApiHost;
                }
                else
                {
                    host = ApiHost;
                }
                // The value stored under mode/url names a host to avoid; the comparison is exact
                // and case-sensitive. Example: with no test host and ApiHost giving the second
                // host, a stored value equal to that host makes the result SecondaryApiHost, while
                // an empty or different stored value keeps the second host.
                var failedHost = OptionHelper.ReadString("mode", "url", "");
                if (host.Equals(failedHost))
                {
                    host = SecondaryApiHost;
                }

                return host;
            }
        }

        /// <summary>
        /// 在线接口域名
        /// </summary>
        public static string ApiHost
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // x is read from the same mode/url option that ServiceHost compares against.
                var x = OptionHelper.ReadString("mode", "url", "");
                // After the deadline the first set is used unconditionally; a missing InstallTime
                // reads as DateTime.MinValue, which never passes this test.
                if (InstallTime > OnlineConfig.GetDeadline())
                {
                    return ApiHost1;
                }

                // Before the deadline the second host is preferred, unless it is the host recorded
                // under mode/url, in which case the first is returned instead.
                if (ApiHost2 == x)
                {
                    return ApiHost1;
                }

                return ApiHost2;
            }
        }

        public static string SecondaryApiHost
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Uses the same deadline test as ApiHost, so primary and secondary hosts always
                // come from the same set.
                if (InstallTime > OnlineConfig.GetDeadline())
                {
                    return SecondaryApiHost1;
                }
                else { return SecondaryApiHost2; }
            }

        }
        /// <summary>
        /// Each of the four host getters reads its own OnlineConfig key, url_1 to url_4, and falls
        /// back to a fixed host when the value is null or empty; url_1 and url_3 share one default,
        /// url_2 and url_4 another.
        /// </summary>
        private static string ApiHost1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var s = OnlineConfig.Get("url_1", "");
                if (string.IsNullOrEmpty(s))
                {
                    return "https://h1.service-a.example";
                }

                return s;
            }
        }
        private static string SecondaryApiHost1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var s = OnlineConfig.Get("url_3", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = "https://h1.service-a.example";
                }

                return s;
            }
        }
        /// <summary>
        /// Public, unlike the other three host getters, and also compared directly inside ApiHost.
        /// </summary>
        public static string ApiHost2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var s = OnlineConfig.Get("url_2", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = "https://h2.service-b.example";
                }

                return s;
            }
        }

        private static string SecondaryApiHost2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var s = OnlineConfig.Get("url_4", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = "https://h2.service-b.example";
                }
                return s;
            }
        }
        /// <summary>
        /// 题库接口域名
        /// </summary>
        public static string CatalogueHost
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                string result;
                // book_url overrides; otherwise catalogue requests go to whatever ServiceHost
                // resolves to, including its switch to the secondary host.
                result = OnlineConfig.Get("book_url", "");
                if (string.IsNullOrEmpty(result))
                {
                    result = ServiceHost;
                }
                return result;
            }
        }

        /// <summary>
        /// 支付页面
        /// </summary>
        public static string PayPage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Each page getter follows the same pattern: an OnlineConfig key with a fixed
                // fallback that, unlike the API hosts, carries no scheme.
                var s = OnlineConfig.Get("page_pay", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = "pay.service-c.example";
                }
                return s;
            }
        }


        public static string HomePage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // HomePage and AndroidPage share one fallback, while the iOS, WP and help pages
                // share another.
                var s = OnlineConfig.Get("page_home", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = "home.service-b.example";
                }
                return s;
            }
        }

        public static string AndroidPage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var s = OnlineConfig.Get("page_android", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = "home.service-b.example";
                }
                return s;
            }
        }

        /// <summary>
        /// iOS页面
        /// </summary>
        public static string IOSPage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The same fallback is used by WPPage and HelpPage, so changing one default does
                // not change the others.
                var s = OnlineConfig.Get("page_ios", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = "ax.service-d.example";
                }

                return s;
            }
        }
        /// <summary>
        /// WP页面
        /// </summary>
        public static string WPPage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var s = OnlineConfig.Get("page_wp", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = "ax.service-d.example";
                }

                return s;
            }
        }

        /// <summary>
        /// 帮助页面
        /// </summary>
        public static string HelpPage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var s = OnlineConfig.Get("page_help", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = "ax.service-d.example";
                }
                return s;
            }
        }

        /// <summary>
        /// 程序更新清单（AutoUpdate 读取的 XML）
        /// </summary>
        public static string UpdateManifestUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // When update_url is unset, the manifest path is appended to ServiceHost, so it
                // follows the same test-host, deadline and secondary switching.
                var s = OnlineConfig.Get("update_url", "");
                if (string.IsNullOrEmpty(s))
                {
                    s = ServiceHost + "/update/Hymn.xml";
                }
                return s;
            }
        }
        #endregion

        #region 用户状态

        /// <summary>
        /// Stored under login/name; the setter is private, so within this class only SaveLogin and
        /// Logout change it.
        /// </summary>
        public static string LoginName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return OptionHelper.ReadString("login", "name", ""); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { OptionHelper.WriteString("login", "name", value); }
        }

        public static string Password
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Stored under login/pass in the form produced by Secure.DESEncode and decoded
                // again on every read.
                var s = OptionHelper.ReadString("login", "pass", "");
                return Secure.DESDecode(s);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { OptionHelper.WriteString("login", "pass", Secure.DESEncode(value)); }
        }
        /// <summary>
        /// Held in memory only, unlike LoginName and Password, so it is false at every start until
        /// SaveLogin or the IsLogin setter changes it.
        /// </summary>
        private static bool _isLogin = false;

        public static bool IsLogin
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isLogin; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _isLogin = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveLogin(string loginName, string password)
        {
            // A null or empty name marks the user as logged out and returns without touching the
            // stored name and password; otherwise both stored values are overwritten.
            IsLogin = !string.IsNullOrEmpty(loginName);
            if (!IsLogin) 
            { 
                return; 
            }
            LoginName= loginName;
            Password=password;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Logout()
        {
            // Clears the flag and overwrites both stored values with empty strings; the password
            // goes through DESEncode, so the stored form is the encoding of an empty string.
            IsLogin = false;
            LoginName = "";
            Password = "";
        }

        #endregion

        #region 功能

        /// <summary>
        /// Stored under mode/vip and false when absent; unlike IsLogin it survives restarts.
        /// </summary>
        public static bool IsVip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return OptionHelper.ReadBool("mode", "vip", false); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { OptionHelper.WriteBool("mode", "vip", value); }
        }

        #endregion

        /// <summary>
        /// A missing value reads as DateTime.MinValue, which keeps ApiHost and SecondaryApiHost on
        /// their second set.
        /// </summary>
        public static DateTime InstallTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return OptionHelper.ReadDateTime("login", "time", DateTime.MinValue); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { OptionHelper.WriteDateTime("login", "time", value); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMusicDir(int musicId)
        {
            // Songs are grouped into folders of 1000 by integer division, e.g. id 12345 goes to
            // music/12 and id 999 to music/0.
            return Path.Combine(Settings.RootPath, "music", (musicId / 1000).ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMusicPath(int musicId)
        {
            // Builds the same folder as GetMusicDir rather than calling it, so the grouping rule
            // lives in three places; id 12345 gives music/12/12345.mp3, and GetLrcPath gives
            // music/12/12345.lrc.
            return Path.Combine(Settings.RootPath, "music", (musicId / 1000).ToString(), $"{musicId}.mp3");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLrcPath(int musicId)
        {
            return Path.Combine(Settings.RootPath, "music", (musicId / 1000).ToString(), $"{musicId}.lrc");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMusicUrl(int id)
        {
            // The hash input joins the timestamp, the text mp3_ and the id, e.g. the timestamp
            // followed by mp3_42 for id 42; four characters from index 12 of that hash string go
            // into the file name beside the same timestamp, so the URL changes with every
            // timestamp.
            long timestamp = DateUtils.GetMyTimestamp();
            var md5 = MD5.GetMd5String($"{timestamp}mp3_{id}").Substring(12, 4);
            var url = $"{Hosts.Default.DownloadHost}/{id}/{timestamp}_{md5}.mp3";
            LogUtils.Debug("MusicRequestUrl: " + url);
            return url;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyFiles()
        {
            // These three markers are compared with values saved in options; raising one makes the
            // matching database be unpacked again on the next call.
            int bookVer = 281868298;
            int ioErr = 282059395;
            int localVer = 31;
            // Folder of the book database; it is created before any unpack and later hidden on
            // WPF.
            string dataFolder = new FileInfo(Book.dbName).Directory.FullName;
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }
            try
            {
                int savedBookVer = OptionHelper.ReadInt("login", "bookVer", 0);
                int savedIoErr = OptionHelper.ReadInt("login", "ioerr", 0);
                // The book database is replaced when the file is missing or either saved marker is
                // lower than its constant; saved markers default to 0, so a first run always
                // unpacks.
                if (!File.Exists(Book.dbName) || savedBookVer < bookVer || savedIoErr < ioErr)
                {
                    try
                    {
                        if (File.Exists(Book.dbName))
                        {
                            File.Delete(Book.dbName);
                        }
                        // The markers are written only when the unpack reports success, so a
                        // failed unpack is retried next time; the old file has already been
                        // deleted by then.
                        if (EmbeddedResourceUtils.UnzipFromEmbeddedResource(Book.dbName, "n", null))
                        {
                            OptionHelper.WriteInt("login", "bookVer", bookVer);
                            OptionHelper.WriteInt("login", "ioerr", ioErr);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtils.Error("释放book.db出错，可能会导致400错误", ex);
                    }
                }
                // The personal database is only created when missing and never replaced here, so
                // its contents are kept across versions.
                if (!File.Exists(Personal.dbName))
                {
                    try
                    {
                        EmbeddedResourceUtils.UnzipFromEmbeddedResourceIfMissing(Personal.dbName, "a", null);
                    }
                    catch (Exception ex)
                    {
                        LogUtils.Error("释放personal.db出错，可能会导致登录时返回300错误", ex);
                    }
                }
                // The offline database follows the book database rule with its single localVer
                // marker.
                if (!File.Exists(OfflineDB.dbName) || OptionHelper.ReadInt("login", "localVer", 0) < localVer)
                {
                    try
                    {
                        if (File.Exists(OfflineDB.dbName))
                        {
                            File.Delete(OfflineDB.dbName);
                        }
                        if (EmbeddedResourceUtils.UnzipFromEmbeddedResource(OfflineDB.dbName, "l", null))
                        {
                            OptionHelper.WriteInt("login", "localVer", localVer);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtils.Error("释放book.db出错，可能会导致400错误", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner catches handle unpack errors, so this mainly covers the option reads
                // and file checks; returning here skips hiding the data folder.
                LogUtils.Error("缺少有效文件，软件可能无法启动", ex);
                return;
            }
            if (Platform.WPF)
            {
                // Only on WPF; SetAttributes replaces all of the folder's attributes with Hidden
                // alone.
                File.SetAttributes(dataFolder, FileAttributes.Hidden);
            }
        }

        #region 接口路径及请求头

        /// <summary>
        /// Relative API paths with no leading slash, for callers to join to a host; the NAME_
        /// constants below are plain names with no path.
        /// </summary>
        public const string URL_LOGIN = "api/user/login";
        public const string URL_USER_INFO = "api/user/info";
        public const string URL_USER_PASSWORD = "api/user/password";
        public const string URL_USER_PASSWORD_RESET = "api/user/password/reset";
        public const string URL_USER_PHONE = "api/user/phone";
        public const string URL_USER_PHONE_BINDING = "api/user/phone/binding";
        public const string URL_USER_UNBINDING = "api/user/phone/unbinding";
        public const string URL_USER_SMSCODE = "api/user/smscode";
        public const string URL_USER_SMSCODE_VERIFY = "api/user/smscode/verify";
        public const string URL_DEVICE_BINDING = "api/user/device";
        public const string NAME_LOGIN_NAME = "LoginName";
        public const string NAME_PHONE_NUMBER = "PhoneNumber";
        public const string NAME_PASSWORD = "Password";
        public const string NAME_NEW_PASSWORD = "NewPassword";
        public const string NAME_SMSCODE = "SmsCode";
        public const string NAME_VERIFICATION_CODE = "VerificationCode";
        public const string NAME_MACHINE_SN = "MachineSN";

        #endregion

        #region 提示信息

        /// <summary>
        /// Format strings: the not-found message takes one argument and the ambiguous message
        /// three.
        /// </summary>
        public const string ResourceNotFoundFormat = "找不到内嵌资源：{0}";
        public const string ResourceAmbiguousFormat = "内嵌资源“{0}”不唯一：{1}{2}";
        public const string UnzipResourceErrorMessage = "解压内嵌资源失败";
        public const string NetworkOfflineMessage = "网络不可用";
        public const string PingAllSucceededMessage = "网络连接正常";
        public const string PingMostFailedMessage = "网络连接很差";
        public const string PingPartlyFailedMessage = "网络连接不稳定";
        public const string ModemConnectionMessage = "通过调制解调器上网";
        public const string LanConnectionMessage = "通过局域网上网";
        public const string NoConnectionMessage = "没有网络连接";
        public const string PingResultPrefix = "Ping ";
        public const string PingResultSeparator = ": ";
        public const string PingErrorMessage = "Ping 出错";
        public const string LocalIPSuffix = ".1";

        #endregion
    }
}
