using System;

namespace Hymn.Utils
{
    public class DateUtils
    {
        /// <summary>
        /// Server minus local seconds, set by CheckTimestamp; stays 0 until then, so GetTimestamp
        /// returns plain local time.
        /// </summary>
        private static int serverOffset;
        /// <summary>
        /// 获取本地时间 秒
        /// </summary>
        /// <returns></returns>
        public static int GetLocalTimestamp()
        {
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            // The 1970 epoch is converted to local time, so the count is seconds since 1970-01-01
            // UTC; the int cast overflows in 2038.
            return (int)(DateTime.Now - dt.ToLocalTime()).TotalSeconds;
        }
        /// <summary>
        /// 获取我服务器时间 秒
        /// </summary>
        /// <returns></returns>
        public static int GetMyTimestamp()
        {
            DateTime d = new DateTime(2010, 01, 01);
            // Same as GetLocalTimestamp but counted from 2010-01-01 local, so values are about
            // 1262304000 smaller.
            return (int)(DateTime.Now - d.ToLocalTime()).TotalSeconds;
        }
        /// <summary>
        /// 获取时间戳
        /// 我游戏服务器统一时间
        /// </summary>
        public static int GetTimestamp()
        {
            return GetLocalTimestamp() + serverOffset;
        }
        /// <summary>
        /// 时差校验 秒
        /// </summary>
        /// <param name="local"></param>
        /// <param name="remote"></param>
        public static void CheckTimestamp(int local, int remote)
        {
            // Example: local 1000, remote 1030 gives an offset of 30, so later GetTimestamp
            // calls run 30 seconds ahead of the local clock.
            serverOffset = remote - local;
        }

        /// <summary>
        /// 获取文件时间戳  2017-1-1 开始
        /// </summary>
        /// <param name="fileTime"></param>
        /// <returns></returns>
        public static long GetFileTimestamp(DateTime fileTime)
        {
            // Unlike the other epochs this one is taken as local 2017-01-01, so fileTime must also
            // be local for the difference to be right.
            DateTime dt = TimeZoneInfo.ConvertTime(new DateTime(2017, 1, 1), TimeZoneInfo.Local);
            return (long)(fileTime - dt).TotalSeconds;
        }
    }
}
