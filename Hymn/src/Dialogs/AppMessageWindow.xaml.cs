/*
 * A window whose title is set by the caller and whose web browser shows the page that
 * Helpers.GetFilePath resolves from the given url.
 */
using System.Windows;
using Hymn.Utils;

namespace Hymn.Dialogs
{
    public partial class AppMessageWindow : Window
    {
        public AppMessageWindow()
        {
            InitializeComponent();
        }

        public AppMessageWindow(string title, string url) : this()
        {
            this.Title = title;
            var fileName = Helpers.GetFilePath(url);
            webBrowser.Navigate(fileName);
        }
    }
}
