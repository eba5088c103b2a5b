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
    }
}
