using System;
using System.Xml;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using Sage.Activation;
using Sage.Messaging;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Sage.Remoting;
using Sage.Configuration;
using Sage.Diagnostics;
using Sage.UI.WindowsAPI;
using Sage.Xml;


namespace Sage.UI.AppShell
{
	/// <summary>
	/// Abstract base class for all tasks.
	/// </summary>
	/// <remarks>
	/// This class is the abstract base class for all tasks. All new tasks should derive from this
	/// class.<p/>
	/// </remarks>
	[ComVisible(false)]
	public abstract class BaseTask : MarshalByRefBase, ITask, ITaskElement, ICloneable, IInnerTask, Sage.Reflection.INamedProperty, IActiveTaskRegistryProvider, Sage.Messaging.IMessageTargetDispatcherProvider, ITaskStateManager
	{
		/// <summary>
		/// Maximum length of task names.
		/// </summary>
		public static int MAX_TASK_NAME_LENGTH = 75;
		/// <summary>
		/// The maximum length of the Task definition information.
		/// </summary>
		public static int MAX_TASK_DEFINITION_LENGTH = 10000;
		/// <summary>
		/// Icon file extention.
		/// </summary>
		public static string ICON_EXTENSION = ".ico";
        /// <summary>
        /// "//" matches a TaskInfo element at any depth, and OpenTaskNode takes the first one in
        /// document order.
        /// </summary>
        public static string XPATH_TASK_QUERY = "//TaskInfo";
		
		/// <summary>
		/// Task XML Document Element.
		/// </summary>
		public static string TASK_ELEMENT = "Task";
        /// <summary>
        /// Task info XML Document Element.
        /// </summary>
        public static string TASK_INFO_ELEMENT = "TaskInfo";
		/// <summary>
		/// Task ID XML attribute.
		/// </summary>
		public static string ID_ATTRIBUTE = "ID";
		/// <summary>
		/// Task Short name XML attribute.
		/// </summary>
		public static string SHORT_NAME_ATTRIBUTE = "ShortName";
        /// <summary>
        /// Task Long name XML attribute.
        /// </summary>
        public static string LONG_NAME_ATTRIBUTE = "LongName";

		/// <summary>
		/// Task name XML attribute. Deprecated - Use ShortName in new code.
		/// </summary>
		public static string NAME_ATTRIBUTE = "Name";
		/// <summary>
		/// Task icon file XML attribute.
		/// </summary>
		public static string ICON_ATTRIBUTE = "Icon";
		/// <summary>
		/// Task assembly attribute.
		/// </summary>
		public static string ASSEMBLY_ATTRIBUTE = "Assembly";
		/// <summary>
		/// Task type attribute.
		/// </summary>
		public static string TYPE_ATTRIBUTE = "Type";
		/// <summary>
		/// Codebase of assembly.
		/// </summary>
		public static string CODEBASE_ATTRIBUTE = "Codebase";
		/// <summary>
		/// Task ProgID attribute.
		/// </summary>
		public static string PROGID_ATTRIBUTE = "ProgID";
		/// <summary>
		/// Task activation type attribute.
		/// </summary>
		public static string ACTIVATION_TYPE_ATTRIBUTE = "ActivationType";
		/// <summary>
		/// Task policies container element.
		/// </summary>
		public static string POLICIES_ELEMENT = "TaskPolicies";
		/// <summary>
		/// Task extended task data container element.
		/// </summary>
		public static string EXTENDED_TASK_DATA_ELEMENT = "ExtendedTaskData";
		/// <summary>
		/// Task policy element.
		/// </summary>
		public static string POLICY_ELEMENT = "TaskPolicy";
		/// <summary>
		/// Task policy element that holds the execute-time policy of the task.
		/// </summary>
		public static string EXECUTE_POLICY_ELEMENT = "ExecutePolicy";
		/// <summary>
		/// Task policy information element.
		/// </summary>
		public static string POLICY_INFO_ELEMENT = "PolicyInfo";
		/// <summary>
		/// Task type attribute.
		/// </summary>
		public static string ACTION_ATTRIBUTE = "Action";

		#region IBaseTask Members
		/// <summary>
		/// Initializes the task
		/// </summary>
		/// <param name="appshell">Reference to the AppShell interface.</param>
		/// <remarks>
		///  This method is called by the AppShell after the task is created to allow the task to do
		/// one-time initialization and cleanup after the task has been removed from the AppShell.<p/>
		/// All Derived tasks should override the InitializeTask method to do their own initialization.
		/// </remarks>
		public void Initialize( Sage.UI.AppShell.IAppShell appshell ) 
		{
			AppShell = appshell;

			// The disabled icon is looked up before InitializeTask so that subclasses see it. This
			// needs _appshell, so it has to follow the assignment above.
			SetDefaultDisabledIconIndex();
			InitializeTask();
		}

		/// <summary>
		/// Initializes the task
		/// </summary>
		/// <param name="appshell">Reference to the Shell interface.</param>
		/// <param name="xmlTaskDefinition">The Xml task definition.</param>
		/// <remarks>
		///  This method is called by the AppShell after the task is created to allow the task to do
		/// one-time initialization and cleanup after the task has been removed from the AppShell.<p/>
		/// The task should use the xml definition to initialize itself. The xml definition will often
		/// come from a task that has been added by the user. The AppShell passes a copy of the xml 
		/// definition to this method.<p/>
		/// Derived tasks usually will not override this method. Tasks that need task specific initialization
		///  will override the LoadFromXml method to parse out specific information from the xml definition.<p/>
		/// </remarks>
		public void InitializeFromXml( Sage.UI.AppShell.IAppShell appshell, string xmlTaskDefinition )
		{
			AppShell = appshell;


			SetDefaultDisabledIconIndex();
			// This path never calls InitializeTask, so tasks built from XML do their own setup by
			// overriding LoadFromXml(XmlNode).
			LoadFromXml( xmlTaskDefinition );

			// Policies are applied only after LoadFromXml has filled the collection and set the
			// shell they are initialized with.
			ApplyPolicies();
		}

