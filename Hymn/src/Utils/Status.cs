using System;
using System.Windows;

namespace Hymn.Utils
{
    /// <summary>
    /// The update under way, as UpdateWindow hands it on: the program's and the temporary folder (in
    /// Helpers.ConvertToAppDir's form), the release, the dialog that shows it, and the progress
    /// reports that dialog shows.
    /// </summary>
    public static class Status
    {
        public static Progress<string> Progress { get; } = new Progress<string>();
        public static string BaseDir { get; set; }
        public static string TempDir { get; set; }
        public static ReleaseInfo Item { get; set; }
        public static Window ParentDialog { get; set; }
    }
}
