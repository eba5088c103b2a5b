using Hymn.Extensions;
using Hymn.Logic;
using Hymn.Obj.Schema;
using Hymn.ViewModels;
using MahApps.Metro.Controls;
using System;
using Hymn;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Media;
using System.Windows.Forms;
using Hymn.Windows;
using Image = System.Windows.Controls.Image;
using Button = System.Windows.Controls.Button;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// Interaction logic for DownloadView.xaml
    /// </summary>
    public partial class DownloadView : System.Windows.Controls.UserControl
    {
        public Action OnClose;
        private DownloadViewModel viewModel = new DownloadViewModel();
        private bool loaded;

        public DownloadView()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Ignored while the view model reports a write or an active download, so a second run
        /// cannot start mid-transfer.
        /// </summary>
        private async void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.Writing || viewModel.CurrentDownload.IsDownloading)
                return;

            // Both the https and http item-page prefixes are stripped so a pasted link and a bare
            // id reach the lookup as the same key.
            var cleanerKey = txtKey.Text
                .Replace("https://steamcommunity.com/sharedfiles/filedetails/?id=", "")
                .Replace("http://steamcommunity.com/sharedfiles/filedetails/?id=", "")
                .Trim();

            // The box is overwritten with the run's result (the key), which raises TextChanged and
            // pushes the new value into SteamLink.
            txtKey.Text = await DownloadGUI(cleanerKey);

            viewModel.SelectAll();
        }

        private void txtKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text can change during InitializeComponent, before any view model exists.
            if (viewModel == null) return;
            viewModel.SteamLink = txtKey.Text;
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (viewModel == null) return;
            viewModel.UpdateSelection(listView);
        }

        private void DownloadView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Every key other than Escape is left alone.
                default: return;
                case Key.Escape: OnClose?.Invoke(); break;
            }
        }
    }
}