		/// <summary>
		/// Implements the ActiveTaskRegistry property on the ITask interface.
		/// </summary>
		public IActiveTaskRegistry ActiveTaskRegistry
		{
			get
			{
				
				// The registry is cached after the first lookup. If the shell does not implement
				// the provider, nothing is cached and every read throws.
				if( _activeTaskRegistry == null )
				{
					if(_appshell == null)
					{
						throw new NullReferenceException("Cannot get the IActiveTaskRegistry interface: AppShell interface has not been set.");
					}
					IActiveTaskRegistryProvider provider = _appshell as IActiveTaskRegistryProvider;
					if(provider == null)
					{
						throw new NotImplementedException("AppShell Does not implement IActiveTaskRegistryProvider");
					}
					_activeTaskRegistry = provider.ActiveTaskRegistry;
				}
				return _activeTaskRegistry;
			}
		}

		/// <summary>
		/// Implements the AppShell property on the ITask interface.
		/// </summary>
		private Sage.UI.AppShell.IAppShell AppShell
		{			
			set
			{
 				ArgumentValidator.ValidateNonNullReference(value, "appshell", this.GetType().Name);
				_appshell = value;			
			}
		}
		#endregion

		#region INamedProperty Members 

		/// <summary>
		/// Gets a property value.
		/// </summary>
		/// <param name="propName">The property name.</param>
		/// <returns>The property value.</returns>
		public object GetPropertyValue(string propName)
		{
			return _propertyInfo.GetPropertyValue(propName);
		}
		/// <summary>
		/// Sets a property value.
		/// </summary>
		/// <param name="propName">The property name.</param>
		/// <param name="val">The new value.</param>
		public void SetPropertyValue (string propName, object val)
		{
			_propertyInfo.SetPropertyValue(propName,val);
		}
		/// <summary>
		/// Tests for existance of property.
		/// </summary>
		/// <param name="propName">The property name.</param>
		/// <returns>True if the property exists.</returns>
		public bool HasProperty(string propName)
		{
			return _propertyInfo.HasProperty(propName);
		}

		#endregion

		#region ITask Members

		/// <summary>
		/// Implements the ID property on the ITask interface.
		/// </summary>
		public string ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		/// <summary>
		/// Implements the LongName property on the ITask interface.
		/// </summary>
		public string LongName
		{
			// The getter may return another name than the one set, because it asks the message
			// board once a shell is set. The setter checks for an empty value and the length limit
			// of 75, but names loaded from XML go straight to the field and skip those checks.
			get { return GetCustomName(_longName, "TASKITEM"); }	
			set 
			{ 
			
				ArgumentValidator.ValidateNonEmptyString(value, "LongName", this.GetType().Name);
				ArgumentValidator.ValidateMaxStringLength(value, "LongName", this.GetType().Name, MAX_TASK_NAME_LENGTH);
				_longName = value;
			}
		}

		/// <summary>
		/// Implements the ShortName property on the ITask interface.
		/// </summary>
		public string ShortName
		{
			
			get { return GetCustomName(_shortName, "TASKITEM"); }	
			set 
			{ 
				
				ArgumentValidator.ValidateNonEmptyString(value, "ShortName", this.GetType().Name);
				ArgumentValidator.ValidateMaxStringLength(value, "ShortName", this.GetType().Name, MAX_TASK_NAME_LENGTH);
				_shortName = value;
			}
		}
		
		/// <summary>
		/// Implements the Visible property on the ITask interface.
		/// </summary>
		public bool Visible
		{
			get { return StateManager.Visible; }
		}

		/// <summary>
		/// Implements the Enabled property on the ITask interface.
		/// </summary>
		public bool Enabled
		{
			get { return StateManager.Enabled; }
		}
		/// <summary>
		/// Disable reasons associated with the task.
		/// </summary>
		/// <remarks>
		/// Reasons are added and removed with the SetEnabled() method call.
		/// <seealso cref="SetEnabled"/>
		/// </remarks>
		public IList DisabledReasons
		{
			get { return StateManager.DisabledReasons; }
		}
		/// <summary>
		/// Gets the message target dispatcher for the task.
		/// </summary>
		public Sage.Messaging.IMessageTargetDispatcher MessageTargetDispatcher
		{
			get
			{
				if(_taskMessageTargetDispatcher == null)
				{
					if( _appshell == null)
					{
						throw new NullReferenceException("IAppShell interface has not been set. Cannot access TaskMessageTargetDispatcher.");
					}
					_taskMessageTargetDispatcher = new Sage.Messaging.MessageTargetDispatcher(_appshell.LocalMessageBoard);
				}
				return _taskMessageTargetDispatcher;
			}
		}

		/// <summary>
		/// Implements the IconIndex property on the ITask interface.
		/// </summary>
		public int IconIndex
		{
			get 
			{
				// A task that is hidden or disabled shows the disabled icon, whatever its own
				// index is.
				if( Enabled && Visible )
				{
					return _iconIndex;
				}
				else
				{
					return _disabledIconIndex;
				}
			}
		}

		/// <summary>
		/// Implements the TypeDescription property on the ITask interface.
		/// </summary>
		public string TypeDescription
		{
			get 
			{
				return GetTypeDescription();
			}
		}


