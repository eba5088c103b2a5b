using System.Collections.ObjectModel;
using Hymn.Models;
using Hymn.Utils;

namespace Hymn.ViewModels
{
    public class CatalogueViewModel : PropertyChangedBase
    {
        public static Book SelectedBook;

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
