using System;
using System.IO;
using System.Windows.Forms;

namespace Sage.UI.AppShell.Example
{
	/// <summary>
	/// Starts the example host.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Shows the tasks of the task bar file named on the command line (else TaskBar.xml beside the program).
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			string taskBar = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskBar.xml");
			Application.EnableVisualStyles();
			Application.Run(new HostForm(taskBar));
		}
	}
}
