/*
 * Shows the login's journal as checkable rows, one per post, and runs the commands on the checked
 * ones. The posts live in clPosts, which is read from and written whole to the journal file named
 * by Config.GetJournalFileName, and each row's Tag holds its post's itemid so a row can be matched
 * back to its post. The commands that change posts (security, undo, find and replace, delete) all
 * follow one order: take the checked posts, call the Livejournal singleton, change a post locally
 * only when the call succeeds, then savejournal, filllist and showerrors. Find, FindReplace,
 * RepostJournal and Options report back through events handled here.
 */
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
		private System.Windows.Forms.MenuItem miOptions;
		private System.Windows.Forms.MenuItem miSep1;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.MenuItem miSecurity;
		private System.Windows.Forms.MenuItem miPublic;
		private System.Windows.Forms.MenuItem miPrivate;
		private System.Windows.Forms.MenuItem miFriends;
		private System.Windows.Forms.MenuItem miGroups;
		private System.Windows.Forms.MenuItem miSep2;
		private System.Windows.Forms.MenuItem miUndo;
		private System.Windows.Forms.MenuItem miSelect;
		private System.Windows.Forms.MenuItem miFind;
		private System.Windows.Forms.MenuItem miCheckAll;
		private System.Windows.Forms.MenuItem miUncheckAll;
		private System.Windows.Forms.MenuItem miPost;
		private System.Windows.Forms.MenuItem miPreview;
		private System.Windows.Forms.MenuItem miFindReplace;
		private System.Windows.Forms.MenuItem miRepost;
		private System.Windows.Forms.MenuItem miSep3;
		private System.Windows.Forms.MenuItem miDelete;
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
		private Find find;									// The one Find window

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
			// Column 1 is Post Date; its text parses as a date in ListViewColumnSorter, so rows
			// sort by time and not by text.
			lvwColumnSorter.SortColumn = 1;
			lvwColumnSorter.Order = SortOrder.Descending;
			this.lvJournalEntries.ListViewItemSorter = lvwColumnSorter;
			// The Livejournal singleton outlives this window, so Dispose removes this handler;
			// otherwise the event would keep the closed form alive and keep calling it.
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
				// A new delegate for the same target and method compares equal, so this removes
				// the handler added in the constructor.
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
			this.miOptions = new System.Windows.Forms.MenuItem();
			this.miSep1 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.miSecurity = new System.Windows.Forms.MenuItem();
			this.miPublic = new System.Windows.Forms.MenuItem();
			this.miPrivate = new System.Windows.Forms.MenuItem();
			this.miFriends = new System.Windows.Forms.MenuItem();
			this.miGroups = new System.Windows.Forms.MenuItem();
			this.miSep2 = new System.Windows.Forms.MenuItem();
			this.miUndo = new System.Windows.Forms.MenuItem();
			this.miSelect = new System.Windows.Forms.MenuItem();
			this.miFind = new System.Windows.Forms.MenuItem();
			this.miCheckAll = new System.Windows.Forms.MenuItem();
			this.miUncheckAll = new System.Windows.Forms.MenuItem();
			this.miPost = new System.Windows.Forms.MenuItem();
			this.miPreview = new System.Windows.Forms.MenuItem();
			this.miFindReplace = new System.Windows.Forms.MenuItem();
			this.miRepost = new System.Windows.Forms.MenuItem();
			this.miSep3 = new System.Windows.Forms.MenuItem();
			this.miDelete = new System.Windows.Forms.MenuItem();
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
			this.miFile,
			this.miSecurity,
			this.miSelect,
			this.miPost});
			// 
			// miFile
			// 
			this.miFile.Index = 0;
			this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miRefresh,
			this.miOptions,
			this.miSep1,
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
			// miOptions
			// 
			this.miOptions.Index = 1;
			this.miOptions.Text = "&Options...";
			this.miOptions.Click += new System.EventHandler(this.miOptions_Click);
			// 
			// miSep1
			// 
			this.miSep1.Index = 2;
			this.miSep1.Text = "-";
			// 
			// miExit
			// 
			this.miExit.Index = 3;
			this.miExit.Text = "E&xit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// miSecurity
			// 
			this.miSecurity.Index = 1;
			this.miSecurity.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miPublic,
			this.miPrivate,
			this.miFriends,
			this.miGroups,
			this.miSep2,
			this.miUndo});
			this.miSecurity.Text = "&Security";
			// 
			// miPublic
			// 
			this.miPublic.Index = 0;
			this.miPublic.Text = "&Public";
			this.miPublic.Click += new System.EventHandler(this.miPublic_Click);
			// 
			// miPrivate
			// 
			this.miPrivate.Index = 1;
			this.miPrivate.Text = "P&rivate";
			this.miPrivate.Click += new System.EventHandler(this.miPrivate_Click);
			// 
			// miFriends
			// 
			this.miFriends.Index = 2;
			this.miFriends.Text = "&Friends";
			this.miFriends.Click += new System.EventHandler(this.miFriends_Click);
			// 
			// miGroups
			// 
			this.miGroups.Index = 3;
			this.miGroups.Text = "Friend &group";
			// 
			// miSep2
			// 
			this.miSep2.Index = 4;
			this.miSep2.Text = "-";
			// 
			// miUndo
			// 
			this.miUndo.Index = 5;
			this.miUndo.Shortcut = System.Windows.Forms.Shortcut.CtrlZ;
			this.miUndo.Text = "&Undo security change";
			this.miUndo.Click += new System.EventHandler(this.miUndo_Click);
			// 
			// miSelect
			// 
			this.miSelect.Index = 2;
			this.miSelect.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miFind,
			this.miCheckAll,
			this.miUncheckAll});
			this.miSelect.Text = "S&elect";
			// 
			// miFind
			// 
			this.miFind.Index = 0;
			this.miFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
			this.miFind.Text = "&Find...";
			this.miFind.Click += new System.EventHandler(this.miFind_Click);
			// 
			// miCheckAll
			// 
			this.miCheckAll.Index = 1;
			this.miCheckAll.Text = "Check &All";
			this.miCheckAll.Click += new System.EventHandler(this.miCheckAll_Click);
			// 
			// miUncheckAll
			// 
			this.miUncheckAll.Index = 2;
			this.miUncheckAll.Text = "&Uncheck All";
			this.miUncheckAll.Click += new System.EventHandler(this.miUncheckAll_Click);
			// 
			// miPost
			// 
			this.miPost.Index = 3;
			this.miPost.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miPreview,
			this.miFindReplace,
			this.miRepost,
			this.miSep3,
			this.miDelete});
			this.miPost.Text = "&Post";
			// 
			// miPreview
			// 
			this.miPreview.Index = 0;
			this.miPreview.Text = "Pre&view post";
			this.miPreview.Click += new System.EventHandler(this.miPreview_Click);
			// 
			// miFindReplace
			// 
			this.miFindReplace.Index = 1;
			this.miFindReplace.Text = "Find and &replace...";
			this.miFindReplace.Click += new System.EventHandler(this.miFindReplace_Click);
			// 
			// miRepost
			// 
			this.miRepost.Index = 2;
			this.miRepost.Text = "Re&post to another journal...";
			this.miRepost.Click += new System.EventHandler(this.miRepost_Click);
			// 
			// miSep3
			// 
			this.miSep3.Index = 3;
			this.miSep3.Text = "-";
			// 
			// miDelete
			// 
			this.miDelete.Index = 4;
			this.miDelete.Text = "&Delete posts...";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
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
			this.lvJournalEntries.DoubleClick += new System.EventHandler(this.miPreview_Click);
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
			// Reset first, so a missing file leaves an empty list instead of the posts of the
			// previous login; loadjournal runs again after a new login.
			clPosts = new ArrayList();
			if (File.Exists(conf.GetJournalFileName()))
			{
				using (FileStream fs = File.OpenRead(conf.GetJournalFileName()))
					clPosts = (ArrayList)new BinaryFormatter().Deserialize(fs);
			}
			Text = "LJ-Sec: " + conf.GC.LJUserName + (conf.GC.LJCommunity == "" ? "" : " (" + conf.GC.LJCommunity + ")");
			// Cleared before filllist so no checks carry over: filllist keeps rows checked by
			// itemid, and another journal's ids could match.
			lvJournalEntries.Items.Clear();
			filllist();

			// One item for each friend group of the login, and the context menu as the menu
			miGroups.MenuItems.Clear();
			// The items are added in LJsecgroups order; miGroup_Click finds the group from the
			// clicked item's Index, so the two must stay in step.
			foreach (string group in lj.LJsecgroups)
				miGroups.MenuItems.Add(lj.LJFText(group), new System.EventHandler(this.miGroup_Click));
			// MergeMenu copies the main menu as it is now, so it must follow the rebuild of
			// miGroups; the Clear stops a second load from doubling the items.
			lvMenu.MenuItems.Clear();
			lvMenu.MergeMenu(mainMenu1);
		}

		private void savejournal()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(conf.GetJournalFileName()));
			// File.Create overwrites the file, and the whole list is written on every save.
			using (FileStream fs = File.Create(conf.GetJournalFileName()))
				new BinaryFormatter().Serialize(fs, clPosts);
		}

		/// <summary>
		/// Fills the list with the posts; rows that were checked stay checked
		/// </summary>
		private void filllist()
		{
			// Tags are boxed itemids; ArrayList.Contains compares them with Equals, so they match
			// by value.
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
				// For example, a post with no subject and 150 characters of text shows its first
				// 100 characters and "(...)"; the cut is made before UrlDecode, so it counts
				// encoded characters.
				if (sEventToshow.Length > 100)
					sEventToshow = sEventToshow.Substring(0, 100) + "(...)";
				LVI.SubItems.Add(HttpUtility.UrlDecode(sEventToshow));
				LVI.Tag = post.itemid;
				LVI.Checked = checkedids.Contains(post.itemid);
				lvJournalEntries.Items.Add(LVI);
			}
			// Rows are added in clPosts order, where refreshed posts sit at the end, so the list
			// is sorted again each time.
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
				// Each group owns bit LJFNum(group) of the mask: with group number 3 the bit is 8,
				// so a mask of 8 lists that group; a mask with no known group bit gives "Custom".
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
			// Set only after both assignments, so the Resize events they raise don't write the
			// screen file.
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
				// Every Resize writes the screen file, so dragging the border writes it many
				// times.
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
			// The server is asked only for changes since lastsyncdate of the posts already held.
			foreach (CustomTypes.LJPost post in lj.GetJournalEntries(lj.lastsyncdate(clPosts), out error))
			{
				// For a new post findpost gives null, and ArrayList.Remove does nothing when no
				// item matches, so the post is just added.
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
			// A negative count starts the listing phase, so the bar starts from empty.
			if (e.eventcount < 0)
				pbSync.Value = 0;
			else
			{
				// Maximum stays at least 1 even when the server reports no posts.
				pbSync.Maximum = Math.Max(e.maximumcount, 1);
				// ProgressBar throws when Value passes Maximum, hence the cap: with maximum 10,
				// value 9 and a count of 3 the bar shows 10.
				pbSync.Value = Math.Min(pbSync.Value + e.eventcount, pbSync.Maximum);
			}
			// Refresh repaints at once, as the handler can run while a long call keeps the message
			// loop from painting.
			pbSync.Refresh();
		}

		/// <summary>
		/// The posts of the checked rows
		/// </summary>
		private ArrayList checkedposts()
		{
			ArrayList posts = new ArrayList();
			foreach (ListViewItem item in lvJournalEntries.CheckedItems)
				posts.Add(findpost((int)item.Tag));
			return posts;
		}

		/// <summary>
		/// Shows the errors gathered from the server's replies, if any
		/// </summary>
		private void showerrors(string errors)
		{
			// The wait cursor is reset before any message box appears.
			Cursor.Current = Cursors.Default;
			if (errors != "")
				MessageBox.Show(errors);
		}

		/// <summary>
		/// Gives the checked posts a new security; the old one is kept for undo, and only the
		/// posts of this change can be undone
		/// </summary>
		private void setsecurity(string security, uint allowmask)
		{
			string errors = "";
			Cursor.Current = Cursors.WaitCursor;
			ArrayList posts = checkedposts();
			// Every undo mark is cleared first, so Undo covers only this change, and a post whose
			// edit fails here has none.
			foreach (CustomTypes.LJPost post in clPosts)
				post.hasundo = false;
			foreach (CustomTypes.LJPost post in posts)
			{
				// The text, subject and properties are sent again with the new security; failures
				// add to errors, and the local post changes only when the call returns true.
				if (lj.EditPostSecurity(post.itemid, security, allowmask, post.Jevent, post.subject, post.propertystring, ref errors))
				{
					post.undosecurity = post.security;
					post.undoallowmask = post.allowmask;
					post.hasundo = true;
					post.security = security;
					post.allowmask = allowmask;
				}
			}
			savejournal();
			filllist();
			showerrors(errors);
		}

		private void miPublic_Click(object sender, System.EventArgs e)
		{
			// Public is an empty security with mask 0, the case filllist and securityname test
			// first.
			setsecurity("", 0);
		}

		private void miPrivate_Click(object sender, System.EventArgs e)
		{
			setsecurity("private", 0);
		}

		private void miFriends_Click(object sender, System.EventArgs e)
		{
			// "usemask" with mask 1 is what filllist and securityname show as Friends.
			setsecurity("usemask", 1);
		}

		/// <summary>
		/// The clicked item's Index picks the group, and the mask is that group's single bit, e.g.
		/// group number 2 gives 4.
		/// </summary>
		private void miGroup_Click(object sender, System.EventArgs e)
		{
			// The items stand in the order of Livejournal.LJsecgroups
			setsecurity("usemask", (uint)1 << lj.LJFNum(lj.LJsecgroups[((MenuItem)sender).Index].ToString()));
		}

		private void miUndo_Click(object sender, System.EventArgs e)
		{
			string errors = "";
			Cursor.Current = Cursors.WaitCursor;
			foreach (CustomTypes.LJPost post in clPosts)
			{
				// The && skips the server for posts with no undo; a failed undo leaves hasundo
				// set, so Undo can be tried again.
				if (post.hasundo && lj.EditPostSecurity(post.itemid, post.undosecurity, post.undoallowmask, post.Jevent, post.subject, post.propertystring, ref errors))
				{
					post.security = post.undosecurity;
					post.allowmask = post.undoallowmask;
					post.hasundo = false;
				}
			}
			savejournal();
			filllist();
			showerrors(errors);
		}

		private void miFind_Click(object sender, System.EventArgs e)
		{
			// Only one Find window is kept; a new one is made, and subscribed once, only after the
			// old one is closed.
			if (find == null || find.IsDisposed)
			{
				find = new Find();
				find.CheckListEvent += new CustomTypes.CheckListViewHandler(this.find_CheckListEvent);
			}
			find.ShowAndInit(clPosts);
			// Sized once shown, when the window has scaled itself to its font
			find.Height = conf.SC.FindHeight;
			find.Width = conf.SC.FindWidth;
		}

		/// <summary>
		/// Find's OK: a reset unchecks every row, each later event checks the row of its post
		/// </summary>
		private void find_CheckListEvent(Find f, CustomTypes.CheckListView e)
		{
			// Each event walks every row, so checking n found posts takes n walks after the reset.
			foreach (ListViewItem item in lvJournalEntries.Items)
			{
				if (e.reset)
					item.Checked = false;
				else if ((int)item.Tag == e.tagidtocheck)
					item.Checked = true;
			}
		}

		private void miCheckAll_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem item in lvJournalEntries.Items)
				item.Checked = true;
		}

		private void miUncheckAll_Click(object sender, System.EventArgs e)
		{
			foreach (ListViewItem item in lvJournalEntries.Items)
				item.Checked = false;
		}

		private void miPreview_Click(object sender, System.EventArgs e)
		{
			// The menu item and a double-click on the list both come here.
			new LJPreview().previewitem(lvJournalEntries, clPosts);
		}

		private void miFindReplace_Click(object sender, System.EventArgs e)
		{
			FindReplace fr = new FindReplace();
			fr.FindReplaceEvent += new CustomTypes.FindReplaceHandler(this.fr_FindReplaceEvent);
			fr.ShowDialog();
		}

		/// <summary>
		/// Replaces in the text, subject and tags of every post, or of the checked ones, as the
		/// dialog says, and uploads each post that changed
		/// </summary>
		private void fr_FindReplaceEvent(FindReplace f, CustomTypes.FindReplaceView e)
		{
			string errors = "";
			// String.Replace throws on an empty search text, so an empty find stops here before
			// any post is touched.
			if (e.find == "")
				return;
			Cursor.Current = Cursors.WaitCursor;
			foreach (CustomTypes.LJPost post in e.selectedonly ? checkedposts() : clPosts)
			{
				// The text is kept URL-encoded, as the server sends it
				string text = HttpUtility.UrlDecode(post.Jevent);
				// When the decoded text lacks the search text the stored Jevent is kept unchanged,
				// so that post is not re-encoded and not sent.
				string jevent = e.injournal && text.IndexOf(e.find) > -1 ? HttpUtility.UrlEncode(text.Replace(e.find, e.replace)) : post.Jevent;
				string subject = e.insubject ? post.subject.Replace(e.find, e.replace) : post.subject;
				// Only the part after "prop_taglist=" changes: tags "cats, dogs" with find "dogs"
				// and replace "birds" give "prop_taglist=cats, birds".
				string properties = e.intags && post.tags() != "" ? post.propertystring.Replace("prop_taglist=" + post.tags(), "prop_taglist=" + post.tags().Replace(e.find, e.replace)) : post.propertystring;
				// Only posts that changed are sent, with their security left as it is.
				if ((jevent != post.Jevent || subject != post.subject || properties != post.propertystring)
					&& lj.EditPostSecurity(post.itemid, post.security, post.allowmask, jevent, subject, properties, ref errors))
				{
					post.Jevent = jevent;
					post.subject = subject;
					post.propertystring = properties;
				}
			}
			savejournal();
			filllist();
			showerrors(errors);
		}

		private void miRepost_Click(object sender, System.EventArgs e)
		{
			RepostJournal rj = new RepostJournal();
			rj.RepostJournalEvent += new CustomTypes.RepostJournalHandler(this.rj_RepostJournalEvent);
			rj.ShowDialog();
		}

		/// <summary>
		/// Posts the checked posts anew in the destination journal, then puts the login back
		/// </summary>
		private void rj_RepostJournalEvent(RepostJournal r, CustomTypes.RepostJournalView e)
		{
			string errors = "";
			Cursor.Current = Cursors.WaitCursor;
			// The checked posts are taken before the login is switched.
			ArrayList posts = checkedposts();
			// The destination login is put into the configuration for the reposts, and the old one
			// is put back after the loop; nothing here writes the configuration in between.
			conf.GC.LJUserName = e.newlogin;
			conf.UnencryptedPassword = e.newpassword;
			conf.GC.LJLoginURL = e.newurl;
			conf.GC.LJCommunity = e.newcommunity;
			foreach (CustomTypes.LJPost post in posts)
			{
				string security = post.security;
				uint allowmask = post.allowmask;
				// Friend groups mean nothing in the other journal, unless asked to pass them
				if (security == "usemask" && allowmask != 1 && !e.passcustomsecurity)
				{
					security = "private";
					allowmask = 0;
				}
				string properties = e.passmetadata ? post.propertystring : "";
				// Joined with "&": no properties give "prop_opt_backdated=1", and "prop_taglist=x"
				// gives "prop_taglist=x&prop_opt_backdated=1".
				if (e.backdate)
					properties += (properties == "" ? "" : "&") + "prop_opt_backdated=1";
				// The post keeps its own date; clPosts doesn't change, since the new posts are in
				// the other journal.
				lj.RepostJournal(post.itemid, security, allowmask, post.Jevent, post.subject, properties, post.eventtime, ref errors);
			}
			conf.GC.LJUserName = e.oldlogin;
			conf.UnencryptedPassword = e.oldpassword;
			conf.GC.LJLoginURL = e.oldurl;
			conf.GC.LJCommunity = e.oldcommunity;
			showerrors(errors);
		}

		private void miDelete_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Delete the checked posts from the server?", "DELETE POSTS", MessageBoxButtons.YesNo) == DialogResult.Yes)
				deleteposts();
		}

		private void deleteposts()
		{
			string errors = "";
			Cursor.Current = Cursors.WaitCursor;
			foreach (CustomTypes.LJPost post in checkedposts())
			{
				// checkedposts returns a new list, so removing from clPosts in this loop is
				// allowed; a post leaves it only when the server deletes it.
				if (lj.DeletePostFunc(post.itemid, post.subject, post.Jevent, ref errors))
					clPosts.Remove(post);
			}
			savejournal();
			filllist();
			showerrors(errors);
		}

		private void miOptions_Click(object sender, System.EventArgs e)
		{
			Options o = new Options();
			o.ConfigHasBeenSavedEvent += new CustomTypes.ConfigHasBeenSavedHandler(this.options_ConfigHasBeenSavedEvent);
			o.ShowDialog();
		}

		/// <summary>
		/// Another user name, password or community needs a new login, and its own journal
		/// </summary>
		private void options_ConfigHasBeenSavedEvent(Options o, CustomTypes.ConfigHasBeenSaved e)
		{
			// Login(true) doesn't log in by itself and closes with OK on success; only then is the
			// new login's journal loaded, and on cancel the window keeps the old journal.
			if ((e.changedsettings[0] || e.changedsettings[1] || e.changedsettings[2]) && new Login(true).ShowDialog() == DialogResult.OK)
			{
				loadjournal();
				if (conf.GC.RefreshOnLogin)
					miRefresh_Click(this, EventArgs.Empty);
			}
		}

		private CustomTypes.LJPost findpost(int itemid)
		{
			foreach (CustomTypes.LJPost post in clPosts)
			{
				// The first match is returned; itemids are unique because a refresh replaces the
				// post with the same id.
				if (post.itemid == itemid)
					return post;
			}
			return null;
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			// The Login window listens for this window's FormClosed and closes itself as well.
			Close();
		}
	}
}
