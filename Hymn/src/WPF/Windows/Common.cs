using System.Drawing;
using System.IO;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// SortImageWindow's helpers. It sits here, not in Hymn.WPF.Common: that name is a namespace,
    /// and from Hymn.WPF.Windows a bare Common finds this class first.
    /// </summary>
    public static class Common
    {
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// Bytes in one row of a bitmap <paramref name="width"/> pixels wide at <paramref name="bits"/>
        /// bits a pixel, padded to whole 32-bit words as GDI+ lays rows out (LockBits' Stride).
        /// </summary>
        public static int Stride(int width, int bits)
        {
            return (width * bits + 31) / 32 * 4;
        }
    }

    /// <summary>
    /// The size of a bitmap, read once.
    /// </summary>
    public class imgInf
    {
        public imgInf(Bitmap bmp)
        {
            Width = bmp.Width;
            Height = bmp.Height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}
