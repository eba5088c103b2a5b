using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Hymn.Models;
using Hymn.ViewModels;

// Namespaces that only DownloadView's `using` lines name.
namespace Hymn.Logic { }
namespace Hymn.Obj.Schema { }
namespace Hymn.Windows { }

namespace Hymn.WPF.Views
{
    public partial class DownloadView
    {
        private async void DownloadView_Loaded(object sender, RoutedEventArgs e)
        {
            if (loaded) return;
            loaded = true;
            string msg = await viewModel.GetDownloadBooks();
            if (!string.IsNullOrEmpty(msg)) ToastHelper.Toast(msg);
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            OnClose?.Invoke();
        }

        /// <summary>
        /// Downloads the ticked books from the download host (DownloadViewModel.Download) with its
        /// progress below the list; gives the key back, so the filter stays.
        /// </summary>
        private async Task<string> DownloadGUI(string key)
        {
            string error = null;
            // Set before the run starts on the pool, so a second click is already refused.
            viewModel.IsDownloading = true;
            await Task.Run(() => viewModel.Download((i, n, title) => Dispatcher.Invoke(() =>
            {
                progressBar.Maximum = n;
                progressBar.Value = i;
                tbInfo.Text = title;
            }), s => error = s));
            if (error != null) ToastHelper.Toast(error);
            return key;
        }
    }

    public static class DownloadViewExtensions
    {
        /// <summary>
        /// A selected row is ticked in every format it offers; the check boxes untick.
        /// </summary>
        public static void UpdateSelection(this DownloadViewModel viewModel, ListView listView)
        {
            foreach (DownloadBook book in listView.SelectedItems)
            {
                book.PChecked = true;
                book.GChecked = book.IsGVisible;
                book.BChecked = book.IsBVisible;
            }
        }
    }
}
