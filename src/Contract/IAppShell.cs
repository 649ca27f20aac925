using System;

using Sage.Messaging;
using Sage.Reflection;
using Sage.UI.Controls;
using Sage.UI.Themes;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// The AppShell as its tasks, factories and creators see it.
	/// </summary>
	public interface IAppShell
	{
		/// <summary>The AppShell's identifier.</summary>
		string ID { get; }

		/// <summary>The handle of the AppShell's main window.</summary>
		int WindowHandle { get; }

		/// <summary>The image lists that hold the task icons.</summary>
		IImageManager ImageManager { get; }

		/// <summary>The AppShell's local message board.</summary>
		MessageBoard LocalMessageBoard { get; }

		/// <summary>Data that the AppShell shares with its tasks.</summary>
		IGlobalDataStore GlobalDataStore { get; }

		/// <summary>The application's named properties: ConfigName, BaseSharedConfigPath, HelpFile.</summary>
		INamedProperty ApplicationInfo { get; }

		/// <summary>The AppShell's content windows.</summary>
		IContentWindows ContentWindows { get; }

		/// <summary>The AppShell's theme, or null.</summary>
		ITheme Theme { get; }

		/// <summary>
		/// Opens a help file.
		/// </summary>
		/// <param name="helpFile">The help file.</param>
		void LaunchHelp(string helpFile);
	}

	/// <summary>
	/// The image lists that hold the task icons.
	/// </summary>
	public interface IImageManager
	{
		/// <summary>
		/// Adds a small and a large icon under a key.
		/// </summary>
		/// <returns>The index of the icons.</returns>
		int AddIconsToImageList(string key, IntPtr smallIcon, IntPtr largeIcon);

		/// <summary>
		/// Adds an icon under a key.
		/// </summary>
		/// <returns>The index of the icon.</returns>
		int AddIconToImageList(string key, IntPtr icon);

		/// <summary>
		/// Gets the index of the icon kept under a key.
		/// </summary>
		int IndexOfIcon(string key);
	}

	/// <summary>
	/// Data that the AppShell shares with its tasks.
	/// </summary>
	public interface IGlobalDataStore
	{
		/// <summary>Tells whether data is kept under the key.</summary>
		bool Contains(string key);

		/// <summary>Gets the data kept under the key.</summary>
		object GetData(string key);
	}

	/// <summary>
	/// The AppShell's content windows.
	/// </summary>
	public interface IContentWindows
	{
		/// <summary>
		/// Shows a task's content window.
		/// </summary>
		void AddWindow(ITask task, IContentWindow window);
	}
}
