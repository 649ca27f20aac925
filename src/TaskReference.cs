using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using Sage.Activation;
using Sage.Diagnostics;
using Sage.Xml;

namespace Sage.UI.AppShell
{
    /// <summary>
    /// Class that provides a means of determining task names for task references
    /// </summary>
    internal abstract class TaskNameProvider
    {
        /// <summary>
        /// Lets a reference either follow its task's LongName or hold a fixed name.
        /// </summary>
        public abstract string Name { get;}
    }

    /// <summary>
    /// A <see cref="TaskNameProvider"/> implementation that simply stores
    /// and returns name passed to it
    /// </summary>
    internal class SimpleNameProvider : TaskNameProvider
    {
        private string _name;

        public SimpleNameProvider(string name)
        {
            _name = name;
        }

        public override string Name
        {
            get
            {
                return _name;
            }
        }

    }

    /// <summary>
    /// A <see cref="TaskNameProvider"/> implementation that looks up the long
    /// name of the referenced task to provide a task name
    /// </summary>
    internal class ReferencedTaskNameProvider : TaskNameProvider
    {
        private ITask _referenced_task;

        public ReferencedTaskNameProvider(ITask task)
        {
            _referenced_task = task;
        }

        public override string Name
        {
            get
            {
                // Read on every access, so renaming the task renames the reference until a fixed
                // name is set.
                return _referenced_task.LongName;
            }
        }

    }

    /// <summary>
    /// Represents a <see cref="ITaskReference">task reference</see> 
    /// that passes through all member implementations to the
    /// the referenced task
    /// </summary>
    public class TaskReference : ITaskReference
    {

        #region Private member data declarations

        /// <summary>
        /// Each reference gets its own GUID, separate from the task's ID. LoadAttributesFromXml
        /// replaces it when the XML carries a ReferenceID, so the ID survives a save and reload.
        /// </summary>
        private string _id				= System.Guid.NewGuid().ToString();
        private ITask _referencedTask	= null;
        private TaskNameProvider _nameProvider = null;
        private object _taggedObject	= null;

        #endregion

        #region Event declarations

        /// <summary>
        /// Event to indicate that task visible state has changed
        /// </summary>
        public event EventHandler VisibleChanged;
        /// <summary>
        /// Event to indicate that the task enabled state has changed
        /// </summary>
        public event EventHandler EnabledChanged;
        /// <summary>
        /// Event to indicate that the task reference was changed
        /// </summary>
        public event EventHandler ReferenceModified;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for task reference with referenced task
        /// </summary>
        /// <param name="referencedTask">Task to refer to</param>
        /// <exception cref="System.ArgumentNullException">Thrown when referenceTask parameter is null</exception>
        public TaskReference(ITask referencedTask)
        {
            // The task is checked only here and never reassigned in this class, so the later
            // ValidateReferencedTask calls cannot fail once construction succeeds.
            this.ValidateNonNullReference(referencedTask, "referenceTask");
            _referencedTask							= referencedTask;
            // By default the name follows the task's LongName.
            _nameProvider = new ReferencedTaskNameProvider(_referencedTask);

			//Hook into the referenced task's events to catch changes
			//in visible and enabled states so we can tell our users
			//about these events
			_referencedTask.VisibleChanged			+=new EventHandler(this.OnVisibleChanged);
			// These handlers keep this reference reachable for as long as the task is; every
			// reference made to a shared task adds its own pair.
			_referencedTask.EnabledChanged			+=new EventHandler(this.OnEnabledChanged);
        }

        #endregion

        /// <summary>
        /// Exposes the task reference's user defined name property
        /// </summary>
        public string Name
        {
            get
            {
                // Never null after construction, since every assignment creates a provider.
                ArgumentValidator.ValidateNonNullReference(_nameProvider, "NameProvider", "TaskReference");
                return _nameProvider.Name;
            }
            set
            {
                // Only a different value replaces the provider and raises ReferenceModified.
                // Assigning the current name keeps a LongName-following provider; any other value,
                // including null, fixes the name.
                if (_nameProvider == null || _nameProvider.Name != value)
                {
                    _nameProvider = new SimpleNameProvider(value);
                    this.OnReferenceModified();
                }
            }
        }