		/// <summary>
		/// Gets and sets a copy of extended task information node.
		/// </summary>
		/// <remarks>
		/// Allows access to the XmlDocument ExteneedTaskData node as a
		/// xml node. Writing the Document node to xml is handled by the task.
		/// 
		/// <seealso cref="Sage.UI.AppShell.ITask"/>
		/// </remarks>
		public XmlNode ExtendedTaskDataNode
		{
			get { return _extendedTaskDataNode; }
			set 
			{
				_extendedTaskDataNode = value;
			}

		}

		/// <summary>
		/// Gets a string containing the definition of this task.
		/// </summary>
		/// <remarks>
		/// The task definition is xml that contains the type of the task and
		/// the values of properties that represent state.
		/// </remarks>
		public string Xml
		{
			get 
			{
				// A new document is built on each read, so changing the result leaves the task as
				// it is.
				return this.CreateTaskNode().OuterXml;
			}
		}
		/// <summary>
		/// Executes the task.
		/// </summary>
		/// <remarks>
		/// This method is called when an item has been selected,or otherwise
		/// invoked from within the AppShell.
		/// </remarks>
		public void Execute()
		{
			ExecuteTask(null);
		}
		/// <summary>
		/// Executes the task.
		/// </summary>
		/// <remarks>
		/// This method is called when an item has been selected,or otherwise
		/// invoked from within the AppShell.
		/// <param name="outerTask">The task that wraps this one.</param>
		/// </remarks>
		public void Execute(ITaskReference outerTask)
		{
			ExecuteTask(outerTask);
		}


		/// <summary>
		/// Notification that the ITask object's visible property has changed.
		/// </summary>
		/// <remarks>
		/// Useful for UI objects, such as toolbars, that have to show or hide
		/// a item on a timely be.
		/// </remarks>
		public event EventHandler VisibleChanged;

		/// <summary>
		/// Notifcation that the ITask object's enabled state changed.
		/// </summary>
		/// <remarks>
		/// Useful for UI objects, such as toolbars, that have to enable or disable
		/// a item on a timely be.
		/// </remarks>
		public event EventHandler EnabledChanged;

		#endregion

		#region ICloneable Members
		/// <summary>
		/// Implement IClonable so that this object may be cloned.
		/// </summary>
		/// <returns>A Clone of this object.</returns>
		public object Clone()
		{
			//Use the class's MemberwiseClone() method to create a shallow 
			//copy of the object.
			BaseTask copy = (BaseTask ) this.MemberwiseClone();

			//	Generate a new unique task ID
			copy._ID = Guid.NewGuid().ToString();
			
			copy._shortName = string.Copy(_shortName);

			//	The copy keeps its own state, policies, properties and listeners
			copy._realTaskStateManager = StateManager.Copy();
			copy._policies = _policies.Copy();
			copy._propertyInfo = new Sage.Reflection.PropertyResolver(copy);
			copy.VisibleChanged = null;
			copy.EnabledChanged = null;

			// CloneTask runs last, after the ID, state, policies and resolver have been separated,
			// so an override sees a copy that is already independent of these. Fields not reset
			// here, such as the shell, the long name, the execute policy and the extended data
			// node, are shared with the source by the memberwise copy.
			copy.CloneTask(this);
			// return the clone.
			return copy;
		}
		#endregion
		
		#region Policy support
		
		/// <summary>
		/// Collection of executable, policies.
		/// </summary>
		/// <remarks>
		/// Executable policies are associated with a task and enable common
		/// behavior to be specified at load time of the Shell.<p/>
		/// Policies are a type of Task Element.<p/>
		/// <seealso cref="ITaskPolicy"/>
		/// <seealso cref="ITaskElement"/>
		/// <seealso cref="AppendPolicy"/>
		/// <seealso cref="SetPolicies"/>
		/// </remarks>
		private TaskPoliciesCollection _policies = new TaskPoliciesCollection();

		/// <summary>
		/// Appends a policy to the list of policies for this task.
		/// </summary>
		/// <param name="policy">A object that implements the ITaskPolicy interface.</param>
		public void AppendPolicy(ITaskPolicy policy)
		{
			_policies.AppendPolicy(policy);
		}

		/// <summary>
		/// Applies policies owned by this task.
		/// </summary>
		public void ApplyPolicies()
		{
			_policies.ApplyPolicies(this);
		}


		#endregion
		
		#region SetEnabled and SetVisible methods
		
		/// <summary>
		/// Enables or disables a task.
		/// </summary>
		/// <param name="changer">The object making the change.</param>
		/// <param name="enabledVal">True to enable the task or false to disable.</param>
		/// <param name="reason">The reason for the change.</param>
		public void SetEnabled(object changer, bool enabledVal, string reason)
		{
			// The value is taken before the change, so a call that leaves Enabled unchanged raises
			// no event.
			bool preChangeEnable = Enabled;

			StateManager.SetEnabled(changer, enabledVal, reason);

			if(preChangeEnable != this.Enabled)
			{
				OnEnabledChanged();
			}
		}

		/// <summary>
		/// Implements the SetVisible method of the ITask interface.
		/// </summary>
		/// <param name="changer">The object making the change.</param>
		/// <param name="visibleVal">True to show the task or false to hide.</param>
		/// <param name="reason">The reason for the change.</param>
		public void SetVisible(object changer, bool visibleVal, string reason)
		{
			bool preChangeVisible = this.Visible;

			StateManager.SetVisible(changer, visibleVal, reason);
			
			if( preChangeVisible != this.Visible )
			{
				OnVisibleChanged();
			}
		}
		#endregion
		private TaskStateManager _realTaskStateManager;
		#region State Manager

