/*
 * Wraps the account and phone endpoints of a REST service. Each method builds a request with
 * NewRestRequest, puts credentials or identifiers in headers or a JSON body, and runs it through
 * Execute or ExecuteAsync; a null or empty Msg means success. Login and AddAccount fill the static
 * loginResult, which UpdateInfo, BindingPhone and UnbindingPhone later modify in place, so one of
 * those two must succeed first. Saved credentials are kept in step through Global.SaveLogin.
 * RequestSMSCode attaches a locally generated code that is reused for the rest of the calendar
 * day.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.IO;
using RestSharp;
using System.Security.Cryptography;
using System.Security.Policy;
using Hymn.Services;
using System.Net.NetworkInformation;
using Hymn.Models;
using Newtonsoft.Json;
using System.ComponentModel.Design.Serialization;

namespace Hymn.ViewModels
{
    /// <summary>
    /// Login state is held in a static field, so every instance shares the same logged-in user.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// 登录返回的数据
        /// </summary>
        public static LoginResult loginResult = null;

        /// <summary>
        /// 登录
        /// </summary>
        public async Task<string> Login(string loginName, string phoneNumber, string password)
        {
            // Credentials travel as headers on a GET, not in a query string or body.
            var rr = NewRestRequest(Global.URL_LOGIN, Method.GET);
            rr.AddHeader(Global.NAME_LOGIN_NAME, loginName);
            rr.AddHeader(Global.NAME_PHONE_NUMBER, phoneNumber);
            rr.AddHeader(Global.NAME_PASSWORD, password);
            var result = await ExecuteAsync(rr);
            // The payload is parsed only on success; on failure loginResult keeps whatever an
            // earlier call left in it.
            if (string.IsNullOrEmpty(result.Msg))
            {
                loginResult = JsonConvert.DeserializeObject<LoginResult>(result.Result.ToString());
                // Saves the name the server returned, not the loginName argument, with the
                // password as typed.
                Global.SaveLogin(loginResult.LoginName, password);
                // Starts a sync of personal data once the new login has been recorded.
                Personal.Default.Sync(null);
            }
            return result.Msg;
        }

        /// <summary>
        /// 添加账号
        /// </summary>
        public async Task<string> AddAccount(string loginName, string password)
        {
            var rr = NewRestRequest(Global.URL_USER_INFO, Method.POST);
            rr.AddJsonBody(new LoginResult()
            {
                LoginName = loginName,
                Password = password,
            });
            var result = await ExecuteAsync(rr);
            if (string.IsNullOrEmpty(result.Msg))
            {
                loginResult = JsonConvert.DeserializeObject<LoginResult>(result.Result.ToString());
                // Unlike Login, this saves the name as passed in and does not trigger a sync.
                Global.SaveLogin(loginName, password);
            }
            return result.Msg;
        }

        /// <summary>
        /// 更新用户信息
        /// </summary>
        public string UpdateInfo(LoginResult data)
        {
            var rr = NewRestRequest(Global.URL_USER_INFO, Method.POST);
            rr.AddJsonBody(data);
            // Runs synchronously and blocks the caller until the server replies.
            var result = Execute(rr);
            if (string.IsNullOrEmpty(result.Msg))
            {
                // Only these three fields are copied into the cached result; any other changes in
                // data are sent but not reflected locally. Needs loginResult set by an earlier
                // Login or AddAccount, otherwise this throws NullReferenceException.
                loginResult.Name = data.Name;
                loginResult.QQ = data.QQ;
                loginResult.Email = data.Email;
            }
            return result.Msg;
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public string ModifyPassword(string password, string newPassword)
        {
            var rr = NewRestRequest(Global.URL_USER_PASSWORD, Method.POST);
            rr.AddHeader(Global.NAME_LOGIN_NAME, Global.LoginName);
            rr.AddHeader(Global.NAME_PASSWORD, password);
            rr.AddHeader(Global.NAME_NEW_PASSWORD, newPassword);
            var result = Execute(rr);
            if (string.IsNullOrEmpty(result.Msg))
            {
                // The stored password is replaced only after the server accepts the change, so a
                // failed request leaves the old one saved.
                Global.SaveLogin(Global.LoginName, newPassword);
            }
            return result.Msg;
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        public ActionResult ResetPassword(string phoneNumber)
        {
            var rr = NewRestRequest(Global.URL_USER_PASSWORD_RESET, Method.POST);
            rr.AddHeader(Global.NAME_PHONE_NUMBER, phoneNumber);
            return Execute(rr);
        }

        /// <summary>
        /// 检查手机号码
        /// </summary>
        public bool IsPhoneExists(string phoneNumber)
        {
            var rr = NewRestRequest(Global.URL_USER_PHONE, Method.GET);
            rr.AddHeader(Global.NAME_PHONE_NUMBER, phoneNumber);
            var result = Execute(rr);
            // A server error also yields false, so false does not tell "not registered" apart from
            // "request failed".
            if (string.IsNullOrEmpty(result.Msg))
            {
                // bool.Parse accepts only "True" or "False" (ignoring case and surrounding
                // whitespace) and throws on any other payload.
                return bool.Parse(result.Result.ToString());
            }
            return false;
        }

        /// <summary>
        /// 绑定手机号
        /// </summary>
        public ActionResult BindingPhone(string phoneNumber)
        {
            var rr = NewRestRequest(Global.URL_USER_PHONE_BINDING, Method.POST);
            rr.AddHeader(Global.NAME_LOGIN_NAME, Global.LoginName);
            rr.AddHeader(Global.NAME_PHONE_NUMBER, phoneNumber);
            var result = Execute(rr);
            // Like UpdateInfo, this needs loginResult to be non-null.
            if (string.IsNullOrEmpty(result.Msg)) loginResult.PhoneNumber = phoneNumber;
            return result;
        }

        /// <summary>
        /// 解绑手机号
        /// </summary>
        public ActionResult UnbindingPhone(string phoneNumber)
        {
            var rr = NewRestRequest(Global.URL_USER_UNBINDING, Method.POST);
            rr.AddHeader(Global.NAME_LOGIN_NAME, Global.LoginName);
            rr.AddHeader(Global.NAME_PHONE_NUMBER, phoneNumber);
            var result = Execute(rr);
            // On success the cached number is cleared to an empty string.
            if (string.IsNullOrEmpty(result.Msg)) loginResult.PhoneNumber = "";
            return result;
        }

        /// <summary>
        /// 请求短信验证码
        /// </summary>
        public ActionResult RequestSMSCode(string phoneNumber)
        {
            var rr = NewRestRequest(Global.URL_USER_SMSCODE, Method.GET);
            rr.AddHeader(Global.NAME_PHONE_NUMBER, phoneNumber);
            rr.AddHeader(Global.NAME_SMSCODE, GetSMSCode());
            return Execute(rr);
        }

        /// <summary>
        /// 生存一个验证码
        /// </summary>
        string GetSMSCode()
        {
            // key and "today" name the settings entry that holds the current day's code.
            var key = "sms_code_key";
            var today = DateTime.Now.ToString("yyyyMMdd");
            var code = OptionHelper.ReadString(key, "today", "");
            // A stored code is reused while its prefix matches today's local date, so repeated
            // requests on one day send the same code. The first request after midnight makes a new
            // one.
            if (!string.IsNullOrEmpty(code) && code.StartsWith(today))
            {
                return code;
            }
            // The code is eight date digits followed by the five digits from NextCodeNumber,
            // thirteen characters in all.
            code = string.Format("{0}{1}", today, NextCodeNumber());
            OptionHelper.WriteString(key, "today", code);
            return code;
        }

        static int NextCodeNumber()
        {
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            // The remainder lies in 0..89998, so the result lies in 10000..99998 and always has
            // five digits. For example, a raw value of 90000 gives 90000 % 89999 = 1, hence 10001.
            return 10000 + (int)(BitConverter.ToUInt32(bytes, 0) % 89999);
        }

        /// <summary>
        /// 提交验证码
        /// </summary>
        public ActionResult CommitVerificationCode(string phoneNumber, string code)
        {
            // Sends the code the user entered for the server to check, and passes the result back
            // unchanged.
            var rr = NewRestRequest(Global.URL_USER_SMSCODE_VERIFY, Method.GET);
            rr.AddHeader(Global.NAME_PHONE_NUMBER, phoneNumber);
            rr.AddHeader(Global.NAME_VERIFICATION_CODE, code);
            return Execute(rr);
        }

        /// <summary>
        /// 绑定设备
        /// </summary>
        public ActionResult Binding(string sn)
        {
            var rr = NewRestRequest(Global.URL_DEVICE_BINDING, Method.POST);
            rr.AddHeader(Global.NAME_LOGIN_NAME, Global.LoginName);
            // The device serial number is tied to the current Global.LoginName.
            rr.AddHeader(Global.NAME_MACHINE_SN, sn);
            return Execute(rr);
        }
    }
}
