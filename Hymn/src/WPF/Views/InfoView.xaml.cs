/*
 * Shows a title and an HTML string in a panel, and reports the back button to the host through
 * OnClose.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// infoView.xaml 的交互逻辑
    /// </summary>
    public partial class InfoView : UserControl
    {
        public Action OnClose;

        public InfoView()
        {
            InitializeComponent();
            this.btnBack.Click += OnBackClick;
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            OnClose?.Invoke();
        }

        public void Show(string title, string content)
        {
            this.tbTitle.Text = title;
            // The content is rendered as a page by the web browser control instead of being set as
            // plain text.
            this.webBrowser.NavigateToString(content);
        }
    }
}
