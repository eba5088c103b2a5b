using System.Windows.Controls;

namespace Hymn.WPF.Windows
{
    public partial class FrontCoverWindow
    {
        private void OnSearchChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.Refresh(tbSearch.Text);
        }
    }
}
