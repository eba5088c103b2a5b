// Stand-in for the program's update server: the manifest that AutoUpdate reads (UpdateUrl, ExeName,
// DownloadUrl, Files with Path, MD5 and FileSize), computed on each request from the real files in the
// folder release/ beside the stand-in (none: an empty release), the files themselves, and a release page.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HymnApi
{
    public static class UpdateServer
    {
        public static readonly string Release = Path.Combine(AppContext.BaseDirectory, "release");

        static string Hex(byte[] hash) => Convert.ToHexString(hash).ToLower();

        static List<(string Path, string Md5, long Size)> Files() => !Directory.Exists(Release) ? new List<(string, string, long)>() :
            Directory.GetFiles(Release, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => (Path.GetRelativePath(Release, f), Hex(MD5.HashData(File.ReadAllBytes(f))), new FileInfo(f).Length)).ToList();

        public static void Map(WebApplication app, Store s)
        {
            app.MapGet("update/Hymn.xml", () =>
            {
                var files = Files();
                // The page is named by the files' hashes, so other files make another release (and another URL to skip).
                string id = Hex(MD5.HashData(Encoding.UTF8.GetBytes(string.Concat(files.Select(f => f.Path + f.Md5)))));
                var doc = new XElement("Update", new XElement("UpdateUrl", $"{s.Base}/update/release/{id}"), new XElement("ExeName", "Hymn.exe"),
                    new XElement("DownloadUrl", $"{s.Base}/update/files"), new XElement("Files", files.Select(f =>
                        new XElement("File", new XAttribute("Path", f.Path), new XAttribute("MD5", f.Md5), new XAttribute("FileSize", f.Size)))));
                return Results.Content(doc.ToString(), "text/xml", Encoding.UTF8);
            });
            app.MapGet("update/release/{id}", () => Results.Content("<html><head><meta charset='utf-8'></head><body><h3>Hymn</h3><p>"
                + string.Join("<br>", Files().Select(f => f.Path)) + "</p></body></html>", "text/html", Encoding.UTF8));
            app.MapGet("update/files/{**path}", (string path) =>
                File.Exists(Path.Combine(Release, path)) ? Results.File(Path.Combine(Release, path)) : Results.NotFound());
        }
    }
}
