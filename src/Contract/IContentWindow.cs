using Sage.UI.AppShell;

namespace Sage.UI.Controls
{
	/// <summary>
	/// A window that shows content inside the AppShell.
	/// </summary>
	public interface IContentWindow
	{
		/// <summary>Initializes the window.</summary>
		void Initialize(IAppShell appshell);

		/// <summary>Initializes the window with its arguments, such as a document.</summary>
		void InitializeWithArguments(IAppShell appshell, string arguments);

		/// <summary>The window's name.</summary>
		string GetName();

		/// <summary>The window's icon handle, or 0 when it defines none.</summary>
		int GetIcon();
	}
}
