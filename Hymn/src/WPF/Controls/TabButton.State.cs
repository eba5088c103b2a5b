using System.Windows.Media;

namespace Hymn.WPF.Controls
{
    public enum TabButtonStates { Active, Invalid, Done }

    public partial class TabButton
    {
        /// <summary>
        /// A step of the catalogue: Active is the current one (underlined), Done one passed,
        /// Invalid one not reached yet (grey).
        /// </summary>
        public TabButtonStates State
        {
            set
            {
                IsChecked = value == TabButtonStates.Active;
                TextColor = value == TabButtonStates.Invalid ? Colors.Gray : Colors.Black;
            }
        }
    }
}
