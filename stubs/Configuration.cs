// Stand-in for the maker's Sage.Configuration library: registered tsPath:// folders, program lookup,
// per-user keyed values and the resource folder, written from the calls that tsShellTasks makes.
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Sage.Configuration
{
	/// <summary>
	/// Folders registered under names, reached as tsPath://Name/rest.
	/// </summary>
	public static class PathRegistrar
	{
		private const string PREFIX = "tsPath://";
		private static readonly Hashtable _paths = new Hashtable(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Registers a folder under a name (the host does this at start).
		/// </summary>
		public static void RegisterPath(string name, string folder)
		{
			lock (_paths)
			{
				_paths[name] = folder.TrimEnd('/', '\\');
			}
		}

		/// <summary>
		/// Turns tsPath://Name/rest into the folder registered as Name plus rest; anything else is returned unchanged.
		/// </summary>
		public static string ResolveUrl(string url)
		{
			if (url == null || !url.StartsWith(PREFIX, StringComparison.OrdinalIgnoreCase))
			{
				return url;
			}
			string rest = url.Substring(PREFIX.Length);
			int slash = rest.IndexOfAny(new char[] { '/', '\\' });
			string name = slash < 0 ? rest : rest.Substring(0, slash);
			string folder;
			lock (_paths)
			{
				folder = (string)_paths[name];
			}
			if (folder == null)
			{
				return url;
			}
			return slash < 0 ? folder : Path.Combine(folder, rest.Substring(slash + 1).Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// Turns a path under a registered folder into tsPath://Name/rest (the longest folder wins); anything else is returned unchanged.
		/// </summary>
		public static string RegisteredPathFromUrl(string path)
		{
			if (path == null)
			{
				return null;
			}
			string bestName = null;
			string bestFolder = null;
			lock (_paths)
			{
				foreach (DictionaryEntry entry in _paths)
				{
					string folder = (string)entry.Value;
					bool under = path.Length == folder.Length || (path.Length > folder.Length && (path[folder.Length] == '/' || path[folder.Length] == '\\'));
					if (under && path.StartsWith(folder, StringComparison.Ordinal) && (bestFolder == null || folder.Length > bestFolder.Length))
					{
						bestName = (string)entry.Key;
						bestFolder = folder;
					}
				}
			}
			if (bestName == null)
			{
				return path;
			}
			return PREFIX + bestName + path.Substring(bestFolder.Length).Replace('\\', '/');
		}
	}

	/// <summary>
	/// Finds programs by name.
	/// </summary>
	public static class AppLookup
	{
		/// <summary>
		/// Returns the full path of a bare program name found on PATH; anything else unchanged.
		/// </summary>
		public static string GetAppNameAndPath(string name)
		{
			if (name.IndexOfAny(new char[] { '/', '\\', ':' }) >= 0)
			{
				return name;
			}
			string pathList = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
			foreach (string dir in pathList.Split(Path.PathSeparator))
			{
				if (dir.Length > 0 && File.Exists(Path.Combine(dir, name)))
				{
					return Path.Combine(dir, name);
				}
			}
			return name;
		}
	}

	/// <summary>
	/// Where keyed values are kept.
	/// </summary>
	public enum DataScope
	{
		/// <summary>Per user.</summary>
		User
	}

	/// <summary>
	/// Values kept under a section and a key.
	/// </summary>
	public interface IKeyedValues
	{
		/// <summary>Tells whether the section holds the key.</summary>
		bool Contains(string section, string key);
		/// <summary>Gets the value of the key.</summary>
		string GetValue(string section, string key);
		/// <summary>Sets and keeps the value of the key.</summary>
		void SetValue(string section, string key, string value);
	}

	/// <summary>
	/// Creates keyed value sets kept in files.
	/// </summary>
	public static class DataRegistry
	{
		/// <summary>
		/// Opens the set of values of a configuration, kept in a file under the user's config folder.
		/// </summary>
		public static IKeyedValues CreateKeyedValueSet(DataScope scope, string configName, string setName)
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), configName);
			return new KeyedValueFile(Path.Combine(folder, setName + ".xml"));
		}

		/// <summary>
		/// Keyed values in an XML file: Values/Section[@Name]/Value[@Key].
		/// </summary>
		private class KeyedValueFile : IKeyedValues
		{
			private readonly string _file;
			private readonly XmlDocument _document = new XmlDocument();

			public KeyedValueFile(string file)
			{
				_file = file;
				if (File.Exists(file))
				{
					_document.Load(file);
				}
				else
				{
					_document.AppendChild(_document.CreateElement("Values"));
				}
			}

			public bool Contains(string section, string key)
			{
				return Find(section, key) != null;
			}

			public string GetValue(string section, string key)
			{
				XmlElement value = Find(section, key);
				return value == null ? null : value.InnerText;
			}

			public void SetValue(string section, string key, string value)
			{
				XmlElement element = Find(section, key);
				if (element == null)
				{
					XmlElement sectionElement = (XmlElement)_document.DocumentElement.SelectSingleNode(string.Format("Section[@Name='{0}']", section));
					if (sectionElement == null)
					{
						sectionElement = _document.CreateElement("Section");
						sectionElement.SetAttribute("Name", section);
						_document.DocumentElement.AppendChild(sectionElement);
					}
					element = _document.CreateElement("Value");
					element.SetAttribute("Key", key);
					sectionElement.AppendChild(element);
				}
				element.InnerText = value;
				Directory.CreateDirectory(Path.GetDirectoryName(_file));
				_document.Save(_file);
			}

			private XmlElement Find(string section, string key)
			{
				return (XmlElement)_document.DocumentElement.SelectSingleNode(string.Format("Section[@Name='{0}']/Value[@Key='{1}']", section, key));
			}
		}
	}

	/// <summary>
	/// Locates the application's folders.
	/// </summary>
	public static class ConfigLocator
	{
		/// <summary>
		/// The folder of the application's resources, such as its help file: the application's own folder.
		/// </summary>
		public static string ResourceFolder
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}
	}
}
