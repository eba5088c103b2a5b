/*
 * Plain data holder with settable properties only: a number, names, file path, URL, path, success
 * flag, tag and an attached HymnSong object, with no behaviour.
 */
#region using


using System.IO;

using Hymn.ServiceEngine.Models;
using Newtonsoft.Json;

#endregion

namespace Hymn.Models
{
    public class DownloadSong
    {
        #region Property

        public int NO { get; set; }
        public string Name { get; set; }
        public string BookName { get; set; }
        public string FilePath { get; set; }
        public string Url { get; set; }
        public string Path { get; set; }
        public bool IsSuccess { get; set; }
        public HymnSong Song { get; set; }
        public string Tag { get; set; }

        #endregion
    }
}
