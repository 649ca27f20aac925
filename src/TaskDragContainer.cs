using System;
using Sage.Diagnostics;

namespace Sage.UI.AppShell
{
    /// <summary>
    /// Represents an object for holding a serializable version of ITasks
    /// </summary>
    public class TaskDragContainer : MarshalByRefObject
    {
		private readonly ITask _task = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="task">An ITask</param>
        /// <exception cref="System.ArgumentNullException">Thrown when an ITask instance is arg:task is null</exception>
		public TaskDragContainer(ITask task)
        {
			ArgumentValidator.ValidateNonNullReference(task, "task",
				"Shell TaskDragContainer");
			_task = task;
			// Nested references are unwrapped, so TaskXml is the innermost task's XML, without the
			// ReferenceID or ReferenceName that a TaskReference adds.
			while (_task is ITaskReference)
			{
				_task = ((ITaskReference)_task).ReferencedTask;
			}
		}

        /// <summary>
        /// Returns the XML of the task passed in the constructor
        /// </summary>
		public string TaskXml
		{
			get
			{
				return _task.Xml;
			}
		}
	}
}
