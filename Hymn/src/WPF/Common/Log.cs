using Hymn.Utils;

namespace Hymn.WPF.Common
{
    /// <summary>
    /// The windows' name for the program's log: Log.Write is LogUtils.Write (crash.log).
    /// </summary>
    public class Log : LogUtils
    {
    }
}
