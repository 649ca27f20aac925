namespace Sage.UI.AppShell
{
	/// <summary>
	/// A task that tells the user that launching it is disabled.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DisabledTask : BaseTask  
	{
		public DisabledTask() : base()
		{

		}

		#region Overrides

		/// <summary>
		/// Shows a message that launching this task is disabled.
		/// </summary>
		protected override void ExecuteTask(ITaskReference outerTask)
		{	
			// The dialog is modal and blocks until OK is clicked; the caption uses ShortName so
			// the user sees which task is refused.
			System.Windows.Forms.MessageBox.Show("Launching this task is currently disabled", this.ShortName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
		}			
		#endregion	
	}
}
