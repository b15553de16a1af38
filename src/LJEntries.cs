using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Web;

namespace LJ_Sec
{
	/// <summary>
	/// LJEntries is the journal window: it lists the journal's posts, kept in the journal file,
	/// and runs the commands on the checked ones
	/// </summary>
	public class LJEntries : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miRefresh;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.ContextMenu lvMenu;
		private System.Windows.Forms.ListView lvJournalEntries;
		private System.Windows.Forms.ColumnHeader chSec;
		private System.Windows.Forms.ColumnHeader chPostDate;
		private System.Windows.Forms.ColumnHeader chEntry;
		private System.Windows.Forms.ImageList ilSecIcons;
		private System.Windows.Forms.ProgressBar pbSync;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Config conf = Config.Instance;
		private Livejournal lj = Livejournal.Instance;
		private ListViewColumnSorter lvwColumnSorter;		// Sorts the list on the date column
		private ArrayList clPosts = new ArrayList();		// The journal's posts
		private bool sized;									// True once the kept size is set

		/// <summary>
		/// Opens the journal of the current login
		/// </summary>
		public LJEntries()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Newest posts first
			lvwColumnSorter = new ListViewColumnSorter();
			lvwColumnSorter.SortColumn = 1;
			lvwColumnSorter.Order = SortOrder.Descending;
			this.lvJournalEntries.ListViewItemSorter = lvwColumnSorter;
			lj.StatusBar += new CustomTypes.StatusBarHandler(this.lj_StatusBar);
			loadjournal();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				lj.StatusBar -= new CustomTypes.StatusBarHandler(this.lj_StatusBar);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LJEntries));
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miRefresh = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.lvMenu = new System.Windows.Forms.ContextMenu();
			this.lvJournalEntries = new System.Windows.Forms.ListView();
			this.chSec = new System.Windows.Forms.ColumnHeader();
			this.chPostDate = new System.Windows.Forms.ColumnHeader();
			this.chEntry = new System.Windows.Forms.ColumnHeader();
			this.ilSecIcons = new System.Windows.Forms.ImageList(this.components);
			this.pbSync = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miFile});
			// 
			// miFile
			// 
			this.miFile.Index = 0;
			this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miRefresh,
			this.miExit});
			this.miFile.Text = "&File";
			// 
			// miRefresh
			// 
			this.miRefresh.Index = 0;
			this.miRefresh.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.miRefresh.Text = "&Refresh journal";
			this.miRefresh.Click += new System.EventHandler(this.miRefresh_Click);
			// 
			// miExit
			// 
			this.miExit.Index = 1;
			this.miExit.Text = "E&xit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// lvJournalEntries
			// 
			this.lvJournalEntries.CheckBoxes = true;
			this.lvJournalEntries.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.chSec,
			this.chPostDate,
			this.chEntry});
			this.lvJournalEntries.ContextMenu = this.lvMenu;
			this.lvJournalEntries.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvJournalEntries.FullRowSelect = true;
			this.lvJournalEntries.GridLines = true;
			this.lvJournalEntries.HideSelection = false;
			this.lvJournalEntries.Location = new System.Drawing.Point(0, 0);
			this.lvJournalEntries.Name = "lvJournalEntries";
			this.lvJournalEntries.Size = new System.Drawing.Size(640, 437);
			this.lvJournalEntries.SmallImageList = this.ilSecIcons;
			this.lvJournalEntries.TabIndex = 0;
			this.lvJournalEntries.UseCompatibleStateImageBehavior = false;
			this.lvJournalEntries.View = System.Windows.Forms.View.Details;
			// 
			// chSec
			// 
			this.chSec.Text = "Security";
			this.chSec.Width = 120;
			// 
			// chPostDate
			// 
			this.chPostDate.Text = "Post Date";
			this.chPostDate.Width = 110;
			// 
			// chEntry
			// 
			this.chEntry.Text = "Journal Entry";
			this.chEntry.Width = 390;
			// 
			// ilSecIcons
			// 
			this.ilSecIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilSecIcons.ImageStream")));
			this.ilSecIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.ilSecIcons.Images.SetKeyName(0, "");
			this.ilSecIcons.Images.SetKeyName(1, "");
			this.ilSecIcons.Images.SetKeyName(2, "");
			this.ilSecIcons.Images.SetKeyName(3, "");
			// 
			// pbSync
			// 
			this.pbSync.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pbSync.Location = new System.Drawing.Point(0, 437);
			this.pbSync.Name = "pbSync";
			this.pbSync.Size = new System.Drawing.Size(640, 16);
			this.pbSync.TabIndex = 1;
			// 
			// LJEntries
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(640, 453);
			this.Controls.Add(this.lvJournalEntries);
			this.Controls.Add(this.pbSync);
			this.Menu = this.mainMenu1;
			this.Name = "LJEntries";
			this.Text = "LJ-Sec";
			this.Load += new System.EventHandler(this.LJEntries_Load);
			this.Shown += new System.EventHandler(this.LJEntries_Shown);
			this.Resize += new System.EventHandler(this.LJEntries_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Reads the posts of the current login's journal file, none when it isn't there yet
		/// </summary>
		private void loadjournal()
		{
			clPosts = new ArrayList();
			if (File.Exists(conf.GetJournalFileName()))
			{
				using (FileStream fs = File.OpenRead(conf.GetJournalFileName()))
					clPosts = (ArrayList)new BinaryFormatter().Deserialize(fs);
			}
			Text = "LJ-Sec: " + conf.GC.LJUserName + (conf.GC.LJCommunity == "" ? "" : " (" + conf.GC.LJCommunity + ")");
			lvJournalEntries.Items.Clear();
			filllist();
		}

		private void savejournal()
		{
			using (FileStream fs = File.Create(conf.GetJournalFileName()))
				new BinaryFormatter().Serialize(fs, clPosts);
		}

		/// <summary>
		/// Fills the list with the posts; rows that were checked stay checked
		/// </summary>
		private void filllist()
		{
			ArrayList checkedids = new ArrayList();
			foreach (ListViewItem item in lvJournalEntries.CheckedItems)
				checkedids.Add(item.Tag);
			lvJournalEntries.BeginUpdate();
			lvJournalEntries.Items.Clear();
			foreach (CustomTypes.LJPost post in clPosts)
			{
				// Security icon and name, post date, subject or else the start of the text
				ListViewItem LVI = new ListViewItem(securityname(post), post.security == "" ? 0 : post.security == "private" ? 1 : post.allowmask == 1 ? 2 : 3);
				LVI.SubItems.Add(post.eventtime.ToShortDateString() + " " + post.eventtime.ToShortTimeString());
				string sEventToshow = post.subject == "" ? post.Jevent : post.subject;
				if (sEventToshow.Length > 100)
					sEventToshow = sEventToshow.Substring(0, 100) + "(...)";
				LVI.SubItems.Add(HttpUtility.UrlDecode(sEventToshow));
				LVI.Tag = post.itemid;
				LVI.Checked = checkedids.Contains(post.itemid);
				lvJournalEntries.Items.Add(LVI);
			}
			lvJournalEntries.Sort();
			lvJournalEntries.EndUpdate();
		}

		/// <summary>
		/// Public, Private, Friends, or the names of the friend groups that may read the post
		/// </summary>
		private string securityname(CustomTypes.LJPost post)
		{
			if (post.security == "")
				return "Public";
			if (post.security == "private")
				return "Private";
			if (post.allowmask == 1)
				return "Friends";
			string groups = "";
			foreach (string group in lj.LJsecgroups)
			{
				if ((post.allowmask & ((uint)1 << lj.LJFNum(group))) != 0)
					groups += (groups == "" ? "" : ", ") + lj.LJFText(group);
			}
			return groups == "" ? "Custom" : groups;
		}

		private void LJEntries_Load(object sender, System.EventArgs e)
		{
			// Sized once the form has scaled itself to its font, so the kept size stays as it was
			Height = conf.SC.SecHeight;
			Width = conf.SC.SecWidth;
			sized = true;
		}

		private void LJEntries_Shown(object sender, System.EventArgs e)
		{
			if (conf.GC.RefreshOnLogin)
				miRefresh_Click(sender, e);
		}

		private void LJEntries_Resize(object sender, System.EventArgs e)
		{
			// The size is kept only once it is set, not while the window scales itself.
			if (sized)
			{
				conf.SC.SecHeight = Height;
				conf.SC.SecWidth = Width;
				conf.WriteScreenSize();
			}
		}

		/// <summary>
		/// Fetches the posts changed on the server since the newest one here; they replace the
		/// posts of the same id or are added
		/// </summary>
		private void miRefresh_Click(object sender, System.EventArgs e)
		{
			int error;
			Cursor.Current = Cursors.WaitCursor;
			foreach (CustomTypes.LJPost post in lj.GetJournalEntries(lj.lastsyncdate(clPosts), out error))
			{
				clPosts.Remove(findpost(post.itemid));
				clPosts.Add(post);
			}
			savejournal();
			filllist();
			pbSync.Value = 0;
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Shows the sync's progress: -1 while the changes are listed, then the posts as they arrive
		/// </summary>
		private void lj_StatusBar(Livejournal l, CustomTypes.StatusBarArg e)
		{
			if (e.eventcount < 0)
				pbSync.Value = 0;
			else
			{
				pbSync.Maximum = Math.Max(e.maximumcount, 1);
				pbSync.Value = Math.Min(pbSync.Value + e.eventcount, pbSync.Maximum);
			}
			pbSync.Refresh();
		}

		private CustomTypes.LJPost findpost(int itemid)
		{
			foreach (CustomTypes.LJPost post in clPosts)
			{
				if (post.itemid == itemid)
					return post;
			}
			return null;
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
