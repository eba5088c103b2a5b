using System.Windows;
using Hymn.ViewModels;

namespace Hymn.Dialogs
{
    public partial class BookListWindow : Window
    {
        /// <summary>
        /// The view model is the binding source for the whole window.
        /// </summary>
        public BookListWindow(SongWordsViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
