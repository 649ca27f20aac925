using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Sage.UI.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.UI.AppShell.Tests
{
	/// <summary>
	/// Task definitions, files and dialogs for the tests.
	/// </summary>
	internal static class Helpers
	{
		/// <summary>
		/// A task definition as the AppShell keeps it: the task type and its TaskInfo.
		/// </summary>
		public static string TaskXml(string type, string taskInfoAttributes, string inner = "")
		{
			// Each call makes a new Guid, so no two definitions share an ID.
			return string.Format("<Task ActivationType=\"ActiveX\" Assembly=\"tsShellTasks\" Type=\"Sage.UI.AppShell.{0}\"><TaskInfo ID=\"{1}\" {2}>{3}</TaskInfo></Task>",
				type, Guid.NewGuid(), taskInfoAttributes, inner);
		}

		/// <summary>
		/// A task created from its definition through the host's factory.
		/// </summary>
		public static ITaskReference Create(TestAppShell host, string xml)
		{
			TaskReferenceFactory factory = new TaskReferenceFactory();
			factory.Initialize(host);
			return (ITaskReference)factory.CreateTask(xml);
		}

		/// <summary>
		/// Writes an executable script that records its working directory and arguments in out.txt.
		/// </summary>
		public static string WriteScript(TestAppShell host, string name)
		{
			// The script writes "$PWD|$*". Run in /tmp/x with "one two", it writes "/tmp/x|one
			// two".
			string script = host.WriteFile(name, "#!/bin/sh\necho \"$PWD|$*\" > '" + Path.Combine(host.Folder, "out.txt") + "'\n");
			// Made executable so it can be started directly. The wait makes sure the mode is set
			// before the script is used.
			Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
			return script;
		}

		/// <summary>
		/// What the script wrote, or null when it did not run within five seconds.
		/// </summary>
		public static string ScriptOutput(TestAppShell host)
		{
			string output = Path.Combine(host.Folder, "out.txt");
			// Checks 50 times at 100 ms, so it waits up to five seconds for the file.
			for (int i = 0; i < 50 && !File.Exists(output); i++)
			{
				Thread.Sleep(100);
			}
			// The shell's redirection creates the file before echo writes into it, so reading at
			// once could find it empty.
			Thread.Sleep(100);
			return File.Exists(output) ? File.ReadAllText(output).Trim() : null;
		}

		/// <summary>
		/// Writes a Windows shortcut: LinkInfo's local base path, the working directory and the arguments.
		/// </summary>
		public static void WriteShellLink(string file, string target, string workingDirectory, string arguments)
		{
			using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
			{
				writer.Write(0x4C);
				writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
				// The flags mark LinkInfo (0x02), working directory (0x10), arguments (0x20) and
				// Unicode strings (0x80). There is no ID list, so LinkInfo starts right after the
				// header.
				writer.Write(0x02 | 0x10 | 0x20 | 0x80);
				// Pads the header to 0x4C bytes, since 24 bytes (size, CLSID, flags) are written
				// so far.
				writer.Write(new byte[0x4C - 24]);
				byte[] path = Encoding.UTF8.GetBytes(target + "\0");
				// LinkInfo: size, header size 0x1C, flags 1 (local base path), volume ID offset 0,
				// base path offset 0x1C, network offset 0, and a suffix offset at the path's
				// terminating zero. That last offset makes the suffix empty. A header below 0x24
				// means only these non-Unicode offsets are read.
				foreach (int value in new int[] { 0x1C + path.Length, 0x1C, 1, 0, 0x1C, 0, 0x1C + path.Length - 1 })
				{
					writer.Write(value);
				}
				writer.Write(path);
				foreach (string text in new string[] { workingDirectory, arguments })
				{
					// The count is in characters, not bytes, as the Unicode flag requires. A null
					// string would throw here.
					writer.Write((ushort)text.Length);
					writer.Write(Encoding.Unicode.GetBytes(text));
				}
			}
		}

		/// <summary>
		/// Runs show, answering the first modal form that it opens; a failed answer closes the form and is thrown after.
		/// </summary>
		public static T Answer<T>(Func<T> show, Action<Form> answer)
		{
			Exception failure = null;
			T result;
			// A WinForms timer ticks through the UI message loop, which keeps running while show
			// blocks in the modal dialog.
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
			{
				timer.Interval = 100;
				timer.Tick += delegate
				{
					foreach (Form form in Application.OpenForms)
					{
						if (form.Modal && form.Visible)
						{
							// Stopped before answering, so a later tick does not answer the same
							// form again.
							timer.Stop();
							try
							{
								answer(form);
							}
							catch (Exception ex)
							{
								failure = ex;
								// Closing ends the modal loop, so show returns and the failure can
								// be thrown after it.
								form.Close();
							}
							return;
						}
					}
				};
				timer.Start();
				result = show();
			}
			if (failure != null)
			{
				throw new Exception("The dialog was not answered", failure);
			}
			return result;
		}

		/// <summary>
		/// The first control under parent that matches.
		/// </summary>
		public static Control Find(Control parent, Func<Control, bool> match)
		{
			foreach (Control child in parent.Controls)
			{
				// Depth first in Controls order. A matching parent is returned before its children
				// are searched.
				Control found = match(child) ? child : Find(child, match);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Picks a file in a file dialog: types its name and presses Open.
		/// </summary>
		public static void ChooseFile(Form dialog, string file)
		{
			// The first editable combo box is taken as the file name box. Open then accepts the
			// typed path.
			Find(dialog, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = file;
			((Button)Find(dialog, c => c is Button && c.Text == "Open")).PerformClick();
		}
	}

	/// <summary>
	/// A policy that task XML names: disables or hides the task with the reason of its PolicyInfo.
	/// </summary>
	public class TestPolicy : ITaskPolicy
	{
		private string _action;
		private string _reason;

		public string Action
		{
			set { _action = value; }
		}

		public void Initialize(IAppShell appshell)
		{
			_reason = "Initialized";
		}

		public void InitializeFromXml(IAppShell appshell, string xmlDefinition)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xmlDefinition);
			_reason = document.DocumentElement.GetAttribute("Reason");
		}

		public void Apply(ITask task)
		{
			// Any action other than "Hide", including none, disables the task.
			if (_action == "Hide")
			{
				((ITaskStateManager)task).SetVisible(this, false, _reason);
			}
			else
			{
				((ITaskStateManager)task).SetEnabled(this, false, _reason);
			}
		}

		public string Xml
		{
			get
			{
				// TestExecutePolicy writes an ExecutePolicy element and every other policy a
				// TaskPolicy. A null action or reason gives an empty attribute.
				return string.Format("<{0} ActivationType=\"ActiveX\" Assembly=\"tsShellTasks.Tests\" Type=\"{1}\" Action=\"{2}\"><PolicyInfo Reason=\"{3}\" /></{0}>",
					this is TestExecutePolicy ? "ExecutePolicy" : "TaskPolicy", GetType().FullName, _action, _reason);
			}
		}
	}

	/// <summary>
	/// The same policy written as a task's ExecutePolicy.
	/// </summary>
	public class TestExecutePolicy : TestPolicy
	{
	}

	/// <summary>
	/// A content window that a task XML names, with an icon of its own.
	/// </summary>
	public class TestContentWindow : IContentWindow
	{
		public IAppShell AppShell;

		public void Initialize(IAppShell appshell)
		{
			AppShell = appshell;
		}

		public void InitializeWithArguments(IAppShell appshell, string arguments)
		{
			AppShell = appshell;
		}

		public string GetName()
		{
			return "Test window";
		}

		public int GetIcon()
		{
			return 7;
		}
	}
}
