using System.IO;

namespace Hymn.Dialogs
{
    // Here, not in Hymn.Utils: Hymn.Helpers is a namespace and would catch Helpers.X in Hymn.Dialogs.
    public class Helpers
    {
        /// <summary>
        /// Something the browser can open: a local file as its full path, a bare host such as the
        /// OnlineConfig pages as an http address, any other address as it is.
        /// </summary>
        public static string GetFilePath(string url)
        {
            if (File.Exists(url))
                return Path.GetFullPath(url);
            return url.Contains("://") ? url : "http://" + url;
        }

        /// <summary>
        /// A folder in the one form the update code takes: its full path, ending in one separator.
        /// </summary>
        public static string ConvertToAppDir(string dir)
        {
            return Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }
}
