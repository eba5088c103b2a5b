namespace Hymn.WPF.Views
{
    public partial class CatalogueView
    {
        /// <summary>
        /// Shows the list of the step. OnCatalogueLoaded holds that switch, but Loaded comes only once.
        /// </summary>
        private void UpdateProgress(int item)
        {
            if (gCatalogue.IsLoaded)
                OnCatalogueLoaded(gCatalogue, null);
        }
    }
}
