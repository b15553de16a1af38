/*
 * Exercises the Livejournal client inherited from TestBase (lj, conf, server, url) through login,
 * sync, security edits, reposts, deletion and the community list. Most tests first sync from an
 * empty list to get every post, then act on one post picked by itemid and sync again to read back
 * what the server now holds. Setting conf.GC.LJCommunity makes the later calls work on the other
 * journal instead of the login's own.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LJ_Sec
{
	/// <summary>
	/// Livejournal's calls against the stand-in server
	/// </summary>
	public class LivejournalTests : TestBase
	{
		/// <summary>
		/// The posts changed since the newest of known, subscribed to StatusBar as the program is
		/// </summary>
		private ArrayList Sync(ArrayList known)
		{
			int error;
			// GetJournalEntries raises StatusBar while it runs, so an empty handler is attached
			// just for this call and removed right after it.
			CustomTypes.StatusBarHandler handler = delegate(Livejournal l, CustomTypes.StatusBarArg e) { };
			lj.StatusBar += handler;
			// An empty list asks for a full sync; passing earlier results asks only for posts
			// changed after their newest sync date.
			ArrayList posts = lj.GetJournalEntries(lj.lastsyncdate(known), out error);
			lj.StatusBar -= handler;
			Assert.Equal(0, error);
			return posts;
		}

		private static CustomTypes.LJPost Post(ArrayList posts, int itemid)
		{
			// Single throws when the itemid is missing or appears twice, so every lookup also
			// checks that the post is there exactly once.
			return posts.Cast<CustomTypes.LJPost>().Single(p => p.itemid == itemid);
		}

		[Fact]
		public void LoginListsTheJournalsAndTheFriendGroupsInSortOrder()
		{
			Assert.Equal(0, lj.Login());
			// Friend groups come as the group name, a ° sign and a number, and the expected order
			// is neither alphabetical nor by that trailing number.
			Assert.Equal(new[] { "alice", "teaparty" }, lj.LJjournals.Cast<string>());
			Assert.Equal(new[] { "Book club°2", "Work°3", "Family°1" }, lj.LJsecgroups.Cast<string>());
		}

		[Fact]
		public void SyncPagesThroughAllPostsWithTheirPropsAndMarksOtherPosters()
		{
			ArrayList posts = Sync(new ArrayList());
			// All ten posts must arrive, which means the sync has to keep paging until the server
			// has none left.
			Assert.Equal(10, posts.Count);
			CustomTypes.LJPost post = Post(posts, 7);
			Assert.Equal("usemask", post.security);
			Assert.Equal(6u, post.allowmask);
			Assert.Equal("tea", post.tags());
			Assert.Equal("concepts", post.adultflag());
			Assert.Equal(new DateTime(2026, 2, 1, 10, 3, 0), post.lastsyncdate);
			// A public post has an empty security string rather than a named level.
			Assert.Equal("", Post(posts, 1).security);

			// With the community set, the sync reads the other journal, whose post text comes back
			// form-encoded, with spaces written as plus signs.
			conf.GC.LJCommunity = "teaparty";
			posts = Sync(new ArrayList());
			Assert.StartsWith("LJ%2DSEC%3A+%28ORIGINALLY+POSTED+BY+%3Clj+user%3D%22hatter%22%3E%29", Post(posts, 2).Jevent);
			Assert.Equal("Welcome+to+the+tea+party.", Post(posts, 1).Jevent);
		}

		[Fact]
		public void SyncRefusedAsTooFrequentIsAnError()
		{
			CustomTypes.StatusBarHandler handler = delegate(Livejournal l, CustomTypes.StatusBarArg e) { };
			lj.StatusBar += handler;
			foreach (string mode in new[] { "syncitems", "getevents" })
			{
				// server.Busy names the request mode that the server refuses as too frequent, and
				// each of the two modes is tried in turn.
				server.Busy = mode;
				// A refusal shows a form, and WhenOpen closes it as it opens so that the call can
				// return with an error code.
				WhenOpen<Form>(f => f.Close());
				int error;
				lj.GetJournalEntries(DateTime.MinValue, out error);
				Assert.NotEqual(0, error);
			}
			lj.StatusBar -= handler;
		}

		[Fact]
		public void ChangedSecurityComesBackInTheNextSync()
		{
			ArrayList posts = Sync(new ArrayList());
			CustomTypes.LJPost post = Post(posts, 1);
			string errors = "";
			// The text, subject and property string are sent back unchanged, so only the security
			// and the mask 4 differ after the edit.
			Assert.True(lj.EditPostSecurity(1, "usemask", 4, post.Jevent, post.subject, post.propertystring, ref errors));
			// Passing the first results asks only for what changed since then, so the untouched
			// post 3 must be absent from the answer.
			ArrayList changed = Sync(posts);
			Assert.DoesNotContain(Post(posts, 3).itemid, changed.Cast<CustomTypes.LJPost>().Select(p => p.itemid));
			Assert.Equal("usemask", Post(changed, 1).security);
			Assert.Equal(4u, Post(changed, 1).allowmask);
			Assert.Equal(post.Jevent, Post(changed, 1).Jevent);
			// The tags survive the edit because the property string was sent back along with it.
			Assert.Equal("plans, life", Post(changed, 1).tags());
		}

		[Fact]
		public void RepostPostsAnewIntoTheOtherJournalWithTheBackdateProp()
		{
			CustomTypes.LJPost post = Post(Sync(new ArrayList()), 7);
			conf.GC.LJCommunity = "teaparty";
			string errors = "";
			Assert.True(lj.RepostJournal(post.itemid, "private", 0, post.Jevent, post.subject, "prop_opt_backdated=1", post.eventtime, ref errors));
			// The copy is the third item in the community, after the two posts that were already
			// there.
			CustomTypes.LJPost copy = Post(Sync(new ArrayList()), 3);
			Assert.Equal(post.Jevent, copy.Jevent);
			Assert.Equal("private", copy.security);
			Assert.Equal(post.eventtime, copy.eventtime);
			Assert.Equal("prop_opt_backdated=1", copy.propertystring);
		}

		[Fact]
		public void DeletedPostIsGoneAndEditingItFailsWithANote()
		{
			CustomTypes.LJPost post = Post(Sync(new ArrayList()), 2);
			string errors = "";
			Assert.True(lj.DeletePostFunc(2, post.subject, post.Jevent, ref errors));
			Assert.Equal(9, Sync(new ArrayList()).Count);
			// Once the post is deleted, the edit fails, and errors gets both the server's message
			// and a note that the post may be gone.
			Assert.False(lj.EditPostSecurity(2, "", 0, post.Jevent, post.subject, post.propertystring, ref errors));
			Assert.Contains("Client error: Can't edit post from requested journal", errors);
			Assert.Contains("Note: This post may have been deleted on the server!", errors);
		}

		[Fact]
		public void CommunityListFillsTheBox()
		{
			// A single known group lets the test check that fetching communities leaves the
			// login's groups untouched.
			lj.LJsecgroups.Clear();
			lj.LJsecgroups.Add("Guests°1");
			ComboBox box = new ComboBox();
			// The first entry stands for the user's own journal and is the one selected.
			lj.ReturnCommunityList(ref box, "alice", "wonderland", url);
			Assert.Equal(new[] { "[your journal]", "teaparty" }, box.Items.Cast<string>());
			Assert.Equal("[your journal]", box.Text);
			// The friend groups of the login stay as they were
			Assert.Equal(new[] { "Guests°1" }, lj.LJsecgroups.Cast<string>());
		}
	}
}
