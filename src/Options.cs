/*
 * A settings dialog that fills its controls from the shared configuration singleton, lets the user
 * edit the server, proxy, login, repost and file settings, and copies them back only when Close is
 * pressed. readsettings fills the controls from conf.GC, isdifferent compares the controls against
 * conf.GC, and saveconfig copies the controls into conf.GC and writes it. The configuration and
 * journal file paths are staged in tempConfigFile and tempJournalFile until they are saved. On
 * Close a five-bit change mask is built and passed to ConfigHasBeenSavedEvent subscribers. Cancel
 * closes without calling saveconfig.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Xml.Serialization;


namespace LJ_Sec
{
	/// <summary>
	/// Options contains all the settable options
	///
	/// Entering data into the textboxes does not save it to the configuration automatically,
	/// you have to choose OK/close.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
		/// <summary>
		/// Proxy box
		/// </summary>
		private System.Windows.Forms.GroupBox Proxy;
		private System.Windows.Forms.TextBox proxyPassword;
		private System.Windows.Forms.TextBox proxyLogin;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox useLP;
		private System.Windows.Forms.TextBox proxyPort;
		private System.Windows.Forms.TextBox proxyURL;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox serverName;
		private System.Windows.Forms.Label label3;
		
		private System.Windows.Forms.Button CloseBttn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.GroupBox gbDefaultLogin;
		private System.Windows.Forms.TabControl tcLogins;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Button btCommunityList;
		private System.Windows.Forms.ComboBox cbCommunity;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.CheckBox keepPass;
		private System.Windows.Forms.TextBox userEdit;
		private System.Windows.Forms.TextBox passwdEdit;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.CheckBox chkRefreshJournalOnLogin;
		private System.Windows.Forms.CheckBox chkAutoLogin;
		
		private System.Windows.Forms.ComboBox cbServerRepost;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Button btGetListRepost;
		private System.Windows.Forms.ComboBox cbCommunityRepost;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox tbUserRepost;
		private System.Windows.Forms.TextBox tbPWRepost;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label lbConfigFile;

		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button btLoadConfig;
		private System.Windows.Forms.Button btChangeConfig;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button btChangeFileLocation;
		private System.Windows.Forms.Label lblJournalFileName;
		private System.Windows.Forms.CheckBox chkFollowLogin;
		private System.Windows.Forms.Button cmdCancel;
		/// <summary>
		/// Both are shared singletons, so once saved, values written here are seen by the rest of
		/// the program.
		/// </summary>
		private Config conf = Config.Instance;
		private Livejournal lj=Livejournal.Instance;
		/// <summary>
		/// Re-entrancy guard shared by the auto-login and remember-password handlers, so that
		/// setting one box from the other's handler does not bounce back.
		/// </summary>
		private bool checkevent;
		private System.Windows.Forms.ToolTip tt1;
		/// <summary>
		/// Paths chosen in this dialog. They reach conf.GC only through saveconfig or the
		/// configuration buttons.
		/// </summary>
		private String tempConfigFile;
		private String tempJournalFile;
		private System.Windows.Forms.Button btNewConfig;
		/// <summary>
		/// Set after a configuration is loaded or created. It makes CloseBttn_Click report every
		/// setting as changed.
		/// </summary>
		private bool configurationhasbeenloaded;
		private CustomTypes.ConfigHasBeenSavedHandler configHasBeenSavedHandler;

		public event CustomTypes.ConfigHasBeenSavedHandler ConfigHasBeenSavedEvent
		{
			// Synchronized accessors lock on the form instance, so concurrent add and remove calls
			// do not lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {configHasBeenSavedHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { configHasBeenSavedHandler -= value;}
		}
		/// <summary>
		/// Called by the constructor and again after a configuration is loaded or created, so it
		/// must leave every control consistent with conf.GC whatever the controls held before.
		/// </summary>
		private void readsettings()
		{
			// read the configuration into the structures
			serverName.Text = conf.GC.LJLoginURL;
			proxyURL.Text = conf.GC.ProxyURL;
			proxyPort.Text = conf.GC.ProxyPort;
			useLP.Checked = conf.GC.ProxyUseLogin;

			// if check said yes, there has to be a login and password
			if (useLP.Checked == true)
			{
				// Proxy credentials are loaded only when the login flag is set. Otherwise the
				// boxes keep their current text and stay disabled.
				proxyLogin.Text =  conf.GC.ProxyUserName ;
				proxyPassword.Text = conf.GC.ProxyPassword ;
			}
			        
			userEdit.Text = conf.GC.LJUserName;
			// if they have elected to save a password
			if ( conf.GC.RememberPassword==true)
			{
				// The else branch blanks the box, so a reload does not keep a password from the
				// previous configuration.
				passwdEdit.Text = conf.UnencryptedPassword;
			}

			else
			{
				passwdEdit.Text = "";
			}

			// An empty community means the user's own journal, shown as the placeholder item.
			// isdifferent, saveconfig and the TextChanged handlers map the placeholder back to an
			// empty string.
			if (conf.GC.LJCommunity == "")
			{
				cbCommunity.Text = "[your journal]";
			}
			else
			{
				// The box is a DropDownList, whose Text can only select an existing item, so the
				// saved community has to be added before it is selected.
				cbCommunity.Items.Add(conf.GC.LJCommunity);
				cbCommunity.Text = conf.GC.LJCommunity;
			}
			
			keepPass.Checked = conf.GC.RememberPassword;


			chkAutoLogin.Checked = conf.GC.Autologin;
			chkRefreshJournalOnLogin.Checked = conf.GC.RefreshOnLogin;
			
			// repost data
			cbServerRepost.Text = conf.GC.RepostURL;
			tbUserRepost.Text = conf.GC.RepostLogin;
			if (conf.GC.RememberPassword==true)
			{
				// The repost password follows the same remember-password flag as the main one.
				tbPWRepost.Text = conf.UnencryptedRepostPassword;
			}
			else
			{
				tbPWRepost.Text="";
			}

			if (conf.GC.RepostCommunity == "")
			{
				cbCommunityRepost.Text = "[your journal]";
			}
			else
			{
				cbCommunityRepost.Items.Add(conf.GC.RepostCommunity);
				cbCommunityRepost.Text = conf.GC.RepostCommunity;
			}


			tempConfigFile=conf.GC.ConfigurationFileName;
			changeconfiglabel(tempConfigFile);

			// Assigning Text above can fire the TextChanged handlers, which rewrite the journal
			// label. Setting the label here last leaves it showing the value from the
			// configuration.
			tempJournalFile=conf.GetJournalFileName();
			changejournallabel(tempJournalFile);
			// When the journal name follows the login it is derived, so manual choice of the file
			// is disabled.
			btChangeFileLocation.Enabled = !conf.GC.JournalFollowsLogin;
			chkFollowLogin.Checked = conf.GC.JournalFollowsLogin;
		}
		
		/// <summary>
		/// Shows the journal file name in its label and tooltip.
		/// </summary>
		private void changejournallabel(String sFile)
		{
			// The line break puts the path under its caption. The tooltip shows the whole path
			// when the label is too narrow to display it.
			lblJournalFileName.Text = "Journal file name:\r\n" + sFile;
			tt1.SetToolTip(lblJournalFileName, "Journal file name:\r\n" + sFile);
		}
		/// <summary>
		/// Shows the configuration file name in its label and tooltip.
		/// </summary>
		private void changeconfiglabel(String sFile)
		{
			lbConfigFile.Text = "Current configuration file:\r\n" + sFile;
			tt1.SetToolTip(lbConfigFile, "Current configuration file:\r\n" + sFile);
		}


		/// <summary>
		/// InitializeComponent must run first, because readsettings writes into the controls it
		/// creates.
		/// </summary>
		public Options()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();			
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Options));
			this.Proxy = new System.Windows.Forms.GroupBox();
			this.proxyPassword = new System.Windows.Forms.TextBox();
			this.proxyLogin = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.useLP = new System.Windows.Forms.CheckBox();
			this.proxyPort = new System.Windows.Forms.TextBox();
			this.proxyURL = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.serverName = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.CloseBttn = new System.Windows.Forms.Button();
			this.gbDefaultLogin = new System.Windows.Forms.GroupBox();
			this.tcLogins = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.chkRefreshJournalOnLogin = new System.Windows.Forms.CheckBox();
			this.chkAutoLogin = new System.Windows.Forms.CheckBox();
			this.btCommunityList = new System.Windows.Forms.Button();
			this.cbCommunity = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.keepPass = new System.Windows.Forms.CheckBox();
			this.userEdit = new System.Windows.Forms.TextBox();
			this.passwdEdit = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.cbServerRepost = new System.Windows.Forms.ComboBox();
			this.label12 = new System.Windows.Forms.Label();
			this.btGetListRepost = new System.Windows.Forms.Button();
			this.cbCommunityRepost = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.tbUserRepost = new System.Windows.Forms.TextBox();
			this.tbPWRepost = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.lbConfigFile = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btNewConfig = new System.Windows.Forms.Button();
			this.btChangeConfig = new System.Windows.Forms.Button();
			this.btLoadConfig = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.chkFollowLogin = new System.Windows.Forms.CheckBox();
			this.btChangeFileLocation = new System.Windows.Forms.Button();
			this.lblJournalFileName = new System.Windows.Forms.Label();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.tt1 = new System.Windows.Forms.ToolTip(this.components);
			this.Proxy.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.gbDefaultLogin.SuspendLayout();
			this.tcLogins.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// Proxy
			// 
			this.Proxy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Proxy.Controls.Add(this.proxyPassword);
			this.Proxy.Controls.Add(this.proxyLogin);
			this.Proxy.Controls.Add(this.label7);
			this.Proxy.Controls.Add(this.label6);
			this.Proxy.Controls.Add(this.useLP);
			this.Proxy.Controls.Add(this.proxyPort);
			this.Proxy.Controls.Add(this.proxyURL);
			this.Proxy.Controls.Add(this.label5);
			this.Proxy.Controls.Add(this.label4);
			this.Proxy.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.Proxy.Location = new System.Drawing.Point(8, 64);
			this.Proxy.Name = "Proxy";
			this.Proxy.Size = new System.Drawing.Size(496, 112);
			this.Proxy.TabIndex = 1;
			this.Proxy.TabStop = false;
			this.Proxy.Text = "Proxy";
			// 
			// proxyPassword
			// 
			this.proxyPassword.Enabled = false;
			this.proxyPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.proxyPassword.Location = new System.Drawing.Point(288, 80);
			this.proxyPassword.Name = "proxyPassword";
			this.proxyPassword.PasswordChar = '*';
			this.proxyPassword.Size = new System.Drawing.Size(100, 20);
			this.proxyPassword.TabIndex = 4;
			this.proxyPassword.Text = "";
			// 
			// proxyLogin
			// 
			this.proxyLogin.Enabled = false;
			this.proxyLogin.Location = new System.Drawing.Point(80, 80);
			this.proxyLogin.Name = "proxyLogin";
			this.proxyLogin.Size = new System.Drawing.Size(100, 20);
			this.proxyLogin.TabIndex = 3;
			this.proxyLogin.Text = "";
			// 
			// label7
			// 
			this.label7.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label7.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label7.Location = new System.Drawing.Point(232, 80);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(48, 16);
			this.label7.TabIndex = 6;
			this.label7.Text = "Password: ";
			// 
			// label6
			// 
			this.label6.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label6.Location = new System.Drawing.Point(32, 80);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(40, 16);
			this.label6.TabIndex = 5;
			this.label6.Text = "Login: ";
			// 
			// useLP
			// 
			this.useLP.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.useLP.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.useLP.Location = new System.Drawing.Point(16, 48);
			this.useLP.Name = "useLP";
			this.useLP.Size = new System.Drawing.Size(160, 24);
			this.useLP.TabIndex = 2;
			this.useLP.Text = "Use Login and Password";
			this.useLP.CheckedChanged += new System.EventHandler(this.useLP_CheckedChanged);
			// 
			// proxyPort
			// 
			this.proxyPort.Location = new System.Drawing.Point(288, 24);
			this.proxyPort.Name = "proxyPort";
			this.proxyPort.Size = new System.Drawing.Size(100, 20);
			this.proxyPort.TabIndex = 1;
			this.proxyPort.Text = "";
			// 
			// proxyURL
			// 
			this.proxyURL.Location = new System.Drawing.Point(80, 24);
			this.proxyURL.Name = "proxyURL";
			this.proxyURL.Size = new System.Drawing.Size(160, 20);
			this.proxyURL.TabIndex = 0;
			this.proxyURL.Text = "";
			// 
			// label5
			// 
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label5.Location = new System.Drawing.Point(256, 24);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(32, 16);
			this.label5.TabIndex = 1;
			this.label5.Text = "Port: ";
			// 
			// label4
			// 
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label4.Location = new System.Drawing.Point(8, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 16);
			this.label4.TabIndex = 0;
			this.label4.Text = "Proxy URL:";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.serverName);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(496, 51);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Service";
			// 
			// serverName
			// 
			this.serverName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.serverName.FormattingEnabled = true;
			this.serverName.Items.AddRange(new object[] {
															"http://www.livejournal.com/interface/flat",
															"http://www.greatestjournal.com/interface/flat",
															"http://www.deadjournal.com/interface/flat",
															"http://www.blurty.com/interface/flat",
															"http://www.aboutmylife.net/interface/flat",
															"http://www.journalfen.net/interface/flat",
															"http://www.insanejournal.com/interface/flat"});
			this.serverName.Location = new System.Drawing.Point(90, 18);
			this.serverName.Name = "serverName";
			this.serverName.Size = new System.Drawing.Size(400, 21);
			this.serverName.TabIndex = 0;
			this.serverName.Text = "http://www.livejournal.com/interface/flat";
			this.serverName.TextChanged += new System.EventHandler(this.serverName_TextChanged);
			// 
			// label3
			// 
			this.label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label3.Location = new System.Drawing.Point(12, 17);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(171, 25);
			this.label3.TabIndex = 2;
			this.label3.Text = "Server URL:";
			// 
			// CloseBttn
			// 
			this.CloseBttn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.CloseBttn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CloseBttn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.CloseBttn.Location = new System.Drawing.Point(397, 516);
			this.CloseBttn.Name = "CloseBttn";
			this.CloseBttn.Size = new System.Drawing.Size(107, 26);
			this.CloseBttn.TabIndex = 5;
			this.CloseBttn.Text = "Close";
			this.CloseBttn.Click += new System.EventHandler(this.CloseBttn_Click);
			// 
			// gbDefaultLogin
			// 
			this.gbDefaultLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gbDefaultLogin.Controls.Add(this.tcLogins);
			this.gbDefaultLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbDefaultLogin.Location = new System.Drawing.Point(8, 182);
			this.gbDefaultLogin.Name = "gbDefaultLogin";
			this.gbDefaultLogin.Size = new System.Drawing.Size(496, 197);
			this.gbDefaultLogin.TabIndex = 2;
			this.gbDefaultLogin.TabStop = false;
			this.gbDefaultLogin.Text = "Login Defaults";
			// 
			// tcLogins
			// 
			this.tcLogins.Controls.Add(this.tabPage1);
			this.tcLogins.Controls.Add(this.tabPage2);
			this.tcLogins.Location = new System.Drawing.Point(6, 19);
			this.tcLogins.Name = "tcLogins";
			this.tcLogins.SelectedIndex = 0;
			this.tcLogins.Size = new System.Drawing.Size(484, 174);
			this.tcLogins.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage1.Controls.Add(this.chkRefreshJournalOnLogin);
			this.tabPage1.Controls.Add(this.chkAutoLogin);
			this.tabPage1.Controls.Add(this.btCommunityList);
			this.tabPage1.Controls.Add(this.cbCommunity);
			this.tabPage1.Controls.Add(this.label8);
			this.tabPage1.Controls.Add(this.keepPass);
			this.tabPage1.Controls.Add(this.userEdit);
			this.tabPage1.Controls.Add(this.passwdEdit);
			this.tabPage1.Controls.Add(this.label2);
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(476, 148);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Main Journal";
			// 
			// chkRefreshJournalOnLogin
			// 
			this.chkRefreshJournalOnLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkRefreshJournalOnLogin.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkRefreshJournalOnLogin.Location = new System.Drawing.Point(278, 57);
			this.chkRefreshJournalOnLogin.Name = "chkRefreshJournalOnLogin";
			this.chkRefreshJournalOnLogin.Size = new System.Drawing.Size(183, 20);
			this.chkRefreshJournalOnLogin.TabIndex = 6;
			this.chkRefreshJournalOnLogin.Text = "Refresh journal on login";
			// 
			// chkAutoLogin
			// 
			this.chkAutoLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkAutoLogin.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkAutoLogin.Location = new System.Drawing.Point(278, 31);
			this.chkAutoLogin.Name = "chkAutoLogin";
			this.chkAutoLogin.Size = new System.Drawing.Size(183, 20);
			this.chkAutoLogin.TabIndex = 5;
			this.chkAutoLogin.Text = "Auto-login";
			this.chkAutoLogin.CheckedChanged += new System.EventHandler(this.chkAutoLogin_CheckedChanged);
			// 
			// btCommunityList
			// 
			this.btCommunityList.Location = new System.Drawing.Point(73, 81);
			this.btCommunityList.Name = "btCommunityList";
			this.btCommunityList.Size = new System.Drawing.Size(180, 25);
			this.btCommunityList.TabIndex = 3;
			this.btCommunityList.Text = "Get community list";
			this.btCommunityList.UseVisualStyleBackColor = true;
			this.btCommunityList.Click += new System.EventHandler(this.btCommunityList_Click);
			// 
			// cbCommunity
			// 
			this.cbCommunity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCommunity.FormattingEnabled = true;
			this.cbCommunity.Items.AddRange(new object[] {
															 "[your journal]"});
			this.cbCommunity.Location = new System.Drawing.Point(73, 57);
			this.cbCommunity.Name = "cbCommunity";
			this.cbCommunity.Size = new System.Drawing.Size(180, 21);
			this.cbCommunity.TabIndex = 2;
			this.cbCommunity.TextChanged += new System.EventHandler(this.cbCommunity_TextChanged);
			// 
			// label8
			// 
			this.label8.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label8.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label8.Location = new System.Drawing.Point(1, 58);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(64, 20);
			this.label8.TabIndex = 30;
			this.label8.Text = "Community:";
			// 
			// keepPass
			// 
			this.keepPass.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.keepPass.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.keepPass.Location = new System.Drawing.Point(278, 5);
			this.keepPass.Name = "keepPass";
			this.keepPass.Size = new System.Drawing.Size(183, 20);
			this.keepPass.TabIndex = 4;
			this.keepPass.Text = "Remember password";
			this.keepPass.CheckedChanged += new System.EventHandler(this.keepPass_CheckedChanged);
			// 
			// userEdit
			// 
			this.userEdit.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.userEdit.Location = new System.Drawing.Point(73, 5);
			this.userEdit.MaxLength = 15;
			this.userEdit.Name = "userEdit";
			this.userEdit.Size = new System.Drawing.Size(180, 20);
			this.userEdit.TabIndex = 0;
			this.userEdit.Text = "";
			this.userEdit.TextChanged += new System.EventHandler(this.userEdit_TextChanged);
			// 
			// passwdEdit
			// 
			this.passwdEdit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.passwdEdit.Location = new System.Drawing.Point(73, 31);
			this.passwdEdit.Name = "passwdEdit";
			this.passwdEdit.PasswordChar = '*';
			this.passwdEdit.Size = new System.Drawing.Size(180, 20);
			this.passwdEdit.TabIndex = 1;
			this.passwdEdit.Text = "";
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label2.Location = new System.Drawing.Point(3, 31);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 20);
			this.label2.TabIndex = 29;
			this.label2.Text = "Password:";
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(3, 7);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 28;
			this.label1.Text = "User Name:";
			// 
			// tabPage2
			// 
			this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage2.Controls.Add(this.cbServerRepost);
			this.tabPage2.Controls.Add(this.label12);
			this.tabPage2.Controls.Add(this.btGetListRepost);
			this.tabPage2.Controls.Add(this.cbCommunityRepost);
			this.tabPage2.Controls.Add(this.label9);
			this.tabPage2.Controls.Add(this.tbUserRepost);
			this.tabPage2.Controls.Add(this.tbPWRepost);
			this.tabPage2.Controls.Add(this.label10);
			this.tabPage2.Controls.Add(this.label11);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(476, 148);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Repost Journal Settings";
			// 
			// cbServerRepost
			// 
			this.cbServerRepost.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbServerRepost.FormattingEnabled = true;
			this.cbServerRepost.Items.AddRange(new object[] {
																"http://www.livejournal.com/interface/flat",
																"http://www.greatestjournal.com/interface/flat",
																"http://www.deadjournal.com/interface/flat",
																"http://www.blurty.com/interface/flat",
																"http://www.aboutmylife.net/interface/flat",
																"http://www.journalfen.net/interface/flat",
																"http://www.insanejournal.com/interface/flat"});
			this.cbServerRepost.Location = new System.Drawing.Point(80, 6);
			this.cbServerRepost.Name = "cbServerRepost";
			this.cbServerRepost.Size = new System.Drawing.Size(365, 21);
			this.cbServerRepost.TabIndex = 0;
			this.cbServerRepost.Text = "http://www.livejournal.com/interface/flat";
			// 
			// label12
			// 
			this.label12.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label12.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label12.Location = new System.Drawing.Point(8, 10);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(127, 18);
			this.label12.TabIndex = 41;
			this.label12.Text = "Server URL:";
			// 
			// btGetListRepost
			// 
			this.btGetListRepost.Location = new System.Drawing.Point(80, 109);
			this.btGetListRepost.Name = "btGetListRepost";
			this.btGetListRepost.Size = new System.Drawing.Size(180, 25);
			this.btGetListRepost.TabIndex = 4;
			this.btGetListRepost.Text = "Get community list";
			this.btGetListRepost.UseVisualStyleBackColor = true;
			this.btGetListRepost.Click += new System.EventHandler(this.btGetListRepost_Click);
			// 
			// cbCommunityRepost
			// 
			this.cbCommunityRepost.AutoCompleteCustomSource.AddRange(new string[] {
																					  "[your journal]"});
			this.cbCommunityRepost.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCommunityRepost.FormattingEnabled = true;
			this.cbCommunityRepost.Items.AddRange(new object[] {
																   "[your journal]"});
			this.cbCommunityRepost.Location = new System.Drawing.Point(80, 85);
			this.cbCommunityRepost.Name = "cbCommunityRepost";
			this.cbCommunityRepost.Size = new System.Drawing.Size(180, 21);
			this.cbCommunityRepost.TabIndex = 3;
			// 
			// label9
			// 
			this.label9.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label9.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label9.Location = new System.Drawing.Point(8, 86);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(66, 20);
			this.label9.TabIndex = 38;
			this.label9.Text = "Community:";
			// 
			// tbUserRepost
			// 
			this.tbUserRepost.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.tbUserRepost.Location = new System.Drawing.Point(80, 33);
			this.tbUserRepost.MaxLength = 15;
			this.tbUserRepost.Name = "tbUserRepost";
			this.tbUserRepost.Size = new System.Drawing.Size(180, 20);
			this.tbUserRepost.TabIndex = 1;
			this.tbUserRepost.Text = "";
			// 
			// tbPWRepost
			// 
			this.tbPWRepost.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.tbPWRepost.Location = new System.Drawing.Point(80, 59);
			this.tbPWRepost.Name = "tbPWRepost";
			this.tbPWRepost.PasswordChar = '*';
			this.tbPWRepost.Size = new System.Drawing.Size(180, 20);
			this.tbPWRepost.TabIndex = 2;
			this.tbPWRepost.Text = "";
			// 
			// label10
			// 
			this.label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label10.Location = new System.Drawing.Point(8, 59);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(64, 20);
			this.label10.TabIndex = 37;
			this.label10.Text = "Password:";
			// 
			// label11
			// 
			this.label11.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label11.Location = new System.Drawing.Point(8, 36);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(64, 16);
			this.label11.TabIndex = 36;
			this.label11.Text = "User Name:";
			// 
			// lbConfigFile
			// 
			this.lbConfigFile.Location = new System.Drawing.Point(8, 16);
			this.lbConfigFile.Name = "lbConfigFile";
			this.lbConfigFile.Size = new System.Drawing.Size(255, 40);
			this.lbConfigFile.TabIndex = 12;
			this.lbConfigFile.Text = "Current configuration file:";
			this.lbConfigFile.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.btNewConfig);
			this.groupBox2.Controls.Add(this.btChangeConfig);
			this.groupBox2.Controls.Add(this.btLoadConfig);
			this.groupBox2.Controls.Add(this.lbConfigFile);
			this.groupBox2.Location = new System.Drawing.Point(8, 384);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(280, 126);
			this.groupBox2.TabIndex = 3;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Configurations";
			// 
			// btNewConfig
			// 
			this.btNewConfig.Location = new System.Drawing.Point(142, 94);
			this.btNewConfig.Name = "btNewConfig";
			this.btNewConfig.Size = new System.Drawing.Size(128, 23);
			this.btNewConfig.TabIndex = 13;
			this.btNewConfig.Text = "New Configuration";
			this.btNewConfig.UseVisualStyleBackColor = true;
			this.btNewConfig.Click += new System.EventHandler(this.btNewConfig_Click);
			// 
			// btChangeConfig
			// 
			this.btChangeConfig.Location = new System.Drawing.Point(11, 94);
			this.btChangeConfig.Name = "btChangeConfig";
			this.btChangeConfig.Size = new System.Drawing.Size(128, 23);
			this.btChangeConfig.TabIndex = 1;
			this.btChangeConfig.Text = "Save As...";
			this.btChangeConfig.UseVisualStyleBackColor = true;
			this.btChangeConfig.Click += new System.EventHandler(this.btChangeConfig_Click);
			// 
			// btLoadConfig
			// 
			this.btLoadConfig.Location = new System.Drawing.Point(10, 65);
			this.btLoadConfig.Name = "btLoadConfig";
			this.btLoadConfig.Size = new System.Drawing.Size(260, 23);
			this.btLoadConfig.TabIndex = 0;
			this.btLoadConfig.Text = "Load another configuration";
			this.btLoadConfig.UseVisualStyleBackColor = true;
			this.btLoadConfig.Click += new System.EventHandler(this.btLoadConfig_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.chkFollowLogin);
			this.groupBox3.Controls.Add(this.btChangeFileLocation);
			this.groupBox3.Controls.Add(this.lblJournalFileName);
			this.groupBox3.Location = new System.Drawing.Point(294, 385);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(210, 125);
			this.groupBox3.TabIndex = 4;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Journal file";
			// 
			// chkFollowLogin
			// 
			this.chkFollowLogin.AutoSize = true;
			this.chkFollowLogin.Location = new System.Drawing.Point(27, 93);
			this.chkFollowLogin.Name = "chkFollowLogin";
			this.chkFollowLogin.Size = new System.Drawing.Size(158, 17);
			this.chkFollowLogin.TabIndex = 1;
			this.chkFollowLogin.Text = "Journal Name Follows Login";
			this.chkFollowLogin.UseVisualStyleBackColor = true;
			this.chkFollowLogin.CheckedChanged += new System.EventHandler(this.chkFollowLogin_CheckedChanged);
			// 
			// btChangeFileLocation
			// 
			this.btChangeFileLocation.Location = new System.Drawing.Point(27, 64);
			this.btChangeFileLocation.Name = "btChangeFileLocation";
			this.btChangeFileLocation.Size = new System.Drawing.Size(148, 23);
			this.btChangeFileLocation.TabIndex = 0;
			this.btChangeFileLocation.Text = "Change journal file name";
			this.btChangeFileLocation.UseVisualStyleBackColor = true;
			this.btChangeFileLocation.Click += new System.EventHandler(this.btChangeFileLocation_Click);
			// 
			// lblJournalFileName
			// 
			this.lblJournalFileName.Location = new System.Drawing.Point(4, 15);
			this.lblJournalFileName.Name = "lblJournalFileName";
			this.lblJournalFileName.Size = new System.Drawing.Size(190, 46);
			this.lblJournalFileName.TabIndex = 17;
			this.lblJournalFileName.Text = "Journal file name:";
			this.lblJournalFileName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cmdCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.cmdCancel.Location = new System.Drawing.Point(9, 516);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(107, 26);
			this.cmdCancel.TabIndex = 6;
			this.cmdCancel.Text = "Cancel Changes";
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			// 
			// Options
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(512, 545);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.gbDefaultLogin);
			this.Controls.Add(this.CloseBttn);
			this.Controls.Add(this.Proxy);
			this.Controls.Add(this.groupBox1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "Options";
			this.Text = "Configuration Management";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Options_KeyDown);
			this.Proxy.ResumeLayout(false);
			this.Proxy.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.gbDefaultLogin.ResumeLayout(false);
			this.tcLogins.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
				
		/// <summary>
		/// Determines if something has changed, in which case the user is asked whether or not to save it.
		/// </summary>
		private bool isdifferent()
		{
			// if config has changed, ask if the user wants to save changes
			bool b=false;
			// Every check runs and none returns early. The result is true if any one field
			// differs.
			if (conf.GC.LJLoginURL != serverName.Text)
			{
				b=true;
			}
			if (conf.GC.ProxyURL != proxyURL.Text)
			{
				b=true;
			}
			if (conf.GC.ProxyPort != proxyPort.Text)
			{
				b=true;
			}
			if (conf.GC.ProxyUseLogin != useLP.Checked)
			{
				b=true;
			}
			// Proxy credentials are compared only when the proxy login is used, matching
			// saveconfig, which stores them only then.
			if (useLP.Checked == true)
			{
				if (conf.GC.ProxyUserName != proxyLogin.Text )
				{
					b=true;
				}
				if (conf.GC.ProxyPassword !=proxyPassword.Text)
				{
					b=true;
				}
			}
			if (conf.GC.LJUserName != userEdit.Text )
			{
				b=true;
			}
			// Passwords count only when remember is checked. Otherwise saveconfig stores an empty
			// string, so the text in the box is irrelevant.
			if (keepPass.Checked && conf.UnencryptedPassword != passwdEdit.Text)
			{
				b=true;
			}
			// Example: LJCommunity "" and a box showing "[your journal]" compare equal, because
			// the placeholder becomes "".
			if (conf.GC.LJCommunity != (cbCommunity.Text == "[your journal]" ? "" : cbCommunity.Text))
			{
				b=true;
			}
			if (conf.GC.RememberPassword != keepPass.Checked)
			{
				b=true;
			}
			if (conf.GC.Autologin != chkAutoLogin.Checked)
			{
				b=true;
			}
			if (conf.GC.RefreshOnLogin != chkRefreshJournalOnLogin.Checked)
			{
				b=true;
			}
			if (conf.GC.RepostURL != cbServerRepost.Text)
			{
				b=true;
			}
			if (conf.GC.RepostLogin != tbUserRepost.Text)
			{
				b=true;
			}
			if (keepPass.Checked && conf.UnencryptedRepostPassword != tbPWRepost.Text)
			{
				b=true;
			}
			if (conf.GC.RepostCommunity != (cbCommunityRepost.Text == "[your journal]" ? "" : cbCommunityRepost.Text))
			{
				b=true;
			}
			if (conf.GC.JournalFollowsLogin != chkFollowLogin.Checked)
			{
				b=true;
			}
			// A manually chosen journal file matters only when the name does not follow the login.
			if (!chkFollowLogin.Checked && conf.GC.JournalFileName != tempJournalFile)
			{
				b=true;
			}
			if (conf.GC.ConfigurationFileName != tempConfigFile)
			{
				b=true;
			}
			return b;
		}

		/// <summary>
		/// Copy all settings from this class to the configuration.
		/// </summary>
		private void saveconfig()
		{
			// Every control is copied into conf.GC before the single WriteConfig call at the end,
			// so the whole set is written at once.
			conf.GC.LJLoginURL = serverName.Text;
			conf.GC.ProxyURL = proxyURL.Text;
			conf.GC.ProxyPort = proxyPort.Text;
			conf.GC.ProxyUseLogin=useLP.Checked;
			// When the proxy login is unchecked, the previously stored proxy credentials are left
			// as they were.
			if (useLP.Checked == true)
			{
				conf.GC.ProxyUserName = proxyLogin.Text ;
				conf.GC.ProxyPassword =proxyPassword.Text;
			}
			conf.GC.LJUserName = userEdit.Text;
			// save the user/password if they have elected
			if (keepPass.Checked == true)
			{
				conf.UnencryptedPassword =passwdEdit.Text;
			}
			else
			{
				// Unchecking remember-password clears the stored password rather than keeping the
				// old one.
				conf.UnencryptedPassword="";
			}
			// save the settings into the user file
			conf.GC.LJCommunity = cbCommunity.Text =="[your journal]" ? "" : cbCommunity.Text;
			conf.GC.RememberPassword = keepPass.Checked;
			conf.GC.Autologin = chkAutoLogin.Checked;
			conf.GC.RefreshOnLogin = chkRefreshJournalOnLogin.Checked;
			conf.GC.RepostURL = cbServerRepost.Text;
			conf.GC.RepostLogin = tbUserRepost.Text;
			if (keepPass.Checked == true)
			{
				conf.UnencryptedRepostPassword = tbPWRepost.Text;
			}
			else
			{
				conf.UnencryptedRepostPassword="";
			}
			conf.GC.RepostCommunity = cbCommunityRepost.Text =="[your journal]" ? "" : cbCommunityRepost.Text;
			conf.GC.JournalFollowsLogin = chkFollowLogin.Checked;
			conf.GC.JournalFileName = tempJournalFile;
			conf.GC.ConfigurationFileName = tempConfigFile;
			conf.WriteConfig(true);
		}

		private void CloseBttn_Click(object sender, System.EventArgs e)
		{
			// This raises the config changed, or not event.

			BitArray b = new BitArray(5);
			// Bits are 0 user name, 1 password or remember flag, 2 community, 3 remember flag, 4
			// auto-login. They must be computed before saveconfig, because afterwards conf.GC
			// matches the controls and every comparison would be false.
			b.SetAll(false);

			CustomTypes.ConfigHasBeenSaved chbs = new CustomTypes.ConfigHasBeenSaved(b);

			if (conf.GC.LJUserName != userEdit.Text)
			{
				b[0]=true;
			}
			// Unlike isdifferent, this compares the password whether or not remember is checked.
			// Example: remember unchecked, stored "" and text "abc" sets bit 1.
			if (conf.UnencryptedPassword != passwdEdit.Text || conf.GC.RememberPassword != keepPass.Checked)
			{
				b[1]=true;
			}
			if (conf.GC.LJCommunity != (cbCommunity.Text == "[your journal]" ? "" : cbCommunity.Text))
			{
				b[2]=true;
			}
			if (conf.GC.RememberPassword != keepPass.Checked)
			{
				b[3]=true;
			}
			if (conf.GC.Autologin != chkAutoLogin.Checked)
			{
				b[4]=true;
			}
			
			// After a load or a new configuration, any setting may differ from what subscribers
			// last saw, so all five bits are reported.
			if (configurationhasbeenloaded==true)
			{
				// set all to true
				for (int i=0;i<=4;i++)
				{
					b[i]=true;
				}
			}

			saveconfig();


			chbs.changedsettings=b;
			// Raised after saveconfig, so subscribers read the new values from conf, and before
			// Close.
			configHasBeenSavedHandler(this,chbs);

			Close();
		}


		private void useLP_CheckedChanged(object sender, System.EventArgs e)
		{
			// InitializeComponent starts both boxes disabled. readsettings setting useLP.Checked
			// fires this handler to sync them.
			if (useLP.Checked == true)
			{
				proxyLogin.Enabled = true;
				proxyPassword.Enabled = true;
			}
			else 
			{
				proxyLogin.Enabled = false;
				proxyPassword.Enabled = false;
			}
			
		}
		
		private void Options_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{							
			// KeyPreview is on, so F1 reaches the form even when a child control has focus.
			if(e.KeyCode == Keys.F1)
				Help.ShowHelp(this, System.Windows.Forms.Application.StartupPath + "\\LJ-Sec.chm", HelpNavigator.Topic, "loggingin.html");
		}

		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			// Only skips saveconfig. Files already written by the configuration buttons stay
			// written.
			Close();
		}

		private void chkAutoLogin_CheckedChanged(object sender, System.EventArgs e)
		{
			// Checking auto-login forces remember-password on. The guard stops
			// keepPass_CheckedChanged from reacting to that change. Unchecking auto-login leaves
			// remember-password as it is.
			if (!checkevent)
			{
				checkevent=true;
				if (!keepPass.Checked)
				{
					keepPass.Checked=true;
				}
				checkevent=false;
			}
		}

		private void keepPass_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!checkevent)
			{
				checkevent=true;
				// Example: both boxes are checked and the user clears remember-password.
				// Auto-login is then cleared, and its handler sees checkevent true and does
				// nothing.
				if (chkAutoLogin.Checked && !keepPass.Checked)
				{
					chkAutoLogin.Checked=false;
				}
				checkevent=false;
			}

		}

		private void userEdit_TextChanged(object sender, System.EventArgs e)
		{
			// The label is rebuilt from the login only when the journal name follows it. Otherwise
			// the staged file name stays.
			if (chkFollowLogin.Checked)
			{
				changejournallabel(conf.GetJournalFileName(true, userEdit.Text, cbCommunity.Text == "[your journal]" ? "" : cbCommunity.Text,"",serverName.Text));
			}
		}

		private void chkFollowLogin_CheckedChanged(object sender, System.EventArgs e)
		{
			// The button and the label both track the checkbox. The staged tempJournalFile is
			// passed so that unchecking shows the manual name again.
			btChangeFileLocation.Enabled=!chkFollowLogin.Checked;
			changejournallabel(conf.GetJournalFileName(chkFollowLogin.Checked, userEdit.Text, cbCommunity.Text == "[your journal]" ? "" : cbCommunity.Text,tempJournalFile,serverName.Text));
		}

		private void btGetListRepost_Click(object sender, System.EventArgs e)
		{
			// Uses the repost tab's own credentials and server, not the main ones.
			lj.ReturnCommunityList(ref cbCommunityRepost,tbUserRepost.Text,tbPWRepost.Text, cbServerRepost.Text);
		}

		private void btCommunityList_Click(object sender, System.EventArgs e)
		{
			// Passes the main tab's unsaved user, password and server, so the list reflects what
			// is typed, not what is stored.
			lj.ReturnCommunityList(ref cbCommunity,userEdit.Text,passwdEdit.Text,serverName.Text);
		}

		private void cbCommunity_TextChanged(object sender, System.EventArgs e)
		{
			// Fires on every change of selection, including the changes readsettings makes, and
			// maps the placeholder to "".
			changejournallabel(conf.GetJournalFileName(chkFollowLogin.Checked,userEdit.Text,cbCommunity.Text == "[your journal]" ? "" : cbCommunity.Text, tempJournalFile, serverName.Text));
		}

		private void btChangeFileLocation_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.Filter = "LJ-Sec Journal Files (*.jrs)|*.jrs";
			saveFileDialog1.FileName=tempJournalFile;
			saveFileDialog1.RestoreDirectory=true;
			// Cancelling the dialog leaves tempJournalFile unchanged. Even after OK, nothing
			// reaches conf.GC until saveconfig.
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				tempJournalFile=saveFileDialog1.FileName;
				changejournallabel(conf.GetJournalFileName(chkFollowLogin.Checked, userEdit.Text, cbCommunity.Text == "[your journal]" ? "" : cbCommunity.Text, tempJournalFile));
			}		
		}

		private void btLoadConfig_Click(object sender, System.EventArgs e)
		{
			// Unsaved edits would be overwritten when the new configuration is read, so the user
			// is offered a save first.
			if (isdifferent() == true)
			{
				if (MessageBox.Show("Settings have changed! Save changes before loading a new configuration?", "SAVE CHANGES", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					saveconfig();
				}
			}

			// The controls are refreshed and the change flag is set only when loading succeeds.
			if (conf.LoadNewConfiguration()==true)
			{
				readsettings();
				conf.SaveCurrentConfigFile();
				configurationhasbeenloaded=true;
			}
		}

		private void btChangeConfig_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.Filter = "LJ-Sec Journal Configurations (*.ljc)|*.ljc";
			saveFileDialog1.FileName=tempConfigFile;
			saveFileDialog1.RestoreDirectory=true;
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				tempConfigFile=saveFileDialog1.FileName;
				// This writes immediately, unlike other edits. Only the file name goes into
				// conf.GC here, so other unsaved edits in the controls are not part of what
				// WriteConfig writes.
				conf.GC.ConfigurationFileName = saveFileDialog1.FileName;
				changeconfiglabel(tempConfigFile);
				conf.SaveCurrentConfigFile();
				conf.WriteConfig();
			}		
					
		}

		private void btNewConfig_Click(object sender, System.EventArgs e)
		{
			// Same save prompt as loading, because conf.Init below discards the current settings.
			if (isdifferent() == true)
			{
				if (MessageBox.Show("Settings have changed! Save changes before loading a new configuration?", "SAVE CHANGES", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					saveconfig();
				}
			}

			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.Filter = "LJ-Sec Journal Configurations (*.ljc)|*.ljc";
			saveFileDialog1.FileName=tempConfigFile;
			saveFileDialog1.RestoreDirectory=true;
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{ 
				// Init resets conf before the new name is set. The defaults are then written to
				// the chosen file and shown by readsettings.
				conf.Init();
				conf.GC.ConfigurationFileName = saveFileDialog1.FileName;
				tempConfigFile=saveFileDialog1.FileName;
				conf.WriteConfig();
				conf.SaveCurrentConfigFile();
				changeconfiglabel(tempConfigFile);
				readsettings();
				configurationhasbeenloaded=true;
			}
		}

		private void serverName_TextChanged(object sender, System.EventArgs e)
		{
			// Passing serverName.Text lets a derived journal name change with the server as well
			// as with the login and community.
			changejournallabel(conf.GetJournalFileName(chkFollowLogin.Checked,userEdit.Text, cbCommunity.Text == "[your journal]" ? "" : cbCommunity.Text,tempJournalFile,serverName.Text));
		}

		
	}
}
