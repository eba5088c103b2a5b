/*
 * Runs a simple in-process message bus. Callbacks are registered with a comma-separated list of
 * action names. SendMessage invokes every callback whose list contains the sent action. The
 * registry is static, so it is shared by the whole program.
 */
using System;
using System.Collections.Generic;

namespace Hymn.Utils
{
    public class BroadcastUtils
    {
        /// <summary>
        /// Keyed by the delegate, with the comma-separated filter string as the value. Two
        /// delegates are the same key when they have the same target and method.
        /// </summary>
        private static Dictionary<Action<string, Dictionary<string, object>>, string> mBroadcastCallback = new Dictionary<Action<string, Dictionary<string, object>>, string>();

        /// <param name="filter"></param>
        /// <param name="callback"></param>
        public static void AddCallback(string filter,Action<string ,Dictionary<string,object>> callback)
        {
            // A callback that is already registered is ignored, and its first filter string is
            // kept.
            if (mBroadcastCallback.ContainsKey(callback))
                return;

            mBroadcastCallback.Add(callback, filter);
        }

        /// <param name="action"></param>
        /// <param name="param"></param>
        public static void SendMessage(string action,Dictionary<string,object> param)
        {
            foreach (KeyValuePair<Action<string,Dictionary<string,object>>,string> item in mBroadcastCallback)
            {
                // Empty entries are dropped, so "a,,b" gives "a" and "b". Spaces are not trimmed,
                // so " b" never matches "b".
                string[] filters = item.Value.Split(new string[] { "," },StringSplitOptions.RemoveEmptyEntries);

                foreach (var filter in filters)
                {
                    // The match is exact and case-sensitive. If an action appears twice in one
                    // filter list, the callback runs twice.
                    if (filter.Equals(action))
                        item.Key(action,param);
                }
            }
        }

        public static void SendMessage(string action, string msg)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // Wraps the text under the "message" key for receivers.
            param.Add("message", msg);
            SendMessage(action, param);
        }
    }
}
