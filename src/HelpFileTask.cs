using System;
using System.Drawing;
using System.IO;
using System.Xml;

using Sage.Configuration;
using Sage.Diagnostics;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// This class represents a task that launches a Help file.
	/// </summary>
	public class HelpFileTask : BaseTask
	{
		/// <summary>
		///		Constructs an instance of a HelpFileTask.
		/// </summary>
		public HelpFileTask() : base()
		{
		}

        /// <summary>
        /// The XML attribute that holds the help file path, read on load and written on save.
        /// </summary>
        private const string HELP_FILE_ATTRIBUTE = "HelpFile";  
        /// <summary>
        /// Holds the path exactly as assigned; it is resolved only when read.
        /// </summary>
        private string _helpFile = null;


		/// <summary>
        /// Gets or sets the help file the task will launch when activated.
		/// </summary>
        public string HelpFile
        {
            get
            {
                // Resolved on every read, so callers always get the resolved path, never the
                // stored form.
                return PathRegistrar.ResolveUrl(_helpFile);
            }

            set
            {
                ArgumentValidator.ValidateNonEmptyString(value, "helpFile", "HelpFileTask");

                _helpFile = value;

                // The stored value stays unresolved; only the existence check uses the resolved
                // path.
                string resolvedFilePath = PathRegistrar.ResolveUrl(_helpFile);

                // Only a missing file changes the enabled state here. The value is stored either
                // way, so the task can still be saved.
                if (!File.Exists(resolvedFilePath))
                {
                    SetEnabled(this, false, String.Format("File not found: {0}", resolvedFilePath));
                }
            }

        }

		/// <summary>
		/// Executes the task. The HelpFileTask will show the file indicates.
		/// </summary>
		protected override void ExecuteTask(ITaskReference outerTask)
        {
            string fname = PathRegistrar.ResolveUrl(_helpFile);

            // Checked again at run time because the file may be gone since load; if it is missing,
            // nothing happens.
            if (File.Exists(fname))
            {
                _appshell.LaunchHelp(fname);
            }
        }

		/// <summary>
		/// Loads a HelpFileTask from an XML task node.
		/// </summary>
		/// <param name="taskNode">The XML node describing the user task</param>
		/// <exception cref="System.ArgumentException">
		/// Thrown when the taskNode is an incorrect XML informate about the to set user task
		/// </exception>
		protected override void LoadFromXml(XmlNode taskNode)
        {
            //Call the base class first to make sure we don't blow away state that we've set in this class
            base.LoadFromXml(taskNode);

            // Must come before the icon: SetDefaultIcon reads HelpFile.
            SetTaskHelpFile(taskNode);
            SetTaskIcon(taskNode);
        }

		/// <summary>
		/// Sets the task's HelpFile from the loaded XML task node.
		/// </summary>
		/// <param name="taskNode">Loaded task node</param>
		private void SetTaskHelpFile(XmlNode taskNode)
        {
            if (taskNode.Attributes.GetNamedItem(HELP_FILE_ATTRIBUTE) == null)
            {
                string description = String.Format("Attempting to load an XML task definition with no '{0}' attribute", HELP_FILE_ATTRIBUTE);
                EventLogger.WriteMessage("HelpFileTask", description, MessageType.Information);
                // Logged before throwing, so a bad task definition leaves a trace even if the
                // caller swallows the exception.
                throw new ArgumentException(description, "taskDescription");
            }

            // Assigned through the property so the existence check and possible disabling run on
            // load.
            HelpFile = taskNode.Attributes.GetNamedItem(HELP_FILE_ATTRIBUTE).Value;
        }

		/// <summary>
		/// Sets the task's icon from the host XML information.
		/// </summary>
		/// <param name="taskNode">Loaded task node</param>
		private void SetTaskIcon(XmlNode taskNode)
		{
			// An icon given in the XML wins; the shell icon of the help file is the fallback.
			if (!SetFileBasedIcon(taskNode))
            {
                SetDefaultIcon();
            }
		}

		/// <summary>
		/// Sets the icon to be displayed for the task.
		/// </summary>
		protected virtual void SetDefaultIcon()
		{
			Icon large = null;
			Icon small = null;

			try
			{
				bool foundIcon = false;

				if (this.HelpFile != null)
				{
					if (File.Exists(this.HelpFile))
					{
						small = Sage.UI.WindowsAPI.Shell32.GetShellSmallIcon(this.HelpFile);
						large = Sage.UI.WindowsAPI.Shell32.GetShellLargeIcon(this.HelpFile);

						string helpFile = Path.GetFileName(this.HelpFile);
                    
						// Both sizes are registered when available; otherwise whichever single
						// size exists.
						if (small != null && large != null)
						{
							this._iconIndex = this._appshell.ImageManager.AddIconsToImageList(helpFile, small.Handle, large.Handle);
							foundIcon = true;
						}
						else if (small != null)
						{
							this._iconIndex = this._appshell.ImageManager.AddIconToImageList(helpFile, small.Handle);
							foundIcon = true;
						}
						else if (large != null)
						{
							this._iconIndex = this._appshell.ImageManager.AddIconToImageList(helpFile, large.Handle);
							foundIcon = true;
						}

					}
				}

				// Covers a missing file and a file for which the shell returned no icon.
				if (!foundIcon)
				{
					this._iconIndex = this._appshell.ImageManager.IndexOfIcon("Unavailable");
				}
			}
			catch(Exception ex)
			{
                // Failures are logged, not rethrown, and _iconIndex keeps its previous value.
                EventLogger.WriteMessage("HelpFileTask", ex.Message, MessageType.Information);
			}
			finally
			{
				// Disposed on every path, including after an exception.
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
		/// Returns a string briefly describing the task.
		/// </summary>
		/// <returns>
		/// A string briefly describing the task.
		/// </returns>
		protected override string GetTypeDescription()
		{
			string desc = "File";

			if (HelpFile != null)
			{
				desc = String.Format("File: {0} ", PathRegistrar.ResolveUrl(HelpFile));
			}

			return desc;
		}

		/// <summary>
		/// Sets up the task information to be written out to an XML task node.
		/// </summary>
		/// <param name="taskDocument">
		/// Parent document for the task
		/// </param>
		/// <param name="taskInfoElement">
		/// The new <taskInfo> element being created
		/// </param>
		protected override void WriteTaskInfoAttributes(XmlDocument taskDocument, XmlElement taskInfoElement)
		{
			//Call the base first
			base.WriteTaskInfoAttributes(taskDocument, taskInfoElement);

			taskInfoElement.Attributes.Append(GetHelpFileAttribute(taskDocument));
		}

        /// <summary>
        /// Creates an XML attribute for the HelpFile attribute.
        /// </summary>
        /// <param name="taskDocument">target Task Document</param>
        /// <returns>HelpFile Attribute</returns>
        protected XmlAttribute GetHelpFileAttribute(XmlDocument taskDocument)
        {
            XmlAttribute helpFileAttr = taskDocument.CreateAttribute(HELP_FILE_ATTRIBUTE);
            // Saved in registered form rather than the resolved path, mirroring the ResolveUrl
            // done on load.
            helpFileAttr.Value = PathRegistrar.RegisteredPathFromUrl(HelpFile);
			return helpFileAttr;
		}
	}
}
