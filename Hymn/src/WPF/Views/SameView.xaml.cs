/*
 * Shows a song passed to Show inside its own SameViewModel and sends playback requests to the main
 * window's view model, which is assumed to live on a HymnPage. The local IsPlaying flag records
 * what this view last asked for, so the pause button knows whether to pause or resume. OnClose
 * lets the host react when the back button is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Hymn.Models;
using Hymn.ViewModels;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// SameView.xaml 的交互逻辑
    /// </summary>
    public partial class SameView : UserControl
    {
        public Action OnClose;
        private readonly SameViewModel vm = new SameViewModel();

        public SameView()
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            OnClose?.Invoke();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listView.SelectedItem != null)
            {
                // Items are taken to be HymnSong, and the main window to be a HymnPage.
                var song = (HymnSong)listView.SelectedItem;
                ((HymnPage)Application.Current.MainWindow).vm.PlaySong(song);
                vm.IsPlaying = true;
            }
        }

        public void Show(HymnSong song, bool isEditingWords = false)
        {
            // A null song returns early, so the view keeps its current visibility and name text.
            if (song == null)
            {
                return;
            }

            Visibility = Visibility.Visible;
            tbName.Text = "- " + song.Name + " -";

            vm.Show(song, isEditingWords);
        }

        private void BtnPause_Click(object sender, RoutedEventArgs e)
        {
            // The pause branch pauses; the other resumes through PlaySong with no argument,
            // whatever song the main view model holds.
            if (vm.IsPlaying)
            {
                ((HymnPage)Application.Current.MainWindow).vm.Pause();
                vm.IsPlaying = false;
            }
            else
            {
                ((HymnPage)Application.Current.MainWindow).vm.PlaySong();
                vm.IsPlaying = true;
            }
        }
    }
}
