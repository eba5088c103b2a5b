namespace Hymn
{
    /// <summary>
    /// NoWindow's resource "SongViewModel": what a newly chosen song resets in the main window,
    /// the score view's scroll.
    /// </summary>
    public class SongView
    {
        public void Reset()
        {
            WPF.MainWindow.Instance.svScore.ScrollToHome();
        }
    }
}
