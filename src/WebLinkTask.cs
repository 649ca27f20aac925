using System;
using System.IO;
using System.Windows.Forms;
using Sage.UI.WindowsAPI;
using Sage.Configuration;
using Sage.Activation;

namespace Sage.UI.AppShell
{
    /// <summary>
    /// Task definition for creating a simple internet shortcut
    /// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
    public class WebLinkTask : SDIDocumentWindowTask
    {
        #region -- Abstract method implementations --
        // All routines necessary to implement the abstract base class
        // SDIDocumentWindowTask.  This class is implemented by all tasks
        // that run in SDI windows.

        /// <summary>
        /// Implementation of abstract members from base: returns the attribute name where the URL is kept
        /// </summary>
        protected override string DocumentAttributeName
        {
            get
            {
                return "URL";
            }
        }

        /// <summary>
        /// Implementation of abstract members from base: sets the short and long name according to the URL
        /// </summary>
        protected override void InitializeTask()
        {
            // Without a document the names are left unchanged.
            if (this._document != null)
            {
                // short name should be based on the URL: hopefully, the <actual> website name.
                string shortname = System.IO.Path.GetFileNameWithoutExtension(_document);
                // For a document ending in /home.html the names are home and home.html; one ending
                // in a slash gives empty names, so the whole document is used.
                this.ShortName = (shortname.Length > 0) ? shortname : this._document;
                
                // long name is the file name with its extension.
                string longname = System.IO.Path.GetFileName(_document);
                this.LongName = (longname.Length > 0) ? longname : this._document;
            }
        }

        /// <summary>
        /// Implementation of abstract members from base: returns a description of what the task is and does
        /// </summary>
        /// <returns></returns>
        protected override string GetTypeDescription()
        {
            string strDescription = "Web address";
            if (_document != null && _document.Length > 0)
            {
                strDescription = string.Format("Web address: {0} ", Document);
            } 
            return strDescription;
        }

        /// <summary>
        /// Implementation of abstract members from base: sets the index of the icon to the globe icon.
        /// </summary>
        protected override void SetDefaultIcon()
        {
            this._iconIndex =
                        _appshell.ImageManager.IndexOfIcon("Explorer");
        }
        #endregion


    }

    /// <summary>
    /// Task creator that lets the user enter a web link.
    /// </summary>
    public class WebLinkTaskCreator : TaskCreatorBase
    {

        public override string TaskTypeDescription
        {
            get
            {
                return "Web link";
            }
        }

        public override bool FileBasedTask
        {
            get
            {
                return false;
            }
        }

        public override string DefaultFolder
        {
            // A link has no folder, so the value is dropped.
            set
            {
            }
        }

        /// <summary>
        /// Given the task, informs whether the task listed was created from this task factory.
        /// </summary>
        /// <remarks>
        /// Although this appears to be an unorthadox way to use factories, it allows more logic to
        /// be pushed into the factory for a given task type.
        /// </remarks>
        /// <param name="task"></param>
        /// <returns></returns>
        public override bool IsFactoryTypeofTask(ITask task)
        {
            // Only an exact WebLinkTask is claimed, not a derived class; a null task throws.
            bool retVal = false;
            // If the ITask is of type WebLinkTask, continue the check
            if (task.GetType().Equals(typeof(WebLinkTask)) && task is IDocumentBasedTask)
            {
                // Both creators make WebLinkTask; this one claims documents that look like links
                // and WebPageUserSelectTaskFactory claims the rest, so the two IsWebLink copies
                // must stay alike for each task to have one creator.
                if (this.IsWebLink(((WebLinkTask)task).Document))
                {
                    retVal = true;
                }
            }
            
            return retVal;
        }

        public override ITask SelectTask(IntPtr parentWindowHandle)
        {
            ITask retVal = null;
            using (AddWebLinkForm dlg = new AddWebLinkForm(_appshell))
            {
                Win32Window parent = new Win32Window((int)parentWindowHandle);
                // Anything but OK leaves the result null, so callers must handle a cancelled
                // selection.
                if (dlg.ShowDialog(parent) == DialogResult.OK)
                {
                    WebLinkTask task = new WebLinkTask();
                    task.Initialize(_appshell, dlg.URL);
                    retVal = new TaskReference(task);
                }
            }
            return retVal;


        }

