/*
 * Loads a list of named, typed paths into All, either by downloading JSON from a URL (Connect,
 * through Get) or by listing a local directory (ListFiles). Each load passes names through
 * ChangeName. Filter and GetSelectedFiles only read All, so one loader must have run first and
 * left a non-null list.
 */
using Hymn.Extensions;
using Hymn.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;

namespace Hymn.ViewModels
{
    public partial class TransferViewModel
    {
        /// <summary>
        /// Each load replaces this list; IsChecked flags set on its items are what GetSelectedFiles
        /// reads.
        /// </summary>
        public List<Item> All { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [DataContract]
        public partial class Item
        {
            [DataMember(Name = "name")]
            public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
            [DataMember(Name = "path")]
            public string Path { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
            [DataMember(Name = "type")]
            public string Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
            /// <summary>
            /// Not a DataMember, so it is never read from JSON and is false for every freshly
            /// loaded item.
            /// </summary>
            public bool IsChecked { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
            /// <summary>
            /// Case-insensitive match against the same hidden type string that GetSelectedFiles
            /// adds directly; a null Type throws.
            /// </summary>
            public string TypeIcon { [MethodImpl(MethodImplOptions.NoInlining)] get { return Type.ToLower().Equals(HiddenStrings.Get(2232)) ? HiddenStrings.Get(29872) : HiddenStrings.Get(29866); } }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Get(string url)
        {
            // Any failure, such as a relative url, a network error or a read error, is logged with
            // the url and returns an empty string instead of throwing.
            try
            {
                using (var client = new WebClient())
                using (var reader = new StreamReader(client.OpenRead(new System.Uri(url, UriKind.Absolute)), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (Exception exception)
            {
                LogUtils.Error(HiddenStrings.Get(10604) + url, exception);
            }
            return "";
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Item> Connect(string url)
        {
            // An empty result deserializes to null, so the foreach throws and the catch sets All
            // to null.
            string json = Get(url);
            try
            {
                All = JsonConvert.DeserializeObject<List<Item>>(json);
                foreach (var item in All)
                {
                    item.Name = ChangeName(item.Name);
                }
            }
            catch (Exception exception)
            {
                // Nothing readable came back: no list, not the one read before.
                All = null;
                LogUtils.Error(HiddenStrings.Get(10616), exception);
            }
            return All;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Item> ListFiles(string path)
        {
            try
            {
                // The local listing is serialized and parsed back, so it has the same item shape
                // as the downloaded JSON.
                string json = HttpServer.GetInfo(new DirectoryInfo(path), false).ToString();
                All = JsonConvert.DeserializeObject<List<Item>>(json);
                foreach (var item in All)
                {
                    item.Name = ChangeName(item.Name);
                }
            }
            catch (Exception exception)
            {
                // If the failure comes before the assignment, All keeps the previous list.
                LogUtils.Error(HiddenStrings.Get(10670), exception);
            }
            return All;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ChangeName(string name)
        {
            // Lower-casing never changes emptiness, so this only tests for "": empty names get a
            // hidden fallback, others pass through, and null throws into the loader's catch.
            return !name.ToLower().Equals("") ? name : HiddenStrings.Get(10728);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Item> Filter(string path)
        {
            // Keeps only direct children of path. Writing S for the HiddenStrings.Get(2172) string
            // and x for path: "xSy" leaves "y" and is kept, "xSySz" leaves "ySz" and is skipped,
            // and "x" leaves "" and is skipped.
            var children = new List<Item>();
            foreach (var item in All)
            {
                // When path is exactly S, items of the directly-added type are left out.
                if (path.Equals(HiddenStrings.Get(2172)) && item.Type.Equals(HiddenStrings.Get(2232))) continue;
                if (!item.Path.StartsWith(path)) continue;
                var relativePath = StringExtension.ReplaceFirst(item.Path, path, "");
                if (relativePath.StartsWith(HiddenStrings.Get(2172)))
                {
                    relativePath = relativePath.Substring(1);
                }
                if (relativePath.Contains(HiddenStrings.Get(2172)) || string.IsNullOrEmpty(relativePath)) continue;
                children.Add(item);
            }
            return children;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Item> GetSelectedFiles(bool ignoreExist)
        {
            var selected = new List<Item>();
            foreach (var item in All)
            {
                // Checked items of the hidden type are added themselves. Any other checked item is
                // expanded by scanning all of All for matching-type items below its path.
                if (!item.IsChecked) continue;
                if (item.Type.ToLower().Equals(HiddenStrings.Get(2232)))
                {
                    // Paths that contain a ".." segment are never returned, however they were
                    // reached.
                    if (HasParentSegment(item.Path)) continue;
                    // With ignoreExist, an item is skipped when Settings.RootPath plus its path
                    // already exists on disk.
                    if (!ignoreExist || !File.Exists(Settings.RootPath + item.Path))
                    {
                        selected.Add(item);
                    }
                }
                else foreach (var file in All)
                    {
                        string path = item.Path;
                        // Ending with S keeps item "a" from matching a path such as "ab".
                        if (!path.EndsWith(HiddenStrings.Get(2172))) path += HiddenStrings.Get(2172);
                        if (!file.Path.StartsWith(path)) continue;
                        if (!file.Type.ToLower().Equals(HiddenStrings.Get(2232))) continue;
                        if (HasParentSegment(file.Path)) continue;
                        if (!ignoreExist || !File.Exists(Settings.RootPath + file.Path))
                        {
                            // An item is added again when several checked items cover it, and
                            // nothing removes duplicates.
                            selected.Add(file);
                        }
                    }
            }
            return selected;
        }
        private static bool HasParentSegment(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            // "a/../b" and "a\..\b" give true; "a..b" gives false.
            return path.Split('/', '\\').Any(segment => segment == "..");
        }
    }
}
