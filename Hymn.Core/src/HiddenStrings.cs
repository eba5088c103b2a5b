// Stand-in for the program's hidden string tables (HiddenStrings.Get and RC.Get).
// It decodes nothing: every id gives string.Empty, so what rests on these strings stays off (README).
namespace Hymn
{
    public static class HiddenStrings
    {
        public static string Get(int id)
        {
            return string.Empty;
        }
    }

    public static class RC
    {
        public static string Get(int id)
        {
            return string.Empty;
        }
    }
}