        private bool IsWebLink(string url)
        {
            bool retVal = false;

            // Null or empty is not a link.
            if (url != null && url != string.Empty)
            {
                // Case is ignored and only the start is checked, so the text need not be a
                // well-formed URL.
                string path = url.ToLower();
                if (path.StartsWith("http") || path.StartsWith("https") || path.StartsWith("www"))
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Loads the web link icon for this task creator.
        /// </summary>
        /// <remarks>
        /// Certainly, the loaded icon doesn't have to be the same for all derived classes but a
        /// derived class is welcome to override this implementation.
        /// </remarks>
        protected override void LoadIcon()
        {
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The resource name is case-sensitive and must match the embedded icon; a missing one
            // gives a null stream, which the Icon constructor rejects.
            using (Stream icon = executingAssembly.GetManifestResourceStream("Sage.UI.AppShell.Res.WebLink.ico"))
            {
                _creatorIcon = new System.Drawing.Icon(icon);
            }
        }

    }

    /// <summary>
    /// Task creator that lets the user select a local web page file.
    /// </summary>
    public class WebPageUserSelectTaskFactory : TaskCreatorBase
    {
        private string _defaultFolder = null;

        public override string TaskTypeDescription
        {
            get
            {
                return "Web Page (*.htm) (*.html)";
            }
        }

        public override bool FileBasedTask
        {
            get
            {
                return true;
            }
        }

        public override string DefaultFolder
        {
            set
            {
                _defaultFolder = value;
            }
        }
        /// <summary>
        /// Given the task, informs whether the task listed was created from this task factory.
        /// </summary>
        /// <remarks>
        /// Although this appears to be an unorthadox way to use factories, it allows more logic to
        /// be pushed into the factory for a given task type.
        /// </remarks>
        /// <param name="task"></param>
        /// <returns></returns>
        public override bool IsFactoryTypeofTask(ITask task)
        {
            bool retVal = false;
            // If the ITask is of type WebLinkTask, continue the check
            if (task.GetType().Equals(typeof(WebLinkTask)) && task is IDocumentBasedTask)
            {
                // The negation of WebLinkTaskCreator's test: any WebLinkTask whose document is not
                // a link, including null or empty, is claimed here.
                if (!this.IsWebLink(((WebLinkTask)task).Document))
                {
                    retVal = true;
                }
            }
            
            return retVal;
        }

        public override ITask SelectTask(IntPtr parentWindowHandle)
        {
            ITask retVal = null;
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = "Select Web Page";
                // A selected shortcut file is returned as the shortcut's own path, not its target.
                openFileDialog.DereferenceLinks = false;
                openFileDialog.Filter = "Web Page (*.htm) (*.html) |*.htm; *.html";
                HostedAppSettings settings = new HostedAppSettings(_appshell);
                // A set default folder wins; otherwise the dialog opens at the last external
                // location, which this method does not update.
                openFileDialog.InitialDirectory =
                    (_defaultFolder != null && _defaultFolder != string.Empty) ? _defaultFolder : settings.LastExternalFileLocation;

                Win32Window parent = new Win32Window((int)parentWindowHandle);
                if (openFileDialog.ShowDialog(parent) == DialogResult.OK)
                {
                    WebLinkTask task = new WebLinkTask();
                    // An absolute path starts with a drive or \\, never with http or www, so
                    // IsWebLink is false for it and this factory claims it back.
                    task.Initialize(_appshell, openFileDialog.FileName);
                    retVal = new TaskReference(task);
                }
            }
            return retVal;


        }

        private bool IsWebLink(string url)
        {
            bool retVal = false;

            if (url != null && url != string.Empty)
            {
                string path = url.ToLower();
                if (path.StartsWith("http") || path.StartsWith("https") || path.StartsWith("www"))
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Loads the web link icon for this task creator.
        /// </summary>
        /// <remarks>
        /// Certainly, the loaded icon doesn't have to be the same for all derived classes but a
        /// derived class is welcome to override this implementation.
        /// </remarks>
        protected override void LoadIcon()
        {
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            using (Stream icon = executingAssembly.GetManifestResourceStream("Sage.UI.AppShell.Res.WebLink.ico"))
            {
                _creatorIcon = new System.Drawing.Icon(icon);
            }
        }
    }
}
