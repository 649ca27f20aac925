using System;
using System.Drawing;
using System.Reflection;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// Abstract task creator base class.
	/// </summary>
	public abstract class TaskCreatorBase : IUserSelectTaskFactory
	{

		#region IUserSelectTaskFactory implementation

		/// <summary>
		/// A description of the tasks type that the task factory is able to create.
		/// </summary>
		public abstract string TaskTypeDescription {get;}

		/// <summary>
		/// Whether the tasks that can be created are file based tasks.
		/// </summary>
		public abstract bool FileBasedTask {get;}

		/// <summary>
		/// A default folder to use when invoking file dialogs for file based tasks.
		/// </summary>
		public abstract string DefaultFolder {set;}

		/// <summary>
		/// Determines if the task was created by this factory.
		/// </summary>
		/// <param name="task">A task interface.</param>
		/// <returns>True if the factory created this task, False otherwise.</returns>
		public abstract bool IsFactoryTypeofTask (ITask task);
		
		/// <summary>
		/// Interactively creates the tasks object.
		/// </summary>
		/// <param name="parentWindowHandle">A parent window handle.</param>
		/// <returns>An ITask interface or null if the user cancelled or
		/// the creation of the task failed.</returns>
		public abstract ITask SelectTask (IntPtr parentWindowHandle);

		#endregion
	
		#region protected methods

		/// <summary>
		/// Base task initialization.
		/// </summary>
		/// <remarks>Handles validating and setting the AppShell interface.</remarks>
		/// <param name="appshell">An AppShell reference.</param>
		public void Initialize( IAppShell appshell ) 
		{
			// Validation runs before the field is set, so a null appshell throws
			// ArgumentNullException and leaves the creator uninitialized.
			ValidateAppShell(appshell);
				
			_appshell = appshell;

			// TaskIcon dereferences _creatorIcon, so reading it before Initialize has loaded the
			// icon throws NullReferenceException.
			LoadIcon();
			
		}

		/// <summary>
		/// Icon that represents the task to create at the system.
		/// </summary>
		public IntPtr TaskIcon
		{
			get{return this._creatorIcon.Handle;}
		}

		private void ValidateAppShell(IAppShell appshell) 
		{
			if( appshell == null )
			{
				string message = "A null AppShell interface was based to the Task Creator.";
				throw new ArgumentNullException("appshell", message );
			}
		}

		/// <summary>
		/// Overrides must assign _creatorIcon, because TaskIcon uses its Handle with no null check.
		/// </summary>
		protected virtual void LoadIcon()
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			// GetManifestResourceStream returns null when no resource has exactly this name, and
			// the Icon cannot then be built.
			using (System.IO.Stream icon = executingAssembly.GetManifestResourceStream("Sage.UI.AppShell.Res.Application.ico"))
			{
				_creatorIcon = new Icon( icon );
			}
		}
		#endregion

		#region protected members

		/// <summary>
		/// The AppShell interface.
		/// </summary>
		protected IAppShell _appshell = null;
		protected Icon _creatorIcon;
		#endregion	

	}
}
