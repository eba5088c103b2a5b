using System.Windows.Controls;

namespace Hymn.Utils
{
    public class Helpers
    {
        /// <summary>
        /// The main window's root grid; its row 1 is the main screen, where Toast puts notices.
        /// </summary>
        public static Panel GetMainGrid()
        {
            return WPF.MainWindow.Instance.mainGrid;
        }
    }
}
