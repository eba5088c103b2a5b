using System.IO;
using System.Windows;
using System.Windows.Controls;
using Hymn.Models;
using Hymn.Utils;
using Hymn.ViewModels;
using Microsoft.Win32;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// A contributor's uploads: the score images added to a book, their names and their music.
    /// </summary>
    public partial class UploadWindow : Window
    {
        private const string Jpg = "JPG 图片(*.jpg)|*.jpg;*.jpeg";

        private readonly UploadWindowModel viewModel = new UploadWindowModel();

        public UploadWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// The chosen file's bytes, or null when cancelled.
        /// </summary>
        internal static byte[] PickFile(string filter)
        {
            var ofd = new OpenFileDialog { Filter = filter };
            return ofd.ShowDialog() == true ? File.ReadAllBytes(ofd.FileName) : null;
        }

        private bool Done(string msg)
        {
            Toast.Show(string.IsNullOrEmpty(msg) ? "成功" : msg, grid);
            return string.IsNullOrEmpty(msg);
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            string msg = await viewModel.GetUploadBooksAsync();
            if (string.IsNullOrEmpty(msg))
                cbBooks.SelectedIndex = 0;
            else
                Toast.Show(msg, grid);
        }

        /// <summary>
        /// Loads the chosen book's images again, as the service now has them, and filters them by the key.
        /// </summary>
        private async void Reload()
        {
            if (!(cbBooks.SelectedItem is Book book))
                return;
            string msg = await viewModel.GetMyUploadImagesAsync(book.Id);
            if (!string.IsNullOrEmpty(msg))
                Toast.Show(msg, grid);
            viewModel.Refresh(tbKey.Text);
        }

        private void OnBookChanged(object sender, SelectionChangedEventArgs e)
        {
            Reload();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.Refresh(tbKey.Text);
        }

        private async void OnAddClick(object sender, RoutedEventArgs e)
        {
            if (!(cbBooks.SelectedItem is Book book) || string.IsNullOrEmpty(tbName.Text))
                return;
            // A book named 回應 needs no number; it stays 0.
            int.TryParse(tbNo.Text, out int no);
            byte[] bytes = PickFile(Jpg);
            if (bytes != null && Done((await viewModel.AddImage(book, tbName.Text, no, tbTag.Text, cbAddendum.IsChecked == true, bytes)).Msg))
                Reload();
        }

        private async void OnImageClick(object sender, RoutedEventArgs e)
        {
            byte[] bytes = listView.SelectedItem is HymnSong ? PickFile(Jpg) : null;
            if (bytes != null && Done((await viewModel.Upload((HymnSong)listView.SelectedItem, bytes)).Msg))
                Reload();
        }

        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedItem is HymnSong song && new InputWindow("名称", song.Name, s => Done(viewModel.Rename(song.Id, s).Msg)) { Owner = this }.ShowDialog() == true)
                Reload();
        }

        private async void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedItem is HymnSong song && Done((await viewModel.DeleteMyImage(song.Id)).Msg))
                Reload();
        }

        private async void OnMusicClick(object sender, RoutedEventArgs e)
        {
            byte[] bytes = listView.SelectedItem is HymnSong ? PickFile("MP3 文件(*.mp3)|*.mp3") : null;
            // Type 1 uploads the accompaniment (the song's BId), 0 its music (GId).
            if (bytes != null && Done((await viewModel.UploadMusic((HymnSong)listView.SelectedItem, cbBan.IsChecked == true ? 1 : 0, bytes)).Msg))
                Reload();
        }

        private async void OnDeleteMusicClick(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedItem is HymnSong song && Done((await viewModel.DeleteMyMusic(cbBan.IsChecked == true ? song.BId : song.GId)).Msg))
                Reload();
        }
    }
}
