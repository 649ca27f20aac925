/*
 * Checks the factories that turn files into tasks and the creators through which a user adds them.
 * Each test writes files into the test host's folder, initializes a factory or creator with the
 * host and asserts on the task reference it returns. Dialog tests run SelectTask inside
 * Helpers.Answer, whose timer answers the first visible modal form. The assertions in an answer
 * therefore run while the dialog is open, and a failing one closes the dialog and is rethrown once
 * SelectTask returns.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Sage.UI.Themes;
using Xunit;

namespace Sage.UI.AppShell.Tests
{
	/// <summary>
	/// Tasks from files by extension and the creators that let the user add tasks.
	/// </summary>
	public class FactoryTests
	{
		/// <summary>
		/// xUnit makes a new instance of the class for each test, so each test gets a fresh host
		/// and folder.
		/// </summary>
		private readonly TestAppShell _host = new TestAppShell();

		[Fact]
		public void CreatesTasksFromFilesByExtension()
		{
			// The asserts below expect each reference's name to come from its file name. The .url,
			// .lnk and .sh names lose the extension, while the local .html page keeps it.
			string url = _host.WriteFile("Sage.url", "[InternetShortcut]\nURL=http://www.example.com/\n");
			string page = _host.WriteFile("index.html", "<html></html>");
			string notes = _host.WriteFile("notes.sh", "echo");
			string link = Path.Combine(_host.Folder, "Notes.lnk");
			// WriteShellLink stores notes.sh as LinkInfo's local base path, with the folder as
			// working directory and empty arguments.
			Helpers.WriteShellLink(link, notes, _host.Folder, string.Empty);
			FileExtensionTaskFactory factory = new FileExtensionTaskFactory();
			factory.Initialize(_host);

			ITaskReference web = (ITaskReference)factory.CreateTaskReference(url);
			Assert.Equal("http://www.example.com/", ((WebLinkTask)web.ReferencedTask).Document);
			Assert.Equal("Sage", web.Name);
			ITaskReference shortcut = (ITaskReference)factory.CreateTaskReference(link);
			Assert.IsType<ShellLinkTask>(shortcut.ReferencedTask);
			Assert.Equal("Notes", shortcut.Name);
			ITaskReference local = (ITaskReference)factory.CreateTaskReference(page);
			Assert.Equal(page, ((WebLinkTask)local.ReferencedTask).Document);
			Assert.Equal("index.html", local.Name);
			ITaskReference external = (ITaskReference)factory.CreateTaskReference(notes);
			Assert.Equal(notes, ((ExternalTask)external.ReferencedTask).Process);
			Assert.Equal("notes", external.Name);
			// CreateTask is expected to return the bare ExternalTask, while CreateTaskReference
			// wraps it in an ITaskReference.
			Assert.IsType<ExternalTask>(factory.CreateTask(notes));
		}

		[Fact]
		public void UrlFileWithoutUrlLineMakesNoTask()
		{
			// A .url file with no URL= line: CreateTask is expected to return null, but
			// CreateTaskReference to throw ArgumentNullException.
			string url = _host.WriteFile("Empty.url", "[InternetShortcut]\nIconIndex=0\n");
			FileExtensionTaskFactory factory = new FileExtensionTaskFactory();
			factory.Initialize(_host);
			Assert.Null(factory.CreateTask(url));
			Assert.Throws<ArgumentNullException>(() => factory.CreateTaskReference(url));
		}

		[Fact]
		public void UserPicksAFileAndItsFolderIsRemembered()
		{
			string notes = _host.WriteFile("notes.sh", "echo");
			ExternalFileTaskCreator creator = new ExternalFileTaskCreator();
			creator.Initialize(_host);
			creator.DefaultFolder = _host.Folder;
			// After the file is chosen, its folder is expected in a HostedAppSettings newly read
			// from the host, so the creator must have written it back.
			ITaskReference task = (ITaskReference)Helpers.Answer(() => creator.SelectTask(IntPtr.Zero), dialog =>
			{
				Assert.Equal("Select file or Application", dialog.Text);
				Helpers.ChooseFile(dialog, notes);
			});
			Assert.Equal(notes, ((ExternalTask)task.ReferencedTask).Process);
			Assert.Equal(_host.Folder, new HostedAppSettings(_host).LastExternalFileLocation);

			// Closing the dialog without choosing is expected to make SelectTask return null.
			Assert.Null(Helpers.Answer(() => creator.SelectTask(IntPtr.Zero), dialog => dialog.Close()));
		}

		[Fact]
		public void UserTypesAWebLinkInTheThemedDialog()
		{
			// Theme gives a Navy background and the lowercase style name "flat", which the dialog
			// is expected to map to FlatStyle.Flat. Colours are compared through ToArgb, since
			// Color equality also compares names.
			_host.HostTheme = new Theme();
			WebLinkTaskCreator creator = new WebLinkTaskCreator();
			creator.Initialize(_host);
			ITaskReference task = (ITaskReference)Helpers.Answer(() => creator.SelectTask(IntPtr.Zero), dialog =>
			{
				Assert.Equal("Add Web Link", dialog.Text);
				Assert.Equal(Color.Navy.ToArgb(), dialog.BackColor.ToArgb());
				Button ok = (Button)Helpers.Find(dialog, c => c.Text == "&OK");
				// OK starts disabled and is expected to become enabled once the address box has
				// text.
				Assert.False(ok.Enabled);
				Assert.Equal(FlatStyle.Flat, ok.FlatStyle);
				Control address = Helpers.Find(dialog, c => c is TextBox);
				address.Text = "http://www.example.com/";
				Assert.True(ok.Enabled);
				// The help viewer variable points at the recording script, so the script's
				// arguments can be read back. It is cleared before OK is pressed.
				Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", Helpers.WriteScript(_host, "viewer.sh"));
				// OnHelpRequested is protected, so reflection raises HelpRequested on the address
				// box, which is the event HelpProvider.SetHelpPage subscribes to.
				typeof(Control).GetMethod("OnHelpRequested", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(address, new object[] { new HelpEventArgs(Point.Empty) });
				// Expected: the help file in the program's folder, then "::/", then the address
				// box's own page.
				Assert.EndsWith("|" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppShell.chm") + "::/AppShell_AddWebLink_AddressTextBox.htm", Helpers.ScriptOutput(_host));
				Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", null);
				ok.PerformClick();
			});
			Assert.Equal("http://www.example.com/", ((WebLinkTask)task.ReferencedTask).Document);
		}

		[Fact]
		public void UserPicksALocalWebPage()
		{
			string page = _host.WriteFile("index.htm", "<html></html>");
			WebPageUserSelectTaskFactory creator = new WebPageUserSelectTaskFactory();
			creator.Initialize(_host);
			creator.DefaultFolder = _host.Folder;
			// Same file pick as above, with the dialog started in the host folder through
			// DefaultFolder.
			ITaskReference task = (ITaskReference)Helpers.Answer(() => creator.SelectTask(IntPtr.Zero), dialog => Helpers.ChooseFile(dialog, page));
			Assert.Equal(page, ((WebLinkTask)task.ReferencedTask).Document);
		}

		[Fact]
		public void EachCreatorKnowsItsTasks()
		{
			WebLinkTask link = new WebLinkTask();
			link.Initialize(_host, "https://www.example.com/");
			WebLinkTask page = new WebLinkTask();
			page.Initialize(_host, _host.WriteFile("index.html", "<html></html>"));
			ExternalTask file = new ExternalTask();
			file.Initialize(_host, _host.WriteFile("notes.sh", "echo"), null);
			// Creators and tasks are in matching order, so creator i must claim task i and no
			// other.
			IUserSelectTaskFactory[] creators = { new ExternalFileTaskCreator(), new WebLinkTaskCreator(), new WebPageUserSelectTaskFactory() };
			ITask[] tasks = { file, link, page };
			string[] descriptions = { "File or application", "Web link", "Web Page (*.htm) (*.html)" };
			for (int i = 0; i < creators.Length; i++)
			{
				creators[i].Initialize(_host);
				Assert.Equal(descriptions[i], creators[i].TaskTypeDescription);
				// Only the web link creator, at index 1, is not file based.
				Assert.Equal(i != 1, creators[i].FileBasedTask);
				Assert.NotEqual(IntPtr.Zero, creators[i].TaskIcon);
				for (int j = 0; j < tasks.Length; j++)
				{
					Assert.Equal(i == j, creators[i].IsFactoryTypeofTask(tasks[j]));
				}
			}
		}

		/// <summary>
		/// A fixed theme for the themed dialog test.
		/// </summary>
		private class Theme : ITheme
		{
			public Color DialogBackColor { get { return Color.Navy; } }
			public Color DialogForeColor { get { return Color.White; } }
			public string DialogButtonStyle { get { return "flat"; } }
		}
	}
}
