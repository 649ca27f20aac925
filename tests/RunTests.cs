/*
 * Runs tasks created from task XML or initialized directly, and checks what they start. Scripts
 * from Helpers.WriteScript write "$PWD|$*" to out.txt, so ScriptOutput returns a run's working
 * directory and arguments, or null when nothing ran within about five seconds. Help files and
 * content windows are checked through what the test host records in HelpLaunched and Windows.
 * Environment variables are process wide, so Dispose clears MAILCAPS after each test.
 */
using System;
using System.IO;

using Sage.UI.Controls;
using Xunit;

namespace Sage.UI.AppShell.Tests
{
	/// <summary>
	/// Running external files, shortcuts, help files and content windows.
	/// </summary>
	public class RunTests : IDisposable
	{
		/// <summary>
		/// A fresh host per test, since xUnit creates a new instance of the class for each test.
		/// </summary>
		private readonly TestAppShell _host = new TestAppShell();

		/// <summary>
		/// xUnit calls Dispose after each test, so the mailcap chosen by
		/// DocumentNeedsAnAssociatedProgram never leaks into another test.
		/// </summary>
		public void Dispose()
		{
			Environment.SetEnvironmentVariable("MAILCAPS", null);
		}

		[Fact]
		public void RunsExternalFileWithArgumentsInTheDataFolder()
		{
			Helpers.WriteScript(_host, "run.sh");
			string dataFolder = Directory.CreateDirectory(Path.Combine(_host.Folder, "Company")).FullName;
			_host.Data["TestDataFolder"] = dataFolder;
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("ExternalTask",
				"ShortName=\"Run\" LongName=\"Run it\" Process=\"tsPath://Data/run.sh\" Arguments=\"one two\" WorkingDirectory=\"tsPath://Accounting.DataFolder\""));
			Assert.True(task.Enabled);
			Assert.Equal(_host.IndexOfIcon("run.sh"), task.IconIndex);
			// The type description is "File: ", then the resolved process path, then a trailing
			// space.
			Assert.Equal("File: " + Path.Combine(_host.Folder, "run.sh") + " ", task.TypeDescription);

			task.Execute();
			Assert.Equal(dataFolder + "|one two", Helpers.ScriptOutput(_host));
		}

		[Fact]
		public void InitializedFromAProcessNamesItselfAfterTheFile()
		{
			Helpers.WriteScript(_host, "run.sh");
			ExternalTask task = new ExternalTask();
			// Without a task XML, the names come from the process file: "run" for the short name,
			// "run.sh" for the long name.
			task.Initialize(_host, "tsPath://Data/run.sh", "three");
			task.WorkingDirectory = "tsPath://Data";
			Assert.Equal("run", task.ShortName);
			Assert.Equal("run.sh", task.LongName);

			task.Execute();
			Assert.Equal(_host.Folder + "|three", Helpers.ScriptOutput(_host));
		}

		[Fact]
		public void DisabledWhenTheFileIsMissingOrGoneAtRunTime()
		{
			// A missing file disables the task as soon as it is initialized. The reason carries
			// the resolved path and the icon switches to "Unavailable".
			ExternalTask missing = new ExternalTask();
			missing.Initialize(_host, "tsPath://Data/missing.txt", null);
			Assert.False(missing.Enabled);
			Assert.Equal("File not found: " + Path.Combine(_host.Folder, "missing.txt"), missing.DisabledReasons[0]);
			Assert.Equal(_host.IndexOfIcon("Unavailable"), missing.IconIndex);

			string script = Helpers.WriteScript(_host, "run.sh");
			ExternalTask gone = new ExternalTask();
			gone.Initialize(_host, script, null);
			Assert.True(gone.Enabled);
			// The file is deleted after initialization. Execute is expected to notice this,
			// disable the task and start nothing, so ScriptOutput gives null.
			File.Delete(script);
			gone.Execute();
			Assert.False(gone.Enabled);
			Assert.Null(Helpers.ScriptOutput(_host));
		}

		[Fact]
		public void DocumentNeedsAnAssociatedProgram()
		{
			_host.WriteFile("notes.txt", "notes");
			Environment.SetEnvironmentVariable("MAILCAPS", _host.WriteFile("mailcap", "text/*; cat %s; copiousoutput\n"));
			ExternalTask associated = new ExternalTask();
			associated.Initialize(_host, "tsPath://Data/notes.txt", null);
			Assert.True(associated.Enabled);

			// With a mailcap whose only text entry names no-such-viewer, the same file is expected
			// to be disabled. The reason names the file without its folder.
			Environment.SetEnvironmentVariable("MAILCAPS", _host.WriteFile("mailcap", "image/png; no-such-viewer %s\ntext/plain; no-such-viewer %s\n"));
			ExternalTask unassociated = new ExternalTask();
			unassociated.Initialize(_host, "tsPath://Data/notes.txt", null);
			Assert.False(unassociated.Enabled);
			Assert.Equal("File: notes.txt does not have an application association.", unassociated.DisabledReasons[0]);
		}

