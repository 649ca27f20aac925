using System.Windows.Forms;

using Sage.UI.Controls;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// A content window that shows a web address or a local web page in a web browser.
	/// </summary>
	public class WebBrowserContentWindow : UserControl, IContentWindow
	{
		#region private fields
		private IAppShell _appshell = null;
		private string _document = null;
		private readonly WebBrowser _browser = new WebBrowser();
		#endregion

		/// <summary>
		/// Creates the window with its browser filling it.
		/// </summary>
		public WebBrowserContentWindow()
		{
			_browser.Dock = DockStyle.Fill;
			Controls.Add(_browser);
		}

		#region IContentWindow Members

		/// <summary>
		/// Keeps the AppShell.
		/// </summary>
		public void Initialize(IAppShell appshell)
		{
			_appshell = appshell;
		}

		/// <summary>
		/// Keeps the AppShell and shows the document, a web address or a local web page.
		/// </summary>
		public void InitializeWithArguments(IAppShell appshell, string document)
		{
			Initialize(appshell);
			_document = document;
			Text = document;
			_browser.Navigate(document);
		}

		/// <summary>
		/// The document shown.
		/// </summary>
		public string GetName()
		{
			return _document;
		}

		/// <summary>
		/// No icon of its own: 0.
		/// </summary>
		public int GetIcon()
		{
			return 0;
		}

		#endregion
	}
}
