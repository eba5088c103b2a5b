using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Hymn.Models;
using Hymn.ViewModels;
using Hymn.WPF.Workers;

namespace Hymn
{
    /// <summary>
    /// LoginView's account: a sign-in through the core's LoginViewModel, by login name or by phone
    /// number. LoginViewModel saves the login itself on success (Global.SaveLogin).
    /// </summary>
    public class Account
    {
        public string Username { get; private set; }

        public CIA CIA { get; set; }

        /// <summary>
        /// The service's message for the last failed sign-in.
        /// </summary>
        internal string Message { get; private set; }

        public Account(string username)
        {
            Username = username;
        }

        public Task<bool> Login(string password)
        {
            return Login(password, false);
        }

        internal async Task<bool> Login(string password, bool byPhone)
        {
            Message = await new LoginViewModel().Login(byPhone ? "" : Username, byPhone ? Username : "", password);
            if (!string.IsNullOrEmpty(Message))
                return false;
            CIA = CIA.Of(LoginViewModel.loginResult);
            return true;
        }

        /// <summary>
        /// The service asks for no extra SMS step (CIA.Uri stays null), so there is none to run.
        /// </summary>
        public Task<object> SmsLoginRegionSDK(object args)
        {
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Drops the session: the login LoginViewModel saved is cleared.
        /// </summary>
        public void Abort(bool clear)
        {
            if (clear)
                Global.Logout();
        }

        /// <summary>
        /// The service sells no plans, so every account is unpaid: no list, and LoginView falls
        /// back to its free plan.
        /// </summary>
        public Task<List<AccountItem.EsSubscriptionPlan>> LoadUserEsSubscriptionPlan()
        {
            return Task.FromResult<List<AccountItem.EsSubscriptionPlan>>(null);
        }
    }

    /// <summary>
    /// What LoginView shows of a signed-in account: its bound phone, masked.
    /// </summary>
    public class CIA
    {
        /// <summary>
        /// The service's request for an extra SMS step; it asks for none.
        /// </summary>
        public string Uri { get; }

        public PhoneInfo Phone { get; private set; }

        public class PhoneInfo
        {
            public string Fuzzy { get; set; }
        }

        internal static CIA Of(LoginResult login)
        {
            string p = login?.PhoneNumber;
            if (string.IsNullOrEmpty(p))
                return new CIA();
            return new CIA { Phone = new PhoneInfo { Fuzzy = p.Length > 7 ? p.Substring(0, 3) + "****" + p.Substring(p.Length - 4) : p } };
        }
    }

    public class AccountRecord
    {
        /// <summary>
        /// Null unless signed in.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// -1: signed in by login name; 1: by phone number.
        /// </summary>
        public int AccountType { get; set; }

        public string User { get; set; }

        public CIA CIA { get; set; }
    }

    /// <summary>
    /// LoginView's saved accounts: the one login the core keeps (Global.LoginName/Password in
    /// Options.xml, written by LoginViewModel.Login), and what was typed to sign in this run.
    /// </summary>
    public class AccountConfig
    {
        public static AccountConfig Config { get; } = new AccountConfig();

        private string lastUser;

        public AccountRecord GetLastAccount()
        {
            var login = LoginViewModel.loginResult;
            string user = lastUser ?? Global.LoginName;
            return new AccountRecord
            {
                Token = Global.IsLogin ? Global.LoginName : null,
                User = user,
                AccountType = login != null && user == login.PhoneNumber ? 1 : -1,
                CIA = CIA.Of(login),
            };
        }

        public void SetLastAccount(string user, CIA cia)
        {
            lastUser = user;
        }

        /// <summary>
        /// The core keeps one login, already saved by LoginViewModel.Login.
        /// </summary>
        public void AddOrUpdateAccount(string user, CIA cia)
        {
        }

        /// <summary>
        /// LoginViewModel.Login has already written Options.xml.
        /// </summary>
        public void Save()
        {
        }
    }

    public static class AccountItem
    {
        public class EsSubscriptionPlan
        {
            public string Title { get; set; }
        }
    }

    public static class CIARegionLogin
    {
        /// <summary>
        /// Sign-in by phone number. The service has none of the worker's steps, so progress is
        /// never reported. A refusal throws the service's message: LoginView shows it and saves
        /// nothing.
        /// </summary>
        public static async Task<Account> QuickLogin(string phone, string password, Func<int, CIALoginWorker.ProgressCode> progress)
        {
            var account = new Account(phone);
            if (!await account.Login(password, true))
                throw new Exception(account.Message);
            return account;
        }
    }
}

namespace Hymn.WPF.Workers
{
    public static class CIALoginWorker
    {
        public enum ProgressCode
        {
            REQUEST_MEV2_SEND,
            REQUEST_MEV2_VERIFY,
            REQUEST_SDK,
            UNKNOWN
        }
    }
}
