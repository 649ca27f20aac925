// Stand-in for the maker's Sage.UI.Help library: a help provider component that hands help files
// and pages on to WinForms' own HelpProvider.
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sage.UI.Help
{
	/// <summary>
	/// Help for a form and its controls.
	/// </summary>
	public class HelpProvider : Component
	{
		private readonly System.Windows.Forms.HelpProvider _provider = new System.Windows.Forms.HelpProvider();
		private readonly Hashtable _helpPages = new Hashtable();
		private string _formHelpFile;
		private string _formHelpTopicPage;
		private Form _parent;

		/// <summary>
		/// Creates a help provider in the container.
		/// </summary>
		public HelpProvider(IContainer container)
		{
			container.Add(this);
		}

		/// <summary>
		/// Sets the help file of a control; null keeps the form's help file. WinForms' provider
		/// holds one help file, so another file becomes the form's.
		/// </summary>
		public void SetHelpFile(Control control, string helpFile)
		{
			if (helpFile != null)
			{
				FormHelpFile = helpFile;
			}
		}

		/// <summary>Sets the help page of a control.</summary>
		public void SetHelpPage(Control control, string page)
		{
			_helpPages[control] = page;
			Apply();
		}

		/// <summary>The form's help file.</summary>
		public string FormHelpFile
		{
			get { return _formHelpFile; }
			set { _formHelpFile = value; Apply(); }
		}

		/// <summary>The form's help page.</summary>
		public string FormHelpTopicPage
		{
			get { return _formHelpTopicPage; }
			set { _formHelpTopicPage = value; Apply(); }
		}

		/// <summary>The form whose help this is.</summary>
		public Form Parent
		{
			get { return _parent; }
			set { _parent = value; Apply(); }
		}

		/// <summary>
		/// Hands each control's help on to the WinForms provider.
		/// </summary>
		private void Apply()
		{
			_provider.HelpNamespace = _formHelpFile;
			foreach (DictionaryEntry entry in _helpPages)
			{
				Control control = (Control)entry.Key;
				_provider.SetHelpKeyword(control, (string)entry.Value);
				_provider.SetHelpNavigator(control, HelpNavigator.Topic);
				_provider.SetShowHelp(control, true);
			}
			if (_parent != null && _formHelpTopicPage != null)
			{
				_provider.SetHelpKeyword(_parent, _formHelpTopicPage);
				_provider.SetShowHelp(_parent, true);
			}
		}
	}
}
