/*
 * A borderless window shows a single image inside a scroll viewer on a chosen screen. Callers set
 * the image, place the window with Maximize and move it with ScrollTo. Once loaded, it asks
 * HymnScreen.ProjectionWindow to update.
 */
namespace Hymn
{
    using System.Windows.Forms;
    using System.Windows.Media;
    using System.Windows;

    /// <summary>
    /// Interaction logic for ProjectionExtendWindow.xaml
    /// </summary>
    public partial class ProjectionExtendWindow : System.Windows.Window
    {
        public ProjectionExtendWindow()
        {
            this.InitializeComponent();
        }

        public void SetImage(ImageSource source)
        {
            this.image.Source = source;
        }

        public void Maximize(Screen screen, double wh, double scaleX)
        {
            // Left and Top are set before maximizing because WPF maximizes a window on the monitor
            // where it currently sits; the screen origin is multiplied by scaleX for both axes.
            System.Drawing.Rectangle bounds = screen.Bounds;
            this.Left = bounds.X * scaleX;
            this.Top = bounds.Y * scaleX;
            this.Width = screen.Bounds.Width;
            this.Height = screen.Bounds.Height;
            // Removing the chrome before maximizing lets the window cover the whole screen.
            this.WindowStyle = WindowStyle.None;
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Width = screen.Bounds.Width;
            this.Height = screen.Bounds.Height;
            this.WindowState = WindowState.Maximized;
        }

        public void ScrollTo(double percent)
        {
            // Takes percent as a fraction, not 0 to 100: 0.5 scrolls to half of ScrollableHeight,
            // and 1 scrolls to the bottom.
            this.scrollViewer.ScrollToVerticalOffset(this.scrollViewer.ScrollableHeight * percent);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HymnScreen.ProjectionWindow.Update();
        }
    }
}