        /// <summary>
        /// Returns the referenced task
        /// </summary>
        public ITask ReferencedTask
        {
            get
            {
                return _referencedTask;
            }
        }

        #region ITaskReference Members

        /// <summary>
        /// Sets data associated with the reference
        /// </summary>
        public object Tag
        {
            get
            {
                return _taggedObject;
            }
            set
            {
                _taggedObject = value;
            }
        }
        #endregion

        #region ITask Members


        /// <summary>
        /// Initializes the underlying task
        /// </summary>
        /// <param name="appshell"></param>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        public void Initialize(IAppShell appshell)
        {
			this.ValidateReferencedTask();
			_referencedTask.Initialize(appshell);
        }

        /// <summary>
        /// Initializes the underlying task and references attributes
        /// from the given xml document to this reference
        /// </summary>
        /// <param name="appshell"></param>
        /// <param name="xmlTaskDefinition"></param>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        public void InitializeFromXml(IAppShell appshell, string xmlTaskDefinition)
        {
			this.ValidateReferencedTask();
			_referencedTask.InitializeFromXml(appshell, xmlTaskDefinition);
            // The task is initialized first, then reference attributes are read. This resets Name
            // to follow LongName unless the XML has a ReferenceName, discarding any name set
            // earlier.
            this.LoadAttributesFromXml(xmlTaskDefinition);
        }

        /// <summary>
        /// Gets the ID of the task reference
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
		public string ID
		{
			get
			{
				// Returns the reference's own ID, not the referenced task's.
				this.ValidateReferencedTask();
				return _id;
			}
            set
            {
                // Unlike Name, changing the ID raises no ReferenceModified.
                _id = value;
            }
		}

        /// <summary>
        /// Gets and sets the underlying task's long name
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        public string LongName
        {
            get
            {
                this.ValidateReferencedTask();
                return _referencedTask.LongName;
            }
            set
            {
                this.ValidateReferencedTask();
                _referencedTask.LongName = value;
            }
        }

        /// <summary>
        /// Gets and sets the underlying task's short name
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        public string ShortName
        {
            get
            {
                this.ValidateReferencedTask();
                return _referencedTask.ShortName;
            }
            set
            {
                this.ValidateReferencedTask();
                _referencedTask.ShortName = value;
            }
        }

        /// <summary>
        /// Gets the visible property of the underlying task
        /// </summary>
        public bool Visible
        {
            get
            {
                return _referencedTask.Visible;
            }
        }

