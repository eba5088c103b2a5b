using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Hymn.Models;
using Hymn.Utils;
using Hymn.ViewModels;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// One book's lyric-timing tasks: to do, done and awaiting review.
    /// </summary>
    public partial class LrcListWindow : Window
    {
        private readonly LrcListWindowModel model = new LrcListWindowModel();

        /// <summary>
        /// Called with the task double-clicked in any list.
        /// </summary>
        public Action<Lrc> OnOpen;

        public LrcListWindow()
        {
            InitializeComponent();
            DataContext = model;
            cbBooks.ItemsSource = Book.AllBooks;
        }

        private async void OnBookChanged(object sender, SelectionChangedEventArgs e)
        {
            var book = (Book)cbBooks.SelectedItem;
            string[] msgs = { await model.GetTodo(book), await model.GetDone(book), await model.GetToCheck(book) };
            string msg = msgs.FirstOrDefault(m => !string.IsNullOrEmpty(m));
            if (msg != null)
                Toast.Show(msg);
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((ListBox)sender).SelectedItem is Lrc lrc)
                OnOpen?.Invoke(lrc);
        }
    }
}
