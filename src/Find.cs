using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;
using static LJ_Sec.CustomTypes;

namespace LJ_Sec
{
	/// <summary>
	/// Find is the class that is used to search and select journal postings
	/// </summary>
	public class Find : System.Windows.Forms.Form
	{
        public System.Windows.Forms.ListView lvJournalEntries;
        private System.Windows.Forms.ColumnHeader chSec;
        private System.Windows.Forms.ColumnHeader chPostDate;
        private System.Windows.Forms.ColumnHeader chEntry;
        private System.Windows.Forms.Button btSelect;
        private System.Windows.Forms.Button btExit;
        private System.Windows.Forms.GroupBox gb2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btSearch;
        private System.Windows.Forms.GroupBox gb1;
        public System.Windows.Forms.TextBox tbFind;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ImageList ilSecIcons;
        private System.Windows.Forms.ContextMenu lvMenu;
        private System.Windows.Forms.MenuItem menuItem21;
        private System.Windows.Forms.MenuItem menuItem22;
        private System.Windows.Forms.MenuItem menuItem23;
        private System.Windows.Forms.MenuItem menuItem28;
        private System.Windows.Forms.MenuItem menuItem16;
        private System.Windows.Forms.MenuItem menuItem17;
        private System.Windows.Forms.Label lbSyntax;
        private ListViewColumnSorter lvwColumnSorter;					// Sorter helper class for ListView
        private bool lvdoubleclick;										// Internal variable telling if next
                                                        // check/uncheck is double click generated!
        private bool progcheck;											// TRUE if the check/uncheck state is 
                                                        // changed by the program, not by the user!
        private int lvmousex;	// Mouse position in Find screen
        private int lvmousey;
        private System.Windows.Forms.CheckBox chkFindInTags;
        private System.Windows.Forms.Button cmdFindNoTag;
        private System.Windows.Forms.CheckBox chkFindInSubject;
        private System.Windows.Forms.CheckBox chkFindInJournal;
        private ArrayList clPosts = new ArrayList();					// Simple array of postings !
        private bool firstactivation;                                                  // True if screen is activated for the first time

        /// <summary>
        /// the function that is called when data is to be passed from this class to
        /// the class that called Find
        /// </summary>
        public event CheckListViewHandler CheckListEvent;

