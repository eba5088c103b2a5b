using System;
using System.IO;
using System.Text.RegularExpressions;
using Hymn.Models;
using Hymn.Utils;
using Hymn.ViewModels;

namespace Hymn.WPF
{
    /// <summary>
    /// The main window's view model: the current song and its playback, over the core's MainPageModel.
    /// </summary>
    public class MainViewModel : MainPageModel
    {
        public HymnSong Song { get; private set; }

        /// <summary>
        /// The score's file in the data folder, else the server's image of an online song.
        /// </summary>
        public string ScoreImage { get; private set; }

        public string Lyrics { get; set; }

        /// <summary>
        /// "mm:ss/mm:ss" while playing.
        /// </summary>
        public string Progress { get; private set; }

        public bool IsPlaying
        {
            get { return AudioPlayer.Instance().IsPlaying; }
        }

        public void SelectSong(HymnSong song, bool addToHistory)
        {
            AudioPlayer.Instance().Stop();
            Song = song;
            Progress = "";
            ScoreImage = File.Exists(song.DestImagePath) ? Path.GetFullPath(song.DestImagePath) : song.IsOnline ? song.ImageUrl : null;
            // LRC text: the time tags are dropped for reading.
            Lyrics = Regex.Replace(GetLrc(song.GId) ?? "", @"\[[^\]]*\]", "");
            // Only a book's song: History compares the book name and tag of every entry.
            if (addToHistory && song.BookName != null)
                History.AddToHistory(song);
            OnPropertyChanged(string.Empty);
            if (Settings.AutoPlay)
                PlaySong();
        }

        /// <summary>
        /// Plays the song's music from the data folder, downloading it there first when missing.
        /// </summary>
        public void PlaySong()
        {
            if (Song == null)
                return;
            string path = Song.SearchMusicPath(true);
            if (string.IsNullOrEmpty(path))
                path = Song.SearchMusicPath(false);
            if (!string.IsNullOrEmpty(path))
            {
                Play(path);
                return;
            }
            if (!Song.HasMP3)
            {
                Toast.Show("这首诗歌没有音乐");
                return;
            }
            HymnSong song = Song;
            Downloader.Start(Global.GetMusicUrl(song.GId), Global.GetMusicDir(song.GId), song.GId + ".mp3",
                () => { if (Song == song) Play(Global.GetMusicPath(song.GId)); },
                null, ex => Toast.Show(ex.Message));
        }

        /// <summary>
        /// Shows and plays another song (SameView's list).
        /// </summary>
        public void PlaySong(HymnSong song)
        {
            SelectSong(song, true);
            if (!Settings.AutoPlay)
                PlaySong();
        }

        public void Pause()
        {
            AudioPlayer.Instance().Pause();
        }

        public void Play(string path)
        {
            AudioPlayer.Instance().Play(path, state => OnPropertyChanged(nameof(IsPlaying)), (current, total) =>
            {
                Progress = string.Format(@"{0:mm\:ss}/{1:mm\:ss}", current, total);
                OnPropertyChanged(nameof(Progress));
            }, Song);
        }
    }
}
