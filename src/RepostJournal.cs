/*
 * A dialog that collects a second journal's server, login, password and community, plus three
 * flags for how the checked posts are copied. It opens filled with the repost settings from the
 * shared Config. The community list can be fetched from the server with the credentials typed in
 * the dialog. On OK it raises RepostJournalEvent with these values and the current account's own
 * login details, so the receiver can post elsewhere and then return.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LJ_Sec
{
	/// <summary>
	/// RepostJournal asks for the journal to post the checked posts to, and how
	/// </summary>
	public class RepostJournal : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tbLogin;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.ComboBox cbServer;
		private System.Windows.Forms.ComboBox cbCommunity;
		private System.Windows.Forms.Button btCommunityList;
		private System.Windows.Forms.CheckBox chkPassCustomSecurity;
		private System.Windows.Forms.CheckBox chkPassMetadata;
		private System.Windows.Forms.CheckBox chkBackdate;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Shared singletons: the same Config supplies the saved repost values and the current
		/// login, and Livejournal performs the community lookup.
		/// </summary>
		private Config conf = Config.Instance;
		private Livejournal lj = Livejournal.Instance;

		/// <summary>
		/// raised by OK with what the dialog holds
		/// </summary>
		public event CustomTypes.RepostJournalHandler RepostJournalEvent;

		/// <summary>
		/// Fills the dialog with the repost settings of the configuration
		/// </summary>
		public RepostJournal()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			tbLogin.Text = conf.GC.RepostLogin;
			tbPassword.Text = conf.UnencryptedRepostPassword;
			cbServer.Text = conf.GC.RepostURL;
			// An empty saved community stands for the user's own journal, shown by the placeholder
			// item the list already holds. Any other name is added first because a DropDownList
			// only selects text that matches an existing item.
			if (conf.GC.RepostCommunity != "")
				cbCommunity.Items.Add(conf.GC.RepostCommunity);
			cbCommunity.Text = conf.GC.RepostCommunity == "" ? "[your journal]" : conf.GC.RepostCommunity;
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
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.tbLogin = new System.Windows.Forms.TextBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.cbServer = new System.Windows.Forms.ComboBox();
			this.cbCommunity = new System.Windows.Forms.ComboBox();
			this.btCommunityList = new System.Windows.Forms.Button();
			this.chkPassCustomSecurity = new System.Windows.Forms.CheckBox();
			this.chkPassMetadata = new System.Windows.Forms.CheckBox();
			this.chkBackdate = new System.Windows.Forms.CheckBox();
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Server URL:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "User Name:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 66);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "Password:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 92);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "Community:";
			// 
			// cbServer
			// 
			this.cbServer.Items.AddRange(new object[] {
															"http://www.livejournal.com/interface/flat",
															"http://www.greatestjournal.com/interface/flat",
															"http://www.deadjournal.com/interface/flat",
															"http://www.blurty.com/interface/flat",
															"http://www.aboutmylife.net/interface/flat",
															"http://www.journalfen.net/interface/flat",
															"http://www.insanejournal.com/interface/flat"});
			this.cbServer.Location = new System.Drawing.Point(80, 8);
			this.cbServer.Name = "cbServer";
			this.cbServer.Size = new System.Drawing.Size(320, 21);
			this.cbServer.TabIndex = 1;
			// 
			// tbLogin
			// 
			this.tbLogin.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.tbLogin.Location = new System.Drawing.Point(80, 36);
			this.tbLogin.MaxLength = 15;
			this.tbLogin.Name = "tbLogin";
			this.tbLogin.Size = new System.Drawing.Size(180, 20);
			this.tbLogin.TabIndex = 3;
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(80, 62);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(180, 20);
			this.tbPassword.TabIndex = 5;
			// 
			// cbCommunity
			// 
			this.cbCommunity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbCommunity.Items.AddRange(new object[] {
															 "[your journal]"});
			this.cbCommunity.Location = new System.Drawing.Point(80, 88);
			this.cbCommunity.Name = "cbCommunity";
			this.cbCommunity.Size = new System.Drawing.Size(180, 21);
			this.cbCommunity.TabIndex = 7;
			// 
			// btCommunityList
			// 
			this.btCommunityList.Location = new System.Drawing.Point(80, 114);
			this.btCommunityList.Name = "btCommunityList";
			this.btCommunityList.Size = new System.Drawing.Size(180, 25);
			this.btCommunityList.TabIndex = 8;
			this.btCommunityList.Text = "Get community list";
			this.btCommunityList.Click += new System.EventHandler(this.btCommunityList_Click);
			// 
			// chkPassCustomSecurity
			// 
			this.chkPassCustomSecurity.Location = new System.Drawing.Point(8, 146);
			this.chkPassCustomSecurity.Name = "chkPassCustomSecurity";
			this.chkPassCustomSecurity.Size = new System.Drawing.Size(140, 24);
			this.chkPassCustomSecurity.TabIndex = 9;
			this.chkPassCustomSecurity.Text = "Pass custom security";
			// 
			// chkPassMetadata
			// 
			this.chkPassMetadata.Location = new System.Drawing.Point(148, 146);
			this.chkPassMetadata.Name = "chkPassMetadata";
			this.chkPassMetadata.Size = new System.Drawing.Size(116, 24);
			this.chkPassMetadata.TabIndex = 10;
			this.chkPassMetadata.Text = "Pass metadata";
			// 
			// chkBackdate
			// 
			this.chkBackdate.Location = new System.Drawing.Point(264, 146);
			this.chkBackdate.Name = "chkBackdate";
			this.chkBackdate.Size = new System.Drawing.Size(136, 24);
			this.chkBackdate.TabIndex = 11;
			this.chkBackdate.Text = "Backdate";
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(8, 178);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(96, 26);
			this.btOK.TabIndex = 12;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(304, 178);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(96, 26);
			this.btCancel.TabIndex = 13;
			this.btCancel.Text = "Cancel";
			// 
			// RepostJournal
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(408, 212);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.chkBackdate);
			this.Controls.Add(this.chkPassMetadata);
			this.Controls.Add(this.chkPassCustomSecurity);
			this.Controls.Add(this.btCommunityList);
			this.Controls.Add(this.cbCommunity);
			this.Controls.Add(this.cbServer);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.tbLogin);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RepostJournal";
			this.Text = "Repost to another journal";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btCommunityList_Click(object sender, System.EventArgs e)
		{
			// cbCommunity is passed by ref so the call can fill it. The lookup uses the unsaved
			// values typed in the dialog, not the configured account.
			lj.ReturnCommunityList(ref cbCommunity, tbLogin.Text, tbPassword.Text, cbServer.Text);
		}

		/// <summary>
		/// The placeholder is turned back into an empty community, the same empty value the
		/// constructor reads as the own journal. RepostJournalEvent is invoked directly, so it
		/// needs a subscriber before OK.
		/// </summary>
		private void btOK_Click(object sender, System.EventArgs e)
		{
			// Hand the destination, and the current login to go back to, to the caller
			RepostJournalEvent(this, new CustomTypes.RepostJournalView(tbLogin.Text, tbPassword.Text, cbServer.Text, cbCommunity.Text == "[your journal]" ? "" : cbCommunity.Text, conf.GC.LJUserName, conf.UnencryptedPassword, conf.GC.LJLoginURL, conf.GC.LJCommunity, chkPassCustomSecurity.Checked, chkPassMetadata.Checked, chkBackdate.Checked));
			// Closing comes after the event, so the repost handler runs before the dialog goes
			// away.
			Close();
		}
	}
}
