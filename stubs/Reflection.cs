// Stand-in for the maker's Sage.Reflection library: named properties of an object.
using System;
using System.Reflection;

namespace Sage.Reflection
{
	/// <summary>
	/// An object whose properties are reached by name.
	/// </summary>
	public interface INamedProperty
	{
		/// <summary>Gets the value of the named property.</summary>
		object GetPropertyValue(string propName);
		/// <summary>Sets the value of the named property.</summary>
		void SetPropertyValue(string propName, object val);
		/// <summary>Tells whether the property exists.</summary>
		bool HasProperty(string propName);
	}

	/// <summary>
	/// Gets and sets the public properties of an object by name.
	/// </summary>
	public class PropertyResolver : INamedProperty
	{
		private readonly object _target;

		/// <summary>
		/// Creates a resolver for the target object.
		/// </summary>
		public PropertyResolver(object target)
		{
			_target = target;
		}

		/// <summary>Gets the value of the named property.</summary>
		public object GetPropertyValue(string propName)
		{
			return Find(propName).GetValue(_target, null);
		}

		/// <summary>Sets the value of the named property.</summary>
		public void SetPropertyValue(string propName, object val)
		{
			Find(propName).SetValue(_target, val, null);
		}

		/// <summary>Tells whether the target has a public property of that name.</summary>
		public bool HasProperty(string propName)
		{
			return _target.GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.Instance) != null;
		}

		private PropertyInfo Find(string propName)
		{
			PropertyInfo property = _target.GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
			if (property == null)
			{
				throw new ArgumentException(string.Format("{0} has no property '{1}'", _target.GetType().Name, propName), "propName");
			}
			return property;
		}
	}
}
