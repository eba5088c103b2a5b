using System.Windows;
using Hymn.Utils;

namespace Hymn.WPF.Common
{
    /// <summary>
    /// The windows' message boxes: a Yes/No question, or a notice with an optional caption.
    /// </summary>
    public static class Msg
    {
        public static bool Ask(string msg)
        {
            return MessageBoxHelper.ShowMessageBox(msg, MessageBoxType.YesNo) == MessageBoxResult.Yes;
        }

        public static void Show(string msg, string caption = null)
        {
            MessageBox.Show(msg, caption ?? Properties.Resources.Prompt);
        }
    }
}
