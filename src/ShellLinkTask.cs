using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Principal;

using Sage.Configuration;
using Sage.Activation;
using Sage.Diagnostics;
using Sage.UI.Controls;
using Sage.UI.WindowsAPI;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// Subclass--an external task whose target is the target of a shell link.
	/// </summary>
	public class ShellLinkTask : ExternalTask
	{
		/// <summary>
		/// Constructs an instance of the ShellLinkTask.
		/// </summary>
		public ShellLinkTask() : base()
		{
		}

		/// <summary>
		/// Override that launches the target of the shell link.
		/// </summary>
		/// <returns>Start information built from the shortcut's target, arguments and working directory</returns>
		protected override ProcessStartInfo CreateTaskInstanceStartInfo()
		{
			// These fields are filled only by CanTaskExecute, so that must run first or the path
			// is null.
			ProcessStartInfo startInfo = new ProcessStartInfo(_shellLinkPath, _shellLinkArgs);
			startInfo.WorkingDirectory = _shellLinkDir;
			// Lets the shortcut target be a document or another non-executable file.
			startInfo.UseShellExecute = true; // Use ShellExecute

			return startInfo;
		}

		/// <summary>
		/// Obtains shortcut information from the target shortcut file.
		/// </summary>
		/// <returns>
		/// True if the task is enabled
		/// </returns>
		protected override bool CanTaskExecute()
		{
			// Get arguments, working dir and target from the shortcut
			ShellLinkFile link = new ShellLinkFile();
			// Process holds the shortcut file path read from the ShellLink attribute, not the
			// target.
			link.Open(this.Process);

			link.Resolve(IntPtr.Zero);

			_shellLinkPath = link.GetPath();
			_shellLinkArgs = link.GetArguments();
			_shellLinkDir = link.GetWorkingDirectory();

			link.Close();

			// Runnability is checked on the resolved target, not on the shortcut file.
			return IsEnabledAndVisible() && IsRunnable(this._shellLinkPath);
		}

		/// <summary>
		/// Gets the name of the attribute holding the shell link path.
		/// </summary>
		protected override string ProcessAttributeName
		{
			// Replaces the base attribute name so the shortcut path is read from and written to
			// "ShellLink".
			get { return SHELL_LINK_ATTRIBUTE; }
		}

		#region Protected Members

		/// <summary>
		/// The attribute name for the task process (application or file executable) 
		/// </summary>
		protected static readonly string SHELL_LINK_ATTRIBUTE = "ShellLink";

        /// <summary>
        /// target path of the shortcut
        /// </summary>
        private string _shellLinkPath = null;
        
        /// <summary>
        /// command line arguments
        /// </summary>
        private string _shellLinkArgs = null;
        
        /// <summary>
        /// working directory
        /// </summary>
        private string _shellLinkDir = null;

        #endregion
    }
}
