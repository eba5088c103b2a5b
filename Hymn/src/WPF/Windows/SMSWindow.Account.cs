using Hymn.ViewModels;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// The SMS steps through the core's LoginViewModel: the code is requested and committed there,
    /// then the window's job (bind, unbind, reset the password) runs.
    /// </summary>
    public partial class SMSWindow
    {
        /// <summary>
        /// The type of the last window opened, and its code: "0" until verified.
        /// </summary>
        public static CIAType lastType;
        public static string lastCode;

        private readonly LoginViewModel model = new LoginViewModel();

        public SMSWindow(CIAType type, Account account)
        {
            InitializeComponent();
            _ciaType = Type = type;
            _mobileCodeFunc = SendCode;
            _execute = Verify;
            lastType = type;
            lastCode = "0";
            Title = account?.Username;
        }

        private bool SendCode(CIAType type, string phone)
        {
            return Done(model.RequestSMSCode(phone));
        }

        private bool Verify(CIAType type, string phone, string code)
        {
            var result = model.CommitVerificationCode(phone, code);
            if (string.IsNullOrEmpty(result.Msg))
            {
                switch (type)
                {
                    case CIAType.Binding:
                    case CIAType.BindingPhone:
                        result = model.BindingPhone(phone);
                        break;
                    case CIAType.Unbinding:
                        result = model.UnbindingPhone(phone);
                        break;
                    case CIAType.ResetPassword:
                        result = model.ResetPassword(phone);
                        break;
                }
            }
            if (!Done(result))
                return false;
            lastCode = code;
            return true;
        }

        /// <summary>
        /// Shows the service's message when it refused.
        /// </summary>
        private bool Done(ActionResult result)
        {
            tbErrorMsg.Text = result.Msg;
            return string.IsNullOrEmpty(result.Msg);
        }
    }
}
