using System;
using System.Threading;

namespace Hymn
{
    public static class MainThread
    {
        /// <summary>
        /// Queues the action on the caller's synchronisation context (the UI thread's dispatcher
        /// under WPF); without one it runs at once.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            var context = SynchronizationContext.Current;
            if (context == null)
            {
                action();
            }
            else
            {
                context.Post(_ => action(), null);
            }
        }
    }

    public static class JsonToStrConvertext
    {
        /// <summary>
        /// Header values must stay ASCII, so the JSON text goes as Base64 of its UTF-8 bytes.
        /// </summary>
        public static string JsonToStr(string json)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
        }
    }
}