        /// <summary>
        /// Gets the enabled property of the underlying task
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _referencedTask.Enabled;
            }
        }

        /// <summary>
        /// Gets the disabled reasons of the underlying task
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        public IList DisabledReasons
        {
            get
            {
                this.ValidateReferencedTask();
                return _referencedTask.DisabledReasons;
            }
        }

        /// <summary>
        /// Gets the icon index of the underlying task
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        public int IconIndex
        {
            get
            {
                this.ValidateReferencedTask();
                return _referencedTask.IconIndex;
            }
        }

        /// <summary>
        /// Gets the description of the underlying task
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        public string TypeDescription
        {
            get
            {
                this.ValidateReferencedTask();
                return _referencedTask.TypeDescription;
            }
        }

        /// <summary>
        /// Gets the underlying task's XML
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        public string Xml
        {
            get
            {
                ValidateReferencedTask();
                string taskXml = _referencedTask.Xml;
                // The returned XML carries ReferenceID and, for a fixed name, ReferenceName on its
                // TaskInfo element, which LoadAttributesFromXml reads back.
                taskXml = this.AddAttributesToXml(taskXml);
                return taskXml;
            }
        }

        /// <summary>
        /// Executes the underlying task
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>        
		public void Execute()
        {
            this.ValidateReferencedTask();
			// An IInnerTask is passed this reference, giving it access to the reference's Name, ID
			// and Tag.
			if (this.ReferencedTask is IInnerTask)
			{
                ((IInnerTask)this.ReferencedTask).Execute(this);
			}
			else
			{
				this.ReferencedTask.Execute();
			}
        }
        #endregion

        #region Private members
        /// <summary>
        /// Throws an exception if the reference passed is null
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="argumentName"></param>
        private void ValidateNonNullReference(object reference, string argumentName)
        {
            if (reference == null)
            {
                string message = string.Format("Invalid argument: Null {0}",
                    argumentName);
                throw new ArgumentNullException(argumentName, message);
            }
        }

        /// <summary>
        /// Verifies that a reference is not null
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        private void ValidateReferencedTask()
        {
            if (this._referencedTask == null)
            {
                string message = "Task reference not set";
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Fires event denoting that the visible state of the task has been changed.
        /// </summary>
        /// <param name="sender">Sender of triggering event</param>
        /// <param name="arguments">Standard empty event arguments</param>
        void OnVisibleChanged(object sender, EventArgs arguments)
        {
			if (VisibleChanged != null)
			{
				// Subscribers see this reference as the sender, not the underlying task.
				VisibleChanged(this, new EventArgs());
			}
        }

        /// <summary>
        /// Fires event denoting that the enabled state of the task has been changed.
        /// </summary>
        /// <param name="sender">Sender of triggering event</param>
        /// <param name="arguments">Standard empty event arguments</param>
		void OnEnabledChanged(object sender, EventArgs arguments)
		{
			if (EnabledChanged != null)
			{
				// As with VisibleChanged, the sender is this reference.
				EnabledChanged(this, new EventArgs());
			}
		}

        /// <summary>
        /// Fires event denoting that the reference has been changed.
        /// </summary>
        void OnReferenceModified()
        {
            if (ReferenceModified != null)
            {
                ReferenceModified(this, new EventArgs());
            }
        }

        #endregion

        /// <summary>
        /// Creates a clone of the underlying task
        /// </summary>
        /// <returns>A cloned task</returns>
        /// <exception cref="System.InvalidOperationException">Thrown when task not referenced</exception>
        public object Clone()
        {
            ValidateReferencedTask();
            // Returns a clone of the task, not a TaskReference; a task that does not implement
            // ICloneable makes the cast throw InvalidCastException.
            return ((ICloneable)_referencedTask).Clone();
        }

        /// <summary>
        /// Loads <see cref="ITaskReference"/> level attributes from
        /// xml to this  <see cref="ITaskReference"/>.
        /// </summary>
        /// <param name="xmlTaskDefinition">An xml description of the <see cref="ITaskReference"/></param>
        public void LoadAttributesFromXml(string xmlTaskDefinition)
        {
            // Resetting first means XML without a ReferenceName reverts the name to following
            // LongName, while a missing ReferenceID leaves the current ID. No ReferenceModified is
            // raised.
            _nameProvider = new ReferencedTaskNameProvider(_referencedTask);

            // Malformed XML throws here, after the name has already been reset.
            XPathDocument document = new XPathDocument(new StringReader(xmlTaskDefinition));
            XPathNavigator navigator = document.CreateNavigator();

            if (navigator != null)
            {
                // "//" matches TaskInfo at any depth, including the root, so both a full
                // definition and a bare TaskInfo element work; the first match is used.
                XPathNodeIterator nameNode = navigator.Select("//TaskInfo/@ReferenceName");
                if (nameNode.MoveNext())
                {
                    _nameProvider = new SimpleNameProvider(nameNode.Current.Value);
                }

                nameNode = navigator.Select("//TaskInfo/@ReferenceID");
                if (nameNode.MoveNext())
                {
                    _id = nameNode.Current.Value;
                }
            }
        }

        /// <summary>
        /// <see cref="ITaskReference"/> custom attributes are adding to underlying task xml
        /// </summary>
        /// <param name="taskXml">The underlying task's xml</param>
        /// <returns>The resulting task reference's xml</returns>
        private string AddAttributesToXml(String taskXml)
        {
            // We need to add the attributes listed below to the Xml resultant from the
            // underlying task reference

            String sXml = taskXml;

            XmlDocument xmlDoc = new XmlDataDocument();
            // With no resolver, external DTDs or entities are not fetched while the task XML is
            // parsed.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(taskXml);

            XmlNode xnTaskInfo = xmlDoc.SelectSingleNode("//TaskInfo");
            // Without a TaskInfo element, the original string is returned as given, not
            // reserialized.
            if (xnTaskInfo != null)
            {
                XmlAttribute attribute;
                attribute = xmlDoc.CreateAttribute("ReferenceID");
                attribute.Value = _id;
                // Append replaces an existing attribute of the same name, so XML that already
                // carries a ReferenceID gets this reference's value.
                xnTaskInfo.Attributes.Append(attribute);

                // If the name provider is not the default one, it is set by the user and should
                // be added to the Xml (TaskInfo/ReferenceName)
                if (!(_nameProvider is ReferencedTaskNameProvider)
                    && Name != null && Name.Length > 0)
                {
                    attribute = xmlDoc.CreateAttribute("ReferenceName");
                    attribute.Value = Name;
                    xnTaskInfo.Attributes.Append(attribute);
                }

                sXml = xmlDoc.OuterXml;
            }

            return sXml;
        }
    }

    /// <summary>
    /// Factory to create tasks
    /// </summary>
    public class TaskReferenceFactory : ITaskFactory
    {
        /// <summary>
        /// Initialize the task factory with an AppShell instance
        /// </summary>
        /// <param name="appshell">An AppShell instance</param>
        /// <exception cref="System.ArgumentNullException">Thrown when passed AppShell instance is null</exception>
        public void Initialize(IAppShell appshell)
        {
            this.ValidateNonNullReference(appshell, "appshell");
            this._appshell = appshell;
        }

        /// <summary>
        /// Constructs an ITask based on the passed task definition
        /// </summary>
        /// <param name="XmlTaskDefinition">The xml defining the task to be constructed</param>
        /// <returns>A new ITask</returns>
        public ITask CreateTask(string XmlTaskDefinition)
        {
            return this.CreateTask(false, XmlTaskDefinition);
        }

        /// <summary>
        /// Constructs an ITask based on the passed task definition
        /// </summary>
        /// <param name="attemptToReinitializeTask">Indicates if an existing task should
        /// be reinitialized using this task factory's current AppShell instance</param>
        /// <param name="XmlTaskDefinition">The xml defining the task to be constructed</param>
        /// <returns>A new ITask</returns>
        /// <exception cref="System.InvalidOperationException">Thrown when no AppShell is associated with the factory</exception>
        /// <remarks>
        /// Tasks are reinitialized only if they've already been created - thus the attemptTo
        /// portion of the parameter name.
        /// </remarks>
        public ITask CreateTask(bool attemptToReinitializeTask, string XmlTaskDefinition)
        {
            // Initialize must have run with a non-null AppShell, or this throws
            // InvalidOperationException.
            ValidateInitialization();

            XmlDocument xmlTaskDefinitionDocument = new XmlDocument();
            xmlTaskDefinitionDocument.XmlResolver = null;
            // Malformed XML throws XmlException before any task is looked up or created.
            xmlTaskDefinitionDocument.LoadXml(XmlTaskDefinition);

            XmlNode taskDefinitionNode = xmlTaskDefinitionDocument.DocumentElement;
            // Only a TaskInfo directly under the root counts; without one the ID is empty and a
            // new task is initialized without XML.
            XmlNode taskInfoNode = taskDefinitionNode.SelectSingleNode("child::TaskInfo");

            String taskId = this.GetTaskId(taskInfoNode);

            ITask newTask = null;

            // Only reuse a task if we can scare it up in our active tasks.
            // If we reuse a task we create a new Task Reference for that task
            // and then we reinitialize and load from xml the referenced task
            // just in case the xml holds updated information.
            if (TaskIsActive(taskId))
            {
                // A shared task gets a new TaskReference on each call, with a fresh GUID unless
                // the XML supplies a ReferenceID.
                TaskReference reference = new TaskReference(this.GetActiveTask(taskId));

                if (attemptToReinitializeTask)
                {
                    // Reinitializing the task directly and then loading reference attributes
                    // matches what reference.InitializeFromXml would do. Without the flag, the
                    // shared task keeps its current state.
                    reference.ReferencedTask.InitializeFromXml(_appshell, XmlTaskDefinition);
                }

                reference.LoadAttributesFromXml(XmlTaskDefinition);
                newTask = reference;
            }
            else
            {
                newTask = this.CreateNewTask(taskDefinitionNode, taskInfoNode);
            }

            return newTask;
        }

        /// <summary>
        /// Creates task 
        /// </summary>
        /// <param name="XmlTaskDefinition"></param>
        /// <returns>An <see cref="ITask"/></returns>
        public ITask CreateTaskReference(string XmlTaskDefinition)
        {
            // CreateTask already returns a TaskReference, so no further wrapping is done.
            return this.CreateTask(XmlTaskDefinition);
        }

        /// <summary>
        /// Allows removal of tasks from the active tasks so that new task
        /// instances will be created on calls to CreateTask.
        /// </summary>
        public static void ClearActiveTasks()
        {
            // The store is static and shared by all factories; clearing it leaves existing
            // references and their tasks untouched.
            lock (_activeTasks)
            {
                _activeTasks.Clear();
            }
        }

        #region Private members

        /// <summary>
        /// Static map from task ID to task, shared by every factory instance and locked on itself
        /// for each access.
        /// </summary>
        static readonly private System.Collections.SortedList _activeTasks = new System.Collections.SortedList();
        /// <summary>
        /// Holds the AppShell hosting this factory instance
        /// </summary>
        private IAppShell _appshell						= null;

        /// <summary>
        /// Throws a <see cref="System.ArgumentNullException"/> if reference is null.
        /// </summary>
        /// <param name="reference">The reference to check</param>
        /// <param name="argumentName">Name of the argument that is to be validated.
        /// This value is used in the construction of the exception thrown</param>
        private void ValidateNonNullReference(object reference, string argumentName)
        {
            if (reference == null)
            {
                string message = string.Format("Null {0}", argumentName);
                throw new System.ArgumentNullException(argumentName, message);
            }
        }

        /// <summary>
        /// Throws a <see cref="System.InvalidOperationException"/> exception when
        /// an AppShell instance was not passed into the task with the Initialize method.
        /// </summary>
        private void ValidateInitialization()
        {
            if (_appshell == null)
            {
                string message =  "Factory not initialized";
                throw new System.InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Looks up the Attribute "ID" of the taskInfo element passed to it
        /// </summary>
        /// <param name="taskInfo">The xml node with ID attribute</param>
        /// <returns>Value of "ID" attribute or an empty string</returns>
        private string GetTaskId(XmlNode taskInfo)
        {
            String taskId = String.Empty;
            if (taskInfo != null && taskInfo.Attributes.GetNamedItem("ID") != null)
            {
                taskId = taskInfo.Attributes.GetNamedItem("ID").Value;

            }
            return taskId;
        }

        private bool TaskIsActive(string taskId)
        {
            bool isActive = false;
            lock (_activeTasks)
            {
                isActive = _activeTasks.Contains(taskId);
            }
            return isActive;
        }

        private ITask GetActiveTask(string taskId)
        {
            ITask activeTask = null;

            lock (_activeTasks)
            {
                activeTask = (ITask)_activeTasks[taskId];
            }
            return activeTask;
        }

        private ITask CreateNewTask(XmlNode taskNode, XmlNode taskInfo)
        {
            // Whatever the type factory builds from the definition node must implement ITask, or
            // the cast throws InvalidCastException.
            TaskReference reference = new TaskReference((ITask)TypeFactory.CreateObject(taskNode));

            // Initialize the task.  If we have XML initialize the task using the XML.  If we
            // don't, default to initializing with a null task info element.
            if (taskInfo != null)
            {
                // Only the TaskInfo element is passed, so the task receives XML whose root is
                // TaskInfo, not the full definition.
                reference.InitializeFromXml(_appshell, taskInfo.OuterXml);
            }
            else
            {
                reference.Initialize(_appshell);
            }

            // Store the task so we don't create it again
            lock (_activeTasks)
            {
                // Keyed by the task's ID after initialization. TaskIsActive looks up the ID
                // attribute of the definition's TaskInfo, so reuse happens only when the two
                // match. Storing under an existing key replaces that entry, and a null ID throws
                // ArgumentNullException.
                _activeTasks[reference.ReferencedTask.ID] = reference.ReferencedTask;
            }

            return reference;

        }


        #endregion
    }
}
