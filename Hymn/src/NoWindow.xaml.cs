/*
 * A song picker window lists songs from the shared HymnDatabase for one mode, either the main book
 * or its addendum, and reports the chosen song through SelectedSong. On load it fills the list
 * box, sets the title and styles the addendum toggle. Picking a list item updates SelectedSong,
 * the title and the number box, and resets the shared SongViewModel resource. The addendum toggle
 * flips the mode, reloads the list and reselects the song with the same number, clamped to the new
 * mode's last page.
 */
namespace Hymn
{
    using Hymn.Common;
    using Hymn.Helpers;
    using Hymn.Models;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for NoWindow.xaml
    /// </summary>
    public partial class NoWindow : Window
    {

        /// <summary>
        /// Shown as the title only in main-book mode.
        /// </summary>
        private string bookName;
        /// <summary>
        /// False for the main book and true for the addendum; it decides which songs loadSongs
        /// fetches and how setTitle builds the title.
        /// </summary>
        private bool addendumClicked;
        /// <summary>
        /// The song last chosen from the list or by the addendum toggle; it stays null until one is
        /// chosen.
        /// </summary>
        public HymnSong SelectedSong;
        private ObservableCollection<HymnSong> hymnSongs;


        public string BookName
        {
            get
            {
                return this.bookName;
            }
            set
            {
                this.bookName = value;
            }
        }

        public bool AddendumClicked
        {
            get
            {
                return this.addendumClicked;
            }
            set
            {
                this.addendumClicked = value;
            }
        }

        public NoWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// BookName and AddendumClicked are read only here and in later handlers, so they take
        /// effect only if set before the window loads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.loadSongs();
            this.setTitle();
            this.reloadBtnState();
        }

        private void loadSongs()
        {
            // The current mode's songs: the book's main songs or its addendum.
            this.hymnSongs = new ObservableCollection<HymnSong>(HymnDatabase.Instance.GetHymnSongs(this.addendumClicked));
            this.listBox.ItemsSource = this.hymnSongs;
        }

        private void setTitle()
        {
            this.PageTitle.Text = !this.addendumClicked ? this.bookName : "추가 찬송가 " + (this.SelectedSong == null ? string.Empty : this.SelectedSong.No.ToString()) + "장";
        }

        private void setNo()
        {
            this.tbNo.Text = this.SelectedSong == null ? string.Empty : this.SelectedSong.No.ToString();
        }

        private void reloadBtnState()
        {
            // While addendum mode is on, the button gets the body brush with white text; otherwise
            // it gets the toolbar background with grey text.
            this.btnAddendum.Background = this.AddendumClicked ? (Brush)this.FindResource("MaterialDesignBody") : (Brush)this.FindResource("MaterialDesignToolBarBackground");
            this.btnAddendum.Foreground = this.AddendumClicked ? new SolidColorBrush(System.Windows.Media.Colors.White) : new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x87, 0x89, 0x8C));
        }

        private int getMaxPage(bool isUseAddendum)
        {
            return HymnDatabase.Instance.GetMaxPage(isUseAddendum);
        }

        private void btnAddendum_Click(object sender, RoutedEventArgs e)
        {
            this.AddendumClicked = !this.AddendumClicked;
            this.loadSongs();
            int maxPage = this.getMaxPage(this.AddendumClicked);
            // Keeps the current song number if the new mode has that many pages and otherwise
            // clamps to the last one. If GetMaxPage returns 30 and song 500 was selected, page 30
            // is loaded; with no selection it starts at page 1.
            int pageNo = Math.Min(this.SelectedSong == null ? 1 : this.SelectedSong.No, maxPage);
            HymnSong hymnSong = HymnDatabase.Instance.GetHymnSongByPage(pageNo, this.AddendumClicked);
            this.SelectedSong = hymnSong;
            this.setTitle();
            this.reloadBtnState();
            this.tbNo.Text = hymnSong.No.ToString();
            ((SongView)this.FindResource("SongViewModel")).Reset();
            // Runs after loadSongs so the list already holds the new mode's songs. Selecting the
            // item raises ListBox_SelectionChanged, which sets SelectedSong, the title and the
            // number again from the list item.
            this.selectSongNo(hymnSong.No);
            this.listBox.Focus();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HymnSong hymnSong = this.listBox.SelectedItem as HymnSong;
            // A cleared selection, as when ItemsSource is replaced, leaves SelectedSong and the
            // view unchanged.
            if (hymnSong == null)
                return;
            this.SelectedSong = hymnSong;
            this.setTitle();
            this.setNo();
            SongView songView = (SongView)this.FindResource("SongViewModel");
            songView.Reset();
        }

        private void selectSongNo(int songNo)
        {
            // Scans in list order and selects the first item with that number; if none matches,
            // the selection stays as it was.
            foreach (object item in this.listBox.Items)
            {
                HymnSong hymnSong = item as HymnSong;
                if (hymnSong != null && hymnSong.No == songNo)
                {
                    this.listBox.SelectedItem = item;
                    break;
                }
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Every other released key is marked handled, so only Delete and Backspace reach later
            // KeyUp handlers.
            if (e.Key == Key.Delete || e.Key == Key.Back)
                return;
            e.Handled = true;
        }
    }
}
