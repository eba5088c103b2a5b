using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Forms;
using Hymn.WPF;

namespace Hymn
{
    /// <summary>
    /// The projection: a ProjectionExtendWindow on each monitor chosen in ScreenWindow, showing the
    /// main window's score at the main window's scroll position.
    /// </summary>
    public class HymnScreen
    {
        public static HymnScreen ProjectionWindow { get; } = new HymnScreen();

        private readonly List<ProjectionExtendWindow> windows = new List<ProjectionExtendWindow>();

        public bool IsOn
        {
            get { return windows.Count > 0; }
        }

        /// <summary>
        /// scaleX maps screen pixels to WPF units; wh is the screen's width to height.
        /// </summary>
        public void Open(IEnumerable<Screen> screens, double scaleX)
        {
            foreach (var screen in screens)
            {
                var window = new ProjectionExtendWindow();
                window.Maximize(screen, (double)screen.Bounds.Width / screen.Bounds.Height, scaleX);
                // Listed before it shows: its Loaded asks Update for the score.
                windows.Add(window);
                window.Show();
            }
            if (!IsOn)
                return;
            var main = MainWindow.Instance;
            // A new song raises PropertyChanged and resizes the score, which raises ScrollChanged.
            main.vm.PropertyChanged += OnScoreChanged;
            main.svScore.ScrollChanged += OnScoreChanged;
            main.Closed += OnMainClosed;
        }

        public void Close()
        {
            foreach (var window in windows)
                window.Close();
            windows.Clear();
            var main = MainWindow.Instance;
            main.vm.PropertyChanged -= OnScoreChanged;
            main.svScore.ScrollChanged -= OnScoreChanged;
            main.Closed -= OnMainClosed;
        }

        /// <summary>
        /// Pushes the score view's image and its scroll position, as a fraction, to every window.
        /// </summary>
        public void Update()
        {
            ScrollViewer score = MainWindow.Instance.svScore;
            var source = (score.Content as Image)?.Source;
            double percent = score.ScrollableHeight > 0 ? score.VerticalOffset / score.ScrollableHeight : 0;
            foreach (var window in windows)
            {
                window.SetImage(source);
                // Laid out with the new image first, so the fraction scrolls over its height.
                window.UpdateLayout();
                window.ScrollTo(percent);
            }
        }

        private void OnScoreChanged(object sender, System.EventArgs e)
        {
            Update();
        }

        // The windows have no owner (one may cover the main window's screen), so they would keep the program open.
        private void OnMainClosed(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
