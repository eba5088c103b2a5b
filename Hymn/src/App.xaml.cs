using System.Globalization;
using System.Text;
using System.Windows;

namespace Hymn
{
    public partial class App : Application
    {
        public static new App Current
        {
            get { return (App)Application.Current; }
        }

        public AppConfig Config { get; } = new AppConfig();

        protected override void OnStartup(StartupEventArgs e)
        {
            // Settings, OptionHelper, LogUtils, OfflineDB and Personal cache their paths on first
            // read, so the platform is set before anything else runs.
            Platform.Name = Platform.PlatformName.WPF;
            // FileUtils reads GB18030 text.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            base.OnStartup(e);
            new WPF.MainWindow().Show();
        }

        /// <summary>
        /// App.Current.Config.AppSettings.Music: the player settings, kept in Options.xml.
        /// </summary>
        public class AppConfig
        {
            public AppSettingsSection AppSettings { get; } = new AppSettingsSection();
        }

        public class AppSettingsSection
        {
            public MusicSection Music { get; } = new MusicSection();
        }

        public class MusicSection
        {
            /// <summary>
            /// The player's volume, 0 to 1; full volume until Options.xml holds another value.
            /// </summary>
            public double MusicVolumeAmpMax
            {
                get
                {
                    string s = OptionHelper.ReadString("Music", nameof(MusicVolumeAmpMax), "1");
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 1;
                }
            }
        }
    }
}
