using System;
using Hymn.Utils;

namespace Hymn
{
    /// <summary>
    /// The views' short notices, shown with Toast on the main window.
    /// </summary>
    public static class ToastHelper
    {
        public static void Toast(string msg)
        {
            Utils.Toast.Show(msg);
        }

        public static void ToastError(Exception ex)
        {
            Utils.Toast.Show(ex.Message);
        }
    }

    public static class NoticeBoard
    {
        public static void Show(string msg)
        {
            Toast.Show(msg);
        }
    }
}
