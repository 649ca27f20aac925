/*
 * Shows a dialog that asks for a web address and hands it back through URL. The constructor
 * rejects a null shell before building controls, and on Load the form takes its theme and help
 * file from that shell. OK is enabled only while the text box is non-empty, and clicking it copies
 * the text into the URL field.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Sage.Configuration;
using Sage.UI.Themes;

namespace Sage.UI.AppShell
{
	/// <summary> Summary description for AddWebLinkForm. </summary>
	public class AddWebLinkForm : System.Windows.Forms.Form
	{
		System.Windows.Forms.Label _urlLbl;
		System.Windows.Forms.TextBox _urlTxt;
		System.Windows.Forms.Button _okBtn;
		System.Windows.Forms.Button _cancelBtn;
		Sage.UI.Help.HelpProvider _helpProvider;
		/// <summary> Required designer variable. </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Stays empty unless OK is clicked, so a caller reading URL after Cancel gets an empty
		/// string.
		/// </summary>
		string _url = string.Empty;
		readonly IAppShell _appshell = null;

		public AddWebLinkForm(IAppShell appshell)
		{
			// Checked before anything else because Load and ApplyTheme dereference _appshell
			// without testing it.
			ValidateAppShell(appshell);
			_appshell = appshell;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public string URL
		{
			get { return _url; }
		}
			

		#region Windows Form Designer generated code
		/// <summary> Designer support - do not modify the contents of this method with the code editor. </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddWebLinkForm));
			this._urlLbl = new System.Windows.Forms.Label();
			this._urlTxt = new System.Windows.Forms.TextBox();
			this._okBtn = new System.Windows.Forms.Button();
			this._cancelBtn = new System.Windows.Forms.Button();
			this._helpProvider = new Sage.UI.Help.HelpProvider(this.components);
			this.SuspendLayout();
			// 
			// _urlLbl
			// 
			this._urlLbl.BackColor = System.Drawing.Color.Transparent;
			this._helpProvider.SetHelpFile(this._urlLbl, null);
			this._helpProvider.SetHelpPage(this._urlLbl, "AppShell_AddWebLink_AddressTextBox.htm");
			this._urlLbl.Location = new System.Drawing.Point(8, 16);
			this._urlLbl.Name = "_urlLbl";
			this._urlLbl.Size = new System.Drawing.Size(152, 16);
			this._urlLbl.TabIndex = 0;
			this._urlLbl.Text = "Address:";
			// 
			// _urlTxt
			// 
			this._urlTxt.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this._helpProvider.SetHelpFile(this._urlTxt, null);
			this._helpProvider.SetHelpPage(this._urlTxt, "AppShell_AddWebLink_AddressTextBox.htm");
			this._urlTxt.Location = new System.Drawing.Point(8, 32);
			this._urlTxt.Name = "_urlTxt";
			this._urlTxt.Size = new System.Drawing.Size(400, 20);
			this._urlTxt.TabIndex = 1;
			this._urlTxt.Text = "";
			this._urlTxt.TextChanged += new System.EventHandler(this._urlTxt_TextChanged);
			// 
			// _okBtn
			// 
			this._okBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._okBtn.BackColor = System.Drawing.Color.Transparent;
			this._okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okBtn.Enabled = false;
			this._helpProvider.SetHelpFile(this._okBtn, null);
			this._helpProvider.SetHelpPage(this._okBtn, "Common_OKButton.htm");
			this._okBtn.Location = new System.Drawing.Point(256, 64);
			this._okBtn.Name = "_okBtn";
			this._okBtn.Size = new System.Drawing.Size(72, 24);
			this._okBtn.TabIndex = 2;
			this._okBtn.Text = "&OK";
			this._okBtn.Click += new System.EventHandler(this._okBtn_Click);
			// 
			// _cancelBtn
			// 
			this._cancelBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._cancelBtn.BackColor = System.Drawing.Color.Transparent;
			this._cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._helpProvider.SetHelpFile(this._cancelBtn, null);
			this._helpProvider.SetHelpPage(this._cancelBtn, "Common_CancelButton.htm");
			this._cancelBtn.Location = new System.Drawing.Point(336, 64);
			this._cancelBtn.Name = "_cancelBtn";
			this._cancelBtn.TabIndex = 3;
			this._cancelBtn.Text = "&Cancel";
			// 
			// _helpProvider
			// 
			this._helpProvider.FormHelpFile = null;
			this._helpProvider.FormHelpTopicPage = null;
			this._helpProvider.Parent = null;
			// 
			// AddWebLinkForm
			// 
			this.AcceptButton = this._okBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._cancelBtn;
			this.ClientSize = new System.Drawing.Size(416, 102);
			this.Controls.Add(this._cancelBtn);
			this.Controls.Add(this._okBtn);
			this.Controls.Add(this._urlTxt);
			this.Controls.Add(this._urlLbl);
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(2000, 136);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(424, 136);
			this.Name = "AddWebLinkForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Web Link";
			this.Load += new System.EventHandler(this.AddWebLinkForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void _urlTxt_TextChanged(object sender, System.EventArgs e)
		{
			// Only the length is tested, so whitespace-only text still enables OK.
			_okBtn.Enabled = _urlTxt.Text.Length > 0;
		}

		private void _okBtn_Click(object sender, System.EventArgs e)
		{
			_url = _urlTxt.Text;
		}

		private void ValidateAppShell(IAppShell appshell) {
			if (appshell == null) {
				string msg = "A null AppShell interface was passed to the AddWebLink form";
				throw new System.ArgumentNullException("appshell", msg);
			}
		}

		private void AddWebLinkForm_Load(object sender, System.EventArgs e)
		{
			ApplyTheme();
			// Set at Load rather than in InitializeComponent because the help file name comes from
			// the shell.
			_helpProvider.Parent = this;
			string helpFileName = (string)_appshell.ApplicationInfo.GetPropertyValue("HelpFile");
			_helpProvider.FormHelpFile = Path.Combine(ConfigLocator.ResourceFolder, helpFileName);
		}

		private void ApplyTheme() {
			ITheme appshellTheme = _appshell.Theme;
			if (appshellTheme != null) {
				DialogTheme theme = new DialogTheme(appshellTheme);
				BackColor = theme.BackColor;
				ForeColor = theme.ForeColor;
				// The parse ignores case, so "flat" gives FlatStyle.Flat; a name matching no
				// FlatStyle member throws ArgumentException.
				this._okBtn.FlatStyle = (FlatStyle)Enum.Parse(typeof(FlatStyle), theme.ButtonStyle, true);
				this._cancelBtn.FlatStyle = (FlatStyle)Enum.Parse(typeof(FlatStyle), theme.ButtonStyle, true);
			}
		}
	}
}
