// Stand-in for the program's hidden string tables (kmOa8KvVbbcfhvLABm.DC77iEvUPt and RC.Get).
// It decodes nothing: every id gives string.Empty, so what rests on these strings stays off (README).
namespace Hymn.mnNFvGhQWW1TFUu3tE
{
    public class kmOa8KvVbbcfhvLABm
    {
        public static string DC77iEvUPt(int id)
        {
            return string.Empty;
        }
    }
}

namespace mnNFvGhQWW1TFUu3tE
{
    // The same table, reached through the global namespace by the files that name it there.
    public class kmOa8KvVbbcfhvLABm : Hymn.mnNFvGhQWW1TFUu3tE.kmOa8KvVbbcfhvLABm
    {
    }
}

namespace Hymn
{
    public static class RC
    {
        public static string Get(int id)
        {
            return string.Empty;
        }
    }
}
