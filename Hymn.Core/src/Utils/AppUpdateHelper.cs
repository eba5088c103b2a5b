using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Hymn.Libs;
using RestSharp;

namespace Hymn.Utils
{
    /// <summary>
    /// 程序更新检查：读取 AutoUpdate 的更新清单
    /// </summary>
    public static class AppUpdateHelper
    {
        /// <summary>
        /// The release the last check offered, or null.
        /// </summary>
        public static ReleaseInfo ReleaseInfo { get; private set; }

        /// <summary>
        /// Offers the manifest's release when the updater would change a file under baseDir (one
        /// missing, or with another MD5) and its UpdateUrl is not the skipped one. The files are
        /// judged as AutoUpdate judges them; an unreachable manifest offers nothing.
        /// </summary>
        public static async Task<ReleaseInfo> CheckAsync(string baseDir)
        {
            ReleaseInfo = null;
            var resp = await new RestClient(Global.UpdateManifestUrl).ExecuteAsync(new RestRequest(Method.GET));
            if (!resp.IsSuccessful)
            {
                return null;
            }
            var root = XDocument.Parse(resp.Content).Root;
            var info = new ReleaseInfo { UpdateUrl = root.Element("UpdateUrl").Value };
            if (info.UpdateUrl == SettingManager.Instance.PrevIgnoredUrl)
            {
                return null;
            }
            baseDir = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            bool changes = root.Element("Files").Elements().Any(file =>
            {
                var path = Path.GetFullPath(Path.Combine(baseDir, file.Attribute("Path").Value));
                // The updater skips a file outside its folder.
                if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                return !File.Exists(path) || !GetFileMd5(path).Equals(file.Attribute("MD5").Value, StringComparison.OrdinalIgnoreCase);
            });
            return ReleaseInfo = changes ? info : null;
        }

        private static string GetFileMd5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return Convert.ToHexString(md5.ComputeHash(stream));
            }
        }
    }

    /// <summary>
    /// A release from the update manifest; UpdateUrl is its page, and names it when skipped.
    /// </summary>
    public class ReleaseInfo
    {
        public string UpdateUrl { get; set; }
    }
}
