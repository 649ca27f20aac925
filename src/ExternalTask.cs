using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Sage.Configuration;

namespace Sage.UI.AppShell
{
	/// <summary>
	///    A task that launches an external application or file.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ExternalTask : BaseTask
	{
		/// <summary>
		/// The maximum length of a process string.
		/// </summary>
		public static int MAX_PROCESS_LENGTH = 2000;

		/// <summary>
		/// The maximum length of a process argument string.
		/// </summary>
		public static int MAX_ARGUMENTS_LENGTH = 2000;

		/// <summary>
		/// Time in milliseconds to wait for a started process to become idle.
		/// </summary>
		private readonly int INPUT_IDLE_DURATION = 3000;

		/// <summary>
		/// The error of a start that the user cancelled.
		/// </summary>
		private const int ERROR_CANCELLED = 1223;

		/// <summary>
		/// _process holds the AppLookup result unresolved. The Process getter resolves it on every
		/// read, while the XML writer and the type description use the raw field.
		/// </summary>
		private string _process = null;
		private string _arguments = null;
		private string _workingDirectory = null;

		/// <summary>
		/// Constructs an instance of ExternalTask.
		/// </summary>
		public ExternalTask()
		{
		}

		/// <summary>
		/// Gets or sets the process of the external task.
		/// </summary>
		/// <remarks>
		/// The process can be specified with explicit path variables. For example, the following is 
		/// a valid process:
		/// tsPath://tsCommonDocuments/mydocuments/myfile.txt
		/// </remarks>
		public string Process
		{
			get
			{
				string resolvedProcess = _process;

				if (resolvedProcess != null && resolvedProcess.Length > 0)
				{
					resolvedProcess = PathRegistrar.ResolveUrl(resolvedProcess);
				}

				return resolvedProcess;
			}
			set
			{
				// An empty string is also rejected with ArgumentNullException. The length limit
				// applies to the value as given, before AppLookup rewrites it.
				if (value == null ||  value.Length == 0)
				{
					string description = "An empty or null process string has been pased to an external task";
					throw new ArgumentNullException("value", description);
				}
				else if (value.Length > MAX_PROCESS_LENGTH)
				{
					string description = String.Format("An invalid process string has been passed to an external task. The maximum length of a process string is {0}", MAX_PROCESS_LENGTH);
					throw new System.ArgumentOutOfRangeException("value", MAX_PROCESS_LENGTH, description);
				}
				_process = AppLookup.GetAppNameAndPath(value);

				// A missing or unassociated file does not throw here; it only disables the task
				// with a reason.
				ValidateProcess();
			}
		}

		/// <summary>
		/// Gets or sets the argument part of the process string.
		/// </summary>
		/// <remarks>
		/// When the external task is launched as if via a command line, the arguments string 
		/// is the space delimited set of strings that follow the process string.
		/// <para>
		/// The arguments can be specified with explicit path variables. For example, the following 
		/// is a valid argument set:
		/// tsPath://tsCommonDocuments/mydocuments/myfile.txt
		/// </para>
		/// </remarks>
		public string Arguments
		{
			get
			{
				return _arguments;
			}
			set
			{
				// Null is allowed and clears the arguments; only the length is limited.
				if (value != null &&  value.Length > MAX_ARGUMENTS_LENGTH)
				{
					string description = String.Format("An invalid process arguments string has been passed to an external task. The maximum length of a process arguments string is {0}", MAX_ARGUMENTS_LENGTH);
					throw new System.ArgumentOutOfRangeException("value", MAX_ARGUMENTS_LENGTH, description);
				}
				_arguments = value;
			}
		}

		/// <summary>
		/// Gets or sets the working directory for the process of this external task.
		/// </summary>
		public string WorkingDirectory
		{
			get
			{
				string resolvedWorkingDirectory = _workingDirectory;

				if (resolvedWorkingDirectory != null && resolvedWorkingDirectory.Length > 0)
				{
					//Direct workaround to resolve the Data Folder.  Most path strings, for
					//unforunately technical reasons, do not get passed to the path registrar
					//before being used.  This means tsPath protocol strings will not
					//automatically get resolved - the local relative path will be used.
					if (String.Compare(resolvedWorkingDirectory, "tsPath://Accounting.DataFolder", true) == 0)
					{
						string key = String.Format("{0}DataFolder", _appshell.ID);

						if (_appshell.GlobalDataStore.Contains(key))
						{
							resolvedWorkingDirectory = (string)_appshell.GlobalDataStore.GetData(key);
						}
					}
					else
					{
						resolvedWorkingDirectory = PathRegistrar.ResolveUrl(resolvedWorkingDirectory);
					}
				}

				return resolvedWorkingDirectory;
			}
			set
			{
				_workingDirectory = value;
			}
		}

		/// <summary>
		/// Initializes this task based upon the values passed in.
		/// </summary>
		/// <param name="appShell">Application shell that is hosting the task</param>
		/// <param name="process">Local path to executable</param>
		/// <param name="argument">Arguments to the task as a string</param>
		public void Initialize(IAppShell appShell, string process, string argument)
		{
			// Process is set first, so an invalid process throws before the shell is attached.
			Process = process;
			Arguments = argument;

			Initialize(appShell);
		}

        /// <summary>
        /// Base Initializes of this task's members.
        /// </summary>
        protected override void InitializeTask()
        {
            // Failures while loading the icon are swallowed, so initialization goes on without
            // one.
            SetDefaultIcon();

            if (Process != null)
            {
                // Names are derived only when they are empty strings, e.g. process
                // C:\Tools\report.exe gives ShortName "report" and LongName "report.exe".
                if (ShortName == String.Empty)
                {
                    ShortName = Path.GetFileNameWithoutExtension(Process);
                }

                if (LongName == String.Empty)
                {
                    LongName = Path.GetFileName(Process);
                }
            }
        }

		/// <summary>
		/// Process attribute name
		/// </summary>
		protected virtual string ProcessAttributeName
		{
			get { return "Process"; }
		}

		/// <summary>
		/// Arguments attribute name
		/// </summary>
		protected virtual string ArgumentsAttributeName
		{
			get { return "Arguments"; }
		}

		/// <summary>
		/// Working directory attribute name
		/// </summary>
		protected virtual string WorkingDirectoryAttributeName
		{
			get { return "WorkingDirectory"; }
		}

		/// <summary>
		/// Returns a string briefly describing the task.
		/// </summary>
		/// <returns>
		/// A string briefly describing the task.
		/// </returns>
		protected override string GetTypeDescription()
		{
			string desc = "File";

			if (_process != null)
			{
				// The extension is compared case-insensitively; the text shows the resolved path.
				if (Path.GetExtension(_process).ToLower() == ".exe")
				{
					desc = String.Format("Application: {0} ", PathRegistrar.ResolveUrl(_process));
				}
				else
				{
					desc = String.Format("File: {0} ", PathRegistrar.ResolveUrl(_process));
				}
			}

			return desc;
		}

		/// <summary>
		/// Loads the task information from an XML node.
		/// </summary>
		/// <param name="taskNode">The task XML node</param>
		/// <remarks>
		/// The following attributes can be defined in the XML node.
		/// <para>
		/// Process - The process or application to execute.
		/// </para>
		/// <para>
		/// Arguments - The argument(s) to be passed to the executable (optional)
		/// </para>
		/// </remarks>
		/// <exception cref="System.ArgumentException">
		/// The XML node does not describe an external task correctly
		/// </exception>
		protected override void LoadFromXml(XmlNode taskNode)
		{
            //Call the base class first to make sure we don't blow away state that we've set in this class
            base.LoadFromXml(taskNode);

			// Process is set before the icon, because both icon setters read it.
			SetTaskProcess(taskNode);
            SetTaskArgument(taskNode);
            SetTaskIcon(taskNode);
			SetTaskWorkingDirectory(taskNode);
		}

		/// <summary>
		/// Write out Process, Arguments, and WorkingDirectory attributes.
		/// </summary>
		protected override void WriteTaskInfoAttributes(XmlDocument taskDocument, XmlElement taskInfoElement)
		{
			base.WriteTaskInfoAttributes (taskDocument, taskInfoElement);

            taskInfoElement.Attributes.Append(GetProcessAttribute(taskDocument));
            taskInfoElement.Attributes.Append(GetArgumentsAttribute(taskDocument));
            taskInfoElement.Attributes.Append(GetWorkingDirectoryAttribute(taskDocument));
		}

		/// <summary>
		/// Executes the external task for the target outer task.
		/// </summary>
		/// <param name="outerTask">
		/// The task configuration in which to execute the inner external task
		/// </param>
		/// <remarks>
		/// This method CAN be overriden, but the base class behavior assumes that all external tasks use the
		/// standard ShellExecute function.
		/// </remarks>
		protected override void ExecuteTask(ITaskReference outerTask)
		{
			// When the task cannot execute, nothing is started and no message is shown here.
			if (CanTaskExecute())
            {
				SpawnNewTaskInstance();
            }
		}

		/// <summary>
		/// Returns if the task is able to be executed.
		/// </summary>
		/// <returns>
		/// True if the task is able to execute
		/// </returns>
		protected override bool CanTaskExecute()
		{
			// Revalidated on every run, so a file removed since loading disables the task here.
			ValidateProcess();

			return base.CanTaskExecute();
		}

		/// <summary>
		/// Spawns a new instance of the task. 
		/// </summary>
		/// <remarks>
		/// This is virtual so that it can be overrident by classes that need to
		/// use a program other than Process to run.
		/// </remarks>
		protected virtual void SpawnNewTaskInstance()
		{
			// If application file specified, spawn a new instance with specified parameters 
			if (VerifyApplicationNameAndArgs())
            {

                //Handle the hour-glass cursor for any sub-tasks that are executed in the context of a toolbar or menu tool.
                Cursor currentCursor = Cursor.Current;
                // The cursor is restored in the finally block whatever Start does.
                Cursor.Current = Cursors.WaitCursor;

                try
                {
                    Process taskProcess = new Process();
                    // Exited is raised only with EnableRaisingEvents set. The handler disposes the
                    // Process, so callbacks must not use it after exit.
                    taskProcess.EnableRaisingEvents = true;
                    taskProcess.Exited += new EventHandler(TaskTerminationHandler);
					taskProcess.StartInfo = CreateTaskInstanceStartInfo();

					// Start info is assigned first, so overrides can inspect or change it before
					// Start.
					BeforeTaskProcessStarted(taskProcess);
	                taskProcess.Start();
					AfterTaskProcessStarted(taskProcess);

                }
                catch (System.ComponentModel.Win32Exception ex)
				{
                    //user hit cancel in open with dialog; any other failure is shown
					if (ex.NativeErrorCode != ERROR_CANCELLED)
					{
						// Other start failures are shown to the user and not rethrown.
						MessageBox.Show(ex.Message, ShortName,
							System.Windows.Forms.MessageBoxButtons.OK, 
							System.Windows.Forms.MessageBoxIcon.Error);
					}
                }
                finally
                {
                    //Restore the default cursor
                    Cursor.Current = currentCursor;
                }
			}
			else
			{
				MessageBox.Show("Cannot locate file: " + Process, ShortName,
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Callback that does pre-task launch processing, to be overriden by subclasses.
		/// </summary>
		/// <param name="taskProcess">
		/// The task process to spawn
		/// </param>
		protected virtual void BeforeTaskProcessStarted(Process taskProcess)
		{
			// Do nothing
		}

		/// <summary>
		/// Callback that does post-task launch processing, to be overriden by subclasses.
		/// </summary>
		/// <param name="taskProcess">
		/// The task process that was spawned
		/// </param>
		protected virtual void AfterTaskProcessStarted(Process taskProcess)
		{
			try
			{
				// Waits at most INPUT_IDLE_DURATION, 3000 ms or 3 seconds, for the new process to
				// accept input.
				taskProcess.WaitForInputIdle(INPUT_IDLE_DURATION);
			}
			catch (System.InvalidOperationException)
			{
				// Some external applications do not wait for user interaction
				// Calling WaitForInputIdle can cause an InvalidOperationException because the Presence of a Main window is not set yet.
				// This would be a race condition and according to Microsoft, the accepted practice is to ignore the InvalidOperationException.
			}
		}

		/// <summary>
		/// Returns if the task's executable and argument can be validated. Useful if writing
		/// an override to the SpawnTaskInstance() method.
		/// </summary>
		/// <returns>
		/// True if the task's process and argument(s) are valid.
		/// </returns>
		protected virtual bool VerifyApplicationNameAndArgs()
		{
			bool validExecName = false;

			if (Process != null && Process.Length > 0)
			{
				// File.Exists is false for directories, so a folder process leads to the "Cannot
				// locate file" message.
				if (File.Exists(Process))
                {
                    validExecName = true;
                }
			}

			return validExecName;
		}

		/// <summary>
		/// Creates a process start information for this instance of the external task.
		/// If overriden, be sure to create a System.Diagnostics.ProcessStartInfo object
		/// that describes the desired execution behavior of the external task.
		/// </summary>
		/// <returns>
		/// Process start info describing the properties of the new task instance.
		/// </returns>
		protected virtual ProcessStartInfo CreateTaskInstanceStartInfo()
		{
			string processArgs = CreateTaskInstanceCommandLineArgs();
			string processName = Process;

			ProcessStartInfo startInfo = new ProcessStartInfo(processName, processArgs);
			// ShellExecute opens documents through their file association; it is also where the
			// user can cancel an Open With choice.
			startInfo.UseShellExecute = true; // Use ShellExecute

			// Only a non-null working directory is applied. The getter may return the tsPath
			// string when the data folder key is missing.
			if (WorkingDirectory != null)
			{
				startInfo.WorkingDirectory = WorkingDirectory;
			}

			return startInfo;
		}

		/// <summary>
		/// Creates a string representing the full command line argument for the task instance.
		/// This gets passed to the start info as the process' argument. Overide if you want to
		/// customize the command line args in any way.
		/// </summary>
		/// <returns>
		/// A string representing the full command line argument for the task instance.
		/// </returns>
		protected virtual string CreateTaskInstanceCommandLineArgs()
		{
			return Arguments;
		}

		/// <summary>
		/// Returns if the specified path and file is actually runnable
		/// </summary>
		/// <param name="fileAndPath">Path to file</param>
		/// <returns>True if the file is runnable</returns>
		protected bool IsRunnable(string fileAndPath)
		{
			bool runnable = true;

			string fileExt = Path.GetExtension(fileAndPath).ToUpper();

			// An extensionless path naming an existing folder counts as runnable.
			if (fileExt == String.Empty && Directory.Exists(fileAndPath))
			{
				runnable = true;
			}
			else if (!File.Exists(fileAndPath))
			{
				// This method only ever disables the task; it never enables it again when the file
				// turns up.
				SetEnabled(this, false, String.Format("File not found: {0}", this.Process));
				runnable = false;
			}
			else
			{
				// Executables and shortcuts are taken as runnable without an association lookup.
				if (fileExt != ".EXE" && fileExt != ".LNK")
				{
					string dir = string.Empty;
					StringBuilder strExe = new StringBuilder(260); // MAX_PATH, as FindExecutable needs
					int exec = FindExecutable( fileAndPath, dir, strExe);

					// RETURN: success code greater than 32 on success, or an error value if failed 
					runnable = (exec > 32 && strExe.ToString() != string.Empty);
					// An empty result buffer also counts as no association.
					if (!runnable) 
					{
						SetEnabled(this, false, String.Format("File: {0} does not have an application association.", Path.GetFileName(fileAndPath)));  
					}
				}
			}

			return runnable;
		}

		/// <summary>
		/// Validates the process string of the task by attempting to locate the file described 
		/// in the process.
		/// </summary>
		private void ValidateProcess()
		{
			// The result is discarded; validation acts only through SetEnabled.
			IsRunnable(PathRegistrar.ResolveUrl(_process));
		}

		/// <summary>
		/// Sets the task process data member based upon the XML task node.
		/// </summary>
		/// <param name="taskNode">Loaded task node</param>
		private void SetTaskProcess(XmlNode taskNode)
		{
			// A missing attribute throws ArgumentException here; an empty one throws
			// ArgumentNullException from the Process setter.
			if (taskNode.Attributes.GetNamedItem(ProcessAttributeName) == null)
			{
				string description = String.Format("Attempting to load an XML task definition with no '{0}' attribute", ProcessAttributeName);
				throw new ArgumentException(description, "taskDescription");
			}

			Process = taskNode.Attributes.GetNamedItem(ProcessAttributeName).Value;
		}

		/// <summary>
		/// Sets the task argument based upon the XML task node.
		/// </summary>
		/// <param name="taskNode">Loaded task node</param>
		private void SetTaskArgument(XmlNode taskNode)
		{
			// Arguments aren't required
			if (taskNode.Attributes.GetNamedItem(ArgumentsAttributeName) != null)
			{
				// Assigned to the field, so the Arguments length limit is not applied to loaded
				// values.
				_arguments = taskNode.Attributes.GetNamedItem(ArgumentsAttributeName).Value;
			}
		}

		/// <summary>
		/// Sets the task working directory based upon the XML task node.
		/// </summary>
		/// <param name="taskNode">Loaded task node</param>
		private void SetTaskWorkingDirectory(XmlNode taskNode)
		{
			// Working directories aren't required
			if (taskNode.Attributes.GetNamedItem(WorkingDirectoryAttributeName) != null)
			{
				_workingDirectory = taskNode.Attributes.GetNamedItem(WorkingDirectoryAttributeName).Value;
			}
		}

		/// <summary>
		/// Sets the task icon from the loaded XML task node.
		/// </summary>
		/// <param name="taskNode">Loaded task node</param>
		private void SetTaskIcon(XmlNode taskNode)
		{
			// Falls back to the shell icon of the process file when SetFileBasedIcon reports
			// false.
			if (!SetFileBasedIcon(taskNode))
			{
				SetDefaultIcon();
			}
		}

		/// <summary>
		/// Handles the event when an external task has terminated.
		/// </summary>
		protected virtual void TaskTerminationHandler(object sender, EventArgs e)
		{
			Process taskProcess = (Process) sender;
			
			// Without a SynchronizingObject this runs on a thread-pool thread.
			taskProcess.Dispose();
		}

		/// <summary>
		/// Sets the default icon for the task from the associated executable.
		/// </summary>
		protected virtual void SetDefaultIcon()
		{
			Icon large = null;
			Icon small = null;

			try
			{
				bool foundIcon = false;

				if (this.Process != null)
				{
					if (File.Exists(this.Process))
					{
						small = Sage.UI.WindowsAPI.Shell32.GetShellSmallIcon(this.Process);
						large = Sage.UI.WindowsAPI.Shell32.GetShellLargeIcon(this.Process);

						string processName = Path.GetFileName(this.Process);
                    
						if (small != null && large != null)
						{
							// Icons are keyed by file name alone, so C:\A\run.exe and C:\B\run.exe
							// share a key.
							this._iconIndex = this._appshell.ImageManager.AddIconsToImageList(processName, small.Handle, large.Handle);
							foundIcon = true;
						}
						else if (small != null)
						{
							this._iconIndex = this._appshell.ImageManager.AddIconToImageList(processName, small.Handle);
							foundIcon = true;
						}
						else if (large != null)
						{
							this._iconIndex = this._appshell.ImageManager.AddIconToImageList(processName, large.Handle);
							foundIcon = true;
						}
					}
				}

				// Also reached when Process is null or the file is missing.
				if (!foundIcon)
				{
					this._iconIndex = this._appshell.ImageManager.IndexOfIcon("Unavailable");
				}
			}
			catch(System.Exception)
			{
				// Well we tried
			}
			finally
			{
				// The Icon objects are disposed on every path, including after their handles were
				// added.
				if (small != null)
				{
					small.Dispose();
				}
				if (large != null)
				{
					large.Dispose();
				}
			}
		}

		/// <summary>
		/// Creates an XML attribute for the process string.
		/// </summary>
		/// <param name="taskDocument">Host XML document</param>
		/// <returns>A ProcessAttribute</returns>
		protected XmlAttribute GetProcessAttribute(XmlDocument taskDocument)
		{
			XmlAttribute processAttr = taskDocument.CreateAttribute(ProcessAttributeName);
			// Written from the stored field, not from the resolving getter.
			processAttr.Value = PathRegistrar.RegisteredPathFromUrl(_process);

			return processAttr;
		}

		/// <summary>
		/// Creates an XML attribute for the target process' arguments.
		/// </summary>
		/// <param name="taskDocument">Host XML document</param>
		/// <returns>An ArgumentsAttribute</returns>
		protected XmlAttribute GetArgumentsAttribute(XmlDocument taskDocument)
		{
			XmlAttribute argAttr = taskDocument.CreateAttribute(ArgumentsAttributeName);
			// The attribute is appended even when empty, so a null value reloads as an empty
			// string.
			if (_arguments != null)
			{
				argAttr.Value = PathRegistrar.RegisteredPathFromUrl(_arguments);
			}

			return argAttr;
		}

		/// <summary>
		/// Creates an XML attribute for the target process' working directory.
		/// </summary>
		/// <param name="taskDocument">Host XML document</param>
		/// <returns>An WorkingDirectoryAttribute</returns>
		protected XmlAttribute GetWorkingDirectoryAttribute(XmlDocument taskDocument)
		{
			XmlAttribute dirAttr = taskDocument.CreateAttribute(WorkingDirectoryAttributeName);
			if (_workingDirectory != null)
			{
				// Written as stored; unlike the process and the arguments, it does not pass
				// through RegisteredPathFromUrl.
				dirAttr.Value = _workingDirectory;
			}

			return dirAttr;
		}

		/// <summary>
		/// Finds the application associated with a file
		/// </summary>
		/// <param name="lpFile">The file whose associated application is looked up</param>
		/// <param name="lpDirectory">The default directory</param>
		/// <param name="lpResult">Buffer to recieve the application path</param>
		/// <returns>A value greater than 32 on success</returns>
		[System.Runtime.InteropServices.DllImport("Shell32.dll")]
		private extern static int FindExecutable(string lpFile, 
			string lpDirectory,
			System.Text.StringBuilder lpResult);
	}
}
