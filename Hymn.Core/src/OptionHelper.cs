/*
 * Stores simple settings as elements in an XML file under the personal path, keyed by section and
 * name below a root element named SNM. The typed wrappers turn values into text through Write and
 * read them back through ReadString. Each call loads the whole file, queries or changes it, and
 * saves it again. Reads fall back to the caller's default when the key, the file or a parse is
 * missing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Hymn
{
	public class OptionHelper
	{
		public const string SEC_USER_SETTING = "UserSetting";

		/// <summary>
		/// This static string instance is the lock object shared by Write, ReadString and Remove, so
		/// those calls run one at a time within the process.
		/// </summary>
		private static string ConfigFile = Path.Combine(Settings.PersonalPath, "Options.xml");

		/// <summary>
		/// The loop ends once the folder exists; if Create throws, the exception escapes the type
		/// initializer instead.
		/// </summary>
		static OptionHelper()
		{
			while (true)
			{
				var configFile = new FileInfo(ConfigFile);
				if (configFile.Directory.Exists)
				{
					break;
				}

				configFile.Directory.Create();
			}
		}

		/// <summary>
		/// Returns false when loading, lookup or saving throws, for example when a null value makes
		/// ToString throw.
		/// </summary>
		public static bool Write<T>(string section, string name, T value)
		{
			lock (ConfigFile)
			{
				try
				{
					var doc = new XmlDocument();
					if (File.Exists(ConfigFile))
						doc.Load(ConfigFile);
					else
						doc.LoadXml(string.Format("<{0}/>", "SNM"));

					// Root nodes
					var root = doc.ChildNodes[0];
					var path = string.Join("/", section, name);

					// Section
					var node = doc.SelectSingleNode(path);
					// If nothing is found, SafeCreateNode walks down from the root element and
					// reuses existing elements, so writing a key twice replaces its text and adds
					// no second element.
					if (node == null)
						node = SafeCreateNode(doc, root, path);

					// Values are stored as ToString text (dates as round-trip text); the Read
					// methods parse that text back with TryParse.
					node.InnerText = value.ToString();

					doc.Save(ConfigFile);
				}
				catch(Exception ex)
				{
					return false;
				}
			}
			return true;
		}

		public static bool WriteString(string section, string name, string value)
		{
			return Write(section, name, value);
		}

		public static bool WriteInt(string section, string name, int value)
		{
			return Write(section, name, value);
		}

		public static bool WriteLong(string section, string name, long value)
		{
			return Write(section, name, value);
		}

		public static bool WriteBool(string section, string name, bool value)
		{
			return Write(section, name, value);
		}

		public static bool WriteDateTime(string section, string name, DateTime value)
		{
			return Write(section, name, value.ToString("o", CultureInfo.InvariantCulture));
		}

		public static string ReadString(string section, string name, string defaultValue)
		{
			string value = defaultValue;

			// A missing file returns the default without taking the lock. A malformed file is
			// caught below and also yields the default.
			if (!File.Exists(ConfigFile))
				return value;

			lock (ConfigFile)
			{
				try
				{
					var doc = new XmlDocument();
					doc.Load(ConfigFile);

					var path = string.Join("/", "SNM", section, name);
					var node = doc.SelectSingleNode(path);
					if (node != null)
					{
						value = node.InnerText;
					}
				}
				catch(Exception ex)
				{
					// ignored
				}
			}

			return value;
		}

		public static int ReadInt(string section, string name, int defaultValue)
		{
			// The default's own text is the fallback, so a missing key parses back to the default;
			// stored text like "abc" fails TryParse and also gives the default.
			var result = ReadString(section, name, defaultValue.ToString());
			var value = defaultValue;
			return int.TryParse(result, out value) ? value : defaultValue;
		}

		public static bool ReadBool(string section, string name, bool defaultValue)
		{
			// Write stores "True" or "False", which bool.TryParse accepts.
			var result = ReadString(section, name, defaultValue.ToString());
			var value = defaultValue;
			return bool.TryParse(result, out value) ? value : defaultValue;
		}

		public static DateTime ReadDateTime(string section, string name, DateTime defaultValue)
		{
			// The ?: binds more loosely than ||, so either successful parse returns the parsed
			// value.
			var result = ReadString(section, name, defaultValue.ToString("o", CultureInfo.InvariantCulture));
			var value = defaultValue;
			// Round-trip text first; older files hold the culture's text.
			return DateTime.TryParseExact(result, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value)
				|| DateTime.TryParse(result, out value) ? value : defaultValue;
		}

		/// <summary>
		/// A failed load is not caught and reaches the caller. The file is saved only when the
		/// element existed, and the section element stays even if empty.
		/// </summary>
		public static void Remove(string section, string name)
		{
			lock (ConfigFile)
			{
				if (File.Exists(ConfigFile))
				{
					var doc = new XmlDocument();
					doc.Load(ConfigFile);

					var path = string.Join("/", "SNM", section, name);
					var node = doc.SelectSingleNode(path);
					if (node != null)
					{
						node.ParentNode.RemoveChild(node);
						doc.Save(ConfigFile);
					}
				}
			}
		}

		private static XmlNode SafeCreateNode(XmlDocument doc, XmlNode root, string path)
		{
			// For "UserSetting/Theme", this finds or appends UserSetting and recurses with
			// "Theme", then with "", whose split gives one empty key, so the Theme node is
			// returned.
			var arr = path.Trim('/').Split('/');
			var curKey = arr.First();

			if (!string.IsNullOrEmpty(curKey))
            {
                var curNode = root.SelectSingleNode(curKey);

                if (curNode == null)
                {
                    curNode = root.AppendChild(doc.CreateElement(curKey));
                }

                return SafeCreateNode(doc, curNode, string.Join("/", arr.Skip(1).ToArray()));
            }

            return root;
		}
	}
}
