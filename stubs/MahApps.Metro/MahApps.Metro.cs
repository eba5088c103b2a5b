// Stand-in for MahApps.Metro, a WPF control library the program's windows use: only the members the program uses.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Shows only a text marker while active; no spinning animation.
    /// </summary>
    public class ProgressRing : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing), new PropertyMetadata(false,
                (d, e) => ((ProgressRing)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public ProgressRing()
        {
            Visibility = Visibility.Collapsed;
            Content = "…";
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle { Affirmative, AffirmativeAndNegative }

    public enum MessageDialogResult { Negative, Affirmative }

    /// <summary>
    /// Hands each message on to WPF's MessageBox; the context is not used.
    /// </summary>
    public class DialogCoordinator
    {
        public static readonly DialogCoordinator Instance = new DialogCoordinator();

        public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative)
        {
            var owner = Application.Current?.MainWindow;
            var buttons = style == MessageDialogStyle.Affirmative ? MessageBoxButton.OK : MessageBoxButton.OKCancel;
            var r = owner == null ? MessageBox.Show(message, title, buttons) : MessageBox.Show(owner, message, title, buttons);
            return Task.FromResult(r == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Negative);
        }
    }
}
