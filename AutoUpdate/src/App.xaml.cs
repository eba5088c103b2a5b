/*
 * Opens MainWindow with the two command-line arguments; any other argument count shuts the
 * application down instead.
 */
using System.Windows;

namespace AutoUpdate
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length != 2)
            {
                Application.Current.Shutdown();
                // Shutdown does not end this method, so returning here keeps the window from being
                // created.
                return;
            }
            new MainWindow(e.Args[0], e.Args[1]).Show();
        }
       
    }
}
