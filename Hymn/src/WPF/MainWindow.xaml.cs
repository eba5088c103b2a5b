/*
 * The main window's code-behind: once the load page hands over, it fills the book list, and from
 * then on its song list, menus and dialogs route each chosen song into the shared MainViewModel
 * (vm), which holds the current song's score, lyrics and playback. Views appear one at a time in
 * contentArea through ShowView, and each view gets CloseView as its OnClose. The song list is
 * reused: a book, a favourites collection, the recommended, hottest and history lists all replace
 * its ItemsSource. The field collection keeps the favourites collection last shown, which
 * favourite, edit, delete and filter act on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Hymn.Dialogs;
using Hymn.Models;
using Hymn.Utils;
using Hymn.ViewModels;
using Hymn.WPF.Views;
using Hymn.WPF.Windows;
using Newtonsoft.Json.Linq;

namespace Hymn.WPF
{
    /// <summary>
    /// The main window: the LoadPage first, then the book's songs, the current song's score,
    /// lyrics and music, and a place for the views.
    /// </summary>
    public partial class MainWindow : HymnPage
    {
        /// <summary>
        /// Set in the constructor and null before it; SongView.Reset and Helpers.GetMainGrid reach
        /// the window's named elements through it.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// Holds the favourites collections and the lists that the collection, recommended and
        /// hottest menus put into the song list.
        /// </summary>
        private readonly FavoriteViewModel favorite = new FavoriteViewModel();
        // The collection shown in the song list, where a new favourite goes.
        private ImageCollection collection;

        /// <summary>
        /// The same object as HymnPage's vm, so bindings, this window's code and other views share
        /// one current song.
        /// </summary>
        public MainViewModel ViewModel
        {
            get { return vm; }
        }

        public MainWindow()
        {
            // Must come first: the lines below use the named elements it creates.
            InitializeComponent();
            Instance = this;
            DataContext = ViewModel;
            // Any change, including SelectSong's change of every property, copies Progress into
            // the ring; after a selection Progress is "", so the ring clears.
            vm.PropertyChanged += (s, e) => circleProgress.Text = vm.Progress;
            // The menu lists the live collection, so collections added later appear without
            // setting this again.
            miCollections.ItemsSource = favorite.ImageCollections;
            // A collection raises "r" when its name or remark was changed (ImageCollection.Refresh).
            favorite.ImageCollections.CollectionChanged += (s, e) =>
            {
                // For a removal or a reset NewItems is null; the empty array then makes the loop
                // do nothing.
                foreach (ImageCollection ic in e.NewItems ?? Array.Empty<ImageCollection>())
                    ic.PropertyChanged += (o, a) => { if (a.PropertyName == "r") miCollections.Items.Refresh(); };
            };
            // ShowMain is handed to the load page as its OnClose; the book list is filled only
            // from there.
            loadFrame.Navigate(new LoadPage { OnClose = ShowMain });
        }

        private void ShowMain()
        {
            loadFrame.Visibility = Visibility.Collapsed;
            cbBooks.ItemsSource = Book.AllBooks;
            // Picks the first book of Book.AllBooks for the song list.
            cbBooks.SelectedIndex = 0;
            // Favourites are read after the books are listed, then the update check runs with this
            // window as owner.
            favorite.Reload();
            UpdateWindow.CheckAtStart(this);
        }

        /// <summary>
        /// Replaces any view already shown; there is only one slot.
        /// </summary>
        private void ShowView(UserControl view)
        {
            contentArea.Child = view;
            contentArea.Visibility = Visibility.Visible;
        }

        private void CloseView()
        {
            contentArea.Child = null;
            contentArea.Visibility = Visibility.Collapsed;
        }

        private void OnBookChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no book selected the song list is emptied.
            lbSongs.ItemsSource = (cbBooks.SelectedItem as Book)?.Songs;
        }

        private void OnSongChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (null) leaves the current song as it is; each selected song is
            // added to the history.
            if (lbSongs.SelectedItem is HymnSong song)
                vm.SelectSong(song, true);
        }

        private void OnPlayClick(object sender, RoutedEventArgs e)
        {
            if (vm.IsPlaying)
                vm.Pause();
            else
                vm.PlaySong();
        }

        /// <summary>
        /// Tapping tabLyrics: score is false, so tabScore unchecks, tabLyrics checks, svScore
        /// collapses and svLyrics shows. OnTextOnlineClick calls this directly with tabLyrics.
        /// </summary>
        private void OnTabTapped(object sender, EventArgs e)
        {
            // A tab never unchecks itself, so the other one is cleared here.
            bool score = sender == tabScore;
            tabScore.IsChecked = score;
            tabLyrics.IsChecked = !score;
            svScore.Visibility = score ? Visibility.Visible : Visibility.Collapsed;
            svLyrics.Visibility = score ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnGotoClick(object sender, RoutedEventArgs e)
        {
            if (!(cbBooks.SelectedItem is Book book))
                return;
            // The database's book is set to the selected one before the number window opens.
            Hymn.Common.HymnDatabase.Instance.Book = book;
            var window = new NoWindow { Owner = this, BookName = book.Name };
            window.ShowDialog();
            // Closed with a song chosen in its list: it becomes the current song, as in the song list.
            if (window.SelectedSong != null)
                vm.SelectSong(window.SelectedSong, true);
        }

        private void OnCatalogueClick(object sender, RoutedEventArgs e)
        {
            // The catalogue's data is refreshed before its view is shown.
            CatalogueViewModel.Instance.Refresh(-1, false, null);
            ShowView(new CatalogueView { OnClose = CloseView });
        }

        private void OnSearchClick(object sender, RoutedEventArgs e)
        {
            ShowView(new SearchView { OnClose = CloseView });
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            if (vm.Song == null)
                return;
            var window = new DeleteFileWindow { Owner = this, Message = "删除《" + vm.Song.Name + "》的音乐文件？" };
            if (window.ShowDialog() != true)
                return;
            // The player holds the file open.
            AudioPlayer.Instance().Stop();
            // The single & runs both deletes even when the first fails; the toast says deleted
            // only when both returned true.
            bool deleted = vm.DeleteFile(vm.Song, "ID") & vm.DeleteFile(vm.Song, "MP3");
            Toast.Show(deleted ? "已删除" : "删除失败");
        }

        private async void OnBookListClick(object sender, RoutedEventArgs e)
        {
            var model = new SongWordsViewModel();
            // The window is shown with the model before the list is fetched; a non-empty message
            // returned by the fetch is shown as a toast.
            new BookListWindow(model) { Owner = this }.Show();
            string msg = await model.GetBooklist();
            if (!string.IsNullOrEmpty(msg))
                Toast.Show(msg);
        }

        private async void OnTextOnlineClick(object sender, RoutedEventArgs e)
        {
            // The song is read once, and all three lookups below use it.
            HymnSong song = vm.Song;
            if (song == null)
                return;
            // The fetched text is shown and stored offline; empty when the service has none, then
            // the stored text, then the image's own text is asked for.
            string text = await new WordsViewModel().GetSongTextOnline(song);
            if (string.IsNullOrEmpty(text))
                text = OfflineDB.GetText(song);
            if (string.IsNullOrEmpty(text))
                text = (await new SearchViewModel().GetText(song.Id)).Result?.ToString();
            if (string.IsNullOrEmpty(text))
            {
                Toast.Show("没有获取到歌词文本");
                return;
            }
            // Sets the lyrics, raises only their change, then switches to the lyrics tab.
            vm.Lyrics = text;
            vm.OnPropertyChanged(nameof(vm.Lyrics));
            OnTabTapped(tabLyrics, EventArgs.Empty);
        }

        private async void OnDownloadLrcClick(object sender, RoutedEventArgs e)
        {
            if (vm.Song == null)
                return;
            // Cached where GetLrc(musicId) looks first.
            string lrc = await vm.DownloadLrcAsync(vm.Song.GId);
            if (string.IsNullOrEmpty(lrc))
            {
                Toast.Show("没有歌词");
                return;
            }
            // The lyrics folder is created first, since File.WriteAllText does not create folders.
            Directory.CreateDirectory(Path.GetDirectoryName(Global.GetLrcPath(vm.Song.GId)));
            File.WriteAllText(Global.GetLrcPath(vm.Song.GId), lrc);
            // Read back and stripped as SelectSong does: "[00:12.30]Line" becomes "Line"; any
            // bracketed text is removed, time tag or not.
            vm.Lyrics = Regex.Replace(vm.GetLrc(vm.Song.GId), @"\[[^\]]*\]", "");
            vm.OnPropertyChanged(nameof(vm.Lyrics));
        }

        private void OnDescriptionClick(object sender, RoutedEventArgs e)
        {
            // A null or empty description shows "没有说明".
            if (vm.Song != null)
                Toast.Show(OfflineDB.GetDescription(vm.Song.Id) is string description && description != "" ? description : "没有说明");
        }

        private void OnNextBookClick(object sender, RoutedEventArgs e)
        {
            // Tag "1" goes to the next book; any other tag goes to the previous one.
            if (vm.Song != null)
                cbBooks.SelectedItem = (string)((MenuItem)sender).Tag == "1" ? vm.GetNextBook(vm.Song) : vm.GetPreviousBook(vm.Song);
        }

        private void OnSortClick(object sender, RoutedEventArgs e)
        {
            if (!(cbBooks.SelectedItem is Book book))
                return;
            // The menu item's Tag indexes this array: "0" by number, "1" by letter, "2" by stroke;
            // the book's own song order is not changed, as OrderBy builds a new list.
            var orders = new IComparer<HymnSong>[] { new SongComparer(), new LetterComparer(), new StrokeComparer() };
            lbSongs.ItemsSource = book.Songs.OrderBy(x => x, orders[int.Parse((string)((MenuItem)sender).Tag)]).ToList();
        }

        private async void OnCheckUpdateClick(object sender, RoutedEventArgs e)
        {
            // A non-empty Msg reports the failure; otherwise Result holds JSON with a HasUpdate
            // flag.
            var result = await vm.CheckUpdate();
            if (!string.IsNullOrEmpty(result.Msg))
            {
                Toast.Show(result.Msg);
                return;
            }
            if (!(bool)JObject.Parse(result.Result.ToString())["HasUpdate"])
            {
                Toast.Show("已是最新");
                return;
            }
            // The download runs off the UI thread, so the window keeps responding.
            await Task.Run(() => vm.DownloadOfflineDB());
            Toast.Show("数据已更新到版本 " + OfflineDB.GetLocalVer());
        }

        private async void OnSyncCatalogueClick(object sender, RoutedEventArgs e)
        {
            // Books are fetched first, then songs; both must succeed before anything is saved.
            var books = await vm.UpdateBooksAsync(0);
            var songs = await vm.UpdateImagesAsync(0);
            // Stored and read again as the load reads them; the book list then holds new objects.
            if (books != null && songs != null && Book.SaveBooksToDB(books, songs))
            {
                // The selected book's id is kept because after the save the list holds new
                // objects, so it is selected again by id.
                int bookId = (cbBooks.SelectedItem as Book)?.Id ?? 0;
                cbBooks.Items.Refresh();
                cbBooks.SelectedItem = Book.FindById(bookId);
            }
            Toast.Show(books == null || songs == null ? "同步失败" : $"目录：{books.Count} 本诗歌本，{songs.Count} 首诗歌");
        }

        private void OnLrcListClick(object sender, RoutedEventArgs e)
        {
            // A lyric's song is found by its image id; OpenLrcMaker returns when no local song has
            // that id.
            new LrcListWindow { Owner = this, OnOpen = lrc => OpenLrcMaker(Book.GetSongById(lrc.ImageId), lrc.MusicId) }.Show();
        }

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            // A sign-in syncs the favourites, so they are read again when the view closes.
            var view = new LoginView { OnClose = () => { CloseView(); favorite.Reload(); } };
            ShowView(view);
            // The view is placed first, then refreshed.
            view.Refresh();
        }

        /// <summary>
        /// Asks for one value; null when cancelled. The check keeps the window open on a refusal.
        /// </summary>
        private string Ask(string title, Func<string, bool> check)
        {
            string value = null;
            // value is assigned before check runs, so it holds the last entry tried; empty entries
            // are refused without calling check, and value is returned only when the dialog ends
            // with true.
            var window = new InputWindow(title, "", s => !string.IsNullOrEmpty(s) && check(value = s)) { Owner = this };
            return window.ShowDialog() == true ? value : null;
        }

        private bool Done(string msg)
        {
            // An empty message means success: "成功" is shown and true returned; otherwise the
            // message is shown and false keeps Ask's window open.
            Toast.Show(string.IsNullOrEmpty(msg) ? "成功" : msg);
            return string.IsNullOrEmpty(msg);
        }

        private async void OnSignUpClick(object sender, RoutedEventArgs e)
        {
            string name = Ask("登录名", s => true);
            // Cancelling the name skips the password question and the sign-up.
            string password = name == null ? null : Ask("密码", s => true);
            if (password != null)
                Done(await new LoginViewModel().AddAccount(name, password));
        }

        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
            if (!Global.IsLogin)
            {
                Toast.Show("请先登录");
                return;
            }
            var data = (LoginResult)LoginViewModel.loginResult.Clone();
            // Each entry tried is written into data and sent; a failed update keeps the window
            // open for another name.
            Ask("昵称", s => { data.Name = s; return Done(new LoginViewModel().UpdateInfo(data)); });
        }

        private void OnPasswordClick(object sender, RoutedEventArgs e)
        {
            string old = Ask("原密码", s => true);
            // The old password is asked first; each new password tried is sent with it, and a
            // failure keeps the window open.
            if (old != null)
                Ask("新密码", s => Done(new LoginViewModel().ModifyPassword(old, s)));
        }

        private void OnSmsClick(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the name of a CIAType member.
            var type = (SMSWindow.CIAType)Enum.Parse(typeof(SMSWindow.CIAType), (string)((MenuItem)sender).Tag);
            new SMSWindow(type, (Account)null) { Owner = this }.ShowDialog();
        }

        private void OnPhoneClick(object sender, RoutedEventArgs e)
        {
            // The check always returns true, so the window closes after one answer.
            Ask("手机号", s => { Toast.Show(new LoginViewModel().IsPhoneExists(s) ? "该手机号已注册" : "该手机号未注册"); return true; });
        }

        private void OnDeviceClick(object sender, RoutedEventArgs e)
        {
            // The binding's Msg goes through Done, so a failed binding keeps the window open.
            Ask("设备序列号", s => Done(new LoginViewModel().Binding(s).Msg));
        }

        private void OnLogoutClick(object sender, RoutedEventArgs e)
        {
            Global.Logout();
            Toast.Show("已退出登录");
        }

        private void OnTransferClick(object sender, RoutedEventArgs e)
        {
            ShowView(new TransferView { OnClose = CloseView });
        }

        private void OnLrcMakerClick(object sender, RoutedEventArgs e)
        {
            // The current song's own music id is used, not one chosen from a list.
            if (vm.Song != null)
                OpenLrcMaker(vm.Song, vm.Song.Music.MusicId);
        }

        private void OpenLrcMaker(HymnSong song, int musicId)
        {
            if (song == null)
                return;
            var window = new LrcMakerWindow { Owner = this };
            // The music is set before Play and before the window is shown.
            window.SetMusic(song, musicId);
            window.Play(musicId);
            window.Show();
        }

        private void OnMusicMatchClick(object sender, RoutedEventArgs e)
        {
            if (vm.Song != null)
                new MusicMatchWindow(vm.Song) { Owner = this }.Show();
        }

        private async void OnMatchClick(object sender, RoutedEventArgs e)
        {
            var window = new MatchWindow { Owner = this };
            if (window.ShowDialog() != true)
                return;
            // The destination song's id comes first, then the source song's id and GId.
            var result = await new MusicMatchWindowModel().MatchMusic(window.DestSong.Id, window.SrcSong.Id, window.SrcSong.GId);
            Toast.Show(string.IsNullOrEmpty(result.Msg) ? "已匹配" : result.Msg);
        }

        private void OnCloudClick(object sender, RoutedEventArgs e)
        {
            ShowView(new CloudView { OnClose = CloseView });
        }

        private void OnUploadClick(object sender, RoutedEventArgs e)
        {
            new UploadWindow { Owner = this }.ShowDialog();
        }

        private async void OnFavoriteClick(object sender, RoutedEventArgs e)
        {
            if (vm.Song == null)
                return;
            // collection may be null when no collection has been picked; it is passed on as it is.
            string msg = await favorite.SetFavorite(vm.Song, collection);
            if (!string.IsNullOrEmpty(msg))
                Toast.Show(msg);
        }

        private void OnCollectionClick(object sender, RoutedEventArgs e)
        {
            // The click bubbles up from the collection's own item.
            if (!((e.OriginalSource as MenuItem)?.DataContext is ImageCollection ic))
                return;
            // Kept for the favourite, edit, delete and filter actions.
            collection = ic;
            favorite.GetFavoriteImages(ic);
            lbSongs.ItemsSource = favorite.FavoriteSource;
        }

        private void OnNewCollectionClick(object sender, RoutedEventArgs e)
        {
            new ImageCollectionWindow(favorite) { Owner = this }.ShowDialog();
        }

        private void OnEditCollectionClick(object sender, RoutedEventArgs e)
        {
            // The two local collections (all, none) are not on the server.
            if (collection == null || collection.Id <= 0)
            {
                Toast.Show("请先从收藏夹中选一个");
                return;
            }
            // The chosen collection is both passed in and bound as the window's DataContext.
            new ImageCollectionWindow(favorite, collection) { Owner = this, DataContext = collection }.ShowDialog();
        }

        private async void OnDeleteCollectionClick(object sender, RoutedEventArgs e)
        {
            if (collection == null || collection.Id <= 0)
            {
                Toast.Show("请先从收藏夹中选一个");
                return;
            }
            // The field is cleared only when the delete succeeded.
            if (Done(await favorite.DeleteCollection(collection)))
                collection = null;
        }

        private void OnFilterClick(object sender, RoutedEventArgs e)
        {
            // The filter needs a collection picked from the menu; the check returns true, so one
            // entry closes the window.
            if (collection != null)
                Ask("名称包含", s => { favorite.ShowFavorite(collection, s); return true; });
        }

        private async void OnRecommendedClick(object sender, RoutedEventArgs e)
        {
            string msg = await favorite.GetRecommended();
            if (!string.IsNullOrEmpty(msg))
                Toast.Show(msg);
            // The list is set even after an error toast; entries whose image id matches no local
            // song are dropped.
            lbSongs.ItemsSource = favorite.RecommendedSource.Select(x => Book.GetSongById(x.ImageId)).Where(x => x != null).ToList();
        }

        private async void OnHottestClick(object sender, RoutedEventArgs e)
        {
            string msg = await favorite.GetHottest();
            if (!string.IsNullOrEmpty(msg))
                Toast.Show(msg);
            lbSongs.ItemsSource = favorite.HottestSource.Select(x => Book.GetSongById(x.ImageId)).Where(x => x != null).ToList();
        }

        private void OnFavoriteBookClick(object sender, RoutedEventArgs e)
        {
            if (!(cbBooks.SelectedItem is Book book))
                return;
            // The flag is toggled and then stored through Personal.Default.
            book.IsFavorite = !book.IsFavorite;
            Personal.Default.UpdateBook(book);
            Toast.Show(book.IsFavorite ? "已收藏" : "已取消收藏");
        }

        private void OnBookOrderClick(object sender, RoutedEventArgs e)
        {
            // A non-integer is refused and the window stays open; a number is saved, the custom
            // books are refreshed, then the combo box.
            if (cbBooks.SelectedItem is Book book)
                Ask("排序号", s => { if (!int.TryParse(s, out int order)) return false; book.CustomOrder = order; Personal.Default.UpdateBook(book); Book.RefreshCustomBooks(); cbBooks.Items.Refresh(); return true; });
        }

        private void OnHistoryClick(object sender, RoutedEventArgs e)
        {
            History.Load();
            // Each entry is matched by book name, number, multi tag and addendum flag; entries
            // whose book or song is not found are dropped.
            lbSongs.ItemsSource = History.All.Select(h => Book.FindByName(h.BookName)?.Songs.FirstOrDefault(x => x.No == h.No && x.MultiTag == h.MultiTag && x.IsAddendum == h.IsAddendum)).Where(x => x != null).ToList();
        }

        private void OnClearHistoryClick(object sender, RoutedEventArgs e)
        {
            History.Clear();
            lbSongs.ItemsSource = null;
        }

        private void OnSameClick(object sender, RoutedEventArgs e)
        {
            if (vm.Song == null)
                return;
            // false: the same-title songs are only shown, no scores are downloaded.
            ShowSame(vm.Song, false);
        }

        /// <summary>
        /// While editing words, the other same-title songs' missing scores are downloaded.
        /// </summary>
        public void ShowSame(HymnSong song, bool isEditingWords)
        {
            var view = new SameView { OnClose = CloseView };
            ShowView(view);
            view.Show(song, isEditingWords);
        }

        private void OnDownloadClick(object sender, RoutedEventArgs e)
        {
            ShowView(new DownloadView { OnClose = CloseView });
        }

        private void OnFrontCoverClick(object sender, RoutedEventArgs e)
        {
            new FrontCoverWindow { Owner = this }.Show();
        }

        /// <summary>
        /// After either branch the menu item's check follows IsOn, so a cancelled screen dialog
        /// leaves it unchecked.
        /// </summary>
        private void OnProjectionClick(object sender, RoutedEventArgs e)
        {
            // On: a window maximized on each chosen monitor (scaleX: screen pixels to WPF units); off: they close.
            if (HymnScreen.ProjectionWindow.IsOn)
                HymnScreen.ProjectionWindow.Close();
            else if (new ScreenWindow { Owner = this } is var window && window.ShowDialog() == true)
                HymnScreen.ProjectionWindow.Open(window.SelectedScreens, 1 / System.Windows.Media.VisualTreeHelper.GetDpi(this).DpiScaleX);
            ((MenuItem)sender).IsChecked = HymnScreen.ProjectionWindow.IsOn;
        }

        private void OnShareInstallClick(object sender, RoutedEventArgs e)
        {
            new ShareInstallWindow { Owner = this }.Show();
        }

        private void OnMdbPathClick(object sender, RoutedEventArgs e)
        {
            // A dialog: its OK sets DialogResult.
            new RootWindow { Owner = this }.ShowDialog();
        }

        private void OnSortImageClick(object sender, RoutedEventArgs e)
        {
            // Starts in the current song's score-image folder; with no song, in none until one is picked.
            new SortImageWindow(Path.GetDirectoryName(vm.Song?.DestImagePath)) { Owner = this }.ShowDialog();
        }

        private void OnHelpClick(object sender, RoutedEventArgs e)
        {
            new AppMessageWindow("帮助", Global.HelpPage) { Owner = this }.Show();
        }

        private void OnHomeClick(object sender, RoutedEventArgs e)
        {
            // OpenLink passes the address through Dialogs.Helpers.GetFilePath and opens it with
            // the shell.
            OpenLink(Global.HomePage);
        }

        private void OnInfoClick(object sender, RoutedEventArgs e)
        {
            var view = new InfoView { OnClose = CloseView };
            // The view is placed before its page is set.
            ShowView(view);
            // The charset line keeps NavigateToString from garbling the Chinese text.
            view.Show("关于", "<html><head><meta http-equiv='Content-Type' content='text/html;charset=UTF-8'></head><body><h3>诗歌本</h3><p>版本 " + Global.Ver + "</p></body></html>");
        }
    }
}
