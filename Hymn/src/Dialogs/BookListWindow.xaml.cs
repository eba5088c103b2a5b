using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Hymn.Models;
using Hymn.ViewModels;

namespace Hymn.Dialogs
{
    public partial class BookListWindow : Window
    {
        private readonly SongWordsViewModel model;

        /// <summary>
        /// The view model is the binding source for the whole window.
        /// </summary>
        public BookListWindow(SongWordsViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            model = viewModel;
        }

        private async Task ShowSong(HymnSong song)
        {
            // GetNext and GetNextCheck give null when their list is empty.
            if (song == null)
                return;
            tbSong.Text = song.FullName;
            tbMsg.Text = await model.Show(song);
        }

        private async void OnBookSelected(object sender, SelectionChangedEventArgs e)
        {
            Book book = Book.FindByName((lvBooks.SelectedItem as SWB)?.BookName);
            if (book == null)
                return;
            // For the first song to explain; Show refreshes the lists and TotalText only when the book changes.
            await model.GetTodo(book);
            if (book == model.CurrentBook)
                model.GetToCheck(book);
            await ShowSong(model.TodoList.Count > 0 ? Book.GetSongById(model.TodoList[0]) : book.Songs[0]);
        }

        private async void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            if (model.TodoList.Count == 0)
                return;
            int i = model.TodoList.IndexOf(model.CurrentSong.Id) - 1;
            await ShowSong(Book.GetSongById(model.TodoList[i < 0 ? model.TodoList.Count - 1 : i]));
        }

        private async void OnNextClick(object sender, RoutedEventArgs e)
        {
            await ShowSong(model.GetNext());
        }

        private async void OnNextCheckClick(object sender, RoutedEventArgs e)
        {
            // GetNextCheck gives null while the shown song is not awaiting review: start at the first.
            await ShowSong(model.GetNextCheck() ?? model.TocheckList.FirstOrDefault());
        }

        private async void OnSaveClick(object sender, RoutedEventArgs e)
        {
            if (model.CurrentSong == null)
                return;
            string msg = await model.Upload(model.CurrentSong.Id, tbWords.Text, model.Version);
            // Reloaded for the new version, which the next save must send.
            tbMsg.Text = string.IsNullOrEmpty(msg) ? await model.Show(model.CurrentSong, true) : msg;
        }

        private void OnSameClick(object sender, RoutedEventArgs e)
        {
            if (model.CurrentSong != null)
                WPF.MainWindow.Instance.ShowSame(model.CurrentSong, true);
        }

        private async void OnCheckClick(object sender, RoutedEventArgs e)
        {
            tbMsg.Text = await model.Check();
        }
    }
}
