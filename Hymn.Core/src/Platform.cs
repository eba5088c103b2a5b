/*
 * Records which UI platform the program runs on. Name is a plain static field, and each flag
 * property compares it to one enum value, so every flag reads false until Name is assigned.
 */
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Hymn
{
    public class Platform
    {
        public static PlatformName Name;

        public static bool WPF
        {
            [MethodImpl(NoInlining)] get { return Name == PlatformName.WPF; }
        }

        public static bool UWP
        {
            [MethodImpl(NoInlining)] get { return Name == PlatformName.UWP; }
        }

        public static bool GTK
        {
            [MethodImpl(NoInlining)] get { return Name == PlatformName.GTK; }
        }

        public static bool macOS
        {
            [MethodImpl(NoInlining)] get { return Name == PlatformName.macOS; }
        }

        public enum PlatformName
        {
            /// <summary>
            /// Unknown is listed first, so it is the zero value that an unassigned Name holds.
            /// </summary>
            Unknown, UWP, WPF, macOS, GTK
        }
    }
}
