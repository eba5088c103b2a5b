using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Hymn
{
    /// <summary>
    /// The LAN transfer view's settings, read as Settings.Default.X. Each set is written to the
    /// option store at once, so Save has nothing left to do.
    /// </summary>
    public partial class Settings
    {
        public static Settings Default { get; } = new Settings();

        // 传输完成后在文件夹中显示
        public bool Transfer_DirectlyShow
        {
            [MethodImpl(NoInlining)] get { return Hymn.OptionHelper.ReadBool(nameof(Settings), nameof(Transfer_DirectlyShow), false); }
        }

        // 下载后清除服务器上的临时文件
        public bool CleanServer
        {
            [MethodImpl(NoInlining)] set { Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(CleanServer), value); }
        }

        // 文件已存在时覆盖
        public bool Transfer_Overwrite
        {
            [MethodImpl(NoInlining)] set { Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(Transfer_Overwrite), value); }
        }

        // 上传模式
        public bool Transfer_Upload
        {
            [MethodImpl(NoInlining)] get { return Hymn.OptionHelper.ReadBool(nameof(Settings), nameof(Transfer_Upload), false); }
            [MethodImpl(NoInlining)] set { Hymn.OptionHelper.WriteBool(nameof(Settings), nameof(Transfer_Upload), value); }
        }

        // 传输加密密钥，两端须一致
        public string Safety_TransferKey
        {
            [MethodImpl(NoInlining)] get { return Hymn.OptionHelper.ReadString(nameof(Settings), nameof(Safety_TransferKey), ""); }
        }

        public void Save()
        {
        }
    }
}
