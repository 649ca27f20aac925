// Stand-in for the maker's Sage.UI.Themes library: the host's theme and the dialog colours it gives.
using System.Drawing;

namespace Sage.UI.Themes
{
	/// <summary>
	/// A theme of the host.
	/// </summary>
	public interface ITheme
	{
		/// <summary>Background colour of dialogs.</summary>
		Color DialogBackColor { get; }
		/// <summary>Text colour of dialogs.</summary>
		Color DialogForeColor { get; }
		/// <summary>The FlatStyle name of dialog buttons.</summary>
		string DialogButtonStyle { get; }
	}

	/// <summary>
	/// The dialog part of a theme.
	/// </summary>
	public class DialogTheme
	{
		private readonly ITheme _theme;

		/// <summary>
		/// Creates the dialog theme of a host theme.
		/// </summary>
		public DialogTheme(ITheme theme)
		{
			_theme = theme;
		}

		/// <summary>Background colour.</summary>
		public Color BackColor
		{
			get { return _theme.DialogBackColor; }
		}

		/// <summary>Text colour.</summary>
		public Color ForeColor
		{
			get { return _theme.DialogForeColor; }
		}

		/// <summary>The FlatStyle name of buttons.</summary>
		public string ButtonStyle
		{
			get { return _theme.DialogButtonStyle; }
		}
	}
}
