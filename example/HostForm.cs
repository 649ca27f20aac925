// The example host: a stand-in for the AppShell, the maker's desktop host, doing its part and no more.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Sage.Configuration;
using Sage.Messaging;
using Sage.Reflection;
using Sage.UI.Controls;
using Sage.UI.Themes;

namespace Sage.UI.AppShell.Example
{
	/// <summary>
	/// The main form: shows the task bar file's tasks, runs them, adds and saves them.
	/// </summary>
	public class HostForm : Form, IAppShell, IImageManager, IGlobalDataStore, IContentWindows
	{
		#region private fields
		private readonly ListView _tasks = new ListView();
		private readonly StatusBar _status = new StatusBar();
		private readonly ImageList _small = new ImageList();
		private readonly ImageList _large = new ImageList();
		private readonly Hashtable _data = new Hashtable();
		private readonly MessageBoard _board = new MessageBoard();
		private readonly XmlDocument _taskBar = new XmlDocument();
		private readonly string _taskBarFile;
		#endregion

		/// <summary>
		/// Registers the example's paths, then loads the task bar file.
		/// </summary>
		public HostForm(string taskBarFile)
		{
			string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
			PathRegistrar.RegisterPath("Example", Path.Combine(baseFolder, "Files"));
			// ID is "Example", so this key is "ExampleDataFolder".
			_data[ID + "DataFolder"] = Path.GetTempPath();
			_taskBarFile = taskBarFile;
			BaseSharedConfigPath = Path.Combine(baseFolder, "config");

			Text = "tsShellTasks example";
			Size = new Size(640, 420);
			_small.ColorDepth = _large.ColorDepth = ColorDepth.Depth32Bit;
			_large.ImageSize = new Size(32, 32);
			// The "Unavailable" entry goes in first, at index 0 of both lists, because each task
			// looks its disabled icon up by this key while it initializes, which happens later in
			// LoadTaskBar.
			_small.Images.Add("Unavailable", new Bitmap(16, 16));
			_large.Images.Add("Unavailable", new Bitmap(32, 32));
			_small.Images.Add("Explorer", new Bitmap(16, 16));
			_large.Images.Add("Explorer", new Bitmap(32, 32));
			_tasks.Dock = DockStyle.Fill;
			_tasks.SmallImageList = _small;
			_tasks.LargeImageList = _large;
			_tasks.SelectedIndexChanged += delegate { ShowSelected(); };
			_tasks.DoubleClick += delegate { if (_tasks.SelectedItems.Count > 0) ((ITask)_tasks.SelectedItems[0].Tag).Execute(); };
			Controls.Add(_tasks);
			Controls.Add(_status);
			Menu = new MainMenu(new MenuItem[] { new MenuItem("&File", new MenuItem[] { new MenuItem("&Save", delegate { Save(); }) }), AddMenu() });

			// The task bar is loaded last, once the image lists and the creators' icons exist. A
			// missing or malformed file throws here, so the form is never built.
			LoadTaskBar();
		}

		#region application information
		/// <summary>The configuration name under which user settings are kept.</summary>
		public string ConfigName { get { return "tsShellTasksExample"; } }
		/// <summary>The folder that holds Application Shell\Task Factories\TaskFactory.xml.</summary>
		public string BaseSharedConfigPath { get; private set; }
		/// <summary>The application's help file.</summary>
		public string HelpFile { get { return "Files/Help.htm"; } }
		#endregion

		#region IAppShell
		/// <summary>The AppShell's identifier.</summary>
		public string ID { get { return "Example"; } }
		/// <summary>The main window's handle.</summary>
		public int WindowHandle { get { return Handle.ToInt32(); } }
		/// <summary>The form keeps the image lists.</summary>
		public IImageManager ImageManager { get { return this; } }
		/// <summary>A message board with no responders.</summary>
		public MessageBoard LocalMessageBoard { get { return _board; } }
		/// <summary>The form keeps the global data.</summary>
		public IGlobalDataStore GlobalDataStore { get { return this; } }
		/// <summary>The form's application information properties.</summary>
		public INamedProperty ApplicationInfo { get { return new PropertyResolver(this); } }
		/// <summary>The form shows the content windows.</summary>
		public IContentWindows ContentWindows { get { return this; } }
		/// <summary>No theme.</summary>
		public ITheme Theme { get { return null; } }

		/// <summary>
		/// Opens a help file.
		/// </summary>
		public void LaunchHelp(string helpFile)
		{
			System.Windows.Forms.Help.ShowHelp(this, helpFile);
		}
		#endregion

		#region IImageManager, IGlobalDataStore, IContentWindows
		/// <summary>
		/// Copies the small and the large icon into the image lists.
		/// </summary>
		public int AddIconsToImageList(string key, IntPtr smallIcon, IntPtr largeIcon)
		{
			_small.Images.Add(key, Icon.FromHandle(smallIcon).ToBitmap());
			_large.Images.Add(key, Icon.FromHandle(largeIcon).ToBitmap());
			// The small list's last index is returned for both images, which holds only while both
			// lists get their entries in the same order. A repeated key is appended again, and
			// IndexOfIcon still finds the first entry.
			return _small.Images.Count - 1;
		}

		/// <summary>
		/// Copies the icon into both image lists.
		/// </summary>
		public int AddIconToImageList(string key, IntPtr icon)
		{
			return AddIconsToImageList(key, icon, icon);
		}

