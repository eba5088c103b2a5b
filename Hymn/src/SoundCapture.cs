// Stand-in for a sound recorder, which the program does not have: the lyric maker asks whether
// it runs, and it never does.
namespace Hymn
{
    /// <summary>
    /// Stand-in for a recorder that the program doesn't have: it never runs.
    /// </summary>
    public static class SoundCapture
    {
        public static bool IsRunning
        {
            get { return false; }
        }

        public static CaptureState ViewModel { get; } = new CaptureState();

        public class CaptureState
        {
            public bool IsStop { get; set; }
        }
    }
}
