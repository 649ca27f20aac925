// Stand-in for the maker's Sage.UI.Help library: a help provider component that opens the form's
// help file at the page of the control that help is requested on, through WinForms' Help.ShowHelp.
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
		private readonly Hashtable _helpPages = new Hashtable();
		private Form _parent;

		/// <summary>
		/// Creates a help provider in the container.
		/// </summary>
		public HelpProvider(IContainer container)
		{
			container.Add(this);
		}

		/// <summary>
		/// Sets the help file of a control; null keeps the form's help file. This provider holds one
		/// help file, so another file becomes the form's.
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
			if (!_helpPages.Contains(control))
			{
				control.HelpRequested += OnHelpRequested;
			}
			_helpPages[control] = page;
		}

		/// <summary>The form's help file.</summary>
		public string FormHelpFile { get; set; }

		/// <summary>The form's help page.</summary>
		public string FormHelpTopicPage { get; set; }

		/// <summary>The form whose help this is.</summary>
		public Form Parent
		{
			get { return _parent; }
			set
			{
				if (_parent != null)
				{
					_parent.HelpRequested -= OnHelpRequested;
				}
				_parent = value;
				if (_parent != null)
				{
					_parent.HelpRequested += OnHelpRequested;
				}
			}
		}

		/// <summary>
		/// Opens the help file at the page of the control, or of the form; with no page, the help file itself.
		/// </summary>
		private void OnHelpRequested(object sender, HelpEventArgs e)
		{
			string page = sender == _parent ? FormHelpTopicPage : (string)_helpPages[sender];
			if (page == null)
			{
				System.Windows.Forms.Help.ShowHelp((Control)sender, FormHelpFile);
			}
			else
			{
				System.Windows.Forms.Help.ShowHelp((Control)sender, FormHelpFile, page);
			}
			e.Handled = true;
		}
	}
}
