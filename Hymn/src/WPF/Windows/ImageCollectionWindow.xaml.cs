/*
 * Creates or edits an image collection in a dialog. Built without a collection, saving makes a new
 * one from the name and remark boxes, stores it with the view model's token and adds it to the
 * view model. Built with one, saving writes the boxes straight into that same object and asks the
 * view model to update it. Cancel asks for confirmation first.
 */
using Hymn.Library;
using Hymn.Models;
using Hymn.Services;
using Hymn.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// ImageCollectionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImageCollectionWindow : Window
    {
        private readonly ImageCollection model;
        private readonly FavoriteViewModel viewModel;

        public ImageCollectionWindow(FavoriteViewModel viewModel, ImageCollection imageCollection = null)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            model = imageCollection;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // If the user picks Cancel in the prompt, DialogResult stays unset and the window
            // stays open.
            MessageBoxResult result = MessageBox.Show(Properties.Resources.AbortEdit,
                Properties.Resources.Prompt, MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                DialogResult = false;
                Close();
            }
        }

        private async void OnSave(object sender, RoutedEventArgs e)
        {
            // A null model means create mode; the optional constructor argument picks the branch.
            if (model == null)
            {
                ImageCollection collection = new ImageCollection
                {
                    Name = txtName.Text,
                    Remark = txtRemark.Text
                };
                ProgressDialog dialog = new ProgressDialog
                {
                    Owner = this
                };
                // Each path closes the progress dialog before it shows a message or closes the
                // window. The cancellation catch comes before the general one so it gets its own
                // message.
                try
                {
                    dialog.Show(true, Properties.Resources.Downloading);
                    await collection.StoreDataAsync(viewModel.Token);
                    dialog.Close();
                    // The collection is added only after storing succeeds, so a failed store
                    // leaves the view model unchanged.
                    viewModel.AddItem(collection);
                    DialogResult = true;
                    Close();
                }
                catch (TaskCanceledException)
                {
                    dialog.Close();
                    _ = MessageBox.Show(Properties.Resources.TaskCanceled);
                }
                catch (Exception ex)
                {
                    dialog.Close();
                    _ = MessageBox.Show(ex.Message);
                }
            }
            else
            {
                model.Name = txtName.Text;
                model.Remark = txtRemark.Text;
                viewModel.UpdateItem(model);
                DialogResult = true;
                Close();
            }
        }
    }
}
