/*
 * Holds the event-argument classes and delegates that carry data out of the repost,
 * find-and-replace, options and checklist dialogs and to the status bar, plus the serializable
 * post record, and builds the modal preview of one journal entry. LJPreview.previewitem finds the
 * post whose itemid matches the first selected list item and fills the PostView labels from its
 * URL-encoded subject, tags, security mask and adult flag. It then writes the decoded body into a
 * temporary HTML file for the embedded browser to load. That file is deleted only after the dialog
 * closes.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;

using System.Web;

using AxSHDocVw;

namespace LJ_Sec
{
	#region Classes of Custom Types
	public class CustomTypes
	{
		
		/// <summary>
		/// This class is used by the Repost Journal menu option. It basically encapuslates the data entered into the dialog.
		/// </summary>
		public class RepostJournalView : EventArgs 
		{
			/// <summary>
			/// The new* fields describe the target journal and the old* fields the source; the
			/// constructor copies each argument straight into its field of the same name.
			/// </summary>
			public string newlogin;
			public string newpassword;
			public string newurl;
			public string newcommunity;

			public string oldlogin;
			public string oldpassword;
			public string oldurl;
			public string oldcommunity;

			/// <summary>
			/// Options chosen in the repost dialog, stored as given.
			/// </summary>
			public bool passcustomsecurity;
			public bool passmetadata; 
			public bool backdate;

			public RepostJournalView(string newlogin, string newpassword, string newurl, string newcommunity, string oldlogin, string oldpassword, string oldurl, string oldcommunity, bool passcustomsecurity, bool passmetadata, bool backdate) 
			{
				this.newlogin = newlogin;
				this.newpassword = newpassword;
				this.newurl = newurl;
				this.newcommunity = newcommunity;

				this.oldlogin = oldlogin;
				this.oldpassword = oldpassword;
				this.oldurl = oldurl;
				this.oldcommunity = oldcommunity;

				this.passmetadata = passmetadata;
				this.passcustomsecurity = passcustomsecurity;
				this.backdate = backdate; 
			} //RepostJournal
		} //RepostJournalView

		/// <summary>
		/// This class implements the data structure to hold the information passed from the Find and Replace dialog
		/// </summary>
		public class FindReplaceView : EventArgs 
		{
			public string find;
			public string replace;
			/// <summary>
			/// Each in* flag marks a field of a post that the search applies to; selectedonly
			/// limits it to the selected entries.
			/// </summary>
			public bool injournal;
			public bool insubject;
			public bool intags;
			public bool selectedonly;

			public FindReplaceView(string find, string replace, bool injournal, bool insubject, bool intags, bool selectedonly) 
			{
				this.find = find;
				this.replace = replace;
				this.injournal = injournal;
				this.insubject = insubject;
				this.intags = intags;
				this.selectedonly = selectedonly;
			}
		}

		/// <summary>
		/// This is the delegate that Livejournal will define as the handler for repostjournal 
		/// so Livejournal will have easy access to the parameters in the dialog box.
		/// </summary>
		public delegate void RepostJournalHandler(RepostJournal r, RepostJournalView e);
		
		
		
		/// <summary>
		/// This is a custom class I used to handle an event-driven statusbar.  The event for the statusbar
		/// will handle setting those values and letting me know when its time to reset the statusbar to 0
		/// </summary>
		public class StatusBarArg : EventArgs
		{
			/// <summary>
			/// Progress pair for the status bar: eventcount items done out of maximumcount.
			/// </summary>
			public int eventcount;
			public int maximumcount;

			public StatusBarArg (int eventcount, int maximumcount)
			{
				this.eventcount = eventcount;
				this.maximumcount = maximumcount;
			}
		}

		/// <summary>
		/// Whenever I need to update the status bar, I'll raise this event expecting the handling sub 
		/// to do the dirty work. Note that this doesn't guarantee that the statusbar will 
		/// be set to zero. That will happen for me at the end of loops or when needed.
		/// </summary>
		public delegate void StatusBarHandler(Livejournal l, StatusBarArg e);

		/// <summary>
		/// This is a custom class used to pass information from the Options screen to here 
		/// to determine when and if I need to log in again. 
		/// </summary>
		public class ConfigHasBeenSaved : EventArgs
		{
			/// <summary>
			/// The five-bit default holds only until the constructor runs, because the constructor
			/// replaces it with the caller's array.
			/// </summary>
			public BitArray changedsettings = new BitArray(5, false);

			public ConfigHasBeenSaved (BitArray changedsettings)
			{
				this.changedsettings = changedsettings;
			}
		}

		/// <summary>
		/// The handler to determine whether or not I need to log in again as a result of changes in
		/// the options panel.
		/// </summary>
		public delegate void ConfigHasBeenSavedHandler(Options o, ConfigHasBeenSaved e);

		/// <summary>
		/// This structure is used to hold the data associated with every post
		/// </summary>
		[Serializable]
		public class LJPost
		{
			/// <summary>
			/// Matched against the ListView item's Tag in previewitem to find the post to show.
			/// </summary>
			public int itemid;
			public string Jevent;
			public DateTime eventtime;
			/// <summary>
			/// previewitem treats an empty string as public, "private" as private and "usemask" as
			/// a group mask read from allowmask.
			/// </summary>
			public string security;
			public UInt32 allowmask;
			/// <summary>
			/// The undo fields hold a second security and mask next to the current ones.
			/// </summary>
			public bool hasundo;
			public string undosecurity;
			public UInt32 undoallowmask;
			public DateTime lastsyncdate;
			/// <summary>
			/// Ampersand-separated name=value pairs, for example
			/// "prop_taglist=a%2Cb&amp;prop_adult_content=explicit"; tags() and adultflag() need it
			/// to be non-null.
			/// </summary>
			public string propertystring;
			public string subject;

			//this function returns the tags associated with the post (used in a pinch, mostly)
			public string tags()
			{
				
				// With the example string, this returns "a%2Cb", still URL-encoded, so callers
				// decode it; an empty string means no tag property.
				string[] properties = propertystring.Split("&".ToCharArray());
				foreach (string prop in properties)
				{
					// The first pair that contains the name wins, and Replace removes every copy
					// of the prefix from that pair.
					if (prop.IndexOf("prop_taglist=") > -1) 
					{
						return prop.Replace("prop_taglist=","");
					}
				}
				return "";
			}

			//this function returns the adult flag provided with the post (if it exists)
			public string adultflag()
			{
				
				// Same scan as tags(), so the example string gives "explicit"; an empty string
				// means the post has no adult property.
				string[] properties = propertystring.Split("&".ToCharArray());
				foreach (string prop in properties)
				{
					if (prop.IndexOf("prop_adult_content=") > -1) 
					{
						return prop.Replace("prop_adult_content=","");
					}
				}
				return "";
			}
		}


		public delegate void FindReplaceHandler(FindReplace f, FindReplaceView e);

		public class CheckListView : EventArgs
		{
			/// <summary>
			/// reset and tagidtocheck are passed to the Find dialog's handler as given.
			/// </summary>
			public bool reset;
			public int tagidtocheck;
			
			public CheckListView (bool reset, int tagidtocheck)
			{
				this.tagidtocheck = tagidtocheck;
				this.reset = reset;
			}
		}

		public delegate void CheckListViewHandler(Find f, CheckListView e);

	} //CustomTypes
	#endregion
	

	
	public class LJPreview
	{

		/// <summary>
		/// Both shared instances are read during preview: lj for the security group list and names,
		/// conf for the saved preview window size.
		/// </summary>
		private Livejournal lj = Livejournal.Instance;
		private Config conf = Config.Instance;

		public LJPreview()
		{
		}
		
		/// <summary>
		/// Does nothing when no row is selected; otherwise only the first selected row is
		/// previewed, through a modal dialog.
		/// </summary>
		public void previewitem(ListView lvJournalEntries, ArrayList clPosts)
		{
			string security = "";
			// One slot per group bit after the friends bit has been shifted away.
			bool[] masks = new bool[32];
			uint allowedgroups;
			bool FirstInList;
			string tempfile = "", file = "";
			string usertag = "", username = "";

			if (lvJournalEntries.SelectedItems.Count>0)
			{
				Cursor.Current = Cursors.WaitCursor;
				PostView p = new PostView();
				foreach (CustomTypes.LJPost LJEvent in clPosts)
				{
					// The list item's Tag must hold the post's itemid as a boxed int for this cast
					// to work.
					if (LJEvent.itemid == (int)lvJournalEntries.SelectedItems[0].Tag)
					{
						
						p.lblSubject.Text = HttpUtility.UrlDecode(LJEvent.subject);
						// The subject label is hidden when the decoded subject is empty, and tags
						// are handled the same way below.
						if (p.lblSubject.Text=="")
						{
							p.lblSubject.Visible = false;
						}
						else
						{
							p.lblSubject.Visible = true;
						}

						if (LJEvent.tags()=="")
						{
							p.lblTags.Visible = false;
						}
						else
						{
							p.lblTags.Visible = true;
							p.lblTags.Text = "Tags: "+HttpUtility.UrlDecode(LJEvent.tags());
						}


						// Lets the form repaint before resize; the wait cursor is set again
						// because DoEvents can reset it.
						Application.DoEvents();
						Cursor.Current = Cursors.WaitCursor;
						p.resize();
					
						if (LJEvent.security=="")
						{
							security = "Public";
						}
						if (LJEvent.security=="private")
						{
							security = "Private";
						}
						if (LJEvent.security=="usemask")
						{
							// An allowmask of exactly 1 means friends only; any other value is
							// listed group by group.
							if (LJEvent.allowmask==1)
							{
								security = "Friends Only";
							}
							else
							{
								security = "Custom--";
								allowedgroups = LJEvent.allowmask;
								// Bit 0 is dropped so that masks[i] stands for group number i+1.
								// Example: allowmask 6 (binary 110) becomes 3, giving masks[0] and
								// masks[1] true, which are matched to groups 1 and 2.
								allowedgroups = allowedgroups>>1;
								for (int i=0; i<32; i++)
								{
									masks[i] = (allowedgroups % 2) == 1;
									allowedgroups = allowedgroups>>1;
								}
								FirstInList = false;
								for (int i=0; i<32; i++)
								{
									if (masks[i])
									{
										bool found = false;
										// Each security group entry whose LJFNum equals i+1 adds
										// its LJFText name; a set bit that matches no entry adds
										// the unknown marker instead.
										for (int j=0; j <= lj.LJsecgroups.Count-1; j++)
										{
											if ((i+1) == lj.LJFNum(lj.LJsecgroups[j].ToString()))
											{
												if (FirstInList)
												{
													security += ", ";
												}
												security += lj.LJFText(lj.LJsecgroups[j].ToString());
												found = true;
											}
										}
										if(!found)
										{
											security += "(unknown security setting!)";
										}
										// Set after the first listed group so that later names are
										// preceded by a comma.
										FirstInList = true;
									}
								}
							}
						}

						// Any flag value other than "concepts" or "explicit" is shown as no adult
						// content.
						if (LJEvent.adultflag() != "")
						{
							security += "\nAdult setting: ";
							if (LJEvent.adultflag()=="concepts")
							{
								security += " Has adult concepts";
							}
							else if (LJEvent.adultflag()=="explicit")
							{
								security += " Explicit adult content";
							}
							else
							{
								security += " No adult content";
							}
						}
						// The date and time formats follow the current culture.
						p.lblSec.Text = "Post date: " + LJEvent.eventtime.ToShortDateString() + " " + LJEvent.eventtime.ToShortTimeString() + "     Security: " + security;

						// A random number names the temporary file so the browser has a path to
						// navigate to.
						Random rnd = new Random();
						tempfile = rnd.Next().ToString()+".tmp";

						// The header references the site's stylesheet and declares UTF-8 so the
						// decoded body renders like the site.
						StreamWriter w = System.IO.File.CreateText(Path.GetTempPath() + tempfile);
						w.WriteLine("<html>");
						w.WriteLine("<link rel='stylesheet' type='text/css' href='http://stat.livejournal.com/xc/normal-fonts.css'>");
						w.WriteLine ("<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head>");
						file = LJEvent.Jevent;
						// Encoded CRLF pairs in either hex case become HTML line breaks before
						// decoding, since the text itself has no markup for them.
						file = file.Replace("%0D%0A", "<br>");
						file = file.Replace("%0d%0a", "<br>");
						// Each URL-encoded user tag is cut out from its start up to its closing
						// encoded bracket, which is 3 characters long and therefore the +3. The
						// loop repeats until no such tag is left in this case form.
						while (file.IndexOf("%3Clj+user%3D%22")>=0)
						{
							usertag = file.Substring(file.IndexOf("%3Clj+user%3D%22"), file.IndexOf("%3E", file.IndexOf("%3Clj+user%3D%22"))-file.IndexOf("%3Clj+user%3D%22")+3);
							// The name is the text between the first two encoded quote marks; the
							// +3 skips past the three-character encoding.
							username = usertag.Substring((usertag.IndexOf("%22")+3), (usertag.IndexOf("%22",usertag.IndexOf("%22")+3)-(usertag.IndexOf("%22")+3)));
							
							file = file.Replace(usertag, "<span class='ljuser' style='white-space: nowrap;'><a href='http://"+username+".livejournal.com/profile'><img src='http://stat.livejournal.com/img/userinfo.gif' alt='[info]' width='17' height='17' style='vertical-align: bottom; border: 0;' /></a><a href='http://"+username+".livejournal.com/'><b>"+username+"</b></a></span>");
						}
						// Same expansion for the lower-case hex spelling of the tag, which the
						// upper-case search does not match.
						while (file.IndexOf("%3clj+user%3d%22")>=0)
						{
							usertag = file.Substring(file.IndexOf("%3clj+user%3d%22"), file.IndexOf("%3e", file.IndexOf("%3clj+user%3d%22"))-file.IndexOf("%3clj+user%3d%22")+3);
							username = usertag.Substring((usertag.IndexOf("%22")+3), (usertag.IndexOf("%22",usertag.IndexOf("%22")+3)-(usertag.IndexOf("%22")+3)));
							
							file = file.Replace(usertag, "<span class='ljuser' style='white-space: nowrap;'><a href='http://"+username+".livejournal.com/profile'><img src='http://stat.livejournal.com/img/userinfo.gif' alt='[info]' width='17' height='17' style='vertical-align: bottom; border: 0;' /></a><a href='http://"+username+".livejournal.com/'><b>"+username+"</b></a></span>");
						}
						// Decoding is done last, so the inserted HTML and the body both reach the
						// file as markup.
						file = HttpUtility.UrlDecode(file);
						// Links are made to open in a new window instead of replacing the preview
						// page.
						file = file.Replace ("<a", "<a target=\"_blank\" ");
						w.WriteLine(file);
						w.WriteLine("</html>");
						w.Close();
						// Navigation is called for each matching post, so the browser shows the
						// last one written.
						p.WB.Navigate(Path.GetTempPath() + tempfile);
						p.WB.AllowDrop = false;
					}
				}//foreach (CustomTypes.LJPost LJEvent in clPosts)

				// The saved size is applied before the dialog opens, and resize lays the controls
				// out for it.
				p.Height = conf.SC.PreviewHeight;
				p.Width = conf.SC.PreviewWidth;
				p.resize();
				p.ShowDialog();      //this guarantees code in Ljentries is suspended until it returns!
				p.Dispose();
				// The file is removed only after the modal dialog has returned and been disposed.
				System.IO.File.Delete(Path.GetTempPath() + "\\" + tempfile);

			}
		}
	}
}