		private TaskStateManager StateManager
		{
			get
			{
				// The state manager is made on first use, so state calls work even before
				// Initialize.
				if( _realTaskStateManager == null )
				{
					_realTaskStateManager = new TaskStateManager();
				}
				return _realTaskStateManager;
			}
		}
		#endregion
		#region Overridable Methods

		/// <summary>
		/// Executes the task specific behavior.
		/// </summary>
		/// <param name="outerTask">The task that wraps this one, or null.</param>
		protected abstract void ExecuteTask(ITaskReference outerTask);
	
		/// <summary>
		/// Sub class initialization called from Task Manager for Initialize.
		/// </summary>
		protected virtual void InitializeTask()
		{
			//Do nothing in base implementation.
		}

		/// <summary>
		/// Gets the description for the type of task it is.
		/// </summary>
		/// <returns>The type description.</returns>
		/// <remarks>
		/// Shell Task is the default implementation of this 
		/// method. Subclasses usually override this method
		/// to return the desired description.
		/// </remarks>
		protected virtual string GetTypeDescription()
		{
			return "Task";
		}
		/// <summary>
		/// Gets a Win32Window object that represents the
		/// window handle of the AppShell.
		/// </summary>
		/// <remarks>
		/// This method should be used instead of passing
		/// null as the dialog owner to a dialog to ensure
		/// modals are modal within the system rather than
		/// the desktop.<p/>
		/// The Win32Window object can be passed as the owner
		/// when showing .NET dialog objects.
		/// <seealso cref="Sage.UI.WindowsAPI.Win32Window"/>
		/// </remarks>
		protected Win32Window AppShellWindow
		{
			get
			{
				// The window is cached from the first read of the handle, and reading it before
				// Initialize throws, because _appshell is null.
				if( _appshellWindow == null )
				{
					_appshellWindow = new Win32Window( _appshell.WindowHandle);
				}
				return _appshellWindow;
			}
		}

		/// <summary>
		/// Gets a reference to the AppShell as a .NET Form object.
		/// Can pass this Form object as a dialog owner to
		/// modals and .NET dialogs.
		/// </summary>
		/// <remarks>
		/// This method should be used instead of passing
		/// null as the dialog owner to a dialog to ensure
		/// modals are modal within the system rather than
		/// the desktop.<p/>
		/// The Win32Window object can be passed as the owner
		/// when showing .NET dialog objects.
		/// <seealso cref="Sage.UI.WindowsAPI.Win32Window"/>
		/// </remarks>
		protected Form AppShellForm
		{
			get
			{
				if( _appshellForm == null )
				{
					// This throws InvalidCastException when the shell is not a Form.
					_appshellForm = (Form) _appshell;
				}
				return _appshellForm;
			}
		}

		/// <summary>
		/// Initializes the task from an Xml based task definition.
		/// </summary>
		/// <param name="taskNode">An XmlNode contained the task definition.</param>
		/// <remarks>
		/// Derived tasks may override this method to handle
		/// loading task specific information from the xml task definition.<p/>
		/// Subclasses may call base class methods as needed.
		/// <seealso cref="LoadFromXml( string )"/>
		/// </remarks>
		protected virtual void LoadFromXml( XmlNode taskNode )
		{
			// Steps run in this order, and a missing required attribute throws ArgumentException
			// with the earlier fields already overwritten.
			SetTaskID(taskNode);
			SetShortTaskName(taskNode);
			SetLongTaskName(taskNode);
			SetExtendedTaskData(taskNode);
			SetPolicies(taskNode);
		}

		/// <summary>
		/// Override this method to clone all task specific data.
		/// </summary>
		/// <remarks>
		/// This method is called by BaseTask when a Clone() method is
		/// called on a task. To clone task specific information override this
		/// method, reading from the taskInfo task property and writting to the 
		/// the new object.
		/// </remarks>
		/// <param name="source">The task to clone.</param>
		protected virtual void CloneTask( BaseTask source )
		{

		}

		/// <summary>
		/// Determines  if the task can execute.
		/// </summary>
		/// <returns>
		/// Returns false if the Task would not be able to execute if called. 
		/// </returns>
		/// <remarks>
		/// This default implementation uses policy to determine if the task is enabled.
		/// Sub classes should override this method and implement additional business
		/// logic for determining if a task can execute.
		/// </remarks>
		protected virtual bool CanTaskExecute()
		{
			// The execute policy is applied on every check, before the state is read, so it can
			// disable or hide the task first.
			if(_canExecutePolicy != null)
			{
				_canExecutePolicy.Apply(this);
			}
			return IsEnabledAndVisible();
		}
		#endregion
		#region write task information

		/// <summary>
		/// Write the attributes of the taskInfo element for this task.
		/// </summary>
		/// <param name="taskDocument">The xml document for the task.</param>
		/// <param name="taskInfoElement">The task info element.</param>
		/// <remarks>
		/// This implementation is the base and all tasks should call it.
		/// </remarks>
		protected virtual void WriteTaskInfoAttributes(XmlDocument taskDocument, XmlElement taskInfoElement)
		{
			taskInfoElement.Attributes.Append(GetTaskIDAttribute(taskDocument));
			taskInfoElement.Attributes.Append(GetShortTaskNameAttribute(taskDocument));
			taskInfoElement.Attributes.Append(GetLongTaskNameAttribute(taskDocument));

			// The Icon attribute is written only after an icon file was resolved; a null or empty
			// file name writes nothing.
			if(_iconFile != null && _iconFile.Length > 0)
			{
				taskInfoElement.Attributes.Append(GetIconFileAttribute(taskDocument));
			}
		}
		/// <summary>
		/// writes the extended task data attribute.
		/// </summary>
		/// <param name="taskDocument">The xml document for the task.</param>
		/// <param name="taskInfoElement">The task info element</param>
		protected void WriteExtendedTaskData(XmlDocument taskDocument, XmlElement taskInfoElement)
		{
			if(ExtendedTaskDataNode != null)
			{
				XmlNode node = taskDocument.ImportNode(ExtendedTaskDataNode, true);
				taskInfoElement.AppendChild(node);
			}
		}

