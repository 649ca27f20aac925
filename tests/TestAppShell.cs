using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Sage.Configuration;
using Sage.Messaging;
using Sage.Reflection;
using Sage.UI.Controls;
using Sage.UI.Themes;

namespace Sage.UI.AppShell.Tests
{
	/// <summary>
	/// The test host: an AppShell that records what the tasks hand it.
	/// </summary>
	public class TestAppShell : IAppShell, IImageManager, IGlobalDataStore, IContentWindows
	{
		#region fields
		/// <summary>The icon keys in the order they were added; the index is the image index.</summary>
		public readonly List<string> IconKeys = new List<string> { "Unavailable", "Explorer" };
		/// <summary>The global data store's data.</summary>
		public readonly Hashtable Data = new Hashtable();
		/// <summary>The windows shown, with their tasks.</summary>
		public readonly List<KeyValuePair<ITask, IContentWindow>> Windows = new List<KeyValuePair<ITask, IContentWindow>>();
		/// <summary>The help files launched.</summary>
		public readonly List<string> HelpLaunched = new List<string>();
		private readonly MessageBoard _board = new MessageBoard();
		private readonly Info _info = new Info();
		private ITheme _theme;
		#endregion

		/// <summary>
		/// Creates the host with its own config name and a folder, registered as tsPath://Data.
		/// </summary>
		public TestAppShell()
		{
			// Each host gets a new folder, so files written by one test never reach another.
			Folder = Path.Combine(Path.GetTempPath(), "tsShellTasksTests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			PathRegistrar.RegisterPath("Data", Folder);
			// A unique config name keeps saved settings from leaking between hosts. Instances on
			// the same host still share them.
			_info.ConfigName = Path.Combine("tsShellTasksTests", Guid.NewGuid().ToString("N"));
			_info.BaseSharedConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
			_info.HelpFile = "AppShell.chm";
		}

		/// <summary>The test's own folder.</summary>
		public string Folder { get; private set; }

		/// <summary>Writes a file in the test's folder.</summary>
		public string WriteFile(string name, string text)
		{
			string path = Path.Combine(Folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>The host's theme.</summary>
		public ITheme HostTheme
		{
			set { _theme = value; }
		}

		#region IAppShell
		public string ID { get { return "Test"; } }
		public int WindowHandle { get { return 0; } }
		public IImageManager ImageManager { get { return this; } }
		public MessageBoard LocalMessageBoard { get { return _board; } }
		public IGlobalDataStore GlobalDataStore { get { return this; } }
		public INamedProperty ApplicationInfo { get { return new PropertyResolver(_info); } }
		public IContentWindows ContentWindows { get { return this; } }
		public ITheme Theme { get { return _theme; } }
		public void LaunchHelp(string helpFile) { HelpLaunched.Add(helpFile); }
		#endregion

		#region IImageManager, IGlobalDataStore, IContentWindows
		/// <summary>
		/// Only the large icon is recorded, under a single key and index.
		/// </summary>
		public int AddIconsToImageList(string key, IntPtr smallIcon, IntPtr largeIcon)
		{
			return AddIconToImageList(key, largeIcon);
		}

		public int AddIconToImageList(string key, IntPtr icon)
		{
			IconKeys.Add(key);
			// The new icon's index is its position. A repeated key gets a new index, but
			// IndexOfIcon returns the first one, or -1 if the key is absent.
			return IconKeys.Count - 1;
		}

		public int IndexOfIcon(string key) { return IconKeys.IndexOf(key); }
		public bool Contains(string key) { return Data.Contains(key); }
		public object GetData(string key) { return Data[key]; }
		public void AddWindow(ITask task, IContentWindow window) { Windows.Add(new KeyValuePair<ITask, IContentWindow>(task, window)); }
		#endregion

		/// <summary>
		/// The application information.
		/// </summary>
		public class Info
		{
			public string ConfigName { get; set; }
			public string BaseSharedConfigPath { get; set; }
			public string HelpFile { get; set; }
		}
	}
}
