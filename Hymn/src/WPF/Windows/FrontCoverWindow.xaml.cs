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
        private readonly FrontCoverViewModel viewModel = new FrontCoverViewModel();

        public FrontCoverWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Shows the progress ring while the song lists load.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            progressRing.Visibility = Visibility.Visible;
            await viewModel.GetSongListAsync();
            progressRing.Visibility = Visibility.Hidden;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Upload needs both a key in the text box and a selected token; clearing either
            // disables it again.
            btnUpload.IsEnabled = tbKey.Text.Length != 0 && listView.SelectedItem != null;
        }

        private async void OnUploadButtonClick(object sender, RoutedEventArgs e)
        {
            SongList item = (SongList)listView.SelectedItem;
            ProgressDialog dialog = new ProgressDialog("上傳中..")
            {
                Owner = this
            };
            dialog.Show(false);
            // The selected list goes first and the text box value second, so an edited text box
            // can differ from the list's name.
            ActionResult result = await viewModel.FrontCoverConvertAsync(item, tbKey.Text);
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

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes that clear the selection or hold something other than a
            // song list, leaving the text box as it was.
            if (sender is not ListView source || source.SelectedItem is not SongList model)
            {
                return;
            }
            tbKey.Text = model.Name;
        }
    }
}
