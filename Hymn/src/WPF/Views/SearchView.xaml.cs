/*
 * Searches songs by a typed key and lists the results; picking one hands it to the main window's
 * view model through SelectSong. Search is async void, so the button click returns at once and the
 * list is replaced only when the results arrive. Empty results are dropped, and an empty list gets
 * a single not-found entry. The page button opens the link of the main view model's current song,
 * and OnClose lets the host react to the back button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Hymn.Models;
using Hymn.ViewModels;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// SearchView.xaml 的交互逻辑
    /// </summary>
    public partial class SearchView : UserControl
    {
        public Action OnClose;
        private readonly SearchViewModel vm = new SearchViewModel();

        public SearchView()
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            OnClose?.Invoke();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                var newSong = (HymnSong)listBox.SelectedItem;
                ((HymnPage)Application.Current.MainWindow).vm.SelectSong(newSong, true);
            }
        }

        private async void btSearch_Click(object sender, RoutedEventArgs e)
        {
            // Search type is 1 for title, 2 for lyrics, and 3 when neither is checked.
            Search(txtKey.Text, rbTitle.IsChecked == true ? 1 : rbLyrics.IsChecked == true ? 2 : 3);
        }

        private void txtKey_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space is handled here and typed by hand: it replaces the selection, and the caret
            // moves past it.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
                // The start is read before replacing, since the new space goes there: in "abcd"
                // with "bc" selected from 1, the text becomes "a d" and the caret goes to 2.
                int caret = txtKey.SelectionStart;
                txtKey.SelectedText = " ";
                txtKey.CaretIndex = caret + 1;
            }
        }

        private void Btn_Page_Click(object sender, RoutedEventArgs e)
        {
            ((HymnPage)Application.Current.MainWindow).OpenLink(((HymnPage)Application.Current.MainWindow).vm.Song.Url);
        }

        private async void Search(string key, int type)
        {
            HymnSearcher searcher = new HymnSearcher(key, type);
            HymnSong[] list = await searcher.SearchResult();

            if (listBox.HasItems)
            {
                // Dropping the selection first raises SelectionChanged with a null item, which the
                // handler ignores, so no song is picked while clearing.
                listBox.SelectedIndex = -1;
                listBox.Items.Clear();
            }
            if (list != null && list.Length > 0)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    // Empty results are skipped; a list of only empty songs ends with no items and
                    // gets the not-found message below.
                    if (list[i].IsEmpty)
                    {
                        continue;
                    }
                    listBox.Items.Add(list[i]);
                }
            }
            if (!listBox.HasItems)
            {
                // The not-found message is itself a HymnSong item, so selecting it still goes
                // through SelectSong.
                listBox.Items.Add(new HymnSong(key + " 找不到相对应的诗歌！\n\n换个搜索关键词试试看吧~ （小助手 0v0）"));
            }
        }
    }
}
