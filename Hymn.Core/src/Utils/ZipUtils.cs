/*
 * Extracts zip archives from a file path or a stream into a folder, and packs a single file into a
 * new archive.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace Hymn.Utils
{
    public class ZipUtils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExtractToDirectory(string sourceArchiveFileName, string extractPath)
        {
            // The framework call throws if the target folder already holds a file with the same
            // name as an entry, unlike the stream overload, which overwrites.
            ZipFile.ExtractToDirectory(sourceArchiveFileName, extractPath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExtractToDirectory(Stream zipFileStream, string extractPath)
        {
            // The trailing separator keeps the prefix check below exact: with "/tmp/out/" as the
            // base, an entry resolving to "/tmp/out2/a" does not pass, while "/tmp/out/a" does.
            if (!extractPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                extractPath = extractPath + Path.DirectorySeparatorChar;
            // A relative path is resolved against the current working directory, and the trailing
            // separator survives.
            extractPath = Path.GetFullPath(extractPath);
            if (!Directory.Exists(extractPath))
                Directory.CreateDirectory(extractPath);

            // leaveOpen is true, so the caller still owns zipFileStream and must dispose it.
            using (ZipArchive archive = new ZipArchive(zipFileStream, ZipArchiveMode.Read, true))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string entryPath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));
                    // An entry such as "../x" resolves to "/tmp/x", fails this ordinal,
                    // case-sensitive check and is skipped without any error.
                    if (!entryPath.StartsWith(extractPath, StringComparison.Ordinal))
                        continue;
                    // An entry without a file name (ending in '/') is a folder; a file's folder is
                    // made too, as an archive need not list it.
                    if (entry.Name.Length == 0 && !Directory.Exists(entryPath))
                        Directory.CreateDirectory(entryPath);
                    if (entry.Name.Length > 0)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                        // Overwrites an existing file.
                        entry.ExtractToFile(entryPath, true);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateFromFile(string sourceFileName, string destZipFileName)
        {
            // FileMode.Create truncates any existing file at destZipFileName.
            using (FileStream fileStream = new FileStream(destZipFileName, FileMode.Create))
            {
                using (ZipArchive zipArchive = new ZipArchive(fileStream, ZipArchiveMode.Create))
                {
                    // The archive holds only the bare file name; the source's folder path is
                    // dropped.
                    string fileName = Path.GetFileName(sourceFileName);
                    using (Stream stream = zipArchive.CreateEntry(fileName).Open())
                    {
                        // The whole source file is read into memory before it is written to the
                        // entry.
                        byte[] bytes = File.ReadAllBytes(sourceFileName);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }
    }
}
