using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Hymn.Models;
using Hymn.ViewModels;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// The catalogue's choice among several songs found for one entry.
    /// </summary>
    public partial class OrderView : UserControl
    {
        /// <summary>
        /// Raised once a song is picked; it is then the catalogue's SelectedSong.
        /// </summary>
        public Action SelectionChanged;

        public OrderView()
        {
            InitializeComponent();
        }

        public void ShowPopup(Dictionary<int, HymnSong> songs)
        {
            listBox.ItemsSource = songs.Values;
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(listBox.SelectedItem is HymnSong song))
                return;
            CatalogueViewModel.Instance.SelectedSong = song;
            if (Parent is Popup popup)
                popup.IsOpen = false;
            SelectionChanged?.Invoke();
        }
    }
}