		/// <summary>
		/// Writes the policies to the taskInfoElement.
		/// </summary>
		/// <remarks>
		/// This method will only add the policies element to the task if the task
		/// has policies.
		/// </remarks>
		/// <param name="taskDocument">The xml document for the task.</param>
		/// <param name="taskInfoElement">The task info element</param>
		protected void WriteTaskPolicies(XmlDocument taskDocument, XmlElement taskInfoElement) 
		{
			// The policies element is written only when there is something to hold, with the
			// execute policy ahead of the ordinary policies.
			if(_policies.Count > 0 || this._canExecutePolicy != null)
			{
				XmlElement e = taskDocument.CreateElement(POLICIES_ELEMENT);
				if(_canExecutePolicy != null)
				{
					XmlDocumentBuilder builder = new XmlDocumentBuilder(taskDocument);
					builder.AddElementsFromXml(e, _canExecutePolicy.Xml);
				}

				this._policies.WriteTaskPolicies(taskDocument, e);
				taskInfoElement.AppendChild(e);
			}
		}

		#endregion

		#region Task XML methods

		/// <summary>
		/// Loads the task from an Xml based task definition.
		/// </summary>
		/// <param name="xmlTaskDefinition">An Xml document as a string.</param>
		protected void LoadFromXml( string xmlTaskDefinition )
		{
			ArgumentValidator.ValidateNonEmptyString(xmlTaskDefinition, "xmlTaskDefinition", this.GetType().Name);
			
			XmlNode taskNode = OpenTaskNode (xmlTaskDefinition);
			LoadFromXml( taskNode );
		}

		/// <summary>
		/// Determines if the codebase attribute is required for the task.
		/// </summary>
		/// <returns>True when the codebase is required or false when it is not.</returns>
		/// <remarks>
		/// The default implementation determines if the codebase is required by examining
		/// the codebase of the EXE containing the task and the codebase of the DLL
		/// in which the derived task is defined. When they are not the same, this 
		/// method returns true.
		/// </remarks>
		private bool IsCodeBaseRequired()
		{
			// The folder of the task's assembly is compared, ignoring case, with the exe folder
			// once the trailing separator is trimmed, because GetDirectoryName returns no trailing
			// separator. For example "C:\App\" and "C:\App" match, so no Codebase is written.
			string derivedCodebase = Path.GetDirectoryName ( this.GetType().Assembly.Location);
			string exeCodebase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
		
			return !(String.Compare(derivedCodebase, exeCodebase, true) == 0 );
		}
		/// <summary>
		/// Generates the codebase attribute.
		/// </summary>
		/// <param name="taskDoc">The document the attribute belongs to.</param>
		/// <returns>The codebase attribute.</returns>
		private XmlAttribute GetCodeBaseAttribute(XmlDocument taskDoc)
		{
			string codebase = Path.GetDirectoryName ( this.GetType().Assembly.Location);
			XmlAttribute attr = taskDoc.CreateAttribute(CODEBASE_ATTRIBUTE);
			// The registered form of the folder is wrapped in square brackets, so a result R is
			// written as "[R]".
			attr.Value = string.Format("[{0}]", Sage.Configuration.PathRegistrar.RegisteredPathFromUrl(codebase));
			return attr;
		}

		/// <summary>
		/// Generates the Xml task node for the task.
		/// </summary>
		/// <returns>The task node for this task.</returns>
		protected XmlNode CreateTaskNode()
		{
			XmlDocument taskDoc = new XmlDocument();
			// The root Task element carries the activation type, the assembly, the type and an
			// optional codebase. Its TaskInfo child then gets its attributes, the extended data
			// and the policies, in that order.
			XmlNode taskNode = taskDoc.CreateElement(TASK_ELEMENT);

			taskDoc.AppendChild(taskNode);

			XmlAttribute attr = taskDoc.CreateAttribute(ACTIVATION_TYPE_ATTRIBUTE);
			// Every task is written with ActiveX activation, whatever its subclass.
			attr.Value = ActivationType.ActiveX.ToString();
			taskNode.Attributes.Append(attr);

			attr = taskDoc.CreateAttribute(ASSEMBLY_ATTRIBUTE);
			// Only the simple assembly name is written, with no version.
			attr.Value = this.GetType().Assembly.GetName().Name;
			taskNode.Attributes.Append(attr);

			attr =  taskDoc.CreateAttribute(TYPE_ATTRIBUTE);
			attr.Value = this.GetType().FullName;
			taskNode.Attributes.Append(attr);

			if(IsCodeBaseRequired())
			{
				taskNode.Attributes.Append(GetCodeBaseAttribute(taskDoc));
			}

			XmlElement taskInfoNode = taskDoc.CreateElement(TASK_INFO_ELEMENT);
			taskNode.AppendChild(taskInfoNode);
			WriteTaskInfoAttributes(taskDoc, taskInfoNode);
			WriteExtendedTaskData(taskDoc, taskInfoNode);
			WriteTaskPolicies(taskDoc, taskInfoNode);
		
			return taskNode;
		}
		/// <summary>
		/// Gets the Xml task node that is the root task node of the xml task definition .
		/// </summary>
		/// <param name="xmlTaskDefinition">The definition string.</param>
		/// <returns>The task root node.</returns>
		/// <remarks>This method will throw an exception if the definition
		/// contains no task info node.
		/// </remarks>
		protected XmlNode OpenTaskNode( string xmlTaskDefinition )
		{
			XmlNode retVal = null;
			
			XmlDocument taskDoc = new XmlDocument();
			taskDoc.LoadXml(xmlTaskDefinition);
			
            // LoadXml throws XmlException on malformed text, and a document without TaskInfo
            // throws ArgumentException.
            retVal = taskDoc.SelectSingleNode( XPATH_TASK_QUERY );
			if( retVal == null )
			{
				string message = "Attempting to load an XML task definition with no task node";				
				throw new ArgumentException( message, "xmlTaskDefinition");
			}
			return retVal;
		}
		/// <summary>
		/// Determines if the task is able to launch and should/
		/// be taken into consideration when launching tasks.
		/// </summary>
		/// <returns>True if the task is enabled and visible.</returns>
		protected bool IsEnabledAndVisible()
		{
			return this.Enabled && this.Visible;
		}
		/// <summary>
		/// Sets the task id.
		/// </summary>
		/// <param name="taskNode">The task node.</param>
		protected void SetTaskID(XmlNode taskNode)
		{
			if( taskNode.Attributes.GetNamedItem(ID_ATTRIBUTE) == null)
			{
				string message = "Attempting to load an XML task definition with no 'ID' attribute";				
				throw new ArgumentException( message, "taskDescription");
			}
			_ID = taskNode.Attributes.GetNamedItem(ID_ATTRIBUTE).Value;
		}
		
