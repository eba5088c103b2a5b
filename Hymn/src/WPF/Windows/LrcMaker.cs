using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Hymn.Models;
using Hymn.ViewModels;

namespace Hymn
{
    /// <summary>
    /// One lyric line; Time is in seconds, below zero while the line is not timed yet.
    /// </summary>
    public class LrcLine : PropertyChangedBase
    {
        private double time = -1;
        private string text;

        public double Time
        {
            get { return time; }
            set { time = value; OnPropertyChanged(string.Empty); }
        }

        public string Text
        {
            get { return text; }
            set { text = value; OnPropertyChanged(string.Empty); }
        }

        public string TimeText { get { return Time < 0 ? "" : TimeSpan.FromSeconds(Time).ToString(@"mm\:ss\.ff"); } }

        public override string ToString()
        {
            return Time < 0 ? Text : "[" + TimeText + "]" + Text;
        }
    }

    /// <summary>
    /// The lyric being timed in LrcMakerWindow: the song and its lines, which LrcView shows.
    /// </summary>
    public static class LrcMaker
    {
        public static HymnSong Song { get; set; }

        // The music timed: the opener's id, which for an accompaniment or a cover is not Song's GId.
        public static int MusicId { get; private set; }

        public static ObservableCollection<LrcLine> Lines { get; } = new ObservableCollection<LrcLine>();

        /// <summary>
        /// The lines as LRC text; null while there are none.
        /// </summary>
        public static string Notes
        {
            get { return Lines.Count == 0 ? null : string.Join("\n", Lines); }
        }

        public static void SetLrc(HymnSong song, int musicId, string lrc)
        {
            Song = song;
            MusicId = musicId;
            SetLrc(lrc);
        }

        /// <summary>
        /// Tag lines such as [ti:…] are dropped; a line's first time tag gives its time.
        /// </summary>
        public static void SetLrc(string lrc)
        {
            Lines.Clear();
            foreach (var line in (lrc ?? "").Split('\n').Select(x => x.Trim()))
            {
                if (line.Length == 0 || Regex.IsMatch(line, @"^\[[A-Za-z]+:"))
                    continue;
                var m = Regex.Match(line, @"^\[(\d+):(\d+(?:\.\d+)?)\]");
                Lines.Add(new LrcLine
                {
                    Time = m.Success ? int.Parse(m.Groups[1].Value) * 60 + double.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture) : -1,
                    Text = Regex.Replace(line, @"\[\d+:\d+(?:\.\d+)?\]", "")
                });
            }
        }
    }

    public static class LrcModel
    {
        /// <summary>
        /// The number of lines.
        /// </summary>
        public static int LineCount
        {
            get { return LrcMaker.Lines.Count; }
        }
    }

    /// <summary>
    /// Where LrcView keeps the current line.
    /// </summary>
    public enum LrcViewPart { CenterTop }

    /// <summary>
    /// The shared timings, over LrcMakerModel: a music's history on the service (text, editor, auditor).
    /// </summary>
    public static class SentryMethods
    {
        internal static readonly LrcMakerModel Works = new LrcMakerModel();

        public static async Task<bool> UploadWorkAsync(HymnSong song, string notes)
        {
            return string.IsNullOrEmpty(await Works.Upload(LrcMaker.MusicId, notes));
        }

        /// <summary>
        /// The loaded history of the current song's music; null when there is none.
        /// </summary>
        public static async Task<LrcMakerModel> GetWorksAsync(int musicId)
        {
            var msg = await Works.Show(LrcMaker.Song, musicId, true);
            return string.IsNullOrEmpty(msg) && !string.IsNullOrEmpty(Works.WordsText) ? Works : null;
        }

        /// <summary>
        /// The downloaded file when there is one, else the service's link; empty for a song without music.
        /// </summary>
        public static Task<string> GetMusicUrlAsync(int musicId)
        {
            var path = Global.GetMusicPath(musicId);
            return Task.FromResult(musicId <= 0 ? "" : File.Exists(path) ? Path.GetFullPath(path) : Global.GetMusicUrl(musicId));
        }
    }

    /// <summary>
    /// The shared timing chosen in WorkSelectorWindow (the one GetWorksAsync loaded).
    /// </summary>
    public class SentryWork
    {
        public SentryWork(int workId, int musicId)
        {
            Song = SentryMethods.Works.CurrentSong.Id;
            Notes = SentryMethods.Works.WordsText;
        }

        /// <summary>
        /// The song's image id.
        /// </summary>
        public int Song { get; }
        public string Notes { get; }
    }

    public static class SettingService
    {
        /// <summary>
        /// The music's LRC: the downloaded file, else the offline database's.
        /// </summary>
        public static string GetSongLrc(int musicId)
        {
            return WPF.MainWindow.Instance.ViewModel.GetLrc(musicId);
        }
    }
}

// Namespaces that only LrcMakerWindow's using lines name.
namespace Hymn.Common.Extensions { }
namespace Hymn.WPF.Models { }
namespace Hymn.WPF.Services { }
namespace Hymn.WPF.Utilities { }
