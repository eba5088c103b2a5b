using System.Windows;

namespace Hymn.Utils
{
    public enum MessageBoxType { YesNo }

    public static class MessageBoxHelper
    {
        /// <summary>
        /// A question with Yes and No; without an owner the active window owns it.
        /// </summary>
        public static MessageBoxResult ShowMessageBox(string msg, MessageBoxType type, Window owner = null)
        {
            return owner == null
                ? MessageBox.Show(msg, Properties.Resources.Prompt, MessageBoxButton.YesNo, MessageBoxImage.Question)
                : MessageBox.Show(owner, msg, Properties.Resources.Prompt, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }
}