		[Fact]
		public void ExternalTask_RejectsEmptyOrTooLongProcessAndArguments()
		{
			ExternalTask task = new ExternalTask();
			// An empty process is rejected with ArgumentNullException, and 2001 characters of
			// process or arguments with ArgumentOutOfRangeException.
			Assert.Throws<ArgumentNullException>(() => task.Process = string.Empty);
			Assert.Throws<ArgumentOutOfRangeException>(() => task.Process = new string('p', 2001));
			Assert.Throws<ArgumentOutOfRangeException>(() => task.Arguments = new string('a', 2001));
			// Task XML without a Process attribute fails with ArgumentException.
			Assert.Throws<ArgumentException>(() => Helpers.Create(_host, Helpers.TaskXml("ExternalTask", "ShortName=\"A\" LongName=\"A\"")));
		}

		[Fact]
		public void RunsTheTargetOfAShortcut()
		{
			string script = Helpers.WriteScript(_host, "run.sh");
			string work = Directory.CreateDirectory(Path.Combine(_host.Folder, "work")).FullName;
			// The shortcut's own working directory and arguments, not the task's, are expected in
			// the script's output.
			Helpers.WriteShellLink(Path.Combine(_host.Folder, "Run.lnk"), script, work, "from link");
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("ShellLinkTask", "ShortName=\"Run\" LongName=\"Run\" ShellLink=\"tsPath://Data/Run.lnk\""));
			// The task XML keeps the unresolved tsPath form of the shortcut.
			Assert.Contains("ShellLink=\"tsPath://Data/Run.lnk\"", task.Xml);

			task.Execute();
			Assert.Equal(work + "|from link", Helpers.ScriptOutput(_host));
		}

		[Fact]
		public void OpensTheHelpFileThroughTheHost()
		{
			string help = _host.WriteFile("payroll.chm", "help");
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("HelpFileTask", "ShortName=\"Help\" LongName=\"Help\" HelpFile=\"tsPath://Data/payroll.chm\""));
			Assert.Contains("HelpFile=\"tsPath://Data/payroll.chm\"", task.Xml);
			// The host is expected to receive the resolved path, not the tsPath form.
			task.Execute();
			Assert.Equal(new[] { help }, _host.HelpLaunched);

			ITaskReference missing = Helpers.Create(_host, Helpers.TaskXml("HelpFileTask", "ShortName=\"Help\" LongName=\"Help\" HelpFile=\"tsPath://Data/none.chm\""));
			Assert.False(missing.Enabled);
			// A missing help file disables the task, and Execute then launches nothing, so the
			// count stays at one.
			missing.Execute();
			Assert.Single(_host.HelpLaunched);
			Assert.Throws<ArgumentException>(() => Helpers.Create(_host, Helpers.TaskXml("HelpFileTask", "ShortName=\"Help\" LongName=\"Help\"")));
		}

		[Fact]
		public void ShowsTheContentWindowThatTheXmlNames()
		{
			// SeparateAssembly activation loads the named type from the test assembly. The task's
			// icon is expected at the host index of the window's name.
			string window = "ActivationType=\"SeparateAssembly\" Assembly=\"tsShellTasks.Tests\" Type=\"Sage.UI.AppShell.Tests.TestContentWindow\"";
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("SDIWindowTask", "ShortName=\"Window\" LongName=\"Window\" " + window));
			Assert.Equal(_host.IndexOfIcon("Test window"), task.IconIndex);
			Assert.Contains(window, task.Xml);

			task.Execute();
			// The window is shown keyed by the task reference and initialized with the host.
			Assert.Same(task, _host.Windows[0].Key);
			Assert.Same(_host, ((TestContentWindow)_host.Windows[0].Value).AppShell);

			string notAWindow = "ActivationType=\"SeparateAssembly\" Assembly=\"tsShellTasks.Tests\" Type=\"Sage.UI.AppShell.Tests.TestPolicy\"";
			// A named type that is not a content window fails with InvalidOperationException when
			// the task is created.
			Assert.Throws<InvalidOperationException>(() => Helpers.Create(_host, Helpers.TaskXml("SDIWindowTask", "ShortName=\"W\" LongName=\"W\" " + notAWindow)));
		}

		[Fact]
		public void ShowsAWebAddressInABrowserWindowFromUrlAndFromItsXml()
		{
			WebLinkTask link = new WebLinkTask();
			// Names come from the last segment of the address, and the icon is the host's
			// "Explorer".
			link.Initialize(_host, "http://www.example.com/payroll.html");
			Assert.Equal("payroll", link.ShortName);
			Assert.Equal("payroll.html", link.LongName);
			Assert.Equal(_host.IndexOfIcon("Explorer"), link.IconIndex);
			link.Execute();

			// The factory's active tasks are cleared before the same XML is fed back, and the
			// rebuilt reference must wrap a WebLinkTask.
			TaskReferenceFactory.ClearActiveTasks();
			ITaskReference again = Helpers.Create(_host, link.Xml);
			Assert.IsType<WebLinkTask>(again.ReferencedTask);
			again.Execute();

			// Both runs show a browser content window named after the address. The second is keyed
			// by the rebuilt reference.
			Assert.Equal(2, _host.Windows.Count);
			foreach (var shown in _host.Windows)
			{
				Assert.IsType<WebBrowserContentWindow>(shown.Value);
				Assert.Equal("http://www.example.com/payroll.html", shown.Value.GetName());
			}
			Assert.Same(again, _host.Windows[1].Key);
		}
	}
}
