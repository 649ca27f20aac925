using System.Xml;
using System.Collections;
using Sage.Xml;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// Internal use only.
	/// Allows for determination if a task is being used in a manner
	/// conformant with the policies set by the task
	/// </summary>
	internal class TaskPoliciesCollection
	{
		/// <summary>
		/// Holds ITaskPolicy entries in insertion order; duplicates are kept and applied once per
		/// entry.
		/// </summary>
		private ArrayList _policies			= new ArrayList();

		/// <summary>
		/// Adds a policy definition for a task for which this
		/// policy governs
		/// </summary>
		/// <param name="policy">A policy for a task</param>
		public void AppendPolicy(ITaskPolicy policy)
		{
			_policies.Add(policy);
		}

		/// <summary>
		/// Updates a given task in accoridance with the policies set
		/// </summary>
		/// <param name="task">A task</param>
		public void ApplyPolicies(ITask task)
		{
            IEnumerator policies = _policies.GetEnumerator();
            // Policies run in the order they were appended, so later policies act on the task as
            // earlier ones left it.
            while (policies.MoveNext())
            {
                ((ITaskPolicy)policies.Current).Apply(task);
            }
		}

		/// <summary>
		/// Creates a collection that holds the same policies
		/// </summary>
		public TaskPoliciesCollection Copy()
		{
			TaskPoliciesCollection copy = new TaskPoliciesCollection();
			// The copy shares the same policy instances; only the list itself is separate, so
			// clearing one leaves the other intact.
			copy._policies.AddRange(_policies);
			return copy;
		}

		/// <summary>
		/// Clears all policies from the collection
		/// </summary>
		public void Clear()
		{
            _policies.Clear();
		}

		/// <summary>
		/// Returns the count of policies applied
		/// </summary>
		public int Count
		{
			get
			{
				return _policies.Count;
			}
		}

		/// <summary>
		/// Writes the policies known to the collection to the given xml document
		/// </summary>
		/// <param name="taskDocument">The document to write the output to</param>
		/// <param name="taskPoliciesElement">An element representing the task policies container to write to</param>
		public void WriteTaskPolicies(XmlDocument taskDocument, XmlElement taskPoliciesElement)
		{
			// An empty collection writes nothing and leaves the element untouched.
			if (Count > 0)
			{
				//Use the document builder, as this will make
				//output much simpler to make.
				XmlDocumentBuilder builder = new XmlDocumentBuilder(taskDocument);
				IEnumerator policies = _policies.GetEnumerator();
				while (policies.MoveNext())
				{
					ITaskPolicy policy = (ITaskPolicy)policies.Current;
					builder.AddElementsFromXml(taskPoliciesElement, policy.Xml);
				}
			}
		}
	}
}
