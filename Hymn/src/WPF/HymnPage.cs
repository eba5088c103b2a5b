using System.Diagnostics;
using System.Windows;

namespace Hymn.WPF
{
    /// <summary>
    /// The main window as SameView and SearchView reach it: (HymnPage)Application.Current.MainWindow.
    /// </summary>
    public class HymnPage : Window
    {
        public readonly MainViewModel vm = new MainViewModel();

        /// <summary>
        /// Opens the page in the system browser.
        /// </summary>
        public void OpenLink(string url)
        {
            Process.Start(new ProcessStartInfo(Dialogs.Helpers.GetFilePath(url)) { UseShellExecute = true });
        }
    }
}
