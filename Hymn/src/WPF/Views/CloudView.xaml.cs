/*
 * Shows one of five cloud recording lists, picked by the ComboBox, and acts on the selected
 * recording: play, zan, delete, edit the singer or upload. Reload takes the list from the view
 * model by the ComboBox index and enables delete only at index 4. It then awaits the matching Show
 * call, which for index 0 needs MainWindow's current song. Done toasts the service message and
 * returns true only when it was empty. Handlers use that result to decide whether to reload.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Hymn.Models;
using Hymn.Utils;
using Hymn.ViewModels;
using Hymn.WPF.Windows;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// Cloud music: the recordings of the current song, the recent, recommended and hottest ones, and mine.
    /// </summary>
    public partial class CloudView : UserControl
    {
        public Action OnClose;

        private readonly CloudViewModel viewModel = new CloudViewModel();

        public CloudView()
        {
            InitializeComponent();
            this.btnBack.Click += (s, e) => OnClose?.Invoke();
            cbList.SelectionChanged += (s, e) => Reload();
            // Set after subscribing, so the change from no selection fires SelectionChanged and
            // the first list loads at construction.
            cbList.SelectedIndex = 0;
        }

        private static HymnSong Song
        {
            get { return MainWindow.Instance.ViewModel.Song; }
        }

        /// <summary>
        /// An empty or null message means success and is toasted as "成功".
        /// </summary>
        private static bool Done(string msg)
        {
            Toast.Show(string.IsNullOrEmpty(msg) ? "成功" : msg);
            return string.IsNullOrEmpty(msg);
        }

        /// <summary>
        /// Shows and refills the list chosen in the ComboBox (in its order); only my uploads can be deleted.
        /// </summary>
        private async void Reload()
        {
            int i = cbList.SelectedIndex;
            listView.ItemsSource = new[] { viewModel.CurrentMusics, viewModel.RecentMusics, viewModel.RecommendedMusics, viewModel.HottestMusics, viewModel.MyMusics }[i];
            btnDelete.IsEnabled = i == 4;
            // Without a current song, the current-recordings list is shown as it stands and no
            // request is made.
            if (i == 0 && Song == null)
                return;
            // Any index past 3 falls through to ShowMyMusic.
            string msg = await (i == 0 ? viewModel.ShowCurrent(Song) : i == 1 ? viewModel.ShowRecent() : i == 2 ? viewModel.ShowRecommended() : i == 3 ? viewModel.ShowHottest() : viewModel.ShowMyMusic());
            if (!string.IsNullOrEmpty(msg))
                Toast.Show(msg);
        }

        private void OnPlayClick(object sender, RoutedEventArgs e)
        {
            if (!(listView.SelectedItem is Music music))
                return;
            // A recording is fetched like a song's music, into the music folder under its id.
            int id = music.MusicId;
            string path = Global.GetMusicPath(id);
            // A downloaded file plays at once; otherwise the download's completion callback plays
            // the same path, and a failure only toasts its message.
            if (File.Exists(path))
                MainWindow.Instance.ViewModel.Play(path);
            else
                Downloader.Start(Global.GetMusicUrl(id), Global.GetMusicDir(id), id + ".mp3", () => MainWindow.Instance.ViewModel.Play(path), null, ex => Toast.Show(ex.Message));
        }

        private async void OnZanClick(object sender, RoutedEventArgs e)
        {
            // Reload runs only when the zan succeeded.
            if (listView.SelectedItem is Music music && Done(await viewModel.Zan(music.MusicId)))
                Reload();
        }

        private async void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedItem is Music music)
                Done(await viewModel.DeleteMusic(music));
        }

        private void OnSingerClick(object sender, RoutedEventArgs e)
        {
            if (!(listView.SelectedItem is Music music))
                return;
            // ShowDialog blocks until the input window closes, so the Reload below runs after
            // ModifySinger.
            new InputWindow("歌手", music.Singer, s => Done(viewModel.ModifySinger(music.MusicId, s))) { Owner = Window.GetWindow(this) }.ShowDialog();
            // ModifySinger empties my uploads.
            Reload();
        }

        private async void OnUploadClick(object sender, RoutedEventArgs e)
        {
            // Uploads are attached to the current song, so nothing happens without one.
            if (Song == null)
                return;
            byte[] bytes = UploadWindow.PickFile("MP3 文件(*.mp3)|*.mp3");
            if (bytes == null)
                return;
            // Type 1 is an accompaniment (Music.IsBanVisible), 0 the sung music.
            Done((await viewModel.Upload(Song, cbBan.IsChecked == true ? 1 : 0, bytes)).Msg);
            // Upload empties my uploads.
            Reload();
        }
    }
}
