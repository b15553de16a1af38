/*
 * xUnit tests that drive the journal window's menu and event handlers directly, after a real login
 * to the local server. Most tests then refresh, to check both the list rows and the post objects
 * loaded from what the server stored. The helpers find rows and posts by item id and check exactly
 * the posts a test names.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LJ_Sec
{
	/// <summary>
	/// The journal window's commands, on the window as Login opens it, against the stand-in server
	/// </summary>
	public class JournalWindowTests : TestBase
	{
		private LJEntries journal;
		private ListView list;

		/// <summary>
		/// xUnit builds a new instance for every test, so each test starts with its own login and a
		/// freshly loaded list.
		/// </summary>
		public JournalWindowTests()
		{
			conf.GC.RememberPassword = true;
			Login login = new Login(false);
			Click(login, "btLogin_Click");
			journal = Field<LJEntries>(login, "journal");
			list = Field<ListView>(journal, "lvJournalEntries");
			Click(journal, "miRefresh_Click");
		}

		private ListViewItem Row(int itemid)
		{
			// Tag holds the post's item id. Single fails the test when no row, or more than one
			// row, has that id.
			return list.Items.Cast<ListViewItem>().Single(i => (int)i.Tag == itemid);
		}

		private void Check(params int[] itemids)
		{
			// Everything is unchecked first, so exactly the given posts end up checked, whatever a
			// previous step checked.
			Click(journal, "miUncheckAll_Click");
			foreach (int itemid in itemids)
				Row(itemid).Checked = true;
		}

		private CustomTypes.LJPost Post(int itemid)
		{
			// Reads the window's post objects, which reflect the last refresh rather than what a
			// row shows.
			return Field<ArrayList>(journal, "clPosts").Cast<CustomTypes.LJPost>().Single(p => p.itemid == itemid);
		}

		[Fact]
		public void SecurityItemsChangeTheCheckedPostsOnTheServerAndInTheList()
		{
			Check(1, 2);
			// Friends is applied first and the first group second, so the rows must show the later
			// group security.
			Click(journal, "miFriends_Click");
			Field<MenuItem>(journal, "miGroups").MenuItems[0].PerformClick();
			Assert.Equal("Book club", Row(1).Text);
			Assert.Equal(3, Row(2).ImageIndex);
			Assert.True(Row(1).Checked);
			// The refresh reloads from the server, so the asserts after it check what was stored.
			Click(journal, "miRefresh_Click");
			Assert.Equal("usemask", Post(2).security);
			Assert.Equal(4u, Post(2).allowmask);
			Assert.Equal(new[] { "&File", "&Security", "S&elect", "&Post" }, Field<ContextMenu>(journal, "lvMenu").MenuItems.Cast<MenuItem>().Select(m => m.Text));
		}

		[Fact]
		public void UndoPutsBackTheOldSecurityOfTheLastChangeOnly()
		{
			Check(7);
			Click(journal, "miPrivate_Click");
			Check(5, 3);
			Click(journal, "miPublic_Click");
			// Only the second change is undone: posts 5 and 3 regain their earlier security, while
			// post 7 stays private.
			Click(journal, "miUndo_Click");
			Click(journal, "miRefresh_Click");
			Assert.Equal("Work, Family", Row(5).Text);
			Assert.Equal(10u, Post(5).allowmask);
			Assert.Equal("Friends", Row(3).Text);
			Assert.Equal("Private", Row(7).Text);
			Assert.False(Post(5).hasundo);
		}

		[Fact]
		public void FindSearchesWhereItsBoxesSayAndOkChecksTheRowsItFound()
		{
			Click(journal, "miCheckAll_Click");
			Click(journal, "miFind_Click");
			Find find = Field<Find>(journal, "find");
			Assert.Equal(conf.SC.FindWidth, find.Width);
			find.tbFind.Text = "tea [party hours]";
			Click(find, "Find_Activated");
			Field<CheckBox>(find, "chkFindInJournal").Checked = false;
			Field<CheckBox>(find, "chkFindInSubject").Checked = true;
			// Regaining focus leaves the user's choice alone
			Click(find, "Find_Activated");
			Click(find, "btSearch_Click");
			// With journal text off and only subjects searched, this text finds nothing.
			Assert.Empty(find.lvJournalEntries.Items);
			Field<CheckBox>(find, "chkFindInJournal").Checked = true;
			Click(find, "btSearch_Click");
			Assert.Equal(new[] { 7 }, Ids(find.lvJournalEntries.Items));
			find.tbFind.Text = "café";
			Click(find, "btSearch_Click");
			Assert.Equal(new[] { 4 }, Ids(find.lvJournalEntries.Items));
			Click(find, "cmdFindNoTag_Click");
			// Lists the untagged posts in this order, all of them checked.
			Assert.Equal(new[] { 6, 5, 2 }, Ids(find.lvJournalEntries.Items));
			Assert.Equal(3, find.lvJournalEntries.CheckedItems.Count);
			Click(find, "btSelect_Click");
			// Every row was checked at the start, so exactly these three being checked means
			// Select replaces the list's checks rather than adding to them.
			Assert.Equal(new[] { 6, 5, 2 }, Ids(list.CheckedItems));
		}

		[Fact]
		public void PreviewShowsTheSelectedPostWithItsSecurityAndUserLinks()
		{
			Row(7).Selected = true;
			string[] shown = null;
			// Registered before the click that opens the preview. The callback copies the shown
			// texts and closes the window.
			WhenOpen<PostView>(p =>
			{
				shown = new string[] { p.lblSubject.Text, p.lblTags.Text, p.lblSec.Text, p.WB.Text };
				p.Close();
			});
			Click(journal, "miPreview_Click");
			Assert.Equal("Tea with friends", shown[0]);
			Assert.Equal("Tags: tea", shown[1]);
			Assert.StartsWith("Post date: " + new DateTime(2026, 2, 1).ToShortDateString(), shown[2]);
			Assert.EndsWith("Security: Custom--Family, Book club\nAdult setting:  Has adult concepts", shown[2]);
			// The stored text wraps hatter in an lj user tag, as the find-and-replace test shows,
			// and the preview shows the plain name instead.
			Assert.Equal("Had tea with hatter today.\r\nIt went on for hours.\r\n\r\nNobody moved a seat.", shown[3]);
			Row(7).Selected = false;
			Row(4).Selected = true;
			WhenOpen<PostView>(p =>
			{
				shown[3] = p.WB.Text;
				p.Close();
			});
			Click(journal, "miPreview_Click");
			Assert.Equal("The book club reads a story about a rabbit hole next, with hatter at the café.", shown[3]);
		}

		[Fact]
		public void FindAndReplaceChangesTextSubjectAndTagsOnTheServer()
		{
			Check(7);
			// The handler is called with the views the dialog would build. The first replaces in
			// journal, subject and tags over all posts. The second replaces in journal text over
			// the checked posts only.
			Call(journal, "fr_FindReplaceEvent", null, new CustomTypes.FindReplaceView("tea", "coffee", true, true, true, false));
			Call(journal, "fr_FindReplaceEvent", null, new CustomTypes.FindReplaceView("for", "FOR", true, false, false, true));
			Click(journal, "miRefresh_Click");
			Assert.StartsWith("Had coffee with <lj user=\"hatter\"> today.\r\n", System.Web.HttpUtility.UrlDecode(Post(7).Jevent));
			Assert.Contains("It went on FOR hours.", System.Web.HttpUtility.UrlDecode(Post(7).Jevent));
			// The subject keeps its capital T, so the replacement matched only lowercase tea.
			Assert.Equal("Tea with friends", Post(7).subject);
			Assert.Equal("coffee", Post(7).tags());
			Assert.Equal("usemask", Post(7).security);
			// Post 1 was unchecked, so the selected-only change left its for alone. Jevent keeps
			// the URL-encoded form.
			Assert.Equal("Plans+for+the+year%3a+read+more%2c+write+more.", Post(1).Jevent);
		}

		[Fact]
		public void RepostSendsTheCheckedPostsToTheOtherJournalThenLogsBack()
		{
			Check(7, 3);
			// Values follow the dialog's order: destination hatter and its own journal, then the
			// current account alice to return to, then custom security off, metadata on and
			// backdate on.
			Call(journal, "rj_RepostJournalEvent", null, new CustomTypes.RepostJournalView("hatter", "teatime", url, "", "alice", "wonderland", url, "", false, true, true));
			Assert.Equal("alice", conf.GC.LJUserName);
			Assert.Equal("wonderland", conf.UnencryptedPassword);
			conf.GC.LJUserName = "hatter";
			conf.UnencryptedPassword = "teatime";
			int error;
			ArrayList posts = lj.GetJournalEntries(DateTime.MinValue, out error);
			CustomTypes.LJPost group = posts.Cast<CustomTypes.LJPost>().Single(p => p.subject == "Tea with friends");
			// With custom security not passed, the custom post arrives private, while its tags,
			// adult setting and backdate flag come through as props.
			Assert.Equal("private", group.security);
			Assert.Equal("prop_taglist=tea&prop_adult_content=concepts&prop_opt_backdated=1", group.propertystring);
			Assert.Equal(new DateTime(2026, 2, 1, 10, 0, 0), group.eventtime);
			Assert.Equal(1u, posts.Cast<CustomTypes.LJPost>().Single(p => p.subject == "Friends only").allowmask);
		}

		[Fact]
		public void DeletedPostsLeaveTheServerTheListAndTheFile()
		{
			Check(2, 9);
			Call(journal, "deleteposts");
			Click(journal, "miRefresh_Click");
			Assert.Equal(8, list.Items.Count);
			Assert.DoesNotContain(2, Ids(list.Items));
			// Row would have thrown if post 2 or post 9 were missing, so eight rows left means
			// both were deleted from ten. A new LJEntries also lists eight.
			Assert.Equal(8, Field<ListView>(new LJEntries(), "lvJournalEntries").Items.Count);
		}

		[Fact]
		public void OptionsWithAnotherCommunityLogsInAgainAndLoadsItsJournal()
		{
			conf.GC.LJCommunity = "teaparty";
			conf.GC.RefreshOnLogin = true;
			WhenOpen<Login>(l => Click(l, "btLogin_Click"));
			// Only the third of the five flags is set. The Login window this opens is answered by
			// the callback, and teaparty's journal loads.
			Call(journal, "options_ConfigHasBeenSavedEvent", null, new CustomTypes.ConfigHasBeenSaved(new BitArray(new[] { false, false, true, false, false })));
			Assert.Equal("LJ-Sec: alice (teaparty)", journal.Text);
			Assert.Equal(new[] { 2, 1 }, Ids(list.Items));
		}
	}
}
