/*
 * Wraps the LiveJournal flat HTTP protocol for a single shared instance: each public operation
 * first fetches a fresh challenge and derives the response hash, then builds a query string and
 * sends it through LJWebCall. Replies come back as alternating key and value lines, which ljresp
 * turns into a dictionary that callers check for "success" being "FAIL" or "OK". Login fills the
 * journal and friend-group lists. GetJournalEntries pages through syncitems and then getevents to
 * build LJPost objects. The edit, repost and delete calls report failures by appending text to a
 * caller-supplied message. Credentials, URLs and proxy settings are read from the shared Config at
 * every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Web;
using System.Collections.Specialized;
using System.Threading;

namespace LJ_Sec
{
	// This class contains all the LiveJournal API handling code. Rudimentary.
	public class Livejournal
	{
		#region Singleton Pattern
		/// <summary>
		/// Created once when the class is first used; the private constructor keeps every caller on
		/// this one object, so the lists and challenge fields below are shared application-wide.
		/// </summary>
		private static readonly Livejournal instance = new Livejournal();

		public static Livejournal Instance
		{
			get
			{
				return instance;
			}
		}

		private Livejournal()
		{
		}
		#endregion

		#region Public Variables

		#region LJ Variables
		/// <summary>
		/// LJjournals gets the user's own name first and then each access_N journal; LJsecgroups
		/// holds friend-group entries as "name°number", ordered by the groups' sort order.
		/// </summary>
		public ArrayList LJjournals = new ArrayList();
		public ArrayList LJsecgroups = new ArrayList();
		/// <summary>
		/// Staging lists filled in parallel by Login: index i of the name list matches index i of
		/// the order list, until the sort copies the entries into LJsecgroups.
		/// </summary>
		private ArrayList LJsecgroupsname = new ArrayList();
		private ArrayList LJsecgroupsorder = new ArrayList();
		#endregion

		#region Class Variables
		private Config conf = Config.Instance;
		#endregion

		#endregion

		#region Private Variables
		/// <summary>
		/// Static counter that grows by one on every lastsyncdate call and sets that method's
		/// starting floor.
		/// </summary>
		private static int secadd = 0;
		private CustomTypes.StatusBarHandler statusBarHandler;

		/// <summary>
		/// The accessors lock on the instance while combining delegates. GetJournalEntries invokes
		/// statusBarHandler directly, so at least one handler must be attached before that method
		/// runs.
		/// </summary>
		public event CustomTypes.StatusBarHandler StatusBar
		{
			add
			{
				lock(this)
				{
					statusBarHandler += value;
				}
			}
			remove
			{
				lock(this)
				{
					statusBarHandler -= value;
				}
			}
		}

		private BaseClassNameSpace.Web.BaseServices.HttpBaseClass httpc;
		public bool ValidLogon;
		/// <summary>
		/// Set together by CallLJForChallengeAndHash and read by every request builder, so each
		/// request uses the hash that belongs to the most recently fetched challenge.
		/// </summary>
		private string HashPassword;
		private string LJChallengeString;
		/// <summary>
		/// Counters for the sort-order pass in Login: icnt counts placed groups and isrt is the
		/// sort value being scanned.
		/// </summary>
		private int icnt,isrt;
		#endregion

		#region Public Methods


		/// <summary>
		/// Returns the latest lastsyncdate among the posts, but never less than DateTime.MinValue
		/// plus secadd days, counting this call. For example, on the third call with no post later
		/// than that, it returns MinValue plus 3 days. An empty list returns just that floor. Every
		/// element must be an LJPost, or the foreach cast throws.
		/// </summary>
		public System.DateTime lastsyncdate(ArrayList postarray)
		{
			secadd ++;
			System.DateTime lastsyncdate = DateTime.MinValue.AddDays(secadd);
			foreach (CustomTypes.LJPost item in postarray)
			{
				if (item.lastsyncdate > lastsyncdate)
				{
					lastsyncdate = item.lastsyncdate;
				}
			}
			return lastsyncdate;
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Creates a new HTTP helper per call, with proxy credentials only when ProxyUseLogin is
		/// set and port 0 when no port is configured, then POSTs to the configured login URL. A
		/// non-numeric ProxyPort throws before the try block. Network and other errors are shown in
		/// a message box, and an empty string is returned. ProcessResponse adds no keys for that,
		/// so callers fall into their "network timeout or no connection" branch.
		/// </summary>
		private string LJWebCall(string strCall)
		{
			string encstring = "";
			NameValueCollection QueryString = new NameValueCollection();
			string strResponse = "";

			httpc = new BaseClassNameSpace.Web.BaseServices.HttpBaseClass(conf.GC.ProxyUseLogin?conf.GC.ProxyUserName:"",conf.GC.ProxyUseLogin?conf.GC.ProxyPassword:"",conf.GC.ProxyURL,conf.GC.ProxyPort==""?0:Convert.ToInt32(conf.GC.ProxyPort),strCall);
			try
			{
				httpc.CreateWebRequest(conf.GC.LJLoginURL,QueryString,"POST",conf.GC.ProxyUseLogin);
				strResponse = httpc.GetFinalResponse(conf.GC.LJLoginURL,encstring,"POST",conf.GC.ProxyUseLogin);
			}
			catch (WebException ex)
			{
				MessageBox.Show("Error connecting to the web server!\nError message:"+ex.Message);
			}
			catch (Exception ex)
			{
				MessageBox.Show("General error!!\nError message:" + ex.Message);
			}
			finally
			{
				// Dropped after every call, so no connection object is kept between requests.
				httpc = null;
			}

			return strResponse;
		}


		private string GetChallenge()
		{
			// The only request sent without credentials; its reply supplies the challenge that the
			// hash is built from.
			return LJWebCall("mode=getchallenge");
		}

		private string GetLogin()
		{
			// Values are concatenated raw. Any encoding the server needs must already be applied
			// by the caller.
			return LJWebCall("mode=login&user="+conf.GC.LJUserName+"&auth_method=challenge&auth_challenge="+LJChallengeString+"&ver=1&auth_response="+HashPassword);
		}

		private string GetSyncItems(System.DateTime syncdate)
		{
			// Asks for items changed since lastsync, formatted with Program.EnforcedDateFormat.
			// usejournal is added only when a community is configured, so an empty LJCommunity
			// targets the user's own journal.
			return LJWebCall("mode=syncitems&user="+conf.GC.LJUserName+"&auth_method=challenge&auth_challenge="+LJChallengeString+"&auth_response="+HashPassword+"&ver=1&lastsync="+syncdate.ToString(Program.EnforcedDateFormat)+(conf.GC.LJCommunity!=""?"&usejournal="+conf.GC.LJCommunity:""));
		}

		private string GetLJEntrySummary(System.DateTime syncdate)
		{
			// selecttype=syncitems returns the full entries changed since lastsync, so the cursor
			// passed here decides which page comes back.
			return LJWebCall("mode=getevents&user="+conf.GC.LJUserName+"&auth_method=challenge&auth_challenge="+LJChallengeString+"&auth_response="+HashPassword+"&ver=1&selecttype=syncitems&lastsync="+syncdate.ToString(Program.EnforcedDateFormat)+(conf.GC.LJCommunity!=""?"&usejournal="+conf.GC.LJCommunity:""));
		}

		/// <summary>
		/// Resends the whole entry with the new security and allowmask. properties is a ready
		/// "prop_x=value&amp;..." string inserted as separate parameters. post is passed through
		/// unchanged; only subject and properties are encoded by the public callers.
		/// </summary>
		private string EditSecurity(int itemid, string security, uint allowmask, string post, string subject, string properties)
		{
			return LJWebCall("mode=editevent&user="+conf.GC.LJUserName+"&auth_method=challenge&auth_challenge="+LJChallengeString+"&auth_response="+HashPassword+"&ver=1&itemid="+itemid+"&event="+post+"&subject="+subject+"&security="+security+"&allowmask="+allowmask+"&"+properties+(conf.GC.LJCommunity!=""?"&usejournal="+conf.GC.LJCommunity:""));
		}

		private string DeletePost(int itemid)
		{
			// Sends editevent with an empty event value, which the LiveJournal protocol treats as
			// removing the entry.
			return LJWebCall("mode=editevent&user="+conf.GC.LJUserName+"&auth_method=challenge&auth_challenge="+LJChallengeString+"&auth_response="+HashPassword+"&ver=1&itemid="+itemid+"&event="+(conf.GC.LJCommunity!=""?"&usejournal="+conf.GC.LJCommunity:""));
		}

		private string PostEvent(string security, uint allowmask,string post, string subject, string properties,DateTime eventtime)
		{
			// Splits eventtime into year, mon, day, hour and min fields, so seconds are not sent.
			return LJWebCall("mode=postevent&user="+conf.GC.LJUserName+"&auth_method=challenge&auth_challenge="+LJChallengeString+"&auth_response="+HashPassword+"&ver=1&event="+post+"&subject="+subject+"&security="+security+"&allowmask="+allowmask+"&year="+eventtime.Year.ToString()+"&mon="+eventtime.Month.ToString()+"&day="+eventtime.Day.ToString()+"&hour="+eventtime.Hour.ToString()+"&min="+eventtime.Minute.ToString()+"&"+properties+(conf.GC.LJCommunity!=""?"&usejournal="+conf.GC.LJCommunity:""));
		}

		/// <summary>
		/// Returns 0 on success and 1 on failure, after showing a message box. Each public
		/// operation calls this right before its request, so every request carries a freshly
		/// fetched challenge.
		/// </summary>
		private int CallLJForChallengeAndHash()
		{
			ljresp objLJResponse = new ljresp();
			objLJResponse.ProcessResponse(GetChallenge());
			MD5Hasher objMD5Hash = new MD5Hasher();
			if (objLJResponse.Readvalue("success")=="FAIL")
			{
				MessageBox.Show("CONNECTION TO LIVEJOURNAL FAILED!\nError message:"+objLJResponse.Readvalue("errmsg"));
				return 1;
			}
			else if (objLJResponse.Readvalue("success")!="OK")
			{
				MessageBox.Show("CONNECTION TO LIVEJOURNAL FAILED!\nNetwork timeout or no connection!");
				return 1;
			}
			LJChallengeString = objLJResponse.Readvalue("challenge");
			// The response is the lowercase hex MD5 of the challenge followed by the hex MD5 of
			// the plain password.
			HashPassword = objMD5Hash.Compute(LJChallengeString + objMD5Hash.Compute(conf.UnencryptedPassword));
			return 0;
		}

		public string LJFText(string strIn)
		{
			// Returns the text before the first "°", for example "Friends°3" gives "Friends".
			// Input without "°" makes IndexOf return -1, and Substring throws.
			return strIn.Substring(0,strIn.IndexOf("°"));
		}

		public int LJFNum(string strIn)
		{
			// Returns the number after the first "°", for example "Friends°3" gives 3, which is
			// the group's number from the login reply.
			return Convert.ToInt32(strIn.Substring(strIn.IndexOf("°")+1,strIn.Length-strIn.IndexOf("°")-1));
		}

		#endregion

		#region Public Methods
		// Login function. This function is called when you start the form
		// that contains the login data.
		public int Login()
		{
			// Login returns 1 when the challenge step fails, 2 when the login reply is "FAIL" or
			// missing, and 0 otherwise.
			ljresp objLJResponse = new ljresp();
			int intResult;
			intResult = CallLJForChallengeAndHash();
			if (intResult!=0) {return intResult;}
			objLJResponse.ProcessResponse(GetLogin());
			if (objLJResponse.Readvalue("success") == "FAIL") 
			{
				MessageBox.Show("LOGIN FAILED!\nError message:"+objLJResponse.Readvalue("errmsg"));
				return 2;
			}
			else if (objLJResponse.Readvalue("success") != "OK")
			{
				MessageBox.Show("LOGIN FAILED!\nNetwork timeout or no connection!");
				return 2;
			}
			
			// Code to create an array named "LJjournals", which holds the journals that
			// you are allowed to post in. Also it populates the security group array,
			// sorted by the groups' sort order.
			if (objLJResponse.Readvalue("message")!="") { MessageBox.Show("NOTE FROM LIVEJOURNAL:\n"+objLJResponse.Readvalue("message")); }
			// The lists are cleared only after a successful login, so a failed attempt leaves the
			// previous contents in place.
			LJjournals.Clear();	LJsecgroups.Clear();	LJsecgroupsname.Clear(); LJsecgroupsorder.Clear();
			// frgrp_maxnum is the highest group number; numbers can have gaps, and numbers whose
			// name is empty are skipped.
			if ((objLJResponse.Readvalue("frgrp_maxnum")!="")&&(objLJResponse.Readvalue("frgrp_maxnum")!="0"))
			{
				for (intResult = 1;intResult<=Convert.ToInt32(objLJResponse.Readvalue("frgrp_maxnum")) ;intResult++)
				{
					if (objLJResponse.Readvalue("frgrp_"+intResult+"_name")!="")
					{
						// The group number is appended after "°" so LJFNum can recover it from the
						// sorted list.
						LJsecgroupsname.Add(objLJResponse.Readvalue("frgrp_"+intResult+"_name")+"°"+intResult);
						LJsecgroupsorder.Add(Convert.ToInt32(objLJResponse.Readvalue("frgrp_"+intResult+"_sortorder")));
					}
				}
				// Orders groups by scanning sort values 0 to 255 and appending every group with
				// the current value. For example, A with sortorder 50 and B with 10 come out as B,
				// then A. Ties keep ascending group-number order, and a group whose sortorder is
				// outside 0–255 is never added.
				icnt = 0;isrt = 0;
				while ((icnt < LJsecgroupsname.Count)&&(isrt <= 255))
				{
					for (int myInt = 0; myInt < LJsecgroupsname.Count; myInt++)
					{
						if (Convert.ToInt16(LJsecgroupsorder[myInt])==isrt)
						{
							LJsecgroups.Add(LJsecgroupsname[myInt].ToString() );
							icnt++;
						}
					}
					isrt++;
				}
			}
			// The user's own name always comes first, ahead of any shared journals.
			LJjournals.Add(conf.GC.LJUserName);
			if ((objLJResponse.Readvalue("access_count")!="")&&(objLJResponse.Readvalue("access_count")!="0"))
			{
				// access_count gives how many access_N keys to read; empty ones are skipped.
				for (intResult = 1;intResult<=Convert.ToInt32(objLJResponse.Readvalue("access_count")) ;intResult++)
				{
					if (objLJResponse.Readvalue("access_"+intResult)!="")
					{
						LJjournals.Add(objLJResponse.Readvalue("access_"+intResult));
					}
				}
			}
			return 0;
		}

		#region GetJournalEntries
		// This function gets all the journal entries for the user - it does nothing with the converted entries.
		public ArrayList GetJournalEntries(System.DateTime syncdate, out int error)
		{
			// On failure the method sets error to 1 (challenge), 2 (syncitems) or 3 (getevents)
			// and returns whatever entries it has collected so far.
			ArrayList EntryArray = new ArrayList();
			ArrayList ModList = new ArrayList();

			// Variables
			ljresp objModResponse = new ljresp();
			ljresp objLJResponse = new ljresp();
			CustomTypes.StatusBarArg args = new CustomTypes.StatusBarArg(-1,0);

			// intevents and intevtcount start at -1 so that each of the two while loops runs at
			// least once.
			int intResult,intcnt,intevents=-1,intevtsum=0,intevtcount=-1,intprops=0;

			error = 0;

			System.DateTime newsyncdate = syncdate;

			ModList.Clear();

			// Pages through syncitems until one reply's sync_count equals its sync_total, meaning
			// the reply held every remaining item. Each pass moves newsyncdate just past the
			// latest time seen.
			while (intevents!=intevtsum)
			{
				// Short pause before each request in the paging loop.
				Thread.Sleep(2);
				objModResponse.ClearAll();
				intResult = CallLJForChallengeAndHash();
				if (intResult!=0) {error = 1;return EntryArray;}

				// Set the progress stuff
				args.eventcount = -1;
				// eventcount is -1 while the changed-item list is still being collected; the real
				// count is sent later.
				statusBarHandler(this,args);

				// Get the syncitems and populate the Diff Events and stuff
				objModResponse.ProcessResponse(GetSyncItems(newsyncdate));				
				if (objModResponse.Readvalue("success")=="FAIL")
				{
					// Both branches set error 2. The exact errmsg text only selects which message
					// box is shown.
					if (objModResponse.Readvalue("errmsg")=="Client error: Client is making repeated requests.  Perhaps it's broken?")
					{
						MessageBox.Show("SERVER ERROR: Too many requests in too short of a time. Please attempt to resynchronize your journal later.");
						error = 2;
						return EntryArray;
					}
					else
					{
						MessageBox.Show("SYNCHRONICATION FAILED!\nError message:"+objModResponse.Readvalue("errmsg"));
						error = 2;
						return EntryArray;
					}
				}
				else if (objModResponse.Readvalue("success")!="OK")
				{
					MessageBox.Show("SYNCHRONIZATION FAILED!\nNetwork timeout or no connection!");
					error = 2;
					return EntryArray;
				}

				intevents = Convert.ToInt32(objModResponse.Readvalue("sync_count"));
				intevtsum = Convert.ToInt32(objModResponse.Readvalue("sync_total"));

				// This routine goes through the sync items and collects the journal entries in the mod list, noting the latest sync time.
				System.DateTime tempdate;
				for (intcnt = 1; intcnt<=Convert.ToInt32(objModResponse.Readvalue("sync_count")==""?"0":objModResponse.Readvalue("sync_count")); intcnt++)
				{
					// Only items whose id starts with "L" are kept as entries; the numeric id is
					// read from character 2 on, so "L-42" gives postid 42. Other item kinds only
					// push the sync date forward.
					if (objModResponse.Readvalue("sync_"+intcnt+"_item").Substring(0,1)=="L")
					{
						dlsync a_dlsync = new dlsync();
						a_dlsync.postid = Convert.ToInt32(objModResponse.Readvalue("sync_"+intcnt+"_item").Substring(2,objModResponse.Readvalue("sync_"+intcnt+"_item").Length-2)==""?"0":objModResponse.Readvalue("sync_"+intcnt+"_item").Substring(2,objModResponse.Readvalue("sync_"+intcnt+"_item").Length-2));
						a_dlsync.synctime = Convert.ToDateTime(objModResponse.Readvalue("sync_"+intcnt+"_time")==""?(System.DateTime.MinValue).ToString():objModResponse.Readvalue("sync_"+intcnt+"_time"));
						ModList.Add(a_dlsync);
					}
					else
					{
						tempdate = Convert.ToDateTime(objModResponse.Readvalue("sync_"+intcnt+"_time")==""?(System.DateTime.MinValue).ToString():objModResponse.Readvalue("sync_"+intcnt+"_time"));
						if (tempdate > newsyncdate)
						{
							newsyncdate = tempdate;
						}
					}
				}
				// ModList accumulates across pages, so this also covers entries collected on
				// earlier passes.
				foreach (dlsync a_dlsync in ModList)
				{
					if (a_dlsync.synctime > newsyncdate) {newsyncdate = a_dlsync.synctime;}
				}
				// Adding one second moves the cursor past the newest timestamp already seen, so
				// the next request asks only for later items.
				newsyncdate = newsyncdate.AddSeconds(1);
			}
			// Resets the cursor to the caller's date so getevents starts from the same point that
			// syncitems did.
			newsyncdate = syncdate;

			// Then, get the journal entries themselves
			if (ModList.Count > 0)
			{
				Thread.Sleep(2);
				args.eventcount = 0;
				args.maximumcount = ModList.Count;
				statusBarHandler(this,args);

				// Repeats getevents until a reply has zero events. Each pass advances newsyncdate
				// past the newest matched entry, plus one second.
				while (intevtcount!=0)
				{
					objLJResponse.ClearAll();
					intResult = CallLJForChallengeAndHash();
					if (intResult!=0) {error = 1;return EntryArray;}

					objLJResponse.ProcessResponse(GetLJEntrySummary(newsyncdate));
					if (objLJResponse.Readvalue("success")=="FAIL")
					{
						if (objLJResponse.Readvalue("errmsg")=="Client error: Client is making repeated requests.  Perhaps it's broken?")
						{
							MessageBox.Show("SERVER ERROR: Too many requests in too short of a time. Please attempt to resynchronize your journal later.");
							error = 3;
							return EntryArray;
						}
						else
						{
							MessageBox.Show("SYNCHRONICATION FAILED!\nError message:"+objLJResponse.Readvalue("errmsg"));
							error = 3;
							return EntryArray;
						}
					}
					else if (objLJResponse.Readvalue("success")!="OK")
					{
						MessageBox.Show("SYNCHRONIZATION FAILED!\nNetwork timeout or no connection!");
						error = 3;
						return EntryArray;
					}


					// Sends the number of events in this reply to the status bar, with
					// maximumcount set to the ModList size.
					args.eventcount = Convert.ToInt32(objLJResponse.Readvalue("events_count")==""?"0":objLJResponse.Readvalue("events_count"));
					statusBarHandler(this,args);
					intevtcount = Convert.ToInt32(objLJResponse.Readvalue("events_count"));

					for (intcnt = 1; intcnt<=intevtcount; intcnt++)
					{
						CustomTypes.LJPost ljpost = new CustomTypes.LJPost();
						if (objLJResponse.Readvalue("events_"+intcnt+"_itemid")!="")
						{
							ljpost.itemid = Convert.ToInt32(objLJResponse.Readvalue("events_"+intcnt+"_itemid"));
							ljpost.eventtime = Convert.ToDateTime(objLJResponse.Readvalue("events_"+intcnt+"_eventtime")==""?(System.DateTime.MinValue).ToString():objLJResponse.Readvalue("events_"+intcnt+"_eventtime"));
							ljpost.Jevent = objLJResponse.Readvalue("events_"+intcnt+"_event");
							// Entries written by someone other than the logged-in user get a
							// URL-encoded header naming that poster, put in front of the text,
							// which itself stays in the form the server returned.
							if ((objLJResponse.Readvalue("events_"+intcnt+"_poster")!="")&&(objLJResponse.Readvalue("events_"+intcnt+"_poster")!=conf.GC.LJUserName))
							{
								ljpost.Jevent = "LJ%2DSEC%3A+%28ORIGINALLY+POSTED+BY+%3Clj+user%3D%22"+objLJResponse.Readvalue("events_"+intcnt+"_poster")+"%22%3E%29%0D%0A%0D%0A" + ljpost.Jevent;
							}
							ljpost.subject = objLJResponse.Readvalue("events_"+intcnt+"_subject");
							ljpost.security = objLJResponse.Readvalue("events_"+intcnt+"_security");
							ljpost.allowmask = Convert.ToUInt32(objLJResponse.Readvalue("events_"+intcnt+"_allowmask")==""?"0":objLJResponse.Readvalue("events_"+intcnt+"_allowmask"));
							ljpost.lastsyncdate = System.DateTime.MinValue;
							ljpost.hasundo = false;
							ljpost.propertystring = "";
							
							// Properties come back as one flat list for the whole reply, so each
							// is matched to the entry by prop_N_itemid. For example, two matches
							// give "prop_a=x&prop_b=y", ready to be resent with an edit or repost.
							intprops = Convert.ToInt32(objLJResponse.Readvalue("prop_count")==""?"0":objLJResponse.Readvalue("prop_count"));
							for (int intprops2 = 1; intprops2 <= intprops; intprops2++)
							{
								string tempstring = objLJResponse.Readvalue("prop_"+intprops2+"_itemid");
								if ((tempstring==""?0:Convert.ToInt32(tempstring))==ljpost.itemid)
								{
									if (ljpost.propertystring.Length!=0) {ljpost.propertystring = ljpost.propertystring + "&";}
									ljpost.propertystring = ljpost.propertystring + "prop_" + objLJResponse.Readvalue("prop_"+intprops2+"_name") + "=" + objLJResponse.Readvalue("prop_"+intprops2+"_value");
								}
							}

							// lastsyncdate comes from the entry's syncitems time; an entry not
							// found in ModList keeps DateTime.MinValue.
							foreach (dlsync a_dlsync in ModList)
							{
								if (ljpost.itemid == a_dlsync.postid) 
								{
									ljpost.lastsyncdate = a_dlsync.synctime;
									if (a_dlsync.synctime > newsyncdate) {newsyncdate = a_dlsync.synctime;}
								}
							}
							EntryArray.Add(ljpost);
						}
					}
					newsyncdate = newsyncdate.AddSeconds(1);
				}
			}

			return EntryArray;
		}
		#endregion

		#region EditPostSecurity
		// This function edits the security of a given post
		public bool EditPostSecurity(int itemid,string security,uint allowmask, string post, string subject, string properties, ref string errormessage)
		{
			// Returns true only when the reply's success is "OK". Otherwise it appends a
			// description to errormessage, which collects the text across several calls.
			int intResult;
			ljresp objLJResponse = new ljresp();

			// Subject is encoded here. The properties string is encoded whole, and then "%3d" and
			// "%26" are turned back into "=" and "&" so the pair separators survive; UrlEncode
			// writes lowercase hex, which is what those matches need. For example, "prop_taglist=a
			// b" becomes "prop_taglist=a+b".
			subject = HttpUtility.UrlEncode(subject);
			properties = HttpUtility.UrlEncode(properties).Replace("%3d","=").Replace("%26","&");

			intResult = CallLJForChallengeAndHash();
			if (intResult!=0) {return false;}

			objLJResponse.ProcessResponse(EditSecurity(itemid,security,allowmask,post,subject,properties));

			if (objLJResponse.Readvalue("success")=="FAIL") 
			{
				// Only the first 100 characters of the post are shown, and they are decoded for
				// display.
				errormessage = errormessage + "The following journal entry edit failed due to the following server error: " + "\r\n" + "Subject: " + HttpUtility.UrlDecode(subject) + "\r\n" + "Post: " + HttpUtility.UrlDecode((post.Length>100)?post.Substring(0,100)+"(...)":post) + "\r\n" + "Error message: " + objLJResponse.Readvalue("errmsg") + "\r\n";
				// IndexOf greater than 0 means the phrase must appear after the first character of
				// errmsg to add the hint.
				if (objLJResponse.Readvalue("errmsg").IndexOf("Invalid text encoding")>0)
				{errormessage = errormessage + "Hint: You may need to convert older posts to Unicode. Please visit this page to do so: http://www.livejournal.com/settings/?c=OldEncoding " + "\r\n";}		
				if (objLJResponse.Readvalue("errmsg").IndexOf("edit post from requested journal")>0)
				{errormessage = errormessage + "Note: This post may have been deleted on the server!" + "\r\n";}		
				errormessage = errormessage + "\r\n";
				return false;
			}
			else if (objLJResponse.Readvalue("success")!="OK")
			{
				errormessage = errormessage + "The following journal entry edit failed due a network error or timeout: " + "\r\n" + "Subject: " + HttpUtility.UrlDecode(subject) + "\r\n" + "Post: " + HttpUtility.UrlDecode((post.Length>100)?post.Substring(0,100)+"(...)":post) + "\r\n\r\n";
				return false;
			}

			return true;
		}
		#endregion

		#region RepostJournal
		// This function posts a journal entry anew
		public bool RepostJournal(int itemid, string security, uint allowmask, string post, string subject, string properties, System.DateTime eventtime, ref string errormessage)
		{
			// Posts a new entry with the original eventtime, using the same encoding and
			// error-text rules as EditPostSecurity.
			int intResult;
			ljresp objLJResponse = new ljresp();

			subject = HttpUtility.UrlEncode(subject);
			properties = HttpUtility.UrlEncode(properties).Replace("%3d","=").Replace("%26","&");

			intResult = CallLJForChallengeAndHash();
			if (intResult!=0) {return false;}

			objLJResponse.ProcessResponse(PostEvent(security, allowmask,post, subject,properties,eventtime));

			if (objLJResponse.Readvalue("success")=="FAIL") 
			{
				errormessage = errormessage + "The following journal entry failed to be posted due to the following server error: " + "\r\n" + "Subject: " + HttpUtility.UrlDecode(subject) + "\r\n" + "Post: " + HttpUtility.UrlDecode((post.Length>100)?post.Substring(0,100)+"(...)":post) + "\r\n" + "Error message: " + objLJResponse.Readvalue("errmsg") + "\r\n";
				if (objLJResponse.Readvalue("errmsg").IndexOf("Invalid text encoding")>0)
				{errormessage = errormessage + "Hint: You may need to convert older posts to Unicode. Please visit this page to do so: http://www.livejournal.com/settings/?c=OldEncoding " + "\r\n";}		
				if (objLJResponse.Readvalue("errmsg").IndexOf("edit post from requested journal")>0)
				{errormessage = errormessage + "Note: This post may have been deleted on the server!" + "\r\n";}		
				errormessage = errormessage + "\r\n";
				return false;
			}
			else if (objLJResponse.Readvalue("success")!="OK")
			{
				errormessage = errormessage + "The following journal entry failed to be posted due a network error or timeout: " + "\r\n" + "Subject: " + HttpUtility.UrlDecode(subject) + "\r\n" + "Post: " + HttpUtility.UrlDecode((post.Length>100)?post.Substring(0,100)+"(...)":post) + "\r\n\r\n";
				return false;
			}

			return true;
		}
		#endregion

		#region DeletePost
		// This function deletes a post
		public bool DeletePostFunc(int itemid, string subject, string post, ref string errormessage)
		{
			// subject and post are used only to describe a failure in errormessage; they are not
			// sent.
			int intResult;
			ljresp objLJResponse = new ljresp();

			intResult = CallLJForChallengeAndHash();
			if (intResult!=0) {return false;}

			objLJResponse.ProcessResponse(DeletePost(itemid));

			if (objLJResponse.Readvalue("success")=="FAIL") 
			{
				errormessage = errormessage + "The following journal entry failed to be deleted due to the following server error: " + "\r\n" + "Subject: " + HttpUtility.UrlDecode(subject) + "\r\n" + "Post: " + HttpUtility.UrlDecode((post.Length>100)?post.Substring(0,100)+"(...)":post) + "\r\n" + "Error message: " + objLJResponse.Readvalue("errmsg") + "\r\n";
				if (objLJResponse.Readvalue("errmsg").IndexOf("Invalid text encoding")>0)
				{errormessage = errormessage + "Hint: You may need to convert older posts to Unicode. Please visit this page to do so: http://www.livejournal.com/settings/?c=OldEncoding " + "\r\n";}		
				if (objLJResponse.Readvalue("errmsg").IndexOf("edit post from requested journal")>0)
				{errormessage = errormessage + "Note: This post may have been deleted on the server!" + "\r\n";}		
				errormessage = errormessage + "\r\n";
				return false;
			}
			else if (objLJResponse.Readvalue("success")!="OK")
			{
				errormessage = errormessage + "The following journal entry failed to be deleted due a network error or timeout: " + "\r\n" + "Subject: " + HttpUtility.UrlDecode(subject) + "\r\n" + "Post: " + HttpUtility.UrlDecode((post.Length>100)?post.Substring(0,100)+"(...)":post) + "\r\n\r\n";
				return false;
			}

			return true;
		}
		#endregion

		public void ReturnCommunityList(ref ComboBox cbCommunity, string login, string password)
		{
			// Uses the login URL currently in Config.
			ReturnCommunityList(ref cbCommunity,login, password,conf.GC.LJLoginURL);
		}

		public void ReturnCommunityList(ref ComboBox cbCommunity, string login, string password,string serverURL)
		{
			string origuid = conf.GC.LJUserName;
			string origpwd = conf.UnencryptedPassword;
			// Saves the current user, password, URL and selection because Login() reads them from
			// the shared Config, and the journals and friend groups because Login() refills them.
			// The saved values are put back after the call whether it succeeded or not.
			string origjrn = cbCommunity.Text;
			string origurl = conf.GC.LJLoginURL;
			ArrayList origjournals = new ArrayList(LJjournals);
			ArrayList origgroups = new ArrayList(LJsecgroups);
			conf.GC.LJUserName = login;
			conf.UnencryptedPassword = password;
			conf.GC.LJLoginURL = serverURL;
			int intReturnValue;
			// Login may show its own message boxes for a failed challenge or login.
			intReturnValue = this.Login();
			if (intReturnValue==0)
			{
				// The combo box is refilled only on success. "[your journal]" is the first entry,
				// and the user's own name is left out because that entry stands for it.
				cbCommunity.Items.Clear();
				cbCommunity.Items.Add("[your journal]");
				if (origjrn == "[your journal]") {cbCommunity.Text = "[your journal]";}
				foreach (String item in LJjournals)
				{
					if (item!=conf.GC.LJUserName)
					{
						cbCommunity.Items.Add(item);
						// Keeps the user's earlier choice selected if the new login still lists
						// it.
						if (item == origjrn) {cbCommunity.Text = item;}
					}
				}
				// Falls back to the user's own journal when the earlier choice is no longer
				// available.
				if (cbCommunity.Text == "") {cbCommunity.Text = "[your journal]";}
			}
			conf.GC.LJUserName = origuid;
			conf.UnencryptedPassword = origpwd;
			conf.GC.LJLoginURL = origurl;
			// The saved copies replace the lists, so the probe login leaves no trace in LJjournals
			// or LJsecgroups.
			LJjournals = origjournals;
			LJsecgroups = origgroups;
		}

		#endregion

		#region Livejournal API helper routines

		/// <summary>
		/// Stores one reply as key and value pairs, one dictionary per request; instances are
		/// cleared before reuse.
		/// </summary>
		private class ljresp
		{
			public Dictionary<string, string> Headers = new Dictionary<string, string>();
			public int AddNewElement(string headerstring, string valuestring)
			{
				// Dictionary.Add throws on a repeated key, which is why instances reused in loops
				// call ClearAll first.
				Headers.Add(headerstring,valuestring);
				return Headers.Count;
			}
			
			public string Readvalue(string HeaderToFind)
			{
				// A missing key gives an empty string, so callers test for "" to mean absent.
				try {return Headers[HeaderToFind];}
				catch (KeyNotFoundException)
				{
					return string.Empty;
				}
			}

			public int ProcessResponse(string LJResponse)
			{
				// An empty reply, such as the one LJWebCall returns after an error, adds no keys.
				if (LJResponse=="") {return 0;}
				string[] LJResponseArray = LJResponse.Split('\n');
				// Takes lines in pairs as key and then value. For "success\nOK\nchallenge\nabc\n",
				// Split gives five parts with upper bound 4, so intCount runs 0 to 1 and the
				// trailing empty part is ignored.
				for (int intCount =0;intCount<=(LJResponseArray.GetUpperBound(0)-1)/2;intCount++)
				{
					AddNewElement(LJResponseArray[intCount*2], LJResponseArray[intCount*2+1]);
				}
				return Headers.Count;
			}

			public void ClearAll()
			{
				Headers.Clear();
			}
		}


		/// <summary>
		/// Produces the 32-character lowercase hex MD5 of the string's UTF-8 bytes, padding each
		/// byte to two digits.
		/// </summary>
		private class MD5Hasher
		{
			private MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

			public string Compute(string plainText)
			{
				byte[] passwordBytes = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(plainText));

				StringBuilder sb = new StringBuilder();
				foreach (byte passwordByte in passwordBytes)
					sb.Append(Convert.ToString(passwordByte, 16).PadLeft(2, '0'));
				
				return sb.ToString();
			}
		}

		/// <summary>
		/// Links an entry id from a syncitems "L" item to its sync time, so getevents results can
		/// get their lastsyncdate.
		/// </summary>
		private struct dlsync
		{
			public int postid;
			public System.DateTime synctime;
		}

		#endregion
	}
}
