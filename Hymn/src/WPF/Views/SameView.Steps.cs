using System.Windows;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// Steps through the book's songs, showing each one's same-title songs.
    /// </summary>
    public partial class SameView
    {
        private void BtnPrevious_Click(object sender, RoutedEventArgs e)
        {
            vm.Back();
            tbName.Text = "- " + vm.CurrentSong.Name + " -";
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            vm.Next();
            tbName.Text = "- " + vm.CurrentSong.Name + " -";
        }
    }
}