		/// <summary>
		/// Sets the short task name.
		/// </summary>
		/// <param name="taskNode">The task node.</param>
		protected void SetShortTaskName(XmlNode taskNode)
		{
			// ShortName wins over the older Name attribute, and one of the two is required. An
			// empty value is accepted, because only absence is checked.
			if( taskNode.Attributes.GetNamedItem(SHORT_NAME_ATTRIBUTE) == null)
			{
				//For backward compatibility with versions prior to 3.0 R1
				if( taskNode.Attributes.GetNamedItem(NAME_ATTRIBUTE) == null)
				{
					string message = "Attempting to load an XML task definition with no 'ShortName' attribute";				
					throw new ArgumentException( message, "taskDescription");
				}
				_shortName = taskNode.Attributes.GetNamedItem(NAME_ATTRIBUTE).Value;
			}
			else
			{
				_shortName = taskNode.Attributes.GetNamedItem(SHORT_NAME_ATTRIBUTE).Value;
			}
		}

		/// <summary>
		/// Sets the long task name.
		/// </summary>
		/// <param name="taskNode">The task node.</param>
		protected void SetLongTaskName(XmlNode taskNode)
		{
			// When only Name is present, the short and the long name both take its value.
			if( taskNode.Attributes.GetNamedItem(LONG_NAME_ATTRIBUTE) == null)
			{
				//For backward compatibility with versions prior to 3.0 R1
				if( taskNode.Attributes.GetNamedItem(NAME_ATTRIBUTE) == null)
				{
					string message = "Attempting to load an XML task definition with no 'ShortName' attribute";				
					throw new ArgumentException( message, "taskDescription");
				}
				_longName = taskNode.Attributes.GetNamedItem(NAME_ATTRIBUTE).Value;
			}
			else
			{
				_longName = taskNode.Attributes.GetNamedItem(LONG_NAME_ATTRIBUTE).Value;
			}
		}
		/// <summary>
		/// Utility function that creates an instance of a type that
		/// implements the ITaskPolicy interface and initialize the
		/// policy for use with the task.
		/// </summary>
		/// <param name="policyNode">
		/// The Xml node that defines the ITaskPolicy object.
		/// </param>
		/// <returns>
		/// The ITaskPolicy object defined in the policyNode.
		/// </returns>
		/// <remarks>
		/// This method is used to create task policies during Xml
		/// document based task initialization. The method assumes
		/// the policyNode is an Xml node that specifies the type
		/// of an object that implements the ITaskPolicy interface
		/// using the Activation xml format for specifying Objects.
		/// Exceptions from TypeFactory.CreateObject(XmlNode) are passed on.
		/// </remarks>
		private ITaskPolicy CreatePolicyObject( XmlNode policyNode )
		{
			ITaskPolicy retVal = null;
			try
			{
				// Exceptions from the factory reach the caller and stop the load.
				retVal = (ITaskPolicy)TypeFactory.CreateObject(policyNode);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			if( retVal != null )
			{
				//Process the "Action" attribute here
				XmlNode actionNode = policyNode.Attributes.GetNamedItem(ACTION_ATTRIBUTE);
				if( actionNode != null )
				{
					// Action is set before the policy is initialized, so the policy can use it
					// during initialization.
					retVal.Action = actionNode.Value;
				}
				
				//If there is <PolicyInfo> we'll call InitializeFromXml, otherwise we call
				//Initialize.
				XmlNode policyInfoNode = policyNode.SelectSingleNode("child::" + POLICY_INFO_ELEMENT);
				// With a PolicyInfo child the policy is initialized from its XML, otherwise from
				// the shell alone; either way _appshell must already be set.
				if( policyInfoNode != null )
				{
					retVal.InitializeFromXml(_appshell,policyInfoNode.OuterXml);
				}
				else
				{
					retVal.Initialize(_appshell);
				}
			}
						
			return retVal;
		}
		/// <summary>
		/// Loads the canexecute policy from the xml definition.
		/// </summary>
		/// <param name="policyNode">The xml policies node.</param>
		/// <remarks>
		/// The canexecute policy is the policy that determines if the task can be executed.
		/// The policy is expected to decide if the task is able to run. If it can't, then
		/// the task should disable itself. If queried by a toolbar, menubar or some other piece
		/// of UI, the task can make itself visible or invisible as well.
		/// </remarks>
		protected void SetCanExecutePolicy(XmlNode policyNode)
		{
			// Only a direct ExecutePolicy child is read. When it is absent the earlier execute
			// policy stays in place, since SetPolicies clears only the ordinary list.
			XmlNode policyElement = policyNode.SelectSingleNode("child::" + EXECUTE_POLICY_ELEMENT);
			if( policyElement != null )
			{
				this._canExecutePolicy = CreatePolicyObject(policyElement);
			}
		}

		/// <summary>
		/// Sets the task data to be stored in the tasks definition.
		/// </summary>
		/// <param name="taskNode">The node that contains the information.</param>
		/// <remarks>Tasks may implement a child element named <code>ExtendedTaskData</code>
		/// to save off task related data. Subclasses are responsible for 
		/// parsing, reading and writing the task data. The AppShellProvider
		/// and other users of ITask will treat the task data as an opaque, atomic
		/// element of information.<p/>
		/// Only one ExtendedTaskData element can be present in an XmlElement
		/// that represents a task.<p/>
		/// </remarks>
		protected void SetExtendedTaskData(XmlNode taskNode)
		{
			// This is the node from the parsed definition, or null when it is absent.
			// WriteExtendedTaskData imports a copy, so the stored node is never moved into another
			// document.
			ExtendedTaskDataNode = taskNode.SelectSingleNode("child::" + EXTENDED_TASK_DATA_ELEMENT);
		}
		/// <summary>
		/// Sets the policies for the task based on the <code>TaskPolicy</code> element
		/// within the task node.
		/// </summary>
		/// <param name="taskNode">The xml definition for a task.</param>
		protected void SetPolicies(XmlNode taskNode)
		{
			// Clearing first makes a reload replace the policy list instead of adding to it.
			_policies.Clear();
			XmlNode policies = taskNode.SelectSingleNode("child::" + POLICIES_ELEMENT);
			if( policies != null )
			{
				this.SetCanExecutePolicy(policies);
				XmlNodeList policyNodes = policies.SelectNodes("child::" + POLICY_ELEMENT);
				ITaskPolicy policyObj;
				foreach(XmlNode policyNode in policyNodes)
				{					
					// A policy that comes back null is skipped.
					policyObj = CreatePolicyObject(policyNode);
					if( policyObj != null )
					{
						_policies.AppendPolicy(policyObj);
					}
				}
			}
		}

		/// <summary>
		/// Determines if the specific icon file exists and has the .ico extension.
		/// </summary>
		/// <param name="fileName">A string containing an icon filename.</param>
		/// <returns>True if the file exists and has a .ico extension, False otherwise.</returns>
		protected bool IconExists(string fileName)
		{
			//Try to resolve the file name if it's unresolved
			string sIconFile = PathRegistrar.ResolveUrl(fileName);
			bool ret = false;

			//See if the file exists . . .
			if (Path.GetExtension(sIconFile).ToLower() == ICON_EXTENSION && File.Exists( sIconFile ))
			{	
				ret = true;
			}
		
			return ret;
		}
		/// <summary>
		/// Sets the icon index or file based on the taskNode definition.
		/// 
		/// </summary>
		/// <param name="taskNode">The task xml node.</param>
		/// <returns>True if the icon was added, False otherwise.</returns>
		protected bool SetFileBasedIcon(XmlNode taskNode)
		{			
			bool ret = false;
			// Is there an Icon attribute
			if( taskNode.Attributes.GetNamedItem(ICON_ATTRIBUTE) != null && this.IconExists(taskNode.Attributes.GetNamedItem(ICON_ATTRIBUTE).Value) )
			{
				//See if the file name is resolved . . .
				_iconFile = PathRegistrar.ResolveUrl(taskNode.Attributes.GetNamedItem(ICON_ATTRIBUTE).Value);				
				Icon smallIcon = null;
				Icon largeIcon = null;
				try
				{
					_iconFile = PathRegistrar.ResolveUrl(taskNode.Attributes.GetNamedItem(ICON_ATTRIBUTE).Value);
					
					// Both icons are disposed in the finally block once they have been added, so
					// the image manager has to copy them rather than keep their handles.
					smallIcon = Shell32.GetShellSmallIcon( _iconFile );
					largeIcon = Shell32.GetShellLargeIcon( _iconFile );
					
					// The key is the file name without its folder, so "C:\a\x.ico" and
					// "C:\b\x.ico" share the key "x.ico".
					string keyName = Path.GetFileName(_iconFile);
					
					// When both icons load they are added as a pair; when only one loads, that one
					// is used for both lists.
					if( smallIcon != null && largeIcon != null )
					{
						this._iconIndex = _appshell.ImageManager.AddIconsToImageList(keyName, smallIcon.Handle,largeIcon.Handle);
						ret = true;
					}
					else if( smallIcon != null )
					{
						this._iconIndex = _appshell.ImageManager.AddIconToImageList(keyName, smallIcon.Handle);
						ret = true;
					}
					else if( largeIcon != null )
					{
						this._iconIndex = _appshell.ImageManager.AddIconToImageList(keyName, largeIcon.Handle);
						ret = true;
					}						

				}
				catch(Exception )
				{
				}
				finally
				{
					if(smallIcon != null)
					{
						smallIcon.Dispose();
					}
					if(largeIcon != null)
					{
						largeIcon.Dispose();
					}
				}
			}			
			return ret;
		}
		#endregion

		#region unique task definition nodes
		/// <summary>
		/// Creates the task id definition.
		/// </summary>
		/// <param name="taskDocument">The task xml document.</param>
		/// <returns>A XmlAttribute </returns>
		protected XmlAttribute GetTaskIDAttribute(XmlDocument taskDocument)
		{
			XmlAttribute attr = taskDocument.CreateAttribute(ID_ATTRIBUTE);
			attr.Value = _ID;
			return attr;
		}
		/// <summary>
		/// Creates the short task name definition.
		/// </summary>
		/// <param name="taskDocument">The task xml document.</param>
		/// <returns>A XmlAttribute for the task.</returns>
		protected XmlAttribute GetShortTaskNameAttribute(XmlDocument taskDocument)
		{
			XmlAttribute attr = taskDocument.CreateAttribute(SHORT_NAME_ATTRIBUTE);
			attr.Value = _shortName;
			return attr;
		}
		/// <summary>
		/// Creates the long task name definition.
		/// </summary>
		/// <param name="taskDocument">The task xml document.</param>
		/// <returns>A XmlAttribute for the task.</returns>
		protected XmlAttribute GetLongTaskNameAttribute(XmlDocument taskDocument)
		{
			XmlAttribute attr = taskDocument.CreateAttribute(LONG_NAME_ATTRIBUTE);
			attr.Value = _longName;
			return attr;
		}
		/// <summary>
		/// Creates the icon file definition.
		/// </summary>
		/// <param name="taskDocument">The task xml document.</param>
		/// <returns>A XmlAttribute for the task.</returns>
		protected XmlAttribute GetIconFileAttribute(XmlDocument taskDocument)
		{
			XmlAttribute attr = taskDocument.CreateAttribute(ICON_ATTRIBUTE);
			attr.Value = _iconFile;
			return attr;
		}

		#endregion

		#region Helper methods
		
		/// <summary>
		/// Sets the property protecting subclass access to the AppShell's
		/// SetDisabledIconIndex method.
		/// </summary>
		private void SetDefaultDisabledIconIndex()
		{
			_disabledIconIndex = _appshell.ImageManager.IndexOfIcon("Unavailable");
		}
		
		/// <summary>
		/// Raises the VisibleChanged event.
		/// </summary>
		private void OnVisibleChanged()
		{
			if( VisibleChanged != null )
				VisibleChanged(this, new EventArgs());
		}
		
		/// <summary>
		/// Raises the EnabledChanged event.
		/// </summary>
		private void OnEnabledChanged()
		{
			if( EnabledChanged != null )
				EnabledChanged(this, new EventArgs());
		}

		/// <summary>
		/// Asks the message board for a custom name to use in place of the given name.
		/// </summary>
		/// <param name="orginalName">The name to replace.</param>
		/// <param name="catagory">The category of the name.</param>
		/// <returns>The custom name, or the original name if none was supplied.</returns>
		protected string GetCustomName(string orginalName, string catagory)
		{
			string customName = orginalName;
			// Before Initialize the name comes back unchanged.
			if( _appshell != null )
			{
				IMessageTypeDescriptor descriptor = new MessageTypeDescriptor();
				// For the category "TASKITEM" this gives "GET_CUSTOM_TASKITEM_NAME".
				descriptor.MessageId = string.Format("GET_CUSTOM_{0}_NAME", catagory);
				MessageResponseCollection responses = new MessageResponseCollection(_appshell.LocalMessageBoard.SendMessage(descriptor.Xml, orginalName));
				// Only the first success is used; more than one logs a warning.
				if( responses.SuccessCount > 0 )
				{
					if( responses.SuccessCount > 1 )
					{
						string message = "Recieved more than one response with a custom name. Only the first response will be used.";
						EventLogger.WriteMessage("ShellBaseTask", message, Sage.Diagnostics.MessageType.Warning);
					}
					if( responses.Successes.Item(0).ReturnParams.Find("CustomName") != null )
					{
						customName = responses.Successes.Item(0).ReturnParams.Find("CustomName").Text;
						// The reply text is unescaped before it is used.
						customName = XmlStringEscape.UnEscape(customName);
					}
				}
			}
			return customName;
		}
		#endregion
		#region protected fields	
		/// <summary>
		/// Each new task gets a fresh GUID. Loading from XML replaces it with the ID attribute, and
		/// Clone renews it.
		/// </summary>
		protected string _ID = Guid.NewGuid().ToString();

		protected Sage.UI.AppShell.IAppShell _appshell = null;
		/// <summary>
		/// Long task name.
		/// </summary>
		protected string	 _longName = string.Empty;

		/// <summary>
		/// Short task name
		/// </summary>
		protected string	 _shortName = string.Empty;
        
		/// <summary>
		/// Index 0 means the image list's first entry until SetFileBasedIcon succeeds.
		/// </summary>
		protected int			 _iconIndex = 0;
		
		/// <summary>
		/// -1 until Initialize looks up the "Unavailable" icon.
		/// </summary>
		protected int			 _disabledIconIndex = -1;

		protected string	 _iconFile = null;

		private IActiveTaskRegistry _activeTaskRegistry = null;

		/// <summary>
		/// Specifies a task's ability to be executed..
		/// </summary>
		private ITaskPolicy _canExecutePolicy = null;
		#endregion
		#region private fields	
		private IMessageTargetDispatcher _taskMessageTargetDispatcher = null;
		private Sage.Reflection.INamedProperty _propertyInfo = null;
		private Win32Window _appshellWindow = null;
		private Form _appshellForm = null;		
		/// <summary>
		/// The node containing task related data.
		/// </summary>
		private XmlNode _extendedTaskDataNode = null;

		#endregion
		#region constructor, destructor
		/// <summary>
		/// Creates an instance of a BaseTask object.
		/// </summary>
		public BaseTask()
		{
			// The resolver is bound to this instance, which is why Clone gives the copy its own.
			_propertyInfo = new Sage.Reflection.PropertyResolver(this);
		}
		#endregion
	}
}
