using Hymn.Library;
using Hymn.Library.Services;
using Hymn.Models;
using Hymn.Services;
using Hymn.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// FrontCoverWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FrontCoverWindow : Window
    {
        private readonly FrontCoverViewModel viewModel;

        public FrontCoverWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the progress ring for a fixed two seconds on load; it waits on no actual loading
        /// work.
        /// </summary>
        private async void OnLoaded(object e, RoutedEventArgs o)
        {
            progressRing.Visibility = Visibility.Visible;
            await Task.Delay(2000);
            progressRing.Visibility = Visibility.Hidden;
        }

        private void OnTextChanged(object e, TextChangedEventArgs o)
        {
            // Upload needs both a key in the text box and a selected token; clearing either
            // disables it again.
            btnUpload.IsEnabled = tbKey.Text.Length != 0 && listView.SelectedItem != null;
        }

        private async void OnUploadButtonClick(object e, RoutedEventArgs o)
        {
            SpotifyToken item = (SpotifyToken)listView.SelectedItem;
            ProgressDialog dialog = new ProgressDialog("上傳中..")
            {
                Owner = this
            };
            dialog.Show(false);
            // The selected token's key goes first and the text box value second, so an edited text
            // box can differ from the selected item's key.
            ActionResult result = await viewModel.FrontCoverConvertAsync(item.Key, tbKey.Text);
            dialog.Close();
            if (result)
            {
                // On success the response is read as Base64 image data and decoded into the image
                // control.
                image.Source = UiHelper.LoadImageFromStream(StreamHelper.LoadFromBase64String(result.Response));
            }
            else
            {
                MessageBox.Show(result.ErrorMessage, MessageBoxResources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnSelectionChanged(object e, SelectionChangedEventArgs o)
        {
            // Ignores selection changes that clear the selection or hold something other than a
            // token, leaving the text box as it was.
            if (e is not ListView source || source.SelectedItem is not SpotifyToken model)
            {
                return;
            }
            tbKey.Text = model.Key;
        }
    }
}
