/*
 * Feeds task XML into a TestAppShell host through Helpers and TaskReferenceFactory, then asserts
 * on the references, on the tasks behind them and on the XML they write back. xUnit builds a new
 * class instance for each test, so each test gets a fresh host. The factory's set of active tasks
 * is static and outlives those instances, so tests that need a new task instance call
 * ClearActiveTasks first. Sorted, WriteIcon and XmlDocumentOf are helpers for comparing reason
 * lists, placing an icon file and counting XPath matches.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Sage.Messaging;
using Xunit;

namespace Sage.UI.AppShell.Tests
{
	/// <summary>
	/// Tasks from XML, back to XML, state, policies, names and properties.
	/// </summary>
	public class TaskTests
	{
		private readonly TestAppShell _host = new TestAppShell();

		[Fact]
		public void CreatesTaskFromXmlAndReusesTheActiveOne()
		{
			string xml = Helpers.TaskXml("DisabledTask", "ShortName=\"Payroll\" LongName=\"Run payroll\"");
			ITaskReference first = Helpers.Create(_host, xml);
			Assert.IsType<DisabledTask>(first.ReferencedTask);
			Assert.Equal("Payroll", first.ShortName);
			Assert.Equal("Run payroll", first.Name);

			// The XML is otherwise unchanged, so the factory hands back the already active task
			// and ignores the new short name.
			string renamed = xml.Replace("Payroll\"", "Wages\"");
			ITaskReference again = Helpers.Create(_host, renamed);
			Assert.Same(first.ReferencedTask, again.ReferencedTask);
			Assert.Equal("Payroll", again.ShortName);

			TaskReferenceFactory factory = new TaskReferenceFactory();
			factory.Initialize(_host);
			// CreateTask with true applies the new XML to the existing active task. The instance
			// stays the same, yet first.ShortName becomes Wages.
			ITaskReference reinitialized = (ITaskReference)factory.CreateTask(true, renamed);
			Assert.Same(first.ReferencedTask, reinitialized.ReferencedTask);
			Assert.Equal("Wages", first.ShortName);

			// Once the static set of active tasks is cleared, the same XML yields a new task
			// instance.
			TaskReferenceFactory.ClearActiveTasks();
			Assert.NotSame(first.ReferencedTask, ((ITaskReference)factory.CreateTaskReference(xml)).ReferencedTask);
		}

		[Fact]
		public void RejectsDefinitionsWithoutIdOrNameOrFactoryWithoutAppShell()
		{
			// A factory never given an AppShell through Initialize throws
			// InvalidOperationException even for valid XML.
			Assert.Throws<InvalidOperationException>(() => new TaskReferenceFactory().CreateTask(Helpers.TaskXml("DisabledTask", "ShortName=\"A\" LongName=\"A\"")));
			// A Task element with no ID attribute is rejected with ArgumentException, as are
			// definitions missing ShortName or LongName.
			string noId = "<Task Assembly=\"tsShellTasks\" Type=\"Sage.UI.AppShell.DisabledTask\"><TaskInfo ShortName=\"A\" LongName=\"A\" /></Task>";
			Assert.Throws<ArgumentException>(() => Helpers.Create(_host, noId));
			Assert.Throws<ArgumentException>(() => Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "LongName=\"A\"")));
			Assert.Throws<ArgumentException>(() => Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "ShortName=\"A\"")));

			// A single Name attribute is accepted in place of both and fills ShortName and
			// LongName.
			ITaskReference legacy = Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "Name=\"Old\""));
			Assert.Equal("Old", legacy.ShortName);
			Assert.Equal("Old", legacy.LongName);
		}

		[Fact]
		public void WritesXmlThatCreatesTheTaskAgain()
		{
			Helpers.WriteScript(_host, "run.sh");
			WriteIcon(Path.Combine(_host.Folder, "run.ico"));
			string xml = Helpers.TaskXml("ExternalTask", "ShortName=\"Run\" LongName=\"Run it\" Icon=\"tsPath://Data/run.ico\" Process=\"tsPath://Data/run.sh\" Arguments=\"a b\"",
				"<ExtendedTaskData><Column Width=\"40\" /></ExtendedTaskData>"
				+ "<TaskPolicies><TaskPolicy ActivationType=\"ActiveX\" Assembly=\"tsShellTasks.Tests\" Type=\"Sage.UI.AppShell.Tests.TestPolicy\" Action=\"Hide\"><PolicyInfo Reason=\"Hidden\" /></TaskPolicy></TaskPolicies>");
			ITaskReference task = Helpers.Create(_host, xml);
			// Setting Name on the reference is written back as ReferenceName, apart from the
			// task's own names.
			task.Name = "My script";

			XmlDocument written = new XmlDocument();
			written.LoadXml(task.Xml);
			XmlElement info = (XmlElement)written.SelectSingleNode("/Task/TaskInfo");
			Assert.Equal("Sage.UI.AppShell.ExternalTask", written.DocumentElement.GetAttribute("Type"));
			// Icon is written as the resolved file path, while Process keeps its tsPath form.
			Assert.Equal(Path.Combine(_host.Folder, "run.ico"), info.GetAttribute("Icon"));
			Assert.Equal("tsPath://Data/run.sh", info.GetAttribute("Process"));
			Assert.Equal("40", ((XmlElement)info.SelectSingleNode("ExtendedTaskData/Column")).GetAttribute("Width"));
			Assert.Equal("Hidden", ((XmlElement)info.SelectSingleNode("TaskPolicies/TaskPolicy/PolicyInfo")).GetAttribute("Reason"));
			Assert.Equal(task.ID, info.GetAttribute("ReferenceID"));
			Assert.Equal("My script", info.GetAttribute("ReferenceName"));

			// Clearing active tasks forces a new instance, so equal XML below proves a full round
			// trip. The Hide policy makes the recreated task invisible, and loading the icon adds
			// run.ico to the host's icon keys.
			TaskReferenceFactory.ClearActiveTasks();
			ITaskReference again = Helpers.Create(_host, task.Xml);
			Assert.NotSame(task.ReferencedTask, again.ReferencedTask);
			Assert.Equal(task.Xml, again.Xml);
			Assert.Equal("My script", again.Name);
			Assert.False(again.Visible);
			Assert.Contains("run.ico", _host.IconKeys);
		}

		[Fact]
		public void CloneIsACopyWithANewId()
		{
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "ShortName=\"Payroll\" LongName=\"Run payroll\""));
			Assert.True(task.Enabled);
			// Clone, reached through the reference, returns a separate BaseTask whose XML differs
			// from the original only by the ID.
			BaseTask copy = (BaseTask)((TaskReference)task).Clone();
			Assert.NotSame(task.ReferencedTask, copy);
			Assert.NotEqual(task.ReferencedTask.ID, copy.ID);
			Assert.Equal("Payroll", copy.ShortName);
			Assert.Equal(task.ReferencedTask.Xml.Replace(task.ReferencedTask.ID, copy.ID), copy.Xml);

			// Disabling, renaming or adding a policy on the copy must not reach the original task
			// or raise its EnabledChanged event.
			int enabledChanges = 0;
			task.EnabledChanged += delegate { enabledChanges++; };
			copy.SetEnabled(this, false, "Copy only");
			copy.SetPropertyValue("LongName", "Copy");
			copy.AppendPolicy(new TestPolicy());
			Assert.True(task.Enabled);
			Assert.Equal(0, enabledChanges);
			Assert.Equal("Run payroll", task.LongName);
			Assert.DoesNotContain("TaskPolicies", task.Xml);
		}

		[Fact]
		public void SeveralChangersDisableAndHideWithReasons()
		{
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "ShortName=\"A\" LongName=\"A\""));
			BaseTask inner = (BaseTask)task.ReferencedTask;
			int enabledChanges = 0;
			int visibleChanges = 0;
			task.EnabledChanged += delegate { enabledChanges++; };
			task.VisibleChanged += delegate { visibleChanges++; };
			object first = new object();
			object second = new object();
			int icon = task.IconIndex;

			// Each changer object keeps its own reason, and repeating first's call adds no
			// duplicate. Two reasons remain, and the icon switches to the host's Unavailable
			// image.
			inner.SetEnabled(first, false, "Closed period");
			inner.SetEnabled(second, false, "No rights");
			inner.SetEnabled(first, false, "Closed period");
			Assert.False(task.Enabled);
			Assert.Equal(new[] { "Closed period", "No rights" }, Sorted(task.DisabledReasons));
			Assert.Equal(_host.IndexOfIcon("Unavailable"), task.IconIndex);

			// The task is enabled again only once every changer that disabled it has re-enabled
			// it, and an unknown changer enabling does nothing. EnabledChanged fires twice in all:
			// once on the first disable and once on the final enable.
			inner.SetEnabled(first, true, null);
			Assert.False(task.Enabled);
			Assert.Equal(new[] { "No rights" }, Sorted(task.DisabledReasons));
			inner.SetEnabled(new object(), true, null);
			Assert.False(task.Enabled);
			inner.SetEnabled(second, true, null);
			Assert.True(task.Enabled);
			Assert.Empty(task.DisabledReasons);
			Assert.Equal(icon, task.IconIndex);
			Assert.Equal(2, enabledChanges);

			// Hiding adds its own reason and the Unavailable icon even while Enabled is true.
			// VisibleChanged then counts two: hide and show.
			inner.SetVisible(first, false, "Hidden");
			inner.SetEnabled(first, false, "Closed period");
			inner.SetEnabled(first, true, null);
			Assert.True(task.Enabled);
			Assert.False(task.Visible);
			Assert.Equal(new[] { "Hidden" }, Sorted(task.DisabledReasons));
			Assert.Equal(_host.IndexOfIcon("Unavailable"), task.IconIndex);
			inner.SetVisible(first, true, null);
			Assert.True(task.Visible);
			Assert.Equal(2, visibleChanges);
		}

		[Fact]
		public void PoliciesAreCreatedInitializedAppliedAndWrittenBack()
		{
			Helpers.WriteScript(_host, "run.sh");
			// Two Disable policies are defined, one with a PolicyInfo reason and one without. The
			// expected reasons show the second one still disables the task, with Initialized as
			// its reason, and both are written back to the XML.
			string policy = "<TaskPolicy ActivationType=\"ActiveX\" Assembly=\"tsShellTasks.Tests\" Type=\"Sage.UI.AppShell.Tests.TestPolicy\" Action=\"Disable\"{0}</TaskPolicy>";
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("ExternalTask", "ShortName=\"A\" LongName=\"A\" Process=\"tsPath://Data/run.sh\"",
				"<TaskPolicies>" + string.Format(policy, "><PolicyInfo Reason=\"Locked\" />") + string.Format(policy, ">") + "</TaskPolicies>"));
			Assert.False(task.Enabled);
			Assert.Equal(new[] { "Initialized", "Locked" }, Sorted(task.DisabledReasons));
			Assert.Equal(2, new XmlDocumentOf(task.Xml).Count("//TaskPolicies/TaskPolicy[@Action='Disable']"));

			// An ExecutePolicy leaves the task visible until Execute runs, then hides it with its
			// reason. ScriptOutput staying null shows the script produced no output.
			ITaskReference executed = Helpers.Create(_host, Helpers.TaskXml("ExternalTask", "ShortName=\"A\" LongName=\"A\" Process=\"tsPath://Data/run.sh\"",
				"<TaskPolicies><ExecutePolicy ActivationType=\"ActiveX\" Assembly=\"tsShellTasks.Tests\" Type=\"Sage.UI.AppShell.Tests.TestExecutePolicy\" Action=\"Hide\"><PolicyInfo Reason=\"Not now\" /></ExecutePolicy></TaskPolicies>"));
			Assert.True(executed.Visible);
			Assert.Equal(1, new XmlDocumentOf(executed.Xml).Count("//TaskPolicies/ExecutePolicy[@Action='Hide']/PolicyInfo[@Reason='Not now']"));
			executed.Execute();
			Assert.False(executed.Visible);
			Assert.Equal(new[] { "Not now" }, Sorted(executed.DisabledReasons));
			Assert.Null(Helpers.ScriptOutput(_host));
		}

		[Fact]
		public void ResponderOnTheMessageBoardRenamesTasks()
		{
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "ShortName=\"Payroll\" LongName=\"Run payroll\""));
			// This responder returns a CustomName that is still XML-escaped. The names read back
			// are unescaped and built from each original name.
			_host.LocalMessageBoard.Subscribe("GET_CUSTOM_TASKITEM_NAME", delegate(object name)
			{
				MessageResponse response = new MessageResponse(true);
				response.ReturnParams.Add("CustomName", "Wages &amp; " + name);
				return response;
			});
			// A responder answering false, subscribed after the first, does not change the result.
			_host.LocalMessageBoard.Subscribe("GET_CUSTOM_TASKITEM_NAME", delegate { return new MessageResponse(false); });
			Assert.Equal("Wages & Payroll", task.ShortName);
			Assert.Equal("Wages & Run payroll", task.LongName);
			Assert.Equal("Wages & Run payroll", task.Name);

			// A later responder answering true without a CustomName leaves the first rename in
			// effect.
			_host.LocalMessageBoard.Subscribe("GET_CUSTOM_TASKITEM_NAME", delegate { return new MessageResponse(true); });
			Assert.Equal("Wages & Payroll", task.ShortName);
		}

		[Fact]
		public void NamedPropertiesOfATask()
		{
			// Properties are read and written by name, and HasProperty reports false for a name
			// the task lacks.
			BaseTask task = (BaseTask)Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "ShortName=\"Payroll\" LongName=\"Run payroll\"")).ReferencedTask;
			Assert.Equal("Payroll", task.GetPropertyValue("ShortName"));
			task.SetPropertyValue("LongName", "Wages");
			Assert.Equal("Wages", task.LongName);
			Assert.True(task.HasProperty("Enabled"));
			Assert.False(task.HasProperty("Salary"));
		}

		[Fact]
		public void Names_AreRequiredAndAtMost75Characters()
		{
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "ShortName=\"A\" LongName=\"A\""));
			// 75 characters is the longest accepted name. 76 throws ArgumentOutOfRangeException
			// and an empty name throws ArgumentException, and the failed sets leave the
			// 75-character name in place.
			task.ShortName = new string('s', 75);
			Assert.Throws<ArgumentOutOfRangeException>(() => task.ShortName = new string('s', 76));
			Assert.Throws<ArgumentOutOfRangeException>(() => task.LongName = new string('l', 76));
			Assert.Throws<ArgumentException>(() => task.LongName = string.Empty);
			Assert.Equal(75, task.ShortName.Length);
		}

		[Fact]
		public void DisabledTaskTellsTheUser()
		{
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "ShortName=\"Payroll\" LongName=\"Run payroll\""));
			// The handler receives the message box that Execute opens, checks that its caption is
			// the task's short name, and closes it so the action can return.
			string shown = Helpers.Answer(() => { task.Execute(); return (string)null; }, delegate(Form box)
			{
				Assert.Equal("Payroll", box.Text);
				Assert.Contains("MessageBox", box.GetType().FullName);
				box.Close();
			});
			Assert.Null(shown);
		}

		[Fact]
		public void TaskCategoryFromTaskBarXml()
		{
			XmlDocument bar = new XmlDocument();
			// Four categories: a complete one, one with only a name, one with a 2001-character
			// path, and one with no name.
			bar.LoadXml("<TaskBar><Category Name=\"Reports\" Path=\"tsPath://Data/Reports\" Visible=\"true\" /><Category Name=\"Hidden\" />"
				+ "<Category Name=\"Long\" Path=\"" + new string('p', 2001) + "\" /><Category Path=\"x\" /></TaskBar>");
			XmlNodeList categories = bar.SelectNodes("//Category");
			TaskCategory reports = new TaskCategory(categories[0]);
			Assert.Equal("Reports", reports.Name);
			Assert.Equal("tsPath://Data/Reports", reports.Path);
			Assert.True(reports.Visible);
			TaskCategory hidden = new TaskCategory(categories[1]);
			Assert.False(hidden.Visible);
			Assert.Null(hidden.Path);
			// The over-long path throws ArgumentOutOfRangeException and the missing name throws
			// ArgumentException. A category with no Path or Visible gets a null path and is
			// hidden.
			Assert.Throws<ArgumentOutOfRangeException>(() => new TaskCategory(categories[2]));
			Assert.Throws<ArgumentException>(() => new TaskCategory(categories[3]));
		}

		[Fact]
		public void DragContainerCarriesTheTaskBehindReferences()
		{
			ITaskReference task = Helpers.Create(_host, Helpers.TaskXml("DisabledTask", "ShortName=\"A\" LongName=\"A\""));
			task.Name = "Mine";
			// Although the container gets a reference wrapping a reference, it carries the task's
			// own XML, without the ReferenceName the reference writes.
			TaskDragContainer container = new TaskDragContainer(new TaskReference(task));
			Assert.Equal(task.ReferencedTask.Xml, container.TaskXml);
			Assert.DoesNotContain("ReferenceName", container.TaskXml);
		}

		[Fact]
		public void HostedAppSettingsRememberFoldersForTheUser()
		{
			// Each HostedAppSettings built on the same host reads values stored through an earlier
			// one, and an unset location reads as the empty string.
			Assert.Equal(string.Empty, new HostedAppSettings(_host).LastExternalFileLocation);
			HostedAppSettings settings = new HostedAppSettings(_host);
			settings.LastExternalFileLocation = "/srv/files";
			settings.LastCrystalReportLocation = "/srv/reports";
			HostedAppSettings later = new HostedAppSettings(_host);
			Assert.Equal("/srv/files", later.LastExternalFileLocation);
			Assert.Equal("/srv/reports", later.LastCrystalReportLocation);
		}

		/// <summary>
		/// Copies a reason list into an array sorted ordinally, so assertions do not depend on the
		/// list's order.
		/// </summary>
		private static string[] Sorted(IList list)
		{
			string[] items = new string[list.Count];
			list.CopyTo(items, 0);
			Array.Sort(items, StringComparer.Ordinal);
			return items;
		}

		internal static void WriteIcon(string path)
		{
			// Copies the icon resource embedded in the BaseTask assembly to the given path, so a
			// task's Icon attribute can name a real file.
			using (Stream icon = typeof(BaseTask).Assembly.GetManifestResourceStream("Sage.UI.AppShell.Res.Application.ico"))
			using (FileStream file = File.Create(path))
			{
				icon.CopyTo(file);
			}
		}

		/// <summary>
		/// Loads the XML once and counts the nodes an XPath selects, for checking the policies
		/// written back into task XML.
		/// </summary>
		private class XmlDocumentOf
		{
			private readonly XmlDocument _document = new XmlDocument();

			public XmlDocumentOf(string xml)
			{
				_document.LoadXml(xml);
			}

			public int Count(string xpath)
			{
				return _document.SelectNodes(xpath).Count;
			}
		}
	}
}
