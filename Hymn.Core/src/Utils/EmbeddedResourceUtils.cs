/*
 * Locates an embedded manifest resource in an assembly by a case-insensitive name suffix and
 * exposes it as a stream, bytes, text, lines or a file on disk. GetResourceStream is the single
 * lookup every other method goes through, so each of them fails the same way when the suffix
 * matches no resource or more than one. The file-writing methods first make sure the destination
 * folder exists. The unzip path extracts into a fresh temporary folder, moves one file to the
 * destination and reports success by whether that destination file exists afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Hymn;

namespace Hymn.Utils
{
    /// <summary>
    /// 该类只存储了一些公用的函数
    /// </summary>
    internal class EmbeddedResourceUtils
    {
        /// <summary>
        /// 获取内嵌文件的二进制数据流
        /// </summary>
        /// <param name="suffix">部分完整名字符串(后缀字符串)</param>
        /// <param name="assembly">程序集</param>
        /// <returns>二进制数据流</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static Stream GetResourceStream(string suffix, Assembly assembly = null)
        {
            if (assembly == null)
            {
                // With no assembly given, the search covers only the assembly that contains this
                // class, not the caller's.
                assembly = typeof(EmbeddedResourceUtils).GetTypeInfo().Assembly;
            }

            // Matching is by suffix under the current culture, ignoring case: with resources
            // App.Data.txt and Lib.Data.txt, the suffix data.txt matches both, while Lib.Data.txt
            // matches one.
            string[] names = assembly.GetManifestResourceNames().Where(name => name.EndsWith(suffix, StringComparison.CurrentCultureIgnoreCase)).ToArray();
            if (!names.Any())
            {
                throw new Exception(string.Format(Hymn.Global.ResourceNotFoundFormat, suffix));
            }
            else if (names.Count() > 1)
            {
                // The ambiguity message lists every matching name on its own line, so the caller
                // can see how to lengthen the suffix.
                throw new Exception(string.Format(Hymn.Global.ResourceAmbiguousFormat, suffix, Environment.NewLine, string.Join(Environment.NewLine, names)));
            }
            // Exactly one name remains here, and the returned stream belongs to the caller, who
            // must dispose it.
            return assembly.GetManifestResourceStream(names.Single());
        }

        /// <summary>
        /// 字节流形式读取内嵌资源
        /// </summary>
        /// <param name="suffix">部分完整名字符串(后缀字符串)</param>
        /// <param name="assembly">程序集</param>
        /// <returns>字节流</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] GetResourceBytes(string suffix, Assembly assembly = null)
        {
            // Both streams are disposed on return, so the resource stream handed out by the lookup
            // is closed here.
            using (var resourceStream = GetResourceStream(suffix, assembly))
            using (var memoryStream = new MemoryStream())
            {
                resourceStream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// 字符串形式读取内嵌资源
        /// </summary>
        /// <param name="suffix">部分完整名字符串(后缀字符串)</param>
        /// <param name="encoding">编码方式</param>
        /// <param name="assembly">程序集</param>
        /// <returns>字符串</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetResourceString(string suffix, Encoding encoding, Assembly assembly = null)
        {
            using (StreamReader reader = new StreamReader(GetResourceStream(suffix, assembly), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 字符串列表形式读取内嵌资源
        /// </summary>
        /// <param name="suffix">部分完整名字符串(后缀字符串)</param>
        /// <param name="encoding">编码方式</param>
        /// <param name="assembly">程序集</param>
        /// <returns>字符串列表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static List<string> GetResourceLines(string suffix, Encoding encoding, Assembly assembly = null)
        {
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(GetResourceStream(suffix, assembly), encoding))
            {
                // ReadLine drops the line terminators, so the list holds bare lines; an empty
                // resource yields an empty list, and a trailing newline adds no extra empty entry.
                string line = reader.ReadLine();
                while (line != null)
                {
                    lines.Add(line);
                    line = reader.ReadLine();
                }
            }
            return lines;
        }

        /// <summary>
        /// 将内嵌文件资源保存到某个路径
        /// </summary>
        /// <param name="destFullName">全路径</param>
        /// <param name="resourceFileName">部分完整名字符串(后缀字符串)</param>
        /// <param name="assembly">程序集</param>
        /// <returns>执行是否成功</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static bool SaveResourceToFile(string destFullName, string resourceFileName, Assembly assembly = null)
        {
            FileInfo destfi;
            // The loop repeats the create until the folder is seen to exist, and each pass builds
            // a new FileInfo so the Exists check does not reuse a cached answer.
            do
            {
                destfi = new FileInfo(destFullName);
                if (!destfi.Directory.Exists)
                {
                    destfi.Directory.Create();
                }
            } while (!destfi.Directory.Exists);
            // Success is taken to be FileUtils.Save returning a null or empty string.
            return string.IsNullOrEmpty(Hymn.Utils.FileUtils.Save(GetResourceStream(resourceFileName, assembly), destFullName));
        }

        /// <summary>
        /// 解压内嵌到程序集的zip压缩文件，然后按照某个路径释放，并且将其中的第一个文件重命名为目标文件。
        /// </summary>
        /// <param name="destFullName">释放路径</param>
        /// <param name="resourceFileName">资源压缩文件</param>
        /// <param name="assembly">程序集</param>
        /// <returns>执行是否成功</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static bool UnzipFromEmbeddedResource(string destFullName, string resourceFileName, Assembly assembly = null)
        {
            FileInfo destfi;
            
            do
            {
                destfi = new FileInfo(destFullName);
                if (!destfi.Directory.Exists)
                {
                    destfi.Directory.Create();
                }
            } while (!destfi.Directory.Exists);

            using Stream resStream = GetResourceStream(resourceFileName, assembly);

            // A new GUID-named folder under the temp path keeps each extraction apart from earlier
            // or concurrent ones.
            string tempDir = System.IO.Path.Combine(Global.TempPath, Guid.NewGuid().ToString());

            // Extraction sits outside the try, so its failures reach the caller rather than being
            // logged.
            Hymn.Utils.ZipUtils.ExtractToDirectory(resStream, tempDir);

            DirectoryInfo directoryInfo = new DirectoryInfo(tempDir);
            try
            {
                FileInfo[] files = directoryInfo.GetFiles();
                if (files.Length != 0)
                {
                    // MoveTo with a plain path fails when the target exists, so an old destination
                    // file is deleted first; if the archive's top level holds no files, the old
                    // file is left in place.
                    if (destfi.Exists) destfi.Delete();
                    // Only the first file listed in the extracted folder's top level is used; the
                    // rest goes with the folder.
                    files[0].MoveTo(destFullName);
                }
                Directory.Delete(tempDir, true);
            }
            catch (Exception ex)
            {
                // Failures while listing, moving or deleting are only logged, and the outcome is
                // then judged purely by the file check below.
                Hymn.Utils.LogUtils.Error(Hymn.Global.UnzipResourceErrorMessage, ex);
            }
            return File.Exists(destFullName);
        }

        /// <summary>
        /// 同上，但目标文件已存在时不覆盖（个人数据只释放一次）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static bool UnzipFromEmbeddedResourceIfMissing(string destFullName, string resourceFileName, Assembly assembly = null)
        {
            // When the destination already exists, the resource is never opened and true is
            // returned, so the file on disk is kept as it is.
            return File.Exists(destFullName) || UnzipFromEmbeddedResource(destFullName, resourceFileName, assembly);
        }
    }
}
