using Hymn.Models;
using Hymn.ViewModels;

namespace Hymn.WPF
{
    /// <summary>
    /// Where the catalogue sends its song: the left list, which loads the song it selects.
    /// </summary>
    public partial class MainWindow
    {
        public static LeftWindow LeftWindow
        {
            get { return LeftWindow.LoadSong; }
        }

        public MainWindow loadSongView
        {
            get { return this; }
        }

        /// <summary>
        /// Selects the catalogue's chosen song, with its book, in the left list and shows it.
        /// </summary>
        public void SetSource(ChooserType type)
        {
            var song = CatalogueViewModel.Instance.SelectedSong;
            if (song == null)
                return;
            cbBooks.SelectedItem = Book.FindById(song.BookId);
            lbSongs.SelectedItem = song;
            lbSongs.ScrollIntoView(song);
            // Already selected in the list (no change raised), or in a book the list doesn't hold.
            if (vm.Song != song)
                vm.SelectSong(song, true);
        }
    }
}
