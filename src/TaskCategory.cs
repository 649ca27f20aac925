using System;
using System.Xml;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// Represents a task category used to categorize a task with
	/// an application hosted by the AppShell
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
    public class TaskCategory
    {
    	/// <summary>
		/// The maximum allowed length of a task category's path
		/// </summary>
		public const int MAX_PATH_LENGTH		= 2000;
        /// <summary>
        /// Name of the default category
        /// </summary>
        public const string Default             = "All";
        /// <summary>
        /// Name of the favorites category
        /// </summary>
        public const string Favorites           = "My Favorites";
        /// <summary>
        /// Name of the reports category
        /// </summary>
        public const string Reports             = "Reports";
        /// <summary>
        /// Name of the inquiries category
        /// </summary>
        public const string Inquiries           = "Inquiries";

        /// <summary>
        /// Holds the task categories display name
        /// </summary>
        private string _name = null;
        /// <summary>
        /// Holds the task categories folder path
        /// </summary>
        private string _path = null;
		/// <summary>
		/// Determines if category will be visible or not
		/// </summary>
		private bool _visible = false;

        /// <summary>
        /// Gets the task category's display name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets and sets the task category's folder path
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the path is longer than MAX_PATH_LENGTH</exception>
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                // Null is allowed; a path of exactly 2000 characters is accepted and 2001 is
                // rejected.
                if (value != null && value.Length > MAX_PATH_LENGTH)
                {
                    throw new System.ArgumentOutOfRangeException("value", MAX_PATH_LENGTH,
                        string.Format("Invalid path string. The maximum length for a path is {0}", MAX_PATH_LENGTH));
                }
                _path = value;
            }
        }

        /// <summary>
        /// Gets and sets whether the category is visible
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
            }
        }

        #region Constructor members
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlCategory">An XmlNode representing category element in a taskBar.xml document</param>
        public TaskCategory(XmlNode xmlCategory)
        {
            // Initialize from Xml
            this.FromXml(xmlCategory);
        }

        /// <summary>
        /// Constructor for a visible category
        /// </summary>
        /// <param name="name">The category's display name</param>
        /// <param name="path">The category's folder path</param>
        public TaskCategory(string name, string path) : this(name, path, true)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The category's display name</param>
        /// <param name="path">The category's folder path</param>
        /// <param name="visible">Whether the category is visible</param>
        public TaskCategory(string name, string path, bool visible)
        {
            _name = name;
            // Assigned through the property so the length check also applies here; a path over
            // MAX_PATH_LENGTH throws before visibility is stored.
            this.Path = path;
            _visible = visible;
        }
        #endregion

        /// <summary>
        /// Expects an element node, since Attributes is null for other node types. Attribute names
        /// are matched case-sensitively.
        /// </summary>
        private void FromXml(XmlNode xmlCategory)
        {
            // Name attribute
            XmlNode nameAttribute = xmlCategory.Attributes.GetNamedItem("Name");
            if (nameAttribute != null)
            {
                _name = nameAttribute.Value;
            }
            else
            {
                // Name has no setter, so a category read from XML is never left without a name.
                throw new System.ArgumentException(
                    "No 'Name' attribute found in task category.",
                    "xmlCategory");
            }
            // Use Path and Visible only if we need to
            XmlNode pathAttribute = xmlCategory.Attributes.GetNamedItem("Path");
            // Without the attribute the path stays null.
            if (pathAttribute != null)
            {
                // Also goes through the length check, so an overlong Path attribute fails the
                // whole load with ArgumentOutOfRangeException.
                this.Path		= pathAttribute.Value;
            }
			XmlNode visibleAttribute = xmlCategory.Attributes.GetNamedItem("Visible");
			if (visibleAttribute != null)
			{
				// XmlConvert accepts only "true", "false", "1" or "0" here and throws a
				// FormatException otherwise. Without the attribute the category stays hidden,
				// unlike the two-argument constructor, which makes it visible.
				_visible		= XmlConvert.ToBoolean(visibleAttribute.Value);
			}
        }
	}
}
