using System;
using System.Drawing;
using System.IO;
using System.Xml;

using Sage.Activation;
using Sage.Configuration;
using Sage.Diagnostics;
using Sage.UI.Controls;

namespace Sage.UI.AppShell
{
    /// <summary>
    /// A task that presents content in a content window alongside the main Windows Shell interface.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SDIDocumentWindowTask : SDIWindowTask, IDocumentBasedTask
    {
        /// <summary>
        /// Constructs an SDIDocumentWindowTask.
        /// </summary>
        public SDIDocumentWindowTask()
            : base()
        {
            // Because this call is virtual, a subclass override runs here before that subclass's
            // own constructor body, so the override must not rely on state that body sets.
            InitializeDefaultWindowType();
        }

        /// <summary>
        /// Gets or sets the document shown by the task's content window.
        /// </summary>
        public string Document
        {
            get
            {
                // This returns the resolved form, while _document keeps the value as it was set.
                return ResolveDocument();
            }

            set
            {
                // An empty string is rejected the same way as null. Lengths up to
                // MAX_DOCUMENT_LENGTH are accepted, so 2000 characters pass and 2001 throw.
                if (value == null || value.Length == 0)
                {
                    string description = String.Format("Empty or null {0} string", DocumentAttributeName);
                    throw new ArgumentNullException(DocumentAttributeName, description);
                }
                else if (value.Length > MAX_DOCUMENT_LENGTH)
                {
                    string description = String.Format("Invalid {0} string. The maximum length for a {0} string is {1}", DocumentAttributeName, MAX_DOCUMENT_LENGTH);
                    throw new ArgumentOutOfRangeException("value", MAX_DOCUMENT_LENGTH, description);
                }
                _document = value;
            }
        }

        /// <summary>
        /// Override point for subclasses to resolve a path, i.e. due to Relative Paths.
        /// </summary>
        protected virtual string ResolveDocument()
        {
            string resolvedDocument = _document;

            // A null or empty document is returned unchanged, without resolution.
            if (resolvedDocument != null && resolvedDocument.Length > 0)
            {
                resolvedDocument = PathRegistrar.ResolveUrl(resolvedDocument);
            }

            return resolvedDocument;
        }

        /// <summary>
        /// Override point for subclasses targetting a different XML Attribute or DocumentAttribute class.
        /// </summary>
        protected virtual string DocumentAttributeName
        {
            get { return "Document"; }
        }

        /// <summary>
        /// Initializes the SDIDocumentWindowTask.
        /// </summary>
        public void Initialize(IAppShell appShell, string document)
        {
            // The document is validated and stored first, so a bad value throws before anything
            // else is set up. The window created next is initialized with that document.
            Document = document;

            Initialize(appShell);

            // This uses the cached activation fields, here the defaults from
            // InitializeDefaultWindowType unless a subclass changed them.
            IContentWindow window = CreateContentWindow();

            InitializeContentWindow(window);

            // This runs last because it needs the initialized shell's image manager.
            SetDefaultIcon();
        }

        /// <summary>
        /// Sets the default content window type and assembly for the task.
        /// </summary>
        protected virtual void InitializeDefaultWindowType()
        {
            _contentWindowType = "Sage.UI.AppShell.WebBrowserContentWindow";
            _contentWindowAssembly = "tsShellWindows";
        }

        /// <summary>
        /// Returns a description string of the task.
        /// </summary>
        /// <returns>
        /// A string that briefly describes the task
        /// </returns>
        protected override string GetTypeDescription()
        {
            return String.Format("{0}: {1}", DocumentAttributeName, Document);
        }

        /// <summary>
        /// Base takes care of object creation, Document Window changes a bit of this.
        /// </summary>
        protected override void LoadFromXml(XmlNode taskNode)
        {
            // The document must be set before base.LoadFromXml. The base loads and initializes the
            // content window, which receives Document, and then sets the icon, which can read
            // Document.
            SetDocument(taskNode);

            // Set the rest.
            base.LoadFromXml(taskNode);
        }

        /// <summary>
        /// Initializes a content window.
        /// Document Window based tasks, (HTML Content, PDF Content), all expect a Document to be passed
        /// into the window's InitializeWithArguments method.
        /// </summary>
        /// <param name="window">The content window to be initialized</param>
        protected override void InitializeContentWindow(IContentWindow window)
        {
            if (window != null)
            {
                // Document windows get the document through InitializeWithArguments. The window is
                // stored only if that call returns without throwing.
                window.InitializeWithArguments(_appshell, Document);
                _contentWindow = window;
            }
            else
            {
                string message = "Attempting to initialize a null content window";
                throw new InvalidOperationException(message);
            }
        }

		/// <summary>
		/// Sets the icon for the content window.
		/// Does not call base because the window capability of retrieving its own Icon is ineffective here.  (It would have full control over it
		/// already, undermining the object creation aspect already done in this class).  
		/// </summary>
		/// <param name="taskNode">
		/// Loaded task node
		/// </param>
		protected override void SetIcon(XmlNode taskNode)
		{
			// If there is no file-based icon, the shell icon of the document file is used instead
			// of the window's own icon.
			if (!SetFileBasedIcon(taskNode))
			{
				SetDefaultIcon();
			}
		}

        /// <summary>
        /// Writes the document attribute in addition to the base attributes.
        /// </summary>
        protected override void WriteTaskInfoAttributes(XmlDocument taskDocument, XmlElement taskInfoElement)
        {
            base.WriteTaskInfoAttributes(taskDocument, taskInfoElement);

            taskInfoElement.Attributes.Append(GetDocumentAttribute(taskDocument));

        }

		/// <summary>
		/// Sets the document from the task node.
		/// </summary>
		/// <param name="taskNode">Specific task node</param>

		protected void SetDocument(XmlNode taskNode)
        {
			if (taskNode.Attributes.GetNamedItem(DocumentAttributeName) == null)
			{
				string description = String.Format("Attempting to load an XML task definition with no '{0}' attribute", DocumentAttributeName);
				throw new ArgumentException(description, "taskDescription");
			}

			// This writes the field directly, so the empty and length checks in the Document
			// setter do not apply to loaded values.
			_document = taskNode.Attributes.GetNamedItem(DocumentAttributeName).Value;
        }

		/// <summary>
		/// Sets the icon to be displayed for the task.
		/// </summary>
		protected virtual void SetDefaultIcon()
		{
			Icon large = null;
			Icon small = null;

			// Any failure leaves _iconIndex as it was, and the task simply has no document icon.
			try
			{
				if (Document != null)
				{
					if (File.Exists(Document))
					{
						small = Sage.UI.WindowsAPI.Shell32.GetShellSmallIcon(Document);
						large = Sage.UI.WindowsAPI.Shell32.GetShellLargeIcon(Document);

						// For example, C:\Docs\Report.pdf gives the name Report.
						string docName = Path.GetFileNameWithoutExtension(Document);

						if (small != null && large != null)
						{
							_iconIndex = _appshell.ImageManager.AddIconsToImageList(docName, small.Handle, large.Handle);
						}
						else if (small != null)
						{
							_iconIndex = _appshell.ImageManager.AddIconToImageList(docName, small.Handle);
						}
						else if (large != null)
						{
							_iconIndex = _appshell.ImageManager.AddIconToImageList(docName, large.Handle);
						}

					}
				}
			}
			catch(System.Exception)
			{
				// Well we tried
			}
			finally
			{
				// Both icons are disposed whether or not they were added or an error occurred.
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
        /// Creates an XML attribute for the document
        /// </summary>
        /// <param name="taskDocument">Target task document to append</param>
        /// <returns>Document Attribute</returns>
        protected XmlAttribute GetDocumentAttribute(XmlDocument taskDocument)
        {
            XmlAttribute windowDocumentAttr = taskDocument.CreateAttribute(DocumentAttributeName);
            // This saves the unresolved _document in registered-path form, not the resolved
            // Document.
            windowDocumentAttr.Value = PathRegistrar.RegisteredPathFromUrl(_document);
			
			return windowDocumentAttr;
		}

        /// <summary>
        /// The maximum length of a document string.
        /// </summary>
        public static int MAX_DOCUMENT_LENGTH = 2000;

        /// <summary>
        /// The unresolved document of the task.
        /// </summary>
        protected string _document = null;
    }
}
