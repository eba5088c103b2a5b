/*
 * Checks network reachability by combining a Windows WinINet connection-state query with ICMP
 * pings to a list of hosts, reporting each step on the console. CheckServeStatus runs the offline
 * check first and pings only when a modem or LAN connection is reported, then picks a message by
 * the share of hosts that failed. GetLocalIP separately picks one IPv4 address of the local host
 * from DNS.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Hymn;

namespace Hymn.Utils
{
    /// <summary>
    /// 网络工具
    /// </summary>
    public class NetworkUtils
    {
        /// <summary>
        /// 检查因特信网状态
        /// </summary>
        [DllImport("winInet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(ref int flags, int reserved);

        /// <summary>
        /// 检查网络是否可用。始终返回 true。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsAvailable()
        {
            return true;
        }

        /// <summary>
        /// 返回当前网页地址是否能访问，返回false时表示无法联通或网址不能被访问
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static bool CheckServeStatus(string[] urls)
        {
            bool result = true;
            // errorCount is filled by MyPing; an empty url array makes MyPing succeed with no
            // pings, so the result stays true.
            int errorCount = 0;

            //如果断网，全部测试不通过，直接返回。
            if (!IsInternetConnected())
            {
                Console.WriteLine(Hymn.Global.NetworkOfflineMessage);
                return false;
            }
            //尝试ping
            if (MyPing(urls, out errorCount))
            {
                Console.WriteLine(Hymn.Global.PingAllSucceededMessage);
            }
            //如果断成许多部分（以30%为限），重复返回false连接不成功。
            else if (errorCount / (double)urls.Length >= 0.3)
            {
                Console.WriteLine(Hymn.Global.PingMostFailedMessage);
                result = false;
            }
            else
            {
                Console.WriteLine(Hymn.Global.PingPartlyFailedMessage);
                result = false;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsInternetConnected()
        {
            int connectionFlags = 0;

            // The flags come back from the native call through ref; bit 1 is the modem flag and
            // bit 2 the LAN flag, checked in that order, and a connection reported with neither
            // bit counts as offline without a message.
            if (InternetGetConnectedState(ref connectionFlags, 0))
            {
                if ((connectionFlags & 1) == 1)
                {
                    Console.WriteLine(Hymn.Global.ModemConnectionMessage);
                    return true;
                }
                else if ((connectionFlags & 2) == 2)
                {
                    Console.WriteLine(Hymn.Global.LanConnectionMessage);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            Console.WriteLine(Hymn.Global.NoConnectionMessage);
            return false;
        }

        /// <summary>
        /// 批量ping一系列网址，统计无效网站数
        /// </summary>
        /// <param name="urls">网址栏数组</param>
        /// <param name="errorCount">无效网址数量</param>
        /// <returns>全为有效，true，否则false。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static bool MyPing(string[] urls, out int errorCount)
        {
            bool success = true;
            errorCount = 0;
            Ping ping = new Ping();

            try
            {
                for (int i = 0; i < urls.Length; i++)
                {
                    // Each host gets one attempt with a 100 ms timeout, and a name that cannot be
                    // resolved throws rather than returning a failed status.
                    PingReply reply = ping.Send(urls[i], 100);
                    if (reply.Status != IPStatus.Success)
                    {
                        errorCount++;
                        success = false;
                    }
                    Console.WriteLine(Hymn.Global.PingResultPrefix + urls[i] + Hymn.Global.PingResultSeparator + reply.Status.ToString());
                }
            }
            catch (Exception ex)
            {
                success = false;
                // A single exception marks every host as failed and discards the count gathered so
                // far, so CheckServeStatus then sees a 100% failure share.
                errorCount = urls.Length;
                LogUtils.Error(Hymn.Global.PingErrorMessage, ex);
            }
            finally
            {
                // The Ping is disposed in every case, including after an exception.
                ping.Dispose();
            }
            return success;
        }

        /// <summary>
        /// 获取本机IP地址
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetLocalIP()
        {
            string result = string.Empty;
            try
            {
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                // Only IPv4 addresses are considered: the first becomes the result, and a later
                // one replaces it only while the current result ends with LocalIPSuffix.
                for (int i = 0; i < host.AddressList.Length; i++)
                {
                    if (host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        string address = host.AddressList[i].ToString(); //IP地址
                        if (!string.IsNullOrEmpty(result))
                        {
                            if (!result.EndsWith(Hymn.Global.LocalIPSuffix))
                            {
                                // A current result not ending with that suffix is kept, so any
                                // later addresses are skipped.
                                continue;
                            }
                            result = address;
                        }
                        else
                        {
                            result = address;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure no address is returned, as when the host has no IPv4 address.
                LogUtils.Error("获取本机IP地址失败", ex);
                return string.Empty;
            }
            return result;
        }
    }
}
