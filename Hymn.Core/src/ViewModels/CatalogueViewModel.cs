using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Hymn.Models;
using Hymn.Utils;

namespace Hymn.ViewModels
{
    public class CatalogueViewModel : PropertyChangedBase
    {
        public static Book SelectedBook;

        /// <summary>
        /// The one the catalogue view shares with the main window.
        /// </summary>
        public static CatalogueViewModel Instance { get; } = new CatalogueViewModel();

        public ObservableCollection<Book> Books { get; set; } = new ObservableCollection<Book>();

        bool hasCustomBook;
        public bool HasCustomBook
        {
            get => hasCustomBook;
            private set => hasCustomBook = value;
        }

        bool showSearch;

        public bool ShowSearch
        {
            get => showSearch;
            set
            {
                showSearch = value;
                base.OnPropertyChanged("ShowSearch");
            }
        }

        /// <summary>
        /// Books must already be set. It is cleared and refilled in Book.AllBooks order, so the
        /// view sees one change per removed or added item.
        /// </summary>
        public void Refresh(int bookType, bool onlyFavorite, string searchKey)
        {
            Books.Clear();

            foreach (Book book in Book.AllBooks)
            {
                if (IsMatch(book, bookType, onlyFavorite, searchKey))
                    Books.Add(book);
            }
        }

        #region The catalogue view's steps

        /// <summary>
        /// The songs of the chosen book (or of its category).
        /// </summary>
        public List<HymnSong> Songs { get; private set; } = new List<HymnSong>();

        /// <summary>
        /// The song the last SearchSong found alone, or the one picked among several; the main
        /// window opens it.
        /// </summary>
        public HymnSong SelectedSong { get; set; }

        /// <summary>
        /// The category step's list: the categories of the chosen book's songs, in book order.
        /// </summary>
        public List<HymnCategory> Categories { get; private set; } = new List<HymnCategory>();

        /// <summary>
        /// The index step's list: the chosen book's songs by letter.
        /// </summary>
        public List<HymnSong> IndexSongs { get; private set; } = new List<HymnSong>();

        public Book goto_BookItem { get => SelectedBook; set => SelectedBook = value; }
        public int goto_TheBook { get; set; }
        public int GotoItem { get; set; }

        bool isHiddenGoto;
        /// <summary>
        /// The view's "only favourites" box: while set, the book list keeps only favourite books.
        /// </summary>
        public bool IsHiddenGoto
        {
            get => isHiddenGoto;
            set
            {
                isHiddenGoto = value;
                Refresh(-1, value, null);
            }
        }

        public void SearchBooks(int bookId)
        {
            SelectedBook = Books.FirstOrDefault(b => b.Id == bookId) ?? Book.FindById(bookId);
            SetSongs(SelectedBook?.Songs ?? new List<HymnSong>());
            Categories = Songs.Select(s => s.Category).Where(c => !string.IsNullOrEmpty(c)).Distinct().Select(c => new HymnCategory { Name = c }).ToList();
            IndexSongs = Songs.OrderBy(s => s, new LetterComparer()).ToList();
            base.OnPropertyChanged("Categories");
            base.OnPropertyChanged("IndexSongs");
        }

        public void SearchCategory(string name)
        {
            SetSongs((SelectedBook?.Songs ?? new List<HymnSong>()).Where(s => s.Category == name).ToList());
        }

        /// <summary>
        /// The songs matching the key, by their index in Songs: "Nr. n" matches the song number,
        /// "(n)" the n-th song of the list, any other key the titles holding it (then Songs lists just those).
        /// </summary>
        public Dictionary<int, HymnSong> SearchSong(string key)
        {
            var found = new Dictionary<int, HymnSong>();
            var m = Regex.Match(key ?? "", @"^(?:Nr\. (\d+)|\((\d+)\))$");
            // A plain key (the search box's, or an index entry's title) lists the chosen book's songs holding it.
            if (!m.Success)
                SetSongs((SelectedBook?.Songs ?? new List<HymnSong>()).Where(s => (s.Name ?? "").Contains(key ?? "")).ToList());
            for (int i = 0; i < Songs.Count; i++)
            {
                var song = Songs[i];
                if (m.Groups[1].Success ? song.No.ToString() == m.Groups[1].Value
                    : m.Groups[2].Success ? (i + 1).ToString() == m.Groups[2].Value
                    : !string.IsNullOrEmpty(key) && (song.Name ?? "").Contains(key))
                    found.Add(i, song);
            }
            SelectedSong = found.Count == 1 ? found.Values.First() : null;
            return found;
        }

        private void SetSongs(List<HymnSong> songs)
        {
            Songs = songs;
            base.OnPropertyChanged("Songs");
        }

        #endregion

        private bool IsMatch(Book book, int bookType, bool onlyFavorite, string searchKey)
        {
            // A bookType of -1 matches every type.
            if (!(book.BookType == bookType || bookType == -1))
                return false;
            // Books with a negative OrderIndex are always left out, whatever the other filters
            // are.
            if (book.OrderIndex < 0)
                return false;
            if (onlyFavorite && !book.IsFavorite)
                return false;

            // A null or empty search key matches every book that passed the filters above.
            if (string.IsNullOrEmpty(searchKey))
                return true;
            // The match is ordinal and case-sensitive. It tries Name first and then Remark, and
            // Name must not be null.
            if (book.Name.Contains(searchKey))
                return true;
            if (string.IsNullOrEmpty(book.Remark))
                return false;
            return book.Remark.Contains(searchKey);
        }
    }
}
