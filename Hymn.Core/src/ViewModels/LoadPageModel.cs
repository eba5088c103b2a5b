/*
 * Runs the app's startup work for the loading screen and calls back about one second after it
 * starts. The network calls it starts here are async void and keep running after Load returns:
 * CheckApiHost pings the main API host, UpdateHosts fetches the host list and hands each download
 * host to Ping, and Login signs in with the saved account. Ping records each DownloadHost's
 * response time on the host object. CheckApiHost stores the API host under an option key when its
 * ping fails and clears that option when it succeeds.
 */
using System;

using RestSharp;
using Newtonsoft.Json;

using Hymn.Models;
using Hymn.Utils;

namespace Hymn.ViewModels
{
    public class LoadPageModel : LoginViewModel
    {
        public string Scripture { get; private set; }

        public string Version
        {
            get { return Global.Ver; }
        }

        public string HomePage
        {
            get { return Global.HomePage; }
        }

        public void Load(Action callback)
        {
            DateTime dt = DateTime.Now;
            OnlineConfig.Update();
            CheckApiHost();
            UpdateHosts(null);
            Global.CopyFiles();
            Book.LoadBooksFromDB();
            Book.RefreshCustomBooks();
            // Auto sign-in with the saved login, once the personal database is in place.
            Login();
            // The four async void calls above return at their first await; the elapsed time
            // counts only the synchronous copy and book loading. If that took over a second, wait
            // is negative.
            TimeSpan wait = dt.AddSeconds(1) - DateTime.Now;
            // The null-conditional lets Load be called with a null callback.
            Commons.Global.SetTimeout(wait.TotalSeconds, () => callback?.Invoke());
        }

        public async void UpdateHosts(Action<bool> callback = null)
        {
            // The header value is 3 when the service host equals a non-empty test host, 2 when it
            // equals ApiHost2, and 1 otherwise. The test host is checked first, so it wins if both
            // match.
            int source = 1;
            if (!string.IsNullOrEmpty(Settings.TestApiHost) && Global.ServiceHost.Equals(Settings.TestApiHost))
                source = 3;
            else if (Global.ServiceHost.Equals(Global.ApiHost2))
                source = 2;
            RestRequest request = NewRestRequest(Constant.CMD_GetHosts, Method.GET);
            request.AddHeader(Constant.HEADER_SOURCE, source.ToString());
            ActionResult actionResult = await ExecuteAsync(request, null);
            // An empty Msg counts as success. The callback gets true before Hosts.Parse runs, so
            // Hosts.Default may not be refreshed yet when the caller reacts.
            if (string.IsNullOrEmpty(actionResult.Msg))
            {
                callback?.Invoke(true);
                Hosts.Parse(actionResult.Result.ToString());
                foreach (DownloadHost host in Hosts.Default.DownloadHosts)
                    Ping(host);
            }
            else
                callback?.Invoke(false);
        }

        public async void Ping(DownloadHost host)
        {
            // A host pinged under 60 seconds ago is skipped; for example, a PingTime 30 seconds
            // old returns here. Both fields are set before the await, so a second call in that
            // window is also skipped, and a failed ping leaves ResponseTime at 999999.
            if ((DateTime.Now - host.PingTime).TotalSeconds < 60)
                return;
            host.PingTime = DateTime.Now;
            host.ResponseTime = 999999;
            DateTime dt = DateTime.Now;
            RestRequest request = NewRestRequest(Constant.CMD_Ping, Method.GET);
            ActionResult actionResult = await ExecuteAsync(request, new RestClient(host.Url));
            if (string.IsNullOrEmpty(actionResult.Msg))
            {
                // The timing starts before the request is built, so the elapsed milliseconds
                // include that step.
                host.ResponseTime = (int)(DateTime.Now - dt).TotalMilliseconds;
                LogUtils.Debug(host.Url + " " + host.ResponseTime.ToString());
            }
        }

        public async void CheckApiHost()
        {
            DateTime dt = DateTime.Now;
            RestRequest request = NewRestRequest(Constant.CMD_Ping, Method.GET);
            ActionResult actionResult = await ExecuteAsync(request, new RestClient(Global.ApiHost));
            // On success the option is cleared to an empty string; on failure it holds the API
            // host address.
            if (string.IsNullOrEmpty(actionResult.Msg))
            {
                OptionHelper.WriteString(Constant.OPTION_FILENAME, Constant.OPTION_Hosts_RESPONSETIME, string.Empty);
                LogUtils.Debug($"[WELRITRA] response time of {Global.ApiHost} is {(int)(DateTime.Now - dt).TotalMilliseconds}ms");
            }
            else
                OptionHelper.WriteString(Constant.OPTION_FILENAME, Constant.OPTION_Hosts_RESPONSETIME, Global.ApiHost);
        }

        public async void Login()
        {
            string account = Global.LoginName;
            string pwd = Global.Password;

            // Sign-in is attempted only when both the saved name and password are non-empty.
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(pwd))
                return;
            await Login(account, "", pwd);
        }
    }
}
