using System;
using System.Drawing;
using System.Windows.Forms;

namespace LJ_Sec
{
	/// <summary>
	/// Login is the start window: it logs the user in and opens the journal window
	/// </summary>
	public class Login : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbUserName;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.CheckBox chkRememberPassword;
		private System.Windows.Forms.Button btLogin;
		private System.Windows.Forms.Button btOptions;
		private System.Windows.Forms.Button btExit;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Config conf = Config.Instance;
		private Livejournal lj = Livejournal.Instance;
		private bool newlogin;			// True if the journal window asks for another login
		private LJEntries journal;

		/// <summary>
		/// newlogin: the journal window asks for another login, so there is no auto-login and a
		/// success only closes this window with OK
		/// </summary>
		public Login(bool newlogin)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.newlogin = newlogin;
			readsettings();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tbUserName = new System.Windows.Forms.TextBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.chkRememberPassword = new System.Windows.Forms.CheckBox();
			this.btLogin = new System.Windows.Forms.Button();
			this.btOptions = new System.Windows.Forms.Button();
			this.btExit = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "User Name:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Password:";
			// 
			// tbUserName
			// 
			this.tbUserName.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.tbUserName.Location = new System.Drawing.Point(80, 8);
			this.tbUserName.MaxLength = 15;
			this.tbUserName.Name = "tbUserName";
			this.tbUserName.Size = new System.Drawing.Size(180, 20);
			this.tbUserName.TabIndex = 1;
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(80, 36);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(180, 20);
			this.tbPassword.TabIndex = 3;
			// 
			// chkRememberPassword
			// 
			this.chkRememberPassword.Location = new System.Drawing.Point(80, 62);
			this.chkRememberPassword.Name = "chkRememberPassword";
			this.chkRememberPassword.Size = new System.Drawing.Size(180, 20);
			this.chkRememberPassword.TabIndex = 4;
			this.chkRememberPassword.Text = "Remember password";
			// 
			// btLogin
			// 
			this.btLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btLogin.Location = new System.Drawing.Point(8, 92);
			this.btLogin.Name = "btLogin";
			this.btLogin.Size = new System.Drawing.Size(80, 26);
			this.btLogin.TabIndex = 5;
			this.btLogin.Text = "Log in";
			this.btLogin.Click += new System.EventHandler(this.btLogin_Click);
			// 
			// btOptions
			// 
			this.btOptions.Location = new System.Drawing.Point(96, 92);
			this.btOptions.Name = "btOptions";
			this.btOptions.Size = new System.Drawing.Size(80, 26);
			this.btOptions.TabIndex = 6;
			this.btOptions.Text = "Options";
			this.btOptions.Click += new System.EventHandler(this.btOptions_Click);
			// 
			// btExit
			// 
			this.btExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btExit.Location = new System.Drawing.Point(184, 92);
			this.btExit.Name = "btExit";
			this.btExit.Size = new System.Drawing.Size(80, 26);
			this.btExit.TabIndex = 7;
			this.btExit.Text = "Exit";
			this.btExit.Click += new System.EventHandler(this.btExit_Click);
			// 
			// Login
			// 
			this.AcceptButton = this.btLogin;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btExit;
			this.ClientSize = new System.Drawing.Size(272, 126);
			this.Controls.Add(this.btExit);
			this.Controls.Add(this.btOptions);
			this.Controls.Add(this.btLogin);
			this.Controls.Add(this.chkRememberPassword);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.tbUserName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Login";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LJ-Sec Login";
			this.Shown += new System.EventHandler(this.Login_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Fills the fields from the configuration; the password only when it is remembered
		/// </summary>
		private void readsettings()
		{
			tbUserName.Text = conf.GC.LJUserName;
			tbPassword.Text = conf.GC.RememberPassword ? conf.UnencryptedPassword : "";
			chkRememberPassword.Checked = conf.GC.RememberPassword;
		}

		private void Login_Shown(object sender, System.EventArgs e)
		{
			// Log in at once when so configured, but not when asked for another login
			if (!newlogin && conf.GC.Autologin)
				btLogin_Click(sender, e);
		}

		private void btLogin_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			conf.GC.LJUserName = tbUserName.Text;
			conf.UnencryptedPassword = tbPassword.Text;
			conf.GC.RememberPassword = chkRememberPassword.Checked;
			// Login shows its own message when it fails
			if (lj.Login() != 0)
				return;
			lj.ValidLogon = true;
			conf.WriteConfig();
			if (newlogin)
			{
				DialogResult = DialogResult.OK;
				Close();
				return;
			}
			// The journal window takes over; closing it ends the program
			Hide();
			journal = new LJEntries();
			journal.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.journal_FormClosed);
			journal.Show();
		}

		private void journal_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			Close();
		}

		private void btOptions_Click(object sender, System.EventArgs e)
		{
			Options o = new Options();
			o.ConfigHasBeenSavedEvent += new CustomTypes.ConfigHasBeenSavedHandler(this.options_ConfigHasBeenSavedEvent);
			o.ShowDialog();
		}

		private void options_ConfigHasBeenSavedEvent(Options o, CustomTypes.ConfigHasBeenSaved e)
		{
			// The configuration may hold another login now
			readsettings();
		}

		private void btExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
