// Stand-in for the maker's Sage.Activation library: creating the objects that XML definitions name,
// written from the calls that tsShellTasks makes.
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

using Sage.Configuration;

namespace Sage.Activation
{
	/// <summary>
	/// How the object of a definition is created.
	/// </summary>
	public enum ActivationType
	{
		/// <summary>A .NET type named by Assembly and Type (a ProgID alone: a COM class).</summary>
		ActiveX,
		/// <summary>A .NET type in an assembly named by Assembly and Type.</summary>
		SeparateAssembly,
		/// <summary>A COM class named by ProgID.</summary>
		IndependentProcess
	}

	/// <summary>
	/// Reads the activation attributes of a definition node.
	/// </summary>
	public static class ActivationTypeNode
	{
		/// <summary>The node's ActivationType; ActiveX when it has none.</summary>
		public static ActivationType GetActivationType(XmlNode node)
		{
			string value = Attribute(node, "ActivationType");
			return value == null ? ActivationType.ActiveX : (ActivationType)Enum.Parse(typeof(ActivationType), value, true);
		}

		/// <summary>The node's Assembly attribute, or null.</summary>
		public static string GetAssemblyAttributeValue(XmlNode node)
		{
			return Attribute(node, "Assembly");
		}

		/// <summary>The node's Type attribute, or null.</summary>
		public static string GetTypeAttributeValue(XmlNode node)
		{
			return Attribute(node, "Type");
		}

		/// <summary>The node's Codebase attribute, or null.</summary>
		public static string GetCodebaseAttributeValue(XmlNode node)
		{
			return Attribute(node, "Codebase");
		}

		/// <summary>The node's ProgID attribute, or null.</summary>
		public static string GetProgIDAttributeValue(XmlNode node)
		{
			return Attribute(node, "ProgID");
		}

		private static string Attribute(XmlNode node, string name)
		{
			XmlNode attribute = node.Attributes.GetNamedItem(name);
			return attribute == null ? null : attribute.Value;
		}
	}

	/// <summary>
	/// Reads the object definitions of a document: elements with a Name attribute and the activation attributes.
	/// </summary>
	public class TypeReader
	{
		private readonly XPathNavigator _navigator;

		/// <summary>
		/// Creates a reader of the document.
		/// </summary>
		public TypeReader(XPathNavigator navigator)
		{
			_navigator = navigator;
		}

		/// <summary>
		/// The definition node of the name, or null.
		/// </summary>
		internal XmlNode FindDefinition(string name)
		{
			foreach (XPathNavigator definition in _navigator.Select("//*[@Name]"))
			{
				if (definition.GetAttribute("Name", string.Empty) == name)
				{
					XmlDocument document = new XmlDocument();
					document.LoadXml(definition.OuterXml);
					return document.DocumentElement;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Creates objects from their definitions.
	/// </summary>
	public class TypeFactory
	{
		private readonly TypeReader _reader;

		/// <summary>
		/// Creates a factory of the objects that the reader's document defines.
		/// </summary>
		public TypeFactory(TypeReader reader)
		{
			_reader = reader;
		}

		/// <summary>
		/// Creates the object defined under the name.
		/// </summary>
		public object GetLocalObject(string name)
		{
			XmlNode definition = _reader.FindDefinition(name);
			if (definition == null)
			{
				throw new ArgumentException(string.Format("No object is defined under the name '{0}'", name), "name");
			}
			return CreateObject(definition);
		}

		/// <summary>
		/// Creates the object that the node's ActivationType, Assembly, Type, Codebase or ProgID attributes name.
		/// </summary>
		public static object CreateObject(XmlNode node)
		{
			string assembly = ActivationTypeNode.GetAssemblyAttributeValue(node);
			if (ActivationTypeNode.GetActivationType(node) == ActivationType.IndependentProcess || assembly == null)
			{
				return CreateCOMComponent(ActivationTypeNode.GetProgIDAttributeValue(node));
			}
			return CreateDotNetComponent(assembly, ActivationTypeNode.GetTypeAttributeValue(node), ActivationTypeNode.GetCodebaseAttributeValue(node));
		}

		/// <summary>
		/// Creates an instance of the type from the assembly, loaded from the codebase folder when one is given ("[tsPath://Name/dir]" or a folder).
		/// </summary>
		public static object CreateDotNetComponent(string assemblyName, string typeName, string codebase)
		{
			Assembly assembly;
			string folder = codebase == null ? string.Empty : PathRegistrar.ResolveUrl(codebase.Trim('[', ']'));
			if (folder.Length > 0 && File.Exists(Path.Combine(folder, assemblyName + ".dll")))
			{
				assembly = Assembly.LoadFrom(Path.Combine(folder, assemblyName + ".dll"));
			}
			else
			{
				assembly = Assembly.Load(assemblyName);
			}
			return Activator.CreateInstance(assembly.GetType(typeName, true));
		}

		/// <summary>
		/// Creates a COM object by its ProgID.
		/// </summary>
		public static object CreateCOMComponent(string progID)
		{
			Type type = progID == null ? null : Type.GetTypeFromProgID(progID);
			if (type == null)
			{
				throw new TypeLoadException(string.Format("The COM class '{0}' is not registered on this machine", progID));
			}
			return Activator.CreateInstance(type);
		}
	}
}
