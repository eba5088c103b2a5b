/*
 * Drives a phone-verification dialog. One caller-supplied function sends a code to the phone
 * number, and a second checks the number and code for one CIAType operation. Getting a code starts
 * a 60-second countdown on the button. A successful check writes a message for some types and
 * closes the dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Hymn.WPF.Common;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// SMSWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SMSWindow : Window
    {
        /// <summary>
        /// Operation kinds are passed unchanged to both callbacks; only Binding, Unbinding and
        /// ResetPassword get their own success message in btnSure_Click.
        /// </summary>
        public enum CIAType
        {
            /// <summary>
            /// 绑定
            /// </summary>
            Binding,
            /// <summary>
            /// 解绑
            /// </summary>
            Unbinding,
            /// <summary>
            /// 重置密码
            /// </summary>
            ResetPassword,
            /// <summary>
            /// 绑定手机号 (as Binding)
            /// </summary>
            BindingPhone,
            /// <summary>
            /// 验证资料
            /// </summary>
            LoadInfo,
            /// <summary>
            /// 短信登录
            /// </summary>
            SmsLogin,
            /// <summary>
            /// 手机号登录
            /// </summary>
            CIALogin
        }
        /// <summary>
        /// Sends a code for the given type and trimmed phone text; returning false stops the
        /// countdown from starting.
        /// </summary>
        private Func<CIAType, string, bool> _mobileCodeFunc;
        /// <summary>
        /// Checks the operation; its arguments are the type, the trimmed phone text and the trimmed
        /// code text.
        /// </summary>
        private Func<CIAType, string, string, bool> _execute;
        private CIAType _ciaType;

        public CIAType Type { get; private set; }

        public SMSWindow(CIAType type, Func<CIAType, string, bool> mobileCodeFunc, Func<CIAType, string, string, bool> execute)
        {
            InitializeComponent();
            _ciaType = Type = type;
            _mobileCodeFunc = mobileCodeFunc;
            _execute = execute;
        }

        private void btnGetCode_Click(object sender, RoutedEventArgs e)
        {
            if (!_mobileCodeFunc(Type, tbPhoneNumber.Text.Trim()))
                return;
            this.btnGetCode.IsEnabled = false;
            DispatcherTimer timerEnable = new DispatcherTimer();
            timerEnable.Interval = TimeSpan.FromSeconds(1);
            int time = 60;
            // The DispatcherTimer ticks on the UI thread. The first tick shows (59), and the
            // sixtieth reaches 0, restores the label, re-enables the button and stops the timer.
            // The button stays disabled meanwhile, so only one countdown runs at a time.
            timerEnable.Tick += (s, args) =>
            {
                lock (this)
                {
                    this.btnGetCode.Content = "(" + --time + ")";
                    if (time == 0)
                    {
                        this.btnGetCode.Content = "获取验证码";
                        this.btnGetCode.IsEnabled = true;
                        timerEnable.Stop();
                        time = 60;
                    }
                }
            };
            timerEnable.Start();
        }

        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            if (!_execute(Type, tbPhoneNumber.Text.Trim(), tbCode.Text.Trim()))
                return;
            switch (_ciaType)
            {
                case CIAType.Binding:
                    this.tbErrorMsg.Text = "绑定成功!";
                    break;
                case CIAType.Unbinding:
                    this.tbErrorMsg.Text = "解除绑定成功!";
                    break;
                case CIAType.ResetPassword:
                    this.tbErrorMsg.Text = "密码已重置!";
                    break;
                default:
                    break;
            }
            // Setting DialogResult closes the window and requires that it was opened with
            // ShowDialog.
            this.DialogResult = true;
        }
    }
}