        /// <summary>
        /// constructor
        /// Initializes the objects, variables and events used in the form
        /// </summary>
        public Find()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Create an instance of a ListView column sorter and assign it 
			// to the ListViewEx control.
			lvwColumnSorter = new ListViewColumnSorter();
			this.lvJournalEntries.ListViewItemSorter = lvwColumnSorter;
			lvdoubleclick = false;
			progcheck=false;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Find));
            this.gb1 = new System.Windows.Forms.GroupBox();
            this.btExit = new System.Windows.Forms.Button();
            this.btSelect = new System.Windows.Forms.Button();
            this.lvJournalEntries = new System.Windows.Forms.ListView();
            this.chSec = new System.Windows.Forms.ColumnHeader();
            this.chPostDate = new System.Windows.Forms.ColumnHeader();
            this.chEntry = new System.Windows.Forms.ColumnHeader();
            this.lvMenu = new System.Windows.Forms.ContextMenu();
            this.menuItem21 = new System.Windows.Forms.MenuItem();
            this.menuItem22 = new System.Windows.Forms.MenuItem();
            this.menuItem23 = new System.Windows.Forms.MenuItem();
            this.menuItem28 = new System.Windows.Forms.MenuItem();
            this.menuItem16 = new System.Windows.Forms.MenuItem();
            this.menuItem17 = new System.Windows.Forms.MenuItem();
            this.ilSecIcons = new System.Windows.Forms.ImageList(this.components);
            this.gb2 = new System.Windows.Forms.GroupBox();
            this.chkFindInJournal = new System.Windows.Forms.CheckBox();
            this.chkFindInSubject = new System.Windows.Forms.CheckBox();
            this.cmdFindNoTag = new System.Windows.Forms.Button();
            this.chkFindInTags = new System.Windows.Forms.CheckBox();
            this.lbSyntax = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btSearch = new System.Windows.Forms.Button();
            this.tbFind = new System.Windows.Forms.TextBox();
            this.gb1.SuspendLayout();
            this.gb2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb1
            // 
            this.gb1.Controls.Add(this.btExit);
            this.gb1.Controls.Add(this.btSelect);
            this.gb1.Controls.Add(this.lvJournalEntries);
            this.gb1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.gb1.Location = new System.Drawing.Point(0, 77);
            this.gb1.Name = "gb1";
            this.gb1.Size = new System.Drawing.Size(488, 296);
            this.gb1.TabIndex = 1;
            this.gb1.TabStop = false;
            // 
            // btExit
            // 
            this.btExit.Dock = System.Windows.Forms.DockStyle.Right;
            this.btExit.Location = new System.Drawing.Point(373, 260);
            this.btExit.Name = "btExit";
            this.btExit.Size = new System.Drawing.Size(112, 33);
            this.btExit.TabIndex = 3;
            this.btExit.Text = "Cancel";
            this.btExit.Click += new System.EventHandler(this.btExit_Click);
            // 
            // btSelect
            // 
            this.btSelect.Dock = System.Windows.Forms.DockStyle.Left;
            this.btSelect.Enabled = false;
            this.btSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btSelect.Location = new System.Drawing.Point(3, 260);
            this.btSelect.Name = "btSelect";
            this.btSelect.Size = new System.Drawing.Size(109, 33);
            this.btSelect.TabIndex = 2;
            this.btSelect.Text = "OK";
            this.btSelect.Click += new System.EventHandler(this.btSelect_Click);
            // 
            // lvJournalEntries
            // 
            this.lvJournalEntries.AllowColumnReorder = true;
            this.lvJournalEntries.CheckBoxes = true;
            this.lvJournalEntries.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chSec,
            this.chPostDate,
            this.chEntry});
            this.lvJournalEntries.ContextMenu = this.lvMenu;
            this.lvJournalEntries.Dock = System.Windows.Forms.DockStyle.Top;
            this.lvJournalEntries.FullRowSelect = true;
            this.lvJournalEntries.GridLines = true;
            this.lvJournalEntries.HideSelection = false;
            this.lvJournalEntries.Location = new System.Drawing.Point(3, 16);
            this.lvJournalEntries.Name = "lvJournalEntries";
            this.lvJournalEntries.Size = new System.Drawing.Size(482, 244);
            this.lvJournalEntries.SmallImageList = this.ilSecIcons;
            this.lvJournalEntries.TabIndex = 1;
            this.lvJournalEntries.UseCompatibleStateImageBehavior = false;
            this.lvJournalEntries.View = System.Windows.Forms.View.Details;
            this.lvJournalEntries.DoubleClick += new System.EventHandler(this.lvJournalEntries_DoubleClick);
            this.lvJournalEntries.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvJournalEntries_ItemCheck);
            this.lvJournalEntries.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvJournalEntries_ColumnClick);
            this.lvJournalEntries.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lvJournalEntries_MouseMove);
            this.lvJournalEntries.Click += new System.EventHandler(this.lvJournalEntries_Click);
            // 
            // chSec
            // 
            this.chSec.Text = "Security";
            this.chSec.Width = 50;
            // 
            // chPostDate
            // 
            this.chPostDate.Text = "Post Date";
            this.chPostDate.Width = 100;
            // 
            // chEntry
            // 
            this.chEntry.Text = "Journal Entry";
            this.chEntry.Width = 310;
            // 
            // lvMenu
            // 
            this.lvMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem21,
            this.menuItem22,
            this.menuItem23,
            this.menuItem28,
            this.menuItem16,
            this.menuItem17});
            // 
            // menuItem21
            // 
            this.menuItem21.Index = 0;
            this.menuItem21.Text = "&Check";
            this.menuItem21.Click += new System.EventHandler(this.menuItem21_Click);
            // 
            // menuItem22
            // 
            this.menuItem22.Index = 1;
            this.menuItem22.Text = "-";
            // 
            // menuItem23
            // 
            this.menuItem23.Index = 2;
            this.menuItem23.Text = "Pre&view Post";
            this.menuItem23.Click += new System.EventHandler(this.menuItem23_Click);
            // 
            // menuItem28
            // 
            this.menuItem28.Index = 3;
            this.menuItem28.Text = "-";
            // 
            // menuItem16
            // 
            this.menuItem16.Index = 4;
            this.menuItem16.Text = "Check &All";
            this.menuItem16.Click += new System.EventHandler(this.menuItem16_Click);
            // 
            // menuItem17
            // 
            this.menuItem17.Index = 5;
            this.menuItem17.Text = "&Uncheck All";
            this.menuItem17.Click += new System.EventHandler(this.menuItem17_Click);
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
            // gb2
            // 
            this.gb2.Controls.Add(this.chkFindInJournal);
            this.gb2.Controls.Add(this.chkFindInSubject);
            this.gb2.Controls.Add(this.cmdFindNoTag);
            this.gb2.Controls.Add(this.chkFindInTags);
            this.gb2.Controls.Add(this.lbSyntax);
            this.gb2.Controls.Add(this.label1);
            this.gb2.Controls.Add(this.btSearch);
            this.gb2.Controls.Add(this.tbFind);
            this.gb2.Dock = System.Windows.Forms.DockStyle.Top;
            this.gb2.Location = new System.Drawing.Point(0, 0);
            this.gb2.Name = "gb2";
            this.gb2.Size = new System.Drawing.Size(488, 80);
            this.gb2.TabIndex = 0;
            this.gb2.TabStop = false;
            // 
            // chkFindInJournal
            // 
            this.chkFindInJournal.Location = new System.Drawing.Point(0, 32);
            this.chkFindInJournal.Name = "chkFindInJournal";
            this.chkFindInJournal.Size = new System.Drawing.Size(112, 24);
            this.chkFindInJournal.TabIndex = 2;
            this.chkFindInJournal.Text = "Search in journal";
            // 
            // chkFindInSubject
            // 
            this.chkFindInSubject.Location = new System.Drawing.Point(216, 32);
            this.chkFindInSubject.Name = "chkFindInSubject";
            this.chkFindInSubject.Size = new System.Drawing.Size(112, 24);
            this.chkFindInSubject.TabIndex = 4;
            this.chkFindInSubject.Text = "Search in subject";
            // 
            // cmdFindNoTag
            // 
            this.cmdFindNoTag.Location = new System.Drawing.Point(328, 32);
            this.cmdFindNoTag.Name = "cmdFindNoTag";
            this.cmdFindNoTag.Size = new System.Drawing.Size(128, 23);
            this.cmdFindNoTag.TabIndex = 5;
            this.cmdFindNoTag.Text = "Find items with no tag";
            this.cmdFindNoTag.Click += new System.EventHandler(this.cmdFindNoTag_Click);
            // 
            // chkFindInTags
            // 
            this.chkFindInTags.Location = new System.Drawing.Point(112, 32);
            this.chkFindInTags.Name = "chkFindInTags";
            this.chkFindInTags.Size = new System.Drawing.Size(104, 24);
            this.chkFindInTags.TabIndex = 3;
            this.chkFindInTags.Text = "Search in tags";
            // 
            // lbSyntax
            // 
            this.lbSyntax.Location = new System.Drawing.Point(0, 56);
            this.lbSyntax.Name = "lbSyntax";
            this.lbSyntax.Size = new System.Drawing.Size(480, 16);
            this.lbSyntax.TabIndex = 3;
            this.lbSyntax.Text = "Default search AND. Bracket query [ ] for OR search. Use quotes to search for exac" +
                "t phrases.";
            this.lbSyntax.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(0, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "Find Journal Items:";
            // 
            // btSearch
            // 
            this.btSearch.Image = ((System.Drawing.Image)(resources.GetObject("btSearch.Image")));
            this.btSearch.Location = new System.Drawing.Point(448, 8);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(32, 23);
            this.btSearch.TabIndex = 1;
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // tbFind
            // 
            this.tbFind.Location = new System.Drawing.Point(112, 8);
            this.tbFind.Name = "tbFind";
            this.tbFind.Size = new System.Drawing.Size(336, 20);
            this.tbFind.TabIndex = 0;
            this.tbFind.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbFind_KeyPress);
            // 
            // Find
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(488, 373);
            this.Controls.Add(this.gb2);
            this.Controls.Add(this.gb1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "Find";
            this.Text = "Search for items to select...";
            this.Activated += new System.EventHandler(this.Find_Activated);
            this.Resize += new System.EventHandler(this.Find_Resize);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Find_KeyDown);
            this.gb1.ResumeLayout(false);
            this.gb2.ResumeLayout(false);
            this.gb2.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// ItemCheck fires before an item's Checked value changes, so the item at
        /// stateisbeingchanged still shows its old state and is read inverted. Pass -1 when no
        /// change is pending. Example: one item checked and the user unchecks it; it still reads
        /// Checked, so the button stays disabled.
        /// </summary>
        private void buttoncheck(int stateisbeingchanged)
        {
            // Modify Select-button state depending on listview state
            // TRUE if at least one of the items are checked.
            // <param>stateischanged - if int-value given -> 
            // this item is being modified right now,
            // else value is of no meaning
            // Used to avoid check==true when user unchecks all items in last ItemCheck event!
            btSelect.Enabled = false;
            for(int i=0;i<lvJournalEntries.Items.Count;i++)
            {
                if(i==stateisbeingchanged)
                {
                    if(!lvJournalEntries.Items[i].Checked)
                    {
                        btSelect.Enabled=true;
                        break;
                    }                    
                }
                else
                {
                    if(lvJournalEntries.Items[i].Checked)
                    {
                        btSelect.Enabled=true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an index 0..3 into ilSecIcons: empty string gives 0, "private" gives 1,
        /// "usemask" with mask 1 gives 2, and anything else gives 3.
        /// </summary>
        private int securitytoimageid(string secstring, uint secmask)
        {
            // Return integer index of secicon-imagelist corresponding
            // to the security level of the journal post
            // <param>secstring security string from the Cjournal object.
            // <param>secmask as read from the Cjournal object.
            if (secstring == "")
                return 0;
            if (secstring == "private")
                return 1;
            if (secstring == "usemask" && secmask == 1)
                return 2;
            else
                return 3;
        }
        /// <summary>
        /// Colors depend on row position, so this must run again after every sort or refill.
        /// </summary>
        private void LedgerColorLV()
        {
            // Color journal items in alternate colors
            // The color depends also on checked state
            for (int i = 0; i < lvJournalEntries.Items.Count; i++)
            {
                if (lvJournalEntries.Items[i].Checked)
                    lvJournalEntries.Items[i].BackColor = System.Drawing.Color.LightYellow;
                else
                {
                    if (i % 2 == 0)
                        lvJournalEntries.Items[i].BackColor = System.Drawing.Color.White;
                    else
                        lvJournalEntries.Items[i].BackColor = System.Drawing.Color.WhiteSmoke;
                }
            }
        }

        /// <summary>
        /// This function is called when the columns in the find-screen are clicked on
        /// resulting in a sort
        /// </summary>
        /// <param name="sender">the function that sent the event</param>
        /// <param name="e">an object containing the sent message it's self</param>
        private void lvJournalEntries_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // Determine if clicked column is already the column that is being sorted.
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            lvJournalEntries.BeginUpdate();

            // Sorting moves rows, so the ledger colors are reapplied straight after.
            this.lvJournalEntries.Sort();
            this.LedgerColorLV();

            lvJournalEntries.EndUpdate();
        }
        private void lvJournalEntries_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            // All item selections are done as double clicks in this LV!
            // (we don't want user to uncheck single item and then check it again)
            // Hence when item is changed using double click, this function is called
            // and there can't be fault checks
            if (!progcheck)
                lvJournalEntries.BeginUpdate();
            // A check change that did not come from a double click, the menu or the program is
            // cancelled when the last mouse X is beyond 20 pixels. Only clicks near the left edge
            // of the row can toggle a box directly.
            if (!lvdoubleclick && lvmousex > 20)
            {
                // Restoring the current value cancels the change. EndUpdate must still run before
                // returning so it pairs with the BeginUpdate above.
                e.NewValue = e.CurrentValue;
                if (!progcheck)
                    lvJournalEntries.EndUpdate();
                return;
            }
            // Modify color of list item according to checkbox-value
            if (e.NewValue == CheckState.Checked)
                lvJournalEntries.Items[e.Index].BackColor = System.Drawing.Color.LightYellow;
            else
            {
                // Uses the same even/odd rule as LedgerColorLV so an unchecked row gets back its
                // ledger color.
                if (e.Index % 2 == 0)
                    lvJournalEntries.Items[e.Index].BackColor = System.Drawing.Color.White;
                else
                    lvJournalEntries.Items[e.Index].BackColor = System.Drawing.Color.WhiteSmoke;
            }
            // When progcheck is set, the caller updates the list and calls buttoncheck(-1) after
            // all changes, so neither is done here per item.
            if (!progcheck)
            {
                lvJournalEntries.EndUpdate();
                buttoncheck(e.Index);
            }
        }
        /// <summary>
        /// Any single click clears the double-click flag, and the menu label follows the first
        /// selected row.
        /// </summary>
        private void lvJournalEntries_Click(object sender, System.EventArgs e)
        {
            // No double click here
            lvdoubleclick = false;
            if (lvJournalEntries.SelectedItems.Count > 0)
            {
                if (lvJournalEntries.SelectedItems[0].Checked)
                    menuItem21.Text = "U&ncheck";
                else
                    menuItem21.Text = "&Check";
            }
            else
                menuItem21.Text = "&Check";
        }
        /// <summary>
        /// All selected rows take the opposite of the first selected row's state. Example: if the
        /// first is checked and the second is not, both end up unchecked.
        /// </summary>
        private void lvJournalEntries_DoubleClick(object sender, System.EventArgs e)
        {
            // Uncheck/Check all selected items
            if (lvJournalEntries.SelectedItems.Count > 0)
            {
                bool bcheck;
                if (lvJournalEntries.SelectedItems[0].Checked)
                    bcheck = false;
                else
                    bcheck = true;
                // Lets ItemCheck accept these changes whatever the mouse position. It is cleared
                // again once the loop ends.
                lvdoubleclick = true;

                // Modiy check-state for all items
                foreach (ListViewItem item in lvJournalEntries.SelectedItems)
                {
                    item.Checked = bcheck;
                }
                lvdoubleclick = false;
            }
        }
        /// <summary>
        /// The stored X is read by ItemCheck to decide whether a click on a row may toggle its box.
        /// </summary>
        private void lvJournalEntries_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // This is needed solely for the check/uncheck items
            // in right click menus in ItemCheck event
            lvmousex = e.X;
            lvmousey = e.Y;
        }

        private void btExit_Click(object sender, System.EventArgs e)
        {
            // Close window
            Hide();
        }

        /// <summary>
        /// The receiver first gets one event with reset set, then one event per checked row
        /// carrying that row's item id taken from Tag.
        /// </summary>
        private void btSelect_Click(object sender, System.EventArgs e)
        {
            // Send objects to main form using customdelegate
            CheckListView Delegstruct = new CheckListView(false, 0);
            Delegstruct.reset=true;
            CheckListEvent(this,Delegstruct);
            for (int i = 0; i < lvJournalEntries.Items.Count; i++)
            {
                if (!lvJournalEntries.Items[i].Checked)
                    continue;
                Delegstruct.reset = false;
                Delegstruct.tagidtocheck = Convert.ToInt32(lvJournalEntries.Items[i].Tag);
                CheckListEvent(this, Delegstruct);
            }
            // Close window
            Hide();
        }

        /// <summary>
        /// Initialises the Find class
        /// </summary>
        /// <param name="ar">array containing all the posts</param>
        public void ShowAndInit(ArrayList ar)
        {

            // Keeps the caller's list by reference. Rows from an earlier search stay shown until
            // the next search.
            clPosts = ar;
            Visible = true;
        }
        /// <summary>
        /// This function is called when the Find window is resized — to resize all the components within the Find window and scale them
        /// </summary>
        /// <param name="sender">the function that sent the event</param>
        /// <param name="e">an object containing the sent message it's self</param>
        public void Find_Resize(object sender, System.EventArgs e)
        {
            // Adjust all controls within window when window is resized
            gb1.Height = Height - 106;
            tbFind.Width = Width - 160;
            btSearch.Left = Width - 48;
            btSelect.Height = 33;
            btExit.Height = 33;
            lvJournalEntries.Height = gb1.Height - 52;
            // The three ratios are the designer widths 50, 100 and 310 over a list width of 466.
            // Example: 466 pixels gives 50, 100 and 310, leaving 6 pixels spare.
            lvJournalEntries.Columns[0].Width = Convert.ToInt32(lvJournalEntries.Width * 0.10729613733905579);
            lvJournalEntries.Columns[1].Width = Convert.ToInt32(lvJournalEntries.Width * 0.2145922746781116);
            lvJournalEntries.Columns[2].Width = Convert.ToInt32(lvJournalEntries.Width * 0.66523605150214589);

            // The size is only saved once the form has been activated, so layout done while the
            // form is being set up does not overwrite the stored size.
            if (firstactivation)
            {
                Config Cfg = Config.Instance;
                Cfg.SC.FindHeight = Height;
                Cfg.SC.FindWidth = Width;
                Cfg.WriteScreenSize();
            }
        }

        private void Find_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Show help-file if F1 is pressed
            if (e.KeyCode == Keys.F1)
            {
                // KeyPreview is set on the form, so F1 reaches this handler even when a child
                // control has focus.
                Help.ShowHelp(this, Application.StartupPath + @"\LJ-Sec.chm", HelpNavigator.Topic, @"custom.html");
            }
        }

        private void Find_Activated(object sender, System.EventArgs e)
        {
            // Mark window as activated and search in journal text by default
            // "Search in journal" is ticked on the first activation only, so a box the user
            // unticked stays so when the window regains focus.
            if (!firstactivation)
                chkFindInJournal.Checked = true;
            firstactivation = true;
        }

        private void finditems(int mode)
        {
            // Find all contents of listview LvJournalEntries based on search criteria
            // '<param>mode=0 for content search, 1 for find items with no tags
            // Wait cursor
            System.Windows.Forms.Cursor.Current=Cursors.WaitCursor;
            // Both flags let ItemCheck accept the check changes made while filling the list,
            // without ending the update or checking the button per item.
            progcheck=true;
            lvdoubleclick=true;
            string sEventToshow;
            SearchTreeNode Tree=null;
            // Unselect current list, build tree and find text, select corresponding items
            lvJournalEntries.Items.Clear();        
            // The sorter is removed while rows are added so they are not sorted on each Add. It is
            // set back and applied once at the end.
            lvJournalEntries.ListViewItemSorter = null;
            lvJournalEntries.BeginUpdate(); 
            if(mode == 0)
            {
                // Every early return must undo the flags and EndUpdate, or later user clicks on
                // the list would be treated as program changes.
                if (tbFind.Text == "")
                {
                    MessageBox.Show("No query string entered!");
                    tbFind.Focus();
                    progcheck=false;
                    lvdoubleclick=false;
                    Tree=null;
                    lvJournalEntries.EndUpdate();
                    buttoncheck(-1);
                    return;
                }            
                try
                {
                    // Both the query and the searched texts are upper-cased, so matching ignores
                    // case.
                    Tree = SearchTreeNode.ContructSearchTree(tbFind.Text.ToUpper());
                }
                catch
                {
                    MessageBox.Show("Invalid query string!");
                    tbFind.Focus();
                    progcheck=false;
                    lvdoubleclick=false;
                    Tree=null;
                    lvJournalEntries.EndUpdate();
                    buttoncheck(-1);
                    return;
                }           
            }
            bool bFound;
            ListViewItem LVI;
            // Go through all postings
            foreach(LJPost pst in clPosts)
            {
                bFound=false;
                if(mode == 0)
                {
                    // Fields are tried in the order subject, journal, tags, and a later field is
                    // only searched when no earlier one matched.
                    if(chkFindInSubject.Checked)
                        bFound = Tree.MatchesString(HttpUtility.UrlDecode(pst.subject).ToUpper(),Tree);
                    if(chkFindInJournal.Checked && !bFound)
                        bFound = Tree.MatchesString(HttpUtility.UrlDecode(pst.Jevent).ToUpper(), Tree);
                    if(chkFindInTags.Checked && !bFound)
                        bFound = Tree.MatchesString(HttpUtility.UrlDecode(pst.tags()).ToUpper(), Tree);
                    
                }
                else if(mode == 1)
                {
                    // Mode 1 never builds a search tree. Only posts whose tags() is empty are
                    // listed.
                    if(pst.tags()=="")
                        bFound=true;
                    else
                        bFound=false;
                }
                if(bFound)
                {
                    LVI = new ListViewItem("", securitytoimageid(pst.security,pst.allowmask));
                    LVI.SubItems.Add(pst.eventtime.ToShortDateString() + " " + pst.eventtime.ToShortTimeString());
                    if(pst.subject == "")
                        sEventToshow=pst.Jevent;
                    else
                        sEventToshow=pst.subject;
                    // The 100-character limit is applied to the stored text before it is
                    // URL-decoded.
                    if(sEventToshow.Length>100)
                        sEventToshow = sEventToshow.Substring(0,100) + "(...)";
                    LVI.SubItems.Add(HttpUtility.UrlDecode(sEventToshow)); 
                    // The item id kept in Tag is what btSelect_Click sends to the main window.
                    LVI.Tag=pst.itemid;
                    // Every hit starts checked, so OK passes on all results unless the user
                    // unchecks some.
                    LVI.Checked=true;
                    lvJournalEntries.Items.Add(LVI);
                }

            }      
            // Set sorter criteria
            lvJournalEntries.ListViewItemSorter = lvwColumnSorter;			
            // New results are sorted on the date column, in descending order.
            lvwColumnSorter.SortColumn = 1;
            lvwColumnSorter.Order = SortOrder.Descending ;
            this.lvJournalEntries.Sort();
            this.LedgerColorLV();
            // Unblock LC
            lvJournalEntries.EndUpdate();
            buttoncheck(-1);
            System.Windows.Forms.Cursor.Current=Cursors.Default;
            progcheck=false;
            lvdoubleclick=false;
            Tree=null;
        }

        private void tbFind_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // When the enter key is pressed in the text search for the content should be
            // started
            if (e.KeyChar=='\r')
                finditems(0);
        }

        private void btSearch_Click(object sender, System.EventArgs e)
        {
            // Find-subroutine when Search arrow is clicked
            finditems(0);
        }

        private void cmdFindNoTag_Click(object sender, System.EventArgs e)
        {
            // Find all posts without any tags
            finditems(1);
        }

        private void checkuncheckall(bool bcheck)
        {
            // Handle check/uncheck all requests in right click menu
            // <param>bcheck: true if checking all false if unchecking
            progcheck=true;
            // Check All and Uncheck All only change the boxes. The button state is refreshed once,
            // after the loop.
            lvdoubleclick=true;
            for (int i = 0; i < lvJournalEntries.Items.Count; i++)
                lvJournalEntries.Items[i].Checked=bcheck;
            progcheck=false;
            lvdoubleclick=false;
            buttoncheck(-1);
        }

        private void menuItem16_Click(object sender, System.EventArgs e)
        {
            // Check All
            checkuncheckall(true);
        }

        private void menuItem17_Click(object sender, System.EventArgs e)
        {
            // Uncheck all
            checkuncheckall(false);
        }

        /// <summary>
        /// Reuses the double-click path, so the menu applies the same rule as double-clicking the
        /// selected rows.
        /// </summary>
        private void menuItem21_Click(object sender, System.EventArgs e)
        {
            // Check/Uncheck selected rows
            lvJournalEntries_DoubleClick(sender,e);
        }

        private void menuItem23_Click(object sender, System.EventArgs e)
        {
            // Popup preview of post
            LJPreview LJP = new LJPreview();
            LJP.previewitem(lvJournalEntries, clPosts);
        }
	}
}
