using System;
using System.Collections;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// What tasks and task policies share.
	/// </summary>
	public interface ITaskElement
	{
		/// <summary>Initializes the element.</summary>
		void Initialize(IAppShell appshell);

		/// <summary>Initializes the element from its XML definition.</summary>
		void InitializeFromXml(IAppShell appshell, string xmlDefinition);

		/// <summary>The element's XML definition.</summary>
		string Xml { get; }
	}

	/// <summary>
	/// A task that the AppShell shows and runs.
	/// </summary>
	public interface ITask
	{
		/// <summary>The task's identifier.</summary>
		string ID { get; set; }

		/// <summary>The task's short name.</summary>
		string ShortName { get; set; }

		/// <summary>The task's long name.</summary>
		string LongName { get; set; }

		/// <summary>Whether the task is shown.</summary>
		bool Visible { get; }

		/// <summary>Whether the task can run.</summary>
		bool Enabled { get; }

		/// <summary>Why the task is disabled or hidden.</summary>
		IList DisabledReasons { get; }

		/// <summary>The index of the task's icon in the AppShell's image lists.</summary>
		int IconIndex { get; }

		/// <summary>A description of the task's type.</summary>
		string TypeDescription { get; }

		/// <summary>The task's XML definition.</summary>
		string Xml { get; }

		/// <summary>Initializes the task.</summary>
		void Initialize(IAppShell appshell);

		/// <summary>Initializes the task from its XML definition.</summary>
		void InitializeFromXml(IAppShell appshell, string xmlTaskDefinition);

		/// <summary>Runs the task.</summary>
		void Execute();

		/// <summary>Raised when Visible changes.</summary>
		event EventHandler VisibleChanged;

		/// <summary>Raised when Enabled changes.</summary>
		event EventHandler EnabledChanged;
	}

	/// <summary>
	/// A named reference to a task.
	/// </summary>
	public interface ITaskReference : ITask
	{
		/// <summary>The reference's name.</summary>
		string Name { get; set; }

		/// <summary>The task referred to.</summary>
		ITask ReferencedTask { get; }

		/// <summary>Data that the host keeps with the reference.</summary>
		object Tag { get; set; }
	}

	/// <summary>
	/// A task that runs on behalf of the reference that wraps it.
	/// </summary>
	public interface IInnerTask
	{
		/// <summary>Runs the task for its outer reference.</summary>
		void Execute(ITaskReference outerTask);
	}

	/// <summary>
	/// A policy that a task's XML names, applied to the task.
	/// </summary>
	public interface ITaskPolicy : ITaskElement
	{
		/// <summary>The action that the task XML gives the policy.</summary>
		string Action { set; }

		/// <summary>Applies the policy to a task.</summary>
		void Apply(ITask task);
	}

	/// <summary>
	/// How a policy changes a task's state.
	/// </summary>
	public interface ITaskStateManager
	{
		/// <summary>Enables or disables the task for a changer, with a reason.</summary>
		void SetEnabled(object changer, bool enabledVal, string reason);

		/// <summary>Shows or hides the task for a changer, with a reason.</summary>
		void SetVisible(object changer, bool visibleVal, string reason);
	}

	/// <summary>
	/// The registry of the active tasks.
	/// </summary>
	public interface IActiveTaskRegistry
	{
	}

	/// <summary>
	/// An object that has the registry of the active tasks.
	/// </summary>
	public interface IActiveTaskRegistryProvider
	{
		/// <summary>The registry of the active tasks.</summary>
		IActiveTaskRegistry ActiveTaskRegistry { get; }
	}

	/// <summary>
	/// A task that shows a document.
	/// </summary>
	public interface IDocumentBasedTask
	{
	}

	/// <summary>
	/// Creates tasks from files or definitions.
	/// </summary>
	public interface ITaskFactory
	{
		/// <summary>Initializes the factory.</summary>
		void Initialize(IAppShell appshell);

		/// <summary>Creates a task.</summary>
		ITask CreateTask(string definition);

		/// <summary>Creates a task wrapped in a reference.</summary>
		ITask CreateTaskReference(string definition);
	}

	/// <summary>
	/// Lets the user pick a task to add.
	/// </summary>
	public interface IUserSelectTaskFactory
	{
		/// <summary>A description of the tasks it creates.</summary>
		string TaskTypeDescription { get; }

		/// <summary>Whether the tasks it creates are file based.</summary>
		bool FileBasedTask { get; }

		/// <summary>The folder that file dialogs open in.</summary>
		string DefaultFolder { set; }

		/// <summary>Tells whether it creates tasks such as this one.</summary>
		bool IsFactoryTypeofTask(ITask task);

		/// <summary>Lets the user pick a task; null when cancelled.</summary>
		ITask SelectTask(IntPtr parentWindowHandle);

		/// <summary>Initializes the creator.</summary>
		void Initialize(IAppShell appshell);

		/// <summary>The handle of the creator's icon.</summary>
		IntPtr TaskIcon { get; }
	}
}
