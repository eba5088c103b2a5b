using System.Windows;
using System.Windows.Controls;

namespace Hymn
{
    /// <summary>
    /// A small wait window over its owner while a task runs; the caller closes it.
    /// </summary>
    public class ProgressDialog : Window
    {
        protected readonly TextBlock text = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };
        protected readonly ProgressBar bar = new ProgressBar { Height = 16 };

        public ProgressDialog() : this("")
        {
        }

        public ProgressDialog(string title)
        {
            Title = title;
            Width = 300;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            Content = new StackPanel { Margin = new Thickness(12), Children = { text, bar } };
        }

        /// <summary>
        /// Nothing reports progress, so the bar only runs when indeterminate.
        /// </summary>
        public void Show(bool isIndeterminate, string message = null)
        {
            bar.IsIndeterminate = isIndeterminate;
            text.Text = message ?? Title;
            Show();
        }
    }
}
