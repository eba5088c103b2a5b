using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Hymn
{
    public partial class DeleteFileWindow : Window
    {
        /// <summary>
        /// Not set anywhere in this class.
        /// </summary>
        public int Result;

        public string Message
        {
            get { return this.textBlock.Text; }
            set { this.textBlock.Text = value; }
        }

        /// <summary>
        /// DataContext is the window itself, so the XAML can bind to Message.
        /// </summary>
        public DeleteFileWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        void OnCloseBtnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }
    }
}
