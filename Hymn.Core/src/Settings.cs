/*
 * Exposes application settings as static properties backed by OptionHelper key/value storage. Most
 * keys live in the "Settings" section under the property's own name. RootPath, HostGroup and
 * InvertImage cache their first read in a static field and skip the write when the value is
 * unchanged. The other settings read or write storage on every access. PersonalPath is not stored;
 * it is computed from the local application data folder and Platform.Name, then cached.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;
using Hymn.Utils;

namespace Hymn
{
    public partial class Settings
    {
        /// <summary>
        /// Null or empty means not yet computed.
        /// </summary>
        private static string _PersonalPath;
        // 持久化数据文件夹
        public static string PersonalPath
        {
            [MethodImpl(NoInlining)]
            get
            {
                if (string.IsNullOrEmpty(_PersonalPath))
                {
                    _PersonalPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    // On UWP or Unknown the bare folder is used. The result is cached, so
                    // Platform.Name must already be set on the first read or the choice stays
                    // fixed.
                    if (Platform.WPF || Platform.GTK || Platform.macOS)
                    {
                        _PersonalPath = Path.Combine(_PersonalPath, "Hymn");
                    }
                }
                return _PersonalPath;
            }
        }

        private static string root;
        // 持久化文件夹
        public static string RootPath
        {
            [MethodImpl(NoInlining)]
            get
            {
                if (string.IsNullOrEmpty(root))
                {
                    // The default is "" on WPF, and on other platforms a lower-case "hymn" folder
                    // under local application data. An empty stored value fails the IsNullOrEmpty
                    // check, so it is re-read from storage on every get.
                    root = Hymn.OptionHelper.ReadString(nameof(Settings), nameof(RootPath),
                        Platform.WPF ? "" : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "hymn"));
                }
                return root;
            }
            [MethodImpl(NoInlining)]
            set
            {
                // Storage is written before the cache is updated. Assigning the current value does
                // nothing.
                if (value != root)
                {
                    Hymn.OptionHelper.WriteString(nameof(Settings), nameof(RootPath), value);
                    root = value;
                }
            }
        }

        /// <summary>
        /// The field is nullable so that a stored 0 can be told apart from not yet loaded.
        /// </summary>
        private static int? _hostGroup;
        public static int HostGroup
        {
            [MethodImpl(NoInlining)]
            get
            {
                if (!_hostGroup.HasValue)
                {
                    _hostGroup = Hymn.OptionHelper.ReadInt(nameof(Settings), nameof(HostGroup), 0);
                }
                return _hostGroup.Value;
            }
            [MethodImpl(NoInlining)]
            set
            {
                // The cached field is compared directly, not through the getter. Before any read
                // it is null, so the first assignment always writes, even a 0.
                if (_hostGroup != value)
                {
                    _hostGroup = value;
                    Hymn.OptionHelper.WriteInt(nameof(Settings), nameof(HostGroup), value);
                }
            }
        }

        // 锁定界面布局
        public static bool LockPanel
        {
            [MethodImpl(NoInlining)]
            get
            {
                // Not cached: each get goes to storage, returning true when the key is absent.
                return Hymn.OptionHelper.ReadBool(nameof(Settings), nameof(LockPanel), true);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(LockPanel), value);
            }
        }

        // 启动后自动播放
        public static bool AutoPlay
        {
            [MethodImpl(NoInlining)]
            get
            {
                return Hymn.OptionHelper.ReadBool(nameof(Settings), nameof(AutoPlay), false);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(AutoPlay), value);
            }
        }

        // 启动后自动显示转词
        public static bool AutoShowLrc
        {
            [MethodImpl(NoInlining)]
            get
            {
                return Hymn.OptionHelper.ReadBool(nameof(Settings), nameof(AutoShowLrc), true);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(AutoShowLrc), value);
            }
        }

        // 启动后检查更新
        public static bool CheckUpdate
        {
            [MethodImpl(NoInlining)]
            get
            {
                return Hymn.OptionHelper.ReadBool(nameof(Settings), nameof(CheckUpdate), true);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(CheckUpdate), value);
            }
        }

        // 乐谱自动适应宽度
        public static bool IsFit
        {
            [MethodImpl(NoInlining)]
            get
            {
                return Hymn.OptionHelper.ReadBool(nameof(Settings), nameof(IsFit), false);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(IsFit), value);
            }
        }

        public static int PlayType
        {
            [MethodImpl(NoInlining)]
            get
            {
                // Defaults to 1, unlike the other integer settings, which default to 0.
                return Hymn.OptionHelper.ReadInt(nameof(Settings), nameof(PlayType), 1);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteInt(nameof(Settings), nameof(PlayType), value);
            }
        }

        public static int FavoriteOrder
        {
            [MethodImpl(NoInlining)]
            get
            {
                return Hymn.OptionHelper.ReadInt(nameof(Settings), nameof(FavoriteOrder), 0);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteInt(nameof(Settings), nameof(FavoriteOrder), value);
            }
        }

        public static int ThemeColor
        {
            [MethodImpl(NoInlining)]
            get
            {
                // Read from the "UserCenter" section and read-only here. Trim removes the '#' and
                // the rest is parsed as hex, so "#FF00B0FF" becomes the bit pattern 0xFF00B0FF.
                // Because the top byte is FF, that int is negative. A stored string that is not
                // valid hex makes int.Parse throw.
                return int.Parse(Hymn.OptionHelper.ReadString("UserCenter", "ThemeColor", "#FF00B0FF").Trim('#'), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public static int ThemeColorDark
        {
            [MethodImpl(NoInlining)]
            get
            {
                // Parsed the same way as ThemeColor, with a default whose top byte is also FF.
                return int.Parse(Hymn.OptionHelper.ReadString("UserCenter", "ThemeColorDark", "#FF181A1C").Trim('#'), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public static int ThemeType
        {
            [MethodImpl(NoInlining)]
            get
            {
                return Hymn.OptionHelper.ReadInt(nameof(Settings), nameof(ThemeType), 0);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteInt(nameof(Settings), nameof(ThemeType), value);
            }
        }

        /// <summary>
        /// Cache for InvertImage; null until the first get.
        /// </summary>
        private static bool? invertImage;
        public static bool InvertImage
        {
            [MethodImpl(NoInlining)]
            get
            {
                if (!invertImage.HasValue)
                {
                    invertImage = Hymn.OptionHelper.ReadBool(nameof(Settings), nameof(InvertImage), false);
                }
                return invertImage.Value;
            }
            [MethodImpl(NoInlining)]
            set
            {
                // The comparison goes through the getter, so the cache is loaded from storage
                // first. An unchanged value causes no write and no broadcast.
                if (InvertImage != value)
                {
                    invertImage = value;
                    Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(InvertImage), value);
                    // Sent after both the cache and storage are updated, so code that reads
                    // InvertImage when the message arrives sees the new value.
                    BroadcastUtils.SendMessage(nameof(Settings), nameof(InvertImage));
                }
            }
        }


        public static string TestApiHost
        {
            [MethodImpl(NoInlining)]
            get
            {
                // An empty string is returned when nothing is stored.
                return Hymn.OptionHelper.ReadString(nameof(Settings), nameof(TestApiHost), "");
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteString(nameof(Settings), nameof(TestApiHost), value);
            }
        }

        public static bool ShowStatusBar
        {
            [MethodImpl(NoInlining)]
            get
            {
                return Hymn.OptionHelper.ReadBool(nameof(Settings), nameof(ShowStatusBar), true);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(ShowStatusBar), value);
            }
        }

        public static int RootType
        {
            [MethodImpl(NoInlining)]
            get
            {
                // Not cached; defaults to 0 when the key is absent.
                return Hymn.OptionHelper.ReadInt(nameof(Settings), nameof(RootType), 0);
            }
            [MethodImpl(NoInlining)]
            set
            {
                Hymn.OptionHelper.WriteInt(nameof(Settings), nameof(RootType), value);
            }
        }
    }
}
