using System;
using System.Xml;

using Sage.Activation;
using Sage.UI.Controls;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// A task that links to a content window provided by the target executable image.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SDIWindowTask : BaseTask
	{
		/// <summary>
		/// Constructs an SDIWindowTask.
		/// </summary>
		public SDIWindowTask()
		{
		}

		/// <summary>
		/// Returns a brief description of what the task does.
		/// </summary>
		/// <returns>
		/// A brief description of what the task does
		/// </returns>
		protected override string GetTypeDescription()
		{
			return "Internal Content Window";
		}

		/// <summary>
		/// Initializes the task information with the Xml node of a user task.
		/// </summary>
		/// <param name="taskNode">
		/// Row for this specific task
		/// </param>
		protected override void LoadFromXml(XmlNode taskNode)
		{
			//Call the base class first to make sure we don't blow away state that we've set in this class
			base.LoadFromXml(taskNode);

            // The window must exist before SetIcon runs, because SetIcon falls back to
            // _contentWindow's icon.
            SetContentWindow(taskNode);
            SetIcon(taskNode);
		}

		/// <summary>
		/// Initializes the information for the user task to an XML node.
		/// </summary>
		/// <param name="taskDocument">
		/// The new user task Xml document data will get added to.
		/// </param>
		/// <param name="taskInfoElement">
		/// The taskInfo element that will describe this task.
		/// </param>
		protected override void WriteTaskInfoAttributes(XmlDocument taskDocument, XmlElement taskInfoElement)
		{
			//Call the base first
			base.WriteTaskInfoAttributes(taskDocument, taskInfoElement);

			// The activation type is always written. The creation details follow only when the
			// fields for that type are present, so a task with no cached details writes only the
			// activation type.
			taskInfoElement.Attributes.Append(GetWindowActivationTypeAttribute(taskDocument));

			if (_windowActivationType == ActivationType.IndependentProcess && _contentWindowProgID != null)
			{
				taskInfoElement.Attributes.Append(GetWindowProgIDAttribute(taskDocument));	
			}
			else if (_windowActivationType == ActivationType.SeparateAssembly && _contentWindowType != null && _contentWindowAssembly != null)
			{
				taskInfoElement.Attributes.Append(GetWindowAssemblyAttribute(taskDocument));
				taskInfoElement.Attributes.Append(GetWindowTypeAttribute(taskDocument));
				// The codebase is optional. An empty value, which is the reset default, writes no
				// attribute.
				if(_contentWindowCodeBase != null && _contentWindowCodeBase.Length > 0)
				{
					taskInfoElement.Attributes.Append(GetWindowCodebaseAttribute(taskDocument));
				}
			}
		}

		/// <summary>
		/// Executes a SDIWindowTask.
		/// </summary>
		protected override void ExecuteTask(ITaskReference outerTask)
		{
			// When the task is reached through an outer reference, the window is registered under
			// that reference instead of this task.
			ITask thisTask = outerTask == null ? (ITask) this : outerTask;

			_appshell.ContentWindows.AddWindow(thisTask, _contentWindow);
		}

		/// <summary>
		/// Initializes the content window to display.
		/// </summary>
		/// <param name="taskNode">
		/// The XML description of the task node
		/// </param>
		/// <exception cref="System.InvalidOperationException">
		/// The target type specified for the content window does not support the
		/// IContentWindow interface.
		/// </exception>
		protected virtual void SetContentWindow(XmlNode taskNode)
		{
			// Creating from the node also caches the activation details that the parameterless
			// CreateContentWindow and WriteTaskInfoAttributes rely on.
			InitializeContentWindow(CreateContentWindow(taskNode));
		}

		/// <summary>
		/// Initializes a content window.
		/// </summary>
		/// <param name="window">
		/// The content window to be initialized
		/// </param>
		/// <exception cref="System.InvalidOperationException">
		/// The window is null.
		/// </exception>
		protected virtual void InitializeContentWindow(IContentWindow window)
		{
			if (window != null)
			{
				// _contentWindow is replaced only after Initialize returns. A null window throws
				// and leaves the previous window in place.
				window.Initialize(_appshell);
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
		/// </summary>
		/// <param name="taskNode">
		/// Loaded task node
		/// </param>
		protected virtual void SetIcon(XmlNode taskNode)
		{
			// A file-based icon takes precedence. The window's icon is used only when it reports a
			// positive handle.
			if (!SetFileBasedIcon(taskNode) && ContentWindowDefinesIcon())
			{
                _iconIndex = _appshell.ImageManager.AddIconToImageList(_contentWindow.GetName(), (IntPtr) _contentWindow.GetIcon());
			}
		}

		/// <summary>
		/// Creates the content window defined by the task node.
		/// </summary>
		/// <param name="taskNode">
		/// Loaded task node
		/// </param>
		/// <returns>
		/// The content window
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// The target type specified for the content window does not support the
		/// IContentWindow interface.
		/// </exception>
		protected IContentWindow CreateContentWindow(XmlNode taskNode)
		{
			// The cache is cleared first so that no activation details from an earlier load
			// survive. If creation then fails, the cache stays cleared.
			ClearContentWindowInfo();

			IContentWindow window = null;

			//Create an instance of the requested type
			object o = TypeFactory.CreateObject(taskNode);

			// A null or non-IContentWindow result fails this test and throws.
			if (o is IContentWindow)
			{
				window = (IContentWindow) o;
				//Decide if we should use COM or Reflection to create objects going forward for this task.  Cache away this decision as well as the info to create the object if on reflection.
				if (ActivationTypeNode.GetActivationType(taskNode) == ActivationType.SeparateAssembly)
				{
					_windowActivationType = ActivationType.SeparateAssembly;
					_contentWindowAssembly = ActivationTypeNode.GetAssemblyAttributeValue(taskNode);
					_contentWindowType = ActivationTypeNode.GetTypeAttributeValue(taskNode);
					_contentWindowCodeBase = ActivationTypeNode.GetCodebaseAttributeValue(taskNode);
				}
				else
				{
					_windowActivationType = ActivationType.IndependentProcess;
					_contentWindowProgID = ActivationTypeNode.GetProgIDAttributeValue(taskNode);
				}
			}
			else
			{
				string message = "Created window does not support the IContentWindow interface";
				throw new InvalidOperationException(message);
			}

			return window;
		}

		/// <summary>
		/// Creates a content window based on information passed in to the task.
		/// SHOULD NOT BE CALLED EXCEPT IN EXETREME CIRCUMSTANCES
		/// </summary>
		/// <returns>
		/// The content window
		/// </returns>
		protected IContentWindow CreateContentWindow()
		{
			IContentWindow window = null;
			object o = null;
			
			//Decide if we should use COM or Reflection to create objects.
			if (_windowActivationType == ActivationType.SeparateAssembly)
			{
				o = TypeFactory.CreateDotNetComponent(_contentWindowAssembly, _contentWindowType, _contentWindowCodeBase); 
			}
			else
			{
				o = TypeFactory.CreateCOMComponent(_contentWindowProgID);
			}

			if (o != null && o is IContentWindow)
			{
				window = (IContentWindow) o;
			}
			else
			{
				string message = "Created window does not support the IContentWindow interface";
				throw new InvalidOperationException(message);
			}

			return window;
		}

		/// <summary>
		///	Clears the existing task specific cached information.
		/// </summary>
		protected void ClearContentWindowInfo()
		{
			_windowActivationType = ActivationType.SeparateAssembly;
			_contentWindowType = null;
			_contentWindowAssembly = null;
			// The codebase resets to empty, not null, matching the field's initial value.
			_contentWindowCodeBase = string.Empty;
			_contentWindowProgID = null;
		}

		/// <summary>
		/// Returns whether or not the content window provides an icon
		/// </summary>
		/// <returns>
		/// <c>true</c> if the icon is provided otherwise <c>false</c>
		/// </returns>
		protected bool ContentWindowDefinesIcon()
		{
			// Zero or negative means the window has no icon.
			return _contentWindow.GetIcon() > 0;
		}
		
		/// <summary>
		/// Returns a reference to the window activation type attribute
		/// </summary>
		/// <param name="taskDocument">
		/// Target task document to append
		/// </param>
		/// <returns>
		/// ActivationType Attribute
		/// </returns>
		protected XmlAttribute GetWindowActivationTypeAttribute(XmlDocument taskDocument)
		{
			XmlAttribute windowActivationTypeAttr = taskDocument.CreateAttribute(ACTIVATION_TYPE_ATTRIBUTE);
			// The enum name is written, for example "SeparateAssembly".
			windowActivationTypeAttr.Value = _windowActivationType.ToString();
			
			return windowActivationTypeAttr;
		}

		/// <summary>
		/// Returns a reference to the window ProgID attribute
		/// </summary>
		/// <param name="taskDocument">
		/// Target task document to append
		/// </param>
		/// <returns>
		/// ProgID Attribute
		/// </returns>
		protected XmlAttribute GetWindowProgIDAttribute(XmlDocument taskDocument)
		{
			XmlAttribute windowProgIDAttr = taskDocument.CreateAttribute(PROGID_ATTRIBUTE);
			windowProgIDAttr.Value = _contentWindowProgID;
			
			return windowProgIDAttr;
		}

		/// <summary>
		/// Returns a reference to the window type attribute
		/// </summary>
		/// <param name="taskDocument">
		/// Target task document to append
		/// </param>
		/// <returns>
		/// Type Attribute
		/// </returns>
		protected XmlAttribute GetWindowTypeAttribute(XmlDocument taskDocument)
		{
			XmlAttribute windowTypeAttr = taskDocument.CreateAttribute(TYPE_ATTRIBUTE);
			windowTypeAttr.Value = _contentWindowType;
			
			return windowTypeAttr;
		}

		/// <summary>
		/// Returns a reference to the window assembly attribute
		/// </summary>
		/// <param name="taskDocument">
		/// Target task document to append
		/// </param>
		/// <returns>
		/// Assembly Attribute
		/// </returns>
		protected XmlAttribute GetWindowAssemblyAttribute(XmlDocument taskDocument)
		{
			XmlAttribute windowAssemblyAttr = taskDocument.CreateAttribute(ASSEMBLY_ATTRIBUTE);
			windowAssemblyAttr.Value = _contentWindowAssembly;
			
			return windowAssemblyAttr;
		}
		
		/// <summary>
		/// Returns a reference to the window codebase attribute
		/// </summary>
		/// <param name="taskDocument">
		/// Target task document to append
		/// </param>
		/// <returns>
		/// Codebase Attribute
		/// </returns>
		protected XmlAttribute GetWindowCodebaseAttribute(XmlDocument taskDocument)
		{
			XmlAttribute windowCodebaseAttribute = taskDocument.CreateAttribute(CODEBASE_ATTRIBUTE);
			windowCodebaseAttribute.Value = _contentWindowCodeBase;
			
			return windowCodebaseAttribute;
		}

		#region Protected Members

		/// <summary>
		/// Data member that holds a reference to the content window.
		/// </summary>
		protected IContentWindow _contentWindow = null;

		/// <summary>
		/// Cached task activation type required for object creation
		/// </summary>
		protected ActivationType _windowActivationType = ActivationType.SeparateAssembly;

		/// <summary>
		/// Type associated with this task
		/// </summary>
		protected string _contentWindowType = null;
		
		/// <summary>
		/// Assembly associated with this task
		/// </summary>
		protected string _contentWindowAssembly = null;
		
		/// <summary>
		/// Codebase associated with this task
		/// </summary>
		protected string _contentWindowCodeBase = string.Empty;

		/// <summary>
		/// ProgID associated with this task
		/// </summary>
        protected string _contentWindowProgID = null;

        #endregion
    }
}
