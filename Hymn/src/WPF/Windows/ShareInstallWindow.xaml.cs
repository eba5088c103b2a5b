/*
 * Shows a window whose SizeChanged handler copies each new rendered size back into Width and
 * Height, so those properties follow the actual size.
 */
using System.Windows;
using Hymn.WPF.Common;
using RestSharp;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// ShareInstallWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShareInstallWindow : Window
    {
        public ShareInstallWindow()
        {
            InitializeComponent();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Width = e.NewSize.Width;
            this.Height = e.NewSize.Height;
        }
    }
}
