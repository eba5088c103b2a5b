/*
 * Holds the view state for a panel listing the songs that share a sorted name with the current
 * song. Show records the current song, builds its display name and refills Songs from
 * Book.GetSameNames only when the sorted name differs from the last one shown. When words are
 * being edited, Show also makes sure each other song's image is on disk, starting a download where
 * it is not. Back and Next step through the current song's book with wrap-around and pass the
 * neighbor to Show.
 */
using System;
using System.Collections.ObjectModel;
using Hymn.Models;
using System.IO;
namespace Hymn.ViewModels
{
    public class SameViewModel : PropertyChangedBase
    {
        private string _name;
        public string Name
        {
            get => _name;
            set => _name = value;
        }
        public ObservableCollection<HymnSong> Songs { get; private set; } = new ObservableCollection<HymnSong>();
        public HymnSong CurrentSong = null;
        // SameView's play/pause button state.
        public bool IsPlaying { get; set; }
        private string _sortedName;
        public void Show(HymnSong song, bool isEditingWords = false)
        {
            CurrentSong = song;
            // Name's setter raises no change event, so the event is raised by hand after
            // assigning. The text is the book name, then 增补本 for addendum songs, then the number.
            Name = $"{song.BookName}{(song.IsAddendum ? "增补本" : "")}{song.No}";
            OnPropertyChanged("Name");
            var sortedName = Book.GetSortedName(song.Name);
            // A matching sorted name means the same group, so the list is kept and no downloads
            // start even when isEditingWords is true. On the first call _sortedName is null, so
            // the group is loaded.
            if (sortedName.Equals(_sortedName))
            {
                return;
            }
            _sortedName = sortedName;
            var sameSongs = Book.GetSameNames(song);
            Songs.Clear();
            foreach (var sameSong in sameSongs)
            {
                Songs.Add(sameSong);
            }
            if (!isEditingWords)
            {
                return;
            }
            foreach (var sameSong in sameSongs)
            {
                if (sameSong == CurrentSong)
                {
                    continue;
                }
                // A song whose SongPath file exists is skipped, and one whose SongPath file is
                // missing is downloaded again. With no SongPath, an existing file at DestImagePath
                // is adopted as the path.
                if (!string.IsNullOrEmpty(sameSong.SongPath))
                {
                    if (File.Exists(sameSong.SongPath))
                    {
                        continue;
                    }
                }
                else
                {
                    if (File.Exists(sameSong.DestImagePath))
                    {
                        sameSong.SongPath = sameSong.DestImagePath;
                        continue;
                    }
                }
                // The download target is DestImagePath, split into its folder and file name.
                string folder = Path.GetDirectoryName(sameSong.DestImagePath);
                string name = Path.GetFileName(sameSong.DestImagePath);
                Downloader.Start(sameSong.ImageUrl, folder, name, null);
            }
        }
        public void Back()
        {
            if (CurrentSong == null)
            {
                return;
            }
            // The book is looked up by the song's BookName, not its BookId.
            var book = Book.FindByName(CurrentSong.BookName);
            if (book == null)
            {
                return;
            }
            int i = book.Songs.IndexOf(CurrentSong);
            i--;
            // Stepping back from the first song wraps to the last, e.g. with 10 songs index 0 goes
            // to 9. A song missing from the book (IndexOf gives -1) also lands on the last song.
            if (i < 0)
            {
                i = book.Songs.Count - 1;
            }
            // Show is called without isEditingWords, so stepping never starts downloads.
            Show(book.Songs[i]);
        }
        public void Next()
        {
            if (CurrentSong == null)
            {
                return;
            }
            var book = Book.FindByName(CurrentSong.BookName);

            if (book == null)
            {
                return;
            }
            int i = book.Songs.IndexOf(CurrentSong);
            i++;
            // Stepping past the end wraps to the first song, e.g. with 10 songs index 9 goes to 0.
            // A song missing from the book (-1) becomes index 0.
            if (i > book.Songs.Count - 1)
            {
                i = 0;
            }
            Show(book.Songs[i]);
        }
    }
}
