using Hymn.Models;

namespace Hymn
{
    public partial class MusicMatchWindow
    {
        /// <summary>
        /// Opens the window for the song whose tune is matched to a song of another book.
        /// </summary>
        public MusicMatchWindow(HymnSong song) : this()
        {
            viewModel.SrcSong = song;
        }

        /// <summary>
        /// Shows the chosen destination song (from the list, and after Next) as window_loaded shows the source.
        /// </summary>
        private void listView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var song = this.listView.SelectedItem as HymnSong;
            this.tbDestInfo.Text = song?.FullName;
            if (song != null)
                this.Show(song, this.imgDest, this.scrollViewer1, this.progressRing1);
            else
                this.imgDest.Source = null;
        }
    }
}
