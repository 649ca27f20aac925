// Stand-in for the maker's Sage.Xml library: building documents from XML fragments and unescaping text.
using System.Xml;

namespace Sage.Xml
{
	/// <summary>
	/// Adds elements to a document from XML strings.
	/// </summary>
	public class XmlDocumentBuilder
	{
		private readonly XmlDocument _document;

		/// <summary>
		/// Creates a builder for the document.
		/// </summary>
		public XmlDocumentBuilder(XmlDocument document)
		{
			_document = document;
		}

		/// <summary>
		/// Imports the elements of an XML fragment under the parent node.
		/// </summary>
		public void AddElementsFromXml(XmlNode parent, string xml)
		{
			XmlDocumentFragment fragment = _document.CreateDocumentFragment();
			fragment.InnerXml = xml;
			parent.AppendChild(fragment);
		}
	}

	/// <summary>
	/// Undoes XML escaping.
	/// </summary>
	public static class XmlStringEscape
	{
		/// <summary>
		/// Replaces the XML entities and character references of the text with their characters.
		/// </summary>
		public static string UnEscape(string text)
		{
			if (text == null || text.IndexOf('&') < 0)
			{
				return text;
			}
			XmlDocument document = new XmlDocument();
			XmlElement element = document.CreateElement("t");
			element.InnerXml = text.Replace("<", "&lt;");
			return element.InnerText;
		}
	}
}
