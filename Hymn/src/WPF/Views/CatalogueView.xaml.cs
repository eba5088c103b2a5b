/*
 * Drives a four-step catalogue browser over a shared CatalogueViewModel: step 0 lists books
 * (listView1), step 1 categories (listView2), step 2 an index of songs (listView3) and step 3 the
 * songs of the current search (listView4). The field catItem holds the current step. Selection
 * handlers narrow the view model's search, set catItem and call ShowCatalogue, which redraws the
 * tab and book-type buttons. OnCatalogueLoaded fades in the list of that step. SearchSong results
 * are keys into context.Songs, and a song with several matches is picked in the orderView popup
 * before the load-song view is set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Hymn.ViewModels;
using MahApps.Metro.Controls;
using Hymn.WPF.Extensions;
using Hymn.Models;
using Hymn.Player;
using System.Windows.Threading;
using Hymn.Extensions;
using Hymn.Implementations.Player;
using Hymn.PowerPoint;
using System.Windows.Media.Animation;
using System.Configuration;
using Hymn.Interfaces;
using Hymn.WPF.Windows;
using Hymn.WPF.Views;
using Hymn.WPF.Controls;
using System.Windows.Controls.Primitives;
using Hymn.Events;
using HymnWPF.Representation;
using Hymn.Controls.Visual;
using Hymn.WPF;
using System.Windows.Media.Effects;
using Hymn.Controls;
using Hymn.Controls.Visual.Representation;
using Hymn.Controls.Visual.Representation.Common;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// Interaction logic for CatalogueView.xaml
    /// </summary>
    public partial class CatalogueView : UserControl
    {
        #region Eventer

        /// <summary>
        /// Invoked by the close button's click handler, which checks for null first, so leaving it
        /// unset is allowed.
        /// </summary>
        public Action OnClose;

        #endregion

        #region Nødvendige variable

        /// <summary>
        /// Current step, 0 to 3, read by ShowCatalogue and OnCatalogueLoaded; reset to 0 on every
        /// load.
        /// </summary>
        private int catItem = 0;
        private CatalogueViewModel context;
        /// <summary>
        /// Toggled by ShowSearch; true while the lists are faded out for searching.
        /// </summary>
        private bool isSearching;

        #endregion

        #region Initialisering
        /// <summary>
        /// Binds to the view model's singleton Instance and keeps a typed reference in context, so
        /// every handler here acts on that one shared instance.
        /// </summary>
        public CatalogueView()
        {
            InitializeComponent();
            this.DataContext = CatalogueViewModel.Instance;
            context = this.DataContext as CatalogueViewModel;
            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        /// <summary>
        /// Loaded can fire more than once in WPF, so each time the view returns to the book step.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ShowCatalogue(catItem = 0);
        }

        /// <summary>
        /// Jumps straight to the song step for a given book: it filters songs by the book's BookID,
        /// then selects the song matching "Nr. " plus the book's Index, so a book with Index 12
        /// searches for "Nr. 12".
        /// </summary>
        public void Show(Book book)
        {
            // Re-read so the method acts on the view model bound now, not only the one cached at
            // construction.
            context = this.DataContext as CatalogueViewModel;

            // A book missing from the catalogue is inserted at the top and the user is told; the
            // method then returns without navigating, so a second call with the same book is
            // needed to reach its songs.
            if (context.Books.Count(c => c.BookID == book.BookID) == 0)
            {
                context.Books.Insert(0, book);

                NoticeBoard.Show("Endea som var valgt, var ikke på katalogen. Ellers er den nu lagt til på kataloget");

                return;
            }

            var currentBook = context.Books.First(r => r.BookID == book.BookID);
            // These buttons are made visible directly, ahead of ShowCatalogue(3) fading them in,
            // while the single book-type button is collapsed.
            btnShowCatalogue.Visibility = Visibility.Visible;
            btnBookType0.Visibility = Visibility.Visible;
            btnBookType1.Visibility = Visibility.Visible;
            btnBookType2.Visibility = Visibility.Visible;
            
            btnBookType.Visibility = Visibility.Collapsed;

            catItem = 3;
            context.SearchBooks(currentBook.BookID);

            spButtons.Opacity = 0;

            // Result keys are indices into context.Songs; only the first match is used, even when
            // several match.
            var matches = context.SearchSong($"Nr. {book.Index}");

            // Rebinds the list to context.Songs so the selection below refers to items of that
            // same collection.
            listView4.ItemsSource = context.Songs;

            if (matches.Count >= 1)
            {
                listView4.SelectedItem = context.Songs[matches.FirstOrDefault().Key];
                listView4.ScrollIntoView(context.Songs[matches.FirstOrDefault().Key]);
            }
            else
            {
                NoticeBoard.Show("Den valgte sang, blev ikke fundet i sangbogen");
            }

            ShowCatalogue(catItem);
        }

        #endregion

        #region Lokale events
        private void OnBookSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection raises SelectionChanged with no selected item; this guard
            // ignores that case.
            if (listView1.SelectedItem == null) return;

            context.SearchBooks(((Book)listView1.SelectedItem).BookID);
            catItem = 3;

            ShowCatalogue(catItem);
        }

        /// <summary>
        /// Filters by category name and moves to the song step, clearing IsHiddenGoto, the flag the
        /// favourites check box sets.
        /// </summary>
        private void OnCategorySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listView2.SelectedItem == null) return;

            context.SearchCategory(((HymnCategory)listView2.SelectedItem).Name);
            catItem = 3;
            context.IsHiddenGoto = false;
            ShowCatalogue(catItem);
        }

        /// <summary>
        /// The song is looked up by its one-based list position in brackets: a selection at index 4
        /// searches for "(5)". One match opens at once; several let the user pick in the orderView
        /// popup first.
        /// </summary>
        private void OnSongOpenClick(object sender, RoutedEventArgs e)
        {
            var matches = context.SearchSong($"({listView4.SelectedIndex + 1})");

            if (matches.Count > 1)
            {
                orderView.ShowPopup(matches);
                // Set on each call, replacing any earlier callback, and runs the same steps as the
                // single-match path once the user chooses.
                orderView.SelectionChanged = () =>
                {
                    if (MainWindow.LeftWindow == LeftWindow.LoadSong)
                        MainWindow.Instance.loadSongView.SetSource(ChooserType.Song);

                    btnShowCatalogue.CallOnClick();
                };
                popup.IsOpen = true;
                return;
            }

            // The load-song view is pointed at songs only when it is the one shown on the left;
            // either way btnShowCatalogue's click is then triggered.
            if (MainWindow.LeftWindow == LeftWindow.LoadSong)
                MainWindow.Instance.loadSongView.SetSource(ChooserType.Song);

            btnShowCatalogue.CallOnClick();
        }

        /// <summary>
        /// Only when the song name gives exactly one match is that song selected and the song step
        /// shown; with zero or several matches the view stays as it is.
        /// </summary>
        private void OnIndexItemClick(object sender, RoutedEventArgs e)
        {
            var matches = context.SearchSong((listView3.SelectedItem as HymnSong).Name);

            if (matches.Count == 1)
            {
                listView4.SelectedItem = context.Songs[matches.FirstOrDefault().Key];
                catItem = 3;
                ShowCatalogue(catItem);
            }
        }

        /// <summary>
        /// A sender that is not one of the four buttons gives IndexOf -1, which no case in
        /// ShowCatalogue handles, so only its common fade steps run and -1 is passed on to
        /// UpdateProgress.
        /// </summary>
        private void OnStepTapped(object sender, EventArgs e)
        {
            // The tabs in order are the steps 0 to 3.
            catItem = Array.IndexOf(new[] { button1, button2, button3, button4 }, sender);
            ShowCatalogue(catItem);
        }

        private void CheckedChanged(object sender, EventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate check box counts as unchecked.
            context.IsHiddenGoto = chkOnlyFavorite.IsChecked == true;
        }

        /// <summary>
        /// Lists the whole category of the selected index entry and moves to the song step;
        /// IsHiddenGoto is cleared only after the step is shown.
        /// </summary>
        private void OnGotoCategoryClick(object sender, RoutedEventArgs e)
        {
            context.SearchCategory((listView3.SelectedItem as HymnSong).Category);
            catItem = 3;
            ShowCatalogue(catItem);
            context.IsHiddenGoto = false;
        }
        
        /// <summary>
        /// Public form of the open-song action without the left-window check or the catalogue
        /// button: it points the load-song view at songs, after the popup choice when the position
        /// matches more than one song.
        /// </summary>
        public void SetSource()
        {
            var matches = context.SearchSong($"({listView4.SelectedIndex + 1})");

            if (matches.Count > 1)
            {
                orderView.ShowPopup(matches);
                orderView.SelectionChanged = () =>
                {
                    MainWindow.Instance.loadSongView.SetSource(ChooserType.Song);
                    
                };
                popup.IsOpen = true;

                return;
            }

            MainWindow.Instance.loadSongView.SetSource(ChooserType.Song);
        }

        private void OnLoadSongClick(object sender, RoutedEventArgs e)
        {
            SetSource();
        }

        /// <summary>
        /// Fades in only the list of the current step, after three delay steps, and fades out the
        /// other three.
        /// </summary>
        private void OnCatalogueLoaded(object sender, RoutedEventArgs e)
        {
            switch (catItem)
            {
                case 0:
                    // On the book step, each item's TextBlock named btnBook is moved 30 units left
                    // on its Canvas; First throws if an item has no such TextBlock.
                    var children = VisualHelper.FindVisualChildren<ListViewItem>(listView1).ToList();

                    foreach (var child in children)
                    {
                        var label = VisualHelper.FindVisualChildren<TextBlock>(child)
                            .First(c => c.Name == "btnBook");

                        Canvas.SetLeft(label, -30);
                    }

                    PropertyHelper.IncreaseOpacity(this.listView1, delaySteps: 3);
                    PropertyHelper.DecreaseOpacity(listView2);
                    PropertyHelper.DecreaseOpacity(listView3);
                    PropertyHelper.DecreaseOpacity(listView4);
                    break;

                case 1:
                    PropertyHelper.DecreaseOpacity(listView1);
                    PropertyHelper.IncreaseOpacity(listView2, delaySteps: 3);
                    PropertyHelper.DecreaseOpacity(listView3);
                    PropertyHelper.DecreaseOpacity(listView4);
                    break;

                case 2:
                    PropertyHelper.DecreaseOpacity(listView1);
                    PropertyHelper.DecreaseOpacity(listView2);
                    PropertyHelper.IncreaseOpacity(listView3, delaySteps: 3);
                    PropertyHelper.DecreaseOpacity(listView4);
                    break;

                case 3:
                    PropertyHelper.DecreaseOpacity(listView1);
                    PropertyHelper.DecreaseOpacity(listView2);
                    PropertyHelper.DecreaseOpacity(listView3);
                    PropertyHelper.IncreaseOpacity(listView4, delaySteps: 3);
                    break;
            }
        }
        #endregion

        #region Metoder
        /// <summary>
        /// Redraws the step chrome: tabs before item become Done, its own tab Active and later ones
        /// Invalid. The button panel and book-type area are made transparent and the catalogue grid
        /// hidden first, then faded back in, so each call replays the entrance.
        /// </summary>
        private void ShowCatalogue(int item)
        {
            spButtons.Opacity = 0;
            gBookType.Opacity = 0;
            gCatalogue.Visibility = Visibility.Hidden;
            switch (item)
            {
                // Book step: shows and focuses the key box, collapses the catalogue button, and
                // swaps the three book-type buttons for the single btnBookType in 50 ms fades.
                case 0:
                    txtKey.Visibility = Visibility.Visible;
                    button1.State = TabButtonStates.Active;
                    button2.State = TabButtonStates.Invalid;
                    button3.State = TabButtonStates.Invalid;
                    button4.State = TabButtonStates.Invalid;
                    PropertyHelper.IncreaseOpacity(gCatalogue);

                    txtKey.Focus();
                    btnShowCatalogue.Visibility = Visibility.Collapsed;
                    PropertyHelper.DecreaseOpacity(btnBookType2, visible: false, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.DecreaseOpacity(btnBookType0, visible: false, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.DecreaseOpacity(btnBookType1, visible: false, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    break;

                // Steps 1 to 3 make the reverse swap: btnBookType fades out and the three
                // book-type buttons fade in.
                case 1:
                    button1.State = TabButtonStates.Done;
                    button2.State = TabButtonStates.Active;
                    button3.State = TabButtonStates.Invalid;
                    button4.State = TabButtonStates.Invalid;
                    PropertyHelper.IncreaseOpacity(gCatalogue);
                    PropertyHelper.DecreaseOpacity(btnBookType, visible: false, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType0, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType1, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType2, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    break;

                case 2:
                    button1.State = TabButtonStates.Done;
                    button2.State = TabButtonStates.Done;
                    button3.State = TabButtonStates.Active;
                    button4.State = TabButtonStates.Invalid;
                    PropertyHelper.IncreaseOpacity(gCatalogue);
                    // Entering the index step unchecks the favourites box and resets GotoItem to
                    // 0.
                    chkOnlyFavorite.IsChecked = false;
                    context.GotoItem = 0;
                    PropertyHelper.DecreaseOpacity(btnBookType, visible: false, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType0, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType1, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType2, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    break;

                case 3:
                    button1.State = TabButtonStates.Done;
                    button2.State = TabButtonStates.Done;
                    button3.State = TabButtonStates.Done;
                    button4.State = TabButtonStates.Active;
                    PropertyHelper.IncreaseOpacity(gCatalogue);
                    // Only the song step shows the catalogue button; the book step collapses it
                    // and steps 1 and 2 leave it as it was.
                    btnShowCatalogue.Visibility = Visibility.Visible;
                    PropertyHelper.DecreaseOpacity(btnBookType, visible: false, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType0, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType1, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    PropertyHelper.IncreaseOpacity(btnBookType2, visible: true, explicitDuration: TimeSpan.FromMilliseconds(50));
                    break;
            }
            PropertyHelper.IncreaseOpacity(spButtons);
            PropertyHelper.IncreaseOpacity(gBookType);

            UpdateProgress(item);
        }

        /// <summary>
        /// Toggles search mode. Entering it fades out every ListView in gCatalogue and fades in the
        /// book-type area; leaving it redraws the current step through ShowCatalogue, once per
        /// ListView found, then fades the book-type area out again after ShowCatalogue faded it in.
        /// </summary>
        private void ShowSearch(object sender, RoutedEventArgs e)
        {
            isSearching = !isSearching;

            foreach (ListView listview in gCatalogue.Children.OfType<ListView>())
            {
                if (isSearching)
                {
                    PropertyHelper.DecreaseOpacity(listview);
                }
                else
                {
                    ShowCatalogue(catItem);
                }
            }

            if (isSearching)
                PropertyHelper.IncreaseOpacity(gBookType);
            else
                PropertyHelper.DecreaseOpacity(gBookType);
        }

        /// <summary>
        /// Runs on every text change: filters songs by the text, then refreshes the view model with
        /// -1, the current IsHiddenGoto flag and the same text.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            context.SearchSong(((TextBox)sender).Text);
            // The key also filters the book list beside the box (lvBooks).
            context.Refresh(-1, context.IsHiddenGoto, ((TextBox)sender).Text);
        }

        /// <summary>
        /// Flips the stored "Catalogue Fullscreen" flag, read with false as the fallback argument;
        /// this handler only stores the value.
        /// </summary>
        private void OnToggleFullscreen(object sender, RoutedEventArgs e)
        {
            var fullScreen = ConfigurationManager.GetValue("Catalogue Fullscreen", false);
            ConfigurationManager.SetValue("Catalogue Fullscreen", !fullScreen);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            if (OnClose != null)
                OnClose();
        }

        /// <summary>
        /// The book comes from the DataContext of the clicked menu item, and both the book and its
        /// BookID are handed to the view model's goto fields.
        /// </summary>
        private void OnGotoBookClick(object sender, RoutedEventArgs e)
        {
            var book = (sender as MenuItem).DataContext as Book;
            context.goto_BookItem = book;
            context.goto_TheBook = book.BookID;
        }
        #endregion
    }
}
