using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Hymn.Models;
using Hymn.ViewModels;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// Starts the stand-in service once on a free 127.0.0.1 port, points Settings.TestApiHost at it and
    /// runs the program's load chain, as the LoadPage does at start.
    /// </summary>
    internal static class TestService
    {
        private static readonly Lazy<string> url = new Lazy<string>(Start);
        public static bool LoadEnded;

        public static string Url => url.Value;
        public static WebApplication App { get; private set; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static WebApplication StartServer() => HymnApi.ApiServer.Start($"http://127.0.0.1:{FreePort()}");

        private static string Start()
        {
            App = StartServer();
            string baseUrl = App.Urls.First();
            Settings.TestApiHost = baseUrl;
            new LoadPageModel().Load(() => LoadEnded = true);
            // Until its ping answers, no download host qualifies. The remote config is the chain's own first
            // step (its timestamp is stored after all keys): without it this times out, and every test with it.
            WaitUntil(() => LoadEnded && Hosts.Default.DownloadHost == baseUrl && OptionHelper.ReadInt("DATA", "Timestamp", 0) != 0);
            return baseUrl;
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
