/*
 * Drives a login panel with two modes, account-and-password and phone-number login, which two
 * buttons switch by swapping the visible input box and clearing the password. Refresh reads the
 * last saved account from AccountConfig and picks which mode's controls and extra buttons are
 * visible. Both login handlers end the same way: the account's CIA data is set as the last
 * account, added or updated in the list, and saved. A failed or cancelled step anywhere earlier
 * therefore leaves the config untouched. The back path asks for confirmation when the last SMS
 * window stopped on code "0" for phone binding or info loading.
 */
using Hymn.WPF.Windows;
using Hymn.WPF.Workers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : UserControl
    {
        /// <summary>
        /// Set by the host and raised when the view should close. It is not raised when the user
        /// declines the back confirmation.
        /// </summary>
        public Action OnClose;

        public LoginView()
        {
            InitializeComponent();
            this.btnBack.Click += OnBackClick;
            this.btnAccount.Click += OnAccountClick;
            this.btnPhoneNumber.Click += OnPhoneNumberClick;
        }

        /// <summary>
        /// Treats any checked change like a back click, passing a null sender and args, which
        /// OnBackClick never reads.
        /// </summary>
        private void CheckedChanged(object sender, EventArgs e)
        {
            this.OnBackClick(null, null);
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            // Both conditions require lastCode "0" and differ only in type, so any other type or
            // code closes at once without asking.
            if ((SMSWindow.lastType == SMSWindow.CIAType.BindingPhone && SMSWindow.lastCode == "0")
                || (SMSWindow.lastType == SMSWindow.CIAType.LoadInfo && SMSWindow.lastCode == "0"))
            {
                var result = MessageBox.Show($"验证尚未完成哦~\n你确定要退出绑定手机吗?", "info", MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                this.OnClose?.Invoke();
            }
            else
            {
                this.OnClose?.Invoke();
            }
        }
        /// <summary>
        /// Switches to account mode: shows the account box, hides the phone box and clears both the
        /// account text and the password so nothing carries over from phone mode.
        /// </summary>
        private void OnAccountClick(object sender, RoutedEventArgs e)
        {
            this.txtAccount.Visibility = Visibility.Visible;
            this.txtPhoneNumber.Visibility = Visibility.Collapsed;
            this.txtAccount.Text = null;
            this.passwordBox.Password = null;
        }

        public void Refresh()
        {
            // With no saved account or no token, both refresh helpers run only to hide the mode
            // buttons and clear their text boxes.
            var account = AccountConfig.Config.GetLastAccount();
            if (account == null || account.Token == null)
            {
                this.RefreshAccount();
                this.RefreshPhoneNumber();
                this.btnRight.Visibility = Visibility.Collapsed;
                this.tbMoney.Visibility = Visibility.Collapsed;
                this.btnFrontCover.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btnRight.Visibility = Visibility.Visible;
                this.tbMoney.Visibility = Visibility.Visible;
                // AccountType -1 selects account mode, and any other value selects phone mode.
                if (account.AccountType == -1)
                {
                    this.RefreshAccount();
                    // This runs after RefreshAccount, so the front-cover button ends up visible
                    // even when RefreshAccount collapsed it for lacking a fuzzy phone.
                    this.btnFrontCover.Visibility = Visibility.Visible;
                }
                else
                {
                    this.RefreshPhoneNumber();
                    this.btnFrontCover.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void RefreshAccount()
        {
            var account = AccountConfig.Config.GetLastAccount();
            if (account == null || account.Token == null)
            {
                this.btnAccount.Visibility = Visibility.Collapsed;
                this.btnPhoneNumber.Visibility = Visibility.Collapsed;
                this.txtAccount.Text = null;
                this.btnRight.Visibility = Visibility.Collapsed;
                return;
            }
            
            else
            {  
                this.btnAccount.Visibility = Visibility.Visible;
                this.btnPhoneNumber.Visibility = Visibility.Visible;
                this.txtAccount.Text = account.User;
                this.btnAccount.Select();
                this.btnRight.Visibility = Visibility.Visible;

                // Only a non-empty Fuzzy phone labels the front-cover button and stores the
                // account in its Tag; otherwise the Tag is cleared.
                if (account.CIA?.Phone != null && !string.IsNullOrEmpty(account.CIA.Phone.Fuzzy))
                {
                    this.btnFrontCover.Content = $"绑定手机 {account.CIA.Phone.Fuzzy}";
                    this.btnFrontCover.Tag = account;
                    this.btnFrontCover.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnFrontCover.Visibility = Visibility.Collapsed;
                    this.btnFrontCover.Tag = null;
                }
                
            }
        }

        /// <summary>
        /// Mirror of OnAccountClick for phone mode: the phone box replaces the account box, and
        /// both its text and the password are cleared.
        /// </summary>
        private void OnPhoneNumberClick(object sender, RoutedEventArgs e)
        {
            this.txtAccount.Visibility = Visibility.Collapsed;
            this.txtPhoneNumber.Visibility = Visibility.Visible;
            this.txtPhoneNumber.Text = null;
            this.passwordBox.Password = null;
        }
        /// <summary>
        /// Unlike RefreshAccount, this never touches the front-cover button; Refresh sets that
        /// itself.
        /// </summary>
        private void RefreshPhoneNumber()
        {
            var account = AccountConfig.Config.GetLastAccount();
            if (account == null || account.Token == null)
            {
                this.btnRight.Visibility = Visibility.Collapsed;
                this.btnAccount.Visibility = Visibility.Collapsed;
                this.btnPhoneNumber.Visibility = Visibility.Collapsed;
                this.txtPhoneNumber.Text = null;
                return;
            }
            else
            {
                this.btnAccount.Visibility = Visibility.Visible;
                this.btnPhoneNumber.Visibility = Visibility.Visible;
                this.txtPhoneNumber.Text = account.User;
                this.btnPhoneNumber.Select();
                this.btnRight.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns true when the user declines, meaning the caller must stop. A Yes answer
        /// returns false and login proceeds.
        /// </summary>
        private bool LoginNotice(SMSWindow.CIAType type, string username)
        {
            var result = MessageBox.Show($"\n将使用手机号验证模式登录2区，但该模式将有可能影响到账号的安全性，经过我多次实验，发现安全执行以下操作之后，\n应该可以减少风险\n1：不要在手机游戏中登陆该账号\n2：不要在网页游戏中登陆该账号\n3：不要在B服中登陆该账号\n4：不要修改游戏服务器的文件\n 程序将等待账号验证完成后，\n保存验证结果，以备需要\n是否继续？", "info", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }


        private bool OtherLoginNotice(SMSWindow.CIAType type, string username, string uri)
        {
            var result = MessageBox.Show($"\n程序将使用手机号验证模式登录2区，因为其它原因而进行的验证，请自行确保账号安全\n是否继续？", "info", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logs in with account and password. If the returned CIA Uri begins with "smsLogin?", it
        /// runs an SMS step, then asks the user to pick a subscription plan before saving. Every
        /// early return leaves the config unsaved, and any exception is shown in a message box.
        /// </summary>
        private async void OnLoginButtonClick(object e, RoutedEventArgs o)
        {
            var username = this.txtAccount.Text;
            var password = this.passwordBox.Password;
            if (string.IsNullOrEmpty(username)
              || string.IsNullOrEmpty(password))
                {
                MessageBox.Show("输入账号密码");
                return;
            }
            Account account = null;
            try
            {
                account = new Account(username);
                // A false result covers both an unknown account and wrong credentials; nothing is
                // saved.
                if (await account.Login(password) == false)
                {
                    MessageBox.Show("账户不存在，或者输入的账号或者密码错误");
                    return;
                }
                if (account.CIA?.Uri != null && account.CIA.Uri.StartsWith("smsLogin?"))
                {
                    if (this.OtherLoginNotice(SMSWindow.CIAType.SmsLogin, account.Username, account.CIA.Uri))
                    {
                        return;
                    }
                    else { 
                        // A null result aborts the session and clears CIA, but the SMS window is
                        // still shown modally before the handler returns.
                        var vm = await account.SmsLoginRegionSDK(null);
                        if (vm == null)
                        {
                            account.Abort(true);
                            account.CIA = null;
                        }
                        var view = new SMSWindow(SMSWindow.CIAType.SmsLogin, account);
                        view.Owner = Window.GetWindow(this);
                        view.ShowDialog();
                        if (vm == null)
                        {
                            return;
                        }
                    }
                }

                // The plan list is reversed in place. A null or empty list is replaced by a single
                // "免费版" entry, so the plan window always has at least one choice.
                var list = await account.LoadUserEsSubscriptionPlan();
                if(list != null)
                {
                    list.Reverse();
                }
                if (list == null || list.Count <= 0)
                {
                    list = new List<AccountItem.EsSubscriptionPlan>();
                    list.Add(new AccountItem.EsSubscriptionPlan() { Title = "免费版" });
                }
                var waiter = new AccountVIPWindow(list, account);
                waiter.Owner = Window.GetWindow(this);
                // A false result means the user cancelled the plan choice. The session is
                // aborted and the account is not saved.
                if (waiter.ShowDialog() == false)
                {
                    account?.Abort(true);
                    return;
                }

                // Keyed by the text typed into the account box rather than by account.Username;
                // Save runs only after both updates.
                AccountConfig.Config.SetLastAccount(username, account.CIA);
                AccountConfig.Config.AddOrUpdateAccount(username, account.CIA);
                AccountConfig.Config.Save();
            }
            catch(Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }


        /// <summary>
        /// The password must be exactly six characters long, so "12345" is rejected before any
        /// prompt appears.
        /// </summary>
        private async void OnCIALoginButtonClick(object sender, RoutedEventArgs e)
        {
            var username = this.txtPhoneNumber.Text;
            var password = this.passwordBox.Password;
            if (string.IsNullOrEmpty(username)
              || string.IsNullOrEmpty(password) || password.Length != 6)
            {
                MessageBox.Show("输入手机密码, 密码为6位数字");
                return;
            }
            // LoginNotice returns true when the user declines, so the handler stops before
            // QuickLogin runs.
            if (this.LoginNotice(SMSWindow.CIAType.CIALogin, username)) return;
            Account account = null;
            try
            {
                // The callback maps QuickLogin's numeric steps to progress codes: 0 sends, 2
                // verifies and 4 requests the SDK step. Any other value, such as 1 or 3, becomes
                // UNKNOWN.
                account = await CIARegionLogin.QuickLogin(username, password, code =>
                {
                    switch (code)
                    {
                        case 0: return CIALoginWorker.ProgressCode.REQUEST_MEV2_SEND;
                        case 2: return CIALoginWorker.ProgressCode.REQUEST_MEV2_VERIFY;
                        case 4: return CIALoginWorker.ProgressCode.REQUEST_SDK;
                        default: return CIALoginWorker.ProgressCode.UNKNOWN;
                    }
                });
                // Reached only when QuickLogin returns without throwing; a thrown error skips
                // saving and shows its message instead.
                AccountConfig.Config.SetLastAccount(username, account.CIA);
                AccountConfig.Config.AddOrUpdateAccount(username, account.CIA);
                AccountConfig.Config.Save();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }
    }
}