		/// <summary>The index of the icon under the key.</summary>
		public int IndexOfIcon(string key) { return _small.Images.IndexOfKey(key); }
		/// <summary>Whether data is kept under the key.</summary>
		public bool Contains(string key) { return _data.Contains(key); }
		/// <summary>The data under the key.</summary>
		public object GetData(string key) { return _data[key]; }

		/// <summary>
		/// Shows a content window in a window of its own, titled with the task's name.
		/// </summary>
		public void AddWindow(ITask task, IContentWindow window)
		{
			Form form = new Form();
			form.Text = task.ShortName;
			form.Size = new Size(640, 480);
			((Control)window).Dock = DockStyle.Fill;
			form.Controls.Add((Control)window);
			// Passing this makes the host the owner, so the window stays above it and closes with
			// it.
			form.Show(this);
		}
		#endregion

		#region task bar
		/// <summary>
		/// Reads the categories, shows the visible ones as groups with their tasks.
		/// </summary>
		private void LoadTaskBar()
		{
			_taskBar.Load(_taskBarFile);
			TaskReferenceFactory factory = new TaskReferenceFactory();
			factory.Initialize(this);
			foreach (XmlElement element in _taskBar.SelectNodes("/TaskBar/Category"))
			{
				TaskCategory category = new TaskCategory(element);
				// Hidden categories get no group. Save only rewrites categories that have a group,
				// so hidden ones stay in the document as they were read.
				if (category.Visible)
				{
					ListViewGroup group = new ListViewGroup(category.Name);
					// The Tag is a pair: index 0, the category, is read by the Add menu for its
					// default folder, and index 1, the element, is read by Save.
					group.Tag = new object[] { category, element };
					_tasks.Groups.Add(group);
					foreach (XmlElement task in element.SelectNodes("Task"))
					{
						AddTask(factory.CreateTask(task.OuterXml), group);
					}
				}
			}
		}

		/// <summary>
		/// Shows a task in a group.
		/// </summary>
		private void AddTask(ITask task, ListViewGroup group)
		{
			// Task references show their own Name; all other tasks show their LongName.
			ListViewItem item = new ListViewItem(task is ITaskReference ? ((ITaskReference)task).Name : task.LongName, task.IconIndex, group);
			item.Tag = task;
			// A change in the enabled state re-reads IconIndex, which switches between the task's
			// own icon and the disabled icon.
			task.EnabledChanged += delegate { item.ImageIndex = task.IconIndex; };
			_tasks.Items.Add(item);
		}

		/// <summary>
		/// Shows the selected task's type description and disabled reasons.
		/// </summary>
		private void ShowSelected()
		{
			if (_tasks.SelectedItems.Count > 0)
			{
				ITask task = (ITask)_tasks.SelectedItems[0].Tag;
				string[] reasons = new string[task.DisabledReasons.Count];
				task.DisabledReasons.CopyTo(reasons, 0);
				_status.Text = task.TypeDescription + (reasons.Length > 0 ? " - " + string.Join("; ", reasons) : string.Empty);
			}
		}

		/// <summary>
		/// The group of the selected task, else the first.
		/// </summary>
		private ListViewGroup SelectedGroup()
		{
			// With nothing selected the first group is used, which throws when the file has no
			// visible category.
			return _tasks.SelectedItems.Count > 0 ? _tasks.SelectedItems[0].Group : _tasks.Groups[0];
		}

		/// <summary>
		/// The Add menu: one item for each creator.
		/// </summary>
		private MenuItem AddMenu()
		{
			MenuItem menu = new MenuItem("&Add");
			IUserSelectTaskFactory[] creators = { new ExternalFileTaskCreator(), new WebLinkTaskCreator(), new WebPageUserSelectTaskFactory() };
			foreach (IUserSelectTaskFactory creator in creators)
			{
				// The loop variable is copied so each menu handler keeps its own creator, since
				// older C# compilers share one foreach variable across all iterations.
				IUserSelectTaskFactory current = creator;
				creator.Initialize(this);
				AddIconToImageList(creator.TaskTypeDescription, creator.TaskIcon);
				menu.MenuItems.Add(creator.TaskTypeDescription + "...", delegate
				{
					ListViewGroup group = SelectedGroup();
					current.DefaultFolder = PathRegistrar.ResolveUrl(((TaskCategory)((object[])group.Tag)[0]).Path);
					// A null result, as when no task is chosen, adds nothing.
					ITask task = current.SelectTask(Handle);
					if (task != null)
					{
						AddTask(task, group);
					}
				});
			}
			return menu;
		}

		/// <summary>
		/// Writes the task bar file back with each task's Xml.
		/// </summary>
		private void Save()
		{
			foreach (ListViewGroup group in _tasks.Groups)
			{
				XmlElement element = (XmlElement)((object[])group.Tag)[1];
				// The old Task children are removed first, then one element per item is appended,
				// so the file follows the group's item order.
				foreach (XmlNode task in element.SelectNodes("Task"))
				{
					element.RemoveChild(task);
				}
				foreach (ListViewItem item in group.Items)
				{
					XmlDocument task = new XmlDocument();
					task.LoadXml(((ITask)item.Tag).Xml);
					// The node is imported because a node made by another document cannot be
					// appended to this one.
					element.AppendChild(_taskBar.ImportNode(task.DocumentElement, true));
				}
			}
			_taskBar.Save(_taskBarFile);
			_status.Text = "Saved " + _taskBarFile;
		}
		#endregion
	}
}
