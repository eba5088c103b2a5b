/*
 * Drives LoginViewModel's account operations against the running test service: sign-up, sign-in by
 * name or by phone, password change, profile update, phone binding, SMS codes and device binding.
 * Each test checks both the message returned and the static sign-in state in Global and
 * LoginViewModel.loginResult. An empty message means success, and any other text is the refusal.
 * All tests share one view model and that static state, so each one signs up its own uniquely
 * named account and signs out at its end. The last test replays the saved-login path of the load
 * chain.
 */
using System;
using System.Threading.Tasks;
using Hymn.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Hymn.Tests
{
    /// <summary>
    /// The account jobs of LoginViewModel against the stand-in, and the auto sign-in of the load chain.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Shared by every test. The sign-in state it writes is static, which is why each test ends
        /// with Global.Logout.
        /// </summary>
        private static readonly LoginViewModel vm = new LoginViewModel();

        /// <summary>
        /// Signing up also signs in, because the asserts require an empty message and
        /// Global.IsLogin afterwards. Callers therefore start from a signed-in account.
        /// </summary>
        private static async Task SignUp(string name, string password)
        {
            // Touches TestService.Url so the service is up before the first request; the value
            // itself is not needed.
            _ = TestService.Url;
            Assert.Equal("", await vm.AddAccount(name, password));
            Assert.True(Global.IsLogin);
        }

        [Fact]
        public async Task SignUpThenSignInByNameAndByPhone()
        {
            await SignUp("u7in", "pw7");
            // Binds a phone now so that the later sign-in by phone has an account to find.
            Assert.Equal("", vm.BindingPhone("13900000701").Msg);
            Global.Logout();

            // Login takes name, phone and password. Signing in by name passes an empty phone.
            Assert.Equal("", await vm.Login("u7in", "", "pw7"));
            Assert.True(Global.IsLogin);
            Assert.Equal("u7in", LoginViewModel.loginResult.LoginName);
            Global.Logout();

            // By phone the name saved is the account's, not the empty one sent.
            Assert.Equal("", await vm.Login("", "13900000701", "pw7"));
            Assert.Equal("u7in", Global.LoginName);
            Assert.Equal("pw7", Global.Password);
            Global.Logout();
        }

        [Fact]
        public async Task PasswordChangeTakesEffectForTheNextSignIn()
        {
            await SignUp("u7pw", "old");
            // A wrong old password is refused, and the saved password stays the old one.
            Assert.Equal("原密码错误", vm.ModifyPassword("bad", "x"));
            Assert.Equal("old", Global.Password);
            // On success the saved password follows the change at once.
            Assert.Equal("", vm.ModifyPassword("old", "new"));
            Assert.Equal("new", Global.Password);
            Global.Logout();

            // A refused sign-in gives the service's message and saves nothing.
            Assert.Equal("密码错误", await vm.Login("u7pw", "", "old"));
            Assert.False(Global.IsLogin);
            Assert.Equal("", Global.LoginName);
            Assert.Equal("", Global.Password);
            Assert.Equal("", await vm.Login("u7pw", "", "new"));
            Global.Logout();
        }

        [Fact]
        public async Task ProfileUpdateIsKeptByTheService()
        {
            await SignUp("u7info", "pw");
            // Edits a clone, so the shown loginResult only changes if UpdateInfo accepts the data.
            var data = (Hymn.Models.LoginResult)LoginViewModel.loginResult.Clone();
            data.Name = "张三";
            data.Email = "u7@example.org";
            Assert.Equal("", vm.UpdateInfo(data));
            Assert.Equal("张三", LoginViewModel.loginResult.Name);
            // Signing in again reloads the profile from the service, which proves the email was
            // stored there and not only locally.
            Assert.Equal("", await vm.Login("u7info", "", "pw"));
            Assert.Equal("u7@example.org", LoginViewModel.loginResult.Email);
            Global.Logout();
        }

        [Fact]
        public async Task PhoneIsBoundFoundAndUnbound()
        {
            const string phone = "13900000702";
            await SignUp("u7phone", "pw");
            // Each test uses its own phone number, so this one must still be free before binding.
            Assert.False(vm.IsPhoneExists(phone));
            Assert.Equal("", vm.BindingPhone(phone).Msg);
            Assert.Equal(phone, LoginViewModel.loginResult.PhoneNumber);
            Assert.True(vm.IsPhoneExists(phone));
            // The reset finds the account by the bound phone and its SMS code.
            Assert.Equal("", vm.RequestSMSCode(phone).Msg);
            Assert.Equal("", vm.ResetPassword(phone).Msg);
            // Unbinding clears the phone from the signed-in profile and makes it unknown to the
            // service again.
            Assert.Equal("", vm.UnbindingPhone(phone).Msg);
            Assert.Equal("", LoginViewModel.loginResult.PhoneNumber);
            Assert.False(vm.IsPhoneExists(phone));
            Global.Logout();
        }

        [Fact]
        public void SmsCodeIsCheckedAndReusedWithinTheDay()
        {
            const string phone = "13900000703";
            _ = TestService.Url;
            // A code from an earlier day is replaced by one of today.
            OptionHelper.WriteString("sms_code_key", "today", "2000010112345");
            Assert.Equal("", vm.RequestSMSCode(phone).Msg);
            string code = OptionHelper.ReadString("sms_code_key", "today", "");
            // The stored value is today's yyyyMMdd followed by a five-digit code that does not
            // start with 0, thirteen characters in all.
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMMdd") + "[1-9][0-9]{4}$", code);

            // Substring(8) drops the eight date digits, leaving the five-digit code a user would
            // type. A wrong code is refused with the service's message.
            Assert.Equal("", vm.CommitVerificationCode(phone, code.Substring(8)).Msg);
            Assert.Equal("验证码错误", vm.CommitVerificationCode(phone, "00000").Msg);

            // A second request on the same day keeps the stored code rather than issuing a new
            // one.
            Assert.Equal("", vm.RequestSMSCode(phone).Msg);
            Assert.Equal(code, OptionHelper.ReadString("sms_code_key", "today", ""));
            // The full stored string, date prefix included, is accepted as well.
            Assert.Equal("", vm.CommitVerificationCode(phone, code).Msg);
        }

        [Fact]
        public async Task DeviceIsBoundToTheSignedInAccount()
        {
            await SignUp("u7device", "pw");
            Assert.Equal("", vm.Binding("SN-0007").Msg);
            // Reads the service's own store directly to confirm that the serial number is recorded
            // on the account.
            Assert.Contains("SN-0007", TestService.App.Services.GetRequiredService<HymnApi.Store>().Account("u7device").Devices);
            Global.Logout();
        }

        [Fact]
        public async Task LoadSignsInWithTheSavedLogin()
        {
            await SignUp("u7auto", "pw");
            // As at the next start: the login is saved, nobody is signed in yet.
            Global.IsLogin = false;
            LoginViewModel.loginResult = null;
            // Load reports its end through the callback. The wait also needs the background
            // sign-in to have set IsLogin and loginResult.
            bool ended = false;
            new LoadPageModel().Load(() => ended = true);
            TestService.WaitUntil(() => ended && Global.IsLogin && LoginViewModel.loginResult != null);
            Assert.Equal("u7auto", LoginViewModel.loginResult.LoginName);
            Global.Logout();
        }
    }
}
