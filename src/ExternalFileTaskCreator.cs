using System;
using System.Windows.Forms;
using System.IO;

using Sage.UI.WindowsAPI;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// External file and application files project creator.
	/// </summary>
	public class ExternalFileTaskCreator : TaskCreatorBase
	{

		#region private members

		/// <summary>
		/// DefaultFolder to display.
		/// </summary>
		private string _defaultFolder = null;

		#endregion


		public ExternalFileTaskCreator()
		{
			
		}

		#region IUserSelectTaskFactory implementation

		/// <summary>
		/// A description of the types of tasks that this factory can create.
		/// </summary>
		public override string TaskTypeDescription 
		{
			get {return "File or application";} 
		}

		/// <summary>
		/// Whether the tasks that can be created are file based tasks.
		/// </summary>
		public override bool FileBasedTask
		{
			get {return true;}
		}

		/// <summary>
		/// A default folder to use when invoking file dialogs for file based tasks.
		/// </summary>
		public override string DefaultFolder 
		{
			set {_defaultFolder = value;}
		}

		/// <summary>
		/// Determines if the task was created by this factory.
		/// </summary>
		/// <param name="task">A task interface.</param>
		/// <returns>True if the factory created this task, False otherwise.</returns>
		public override bool IsFactoryTypeofTask(ITask task)
		{
			bool ret = false;
			// An exact type match, so tasks of classes derived from ExternalTask are not claimed
			// by this creator.
			if( task.GetType() == typeof(ExternalTask))
			{
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Prompts for a file or application file to launch.
		/// </summary>
		/// <param name="parentWindowHandle">A window handle to parent modals.</param>
		/// <returns>
		/// An ITask interace to the created task or null if the user cancels or 
		/// the task creation fails.
		/// </returns>
		public override ITask SelectTask(IntPtr parentWindowHandle)
		{
			ITask retVal = null;
			
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Select file or Application";
				// With links not dereferenced, picking a shortcut returns the .lnk path itself,
				// which IsRunnable accepts as runnable.
				dialog.DereferenceLinks = false;
				dialog.Filter = "All files (*.*)|*.*|Applications(*.exe)|*.exe";

				HostedAppSettings settings = new HostedAppSettings(_appshell);

				// A non-empty default folder wins; otherwise the dialog opens where the user last
				// picked a file.
				dialog.InitialDirectory = (_defaultFolder != null && _defaultFolder != string.Empty)?_defaultFolder:settings.LastExternalFileLocation;

				Win32Window window = new Win32Window((int)parentWindowHandle);

				DialogResult result = dialog.ShowDialog(window);

				if(result == DialogResult.OK )
				{
					//Save the settings to the user.config
					settings.LastExternalFileLocation = Path.GetDirectoryName(dialog.FileName);
				
					// Only reached on OK, so a cancelled dialog keeps the saved location and the
					// method returns null. The factory is given the shell before it creates the
					// reference.
					ITaskFactory factory = new FileExtensionTaskFactory();
					factory.Initialize(this._appshell);
					retVal = factory.CreateTaskReference(dialog.FileName);
				}
			}
			return retVal;
		}
		#endregion	


	
	}
}
