using System.Collections.Generic;
using System.Windows;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// The account's plans after sign-in; OK keeps the sign-in, Cancel (DialogResult false) drops it.
    /// </summary>
    public partial class AccountVIPWindow : Window
    {
        public AccountVIPWindow(List<AccountItem.EsSubscriptionPlan> plans, Account account)
        {
            InitializeComponent();
            Title = account.Username;
            listBox.ItemsSource = plans;
            listBox.SelectedIndex = 0;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
