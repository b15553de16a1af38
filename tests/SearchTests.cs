/*
 * Checks the search query parser and its two renderings, plus two helpers used by the journal
 * list. ContructSearchTree turns a query into a tree, which MatchesString tests against text and
 * which BuildSQLQuery and BuildRegEx turn into a LIKE condition and a lookahead pattern. The post
 * helpers read values out of propertystring, and the column sorter orders list rows.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Xunit;

namespace LJ_Sec
{
	public class SearchTests
	{
		private static bool Matches(string query, string text)
		{
			SearchTreeNode tree = SearchTreeNode.ContructSearchTree(query);
			// The root is both the node matched and the tree passed along with it.
			return tree.MatchesString(text, tree);
		}

		[Fact]
		public void WordsAllMatchBracketsAnyParenthesesAllAndAPhraseWhole()
		{
			Assert.True(Matches("tea party", "a party with tea"));
			Assert.False(Matches("tea party", "a party"));
			Assert.True(Matches("[tea coffee] cake", "coffee and cake"));
			Assert.False(Matches("[tea coffee] cake", "tea alone"));
			// The parenthesised pair must both appear in any order, so the text "the hatter is
			// mad" passes, while "the mad queen" lacks hatter and also lacks rabbit.
			Assert.True(Matches("[(mad hatter) rabbit]", "the hatter is mad"));
			Assert.False(Matches("[(mad hatter) rabbit]", "the mad queen"));
			Assert.True(Matches("\"mad hatter\"", "the mad hatter"));
			Assert.False(Matches("\"mad hatter\"", "the hatter is mad"));
			Assert.True(Matches("tea \"mad hatter\"", "tea with the mad hatter"));
			Assert.False(Matches("tea \"mad hatter\"", "tea with the hatter, mad"));
			Assert.True(Matches("[\"mad hatter\" rabbit]", "the mad hatter"));
			Assert.False(Matches("[\"mad hatter\" rabbit]", "the hatter is mad"));
		}

		[Fact]
		public void UnmatchedBracketsOrQuotesThrow()
		{
			Assert.ThrowsAny<Exception>(() => SearchTreeNode.ContructSearchTree("[tea cake"));
			Assert.ThrowsAny<Exception>(() => SearchTreeNode.ContructSearchTree("tea)"));
			Assert.ThrowsAny<Exception>(() => SearchTreeNode.ContructSearchTree("\"tea"));
		}

		[Fact]
		public void QueryBecomesSqlConditionAndRegularExpression()
		{
			SearchTreeNode tree = SearchTreeNode.ContructSearchTree("tea [cake \"sc.one\"]");
			Assert.Equal("((Body LIKE \"%tea%\") AND ((Body LIKE \"%cake%\") OR (Body LIKE \"%sc.one%\")))", SearchTreeNode.BuildSQLQuery("Body", tree));
			// Each AND term becomes a lookahead, so terms match in any order, as "cake before tea"
			// shows, and a dot inside a phrase is escaped.
			Assert.Equal("(?=.*tea.*)(?=(.*cake.*|.*sc\\.one.*))", SearchTreeNode.BuildRegEx(tree));
			Assert.Matches(SearchTreeNode.BuildRegEx(tree), "cake before tea");
			// Backslashes and the LIKE wildcards % and _ inside a term get a backslash in front,
			// so they are matched literally.
			Assert.Equal("((Body LIKE \"%C:\\\\temp%\") AND (Body LIKE \"%100\\%\\_off%\"))", SearchTreeNode.BuildSQLQuery("Body", SearchTreeNode.ContructSearchTree("C:\\temp 100%_off")));
			// A query of only spaces gives an empty condition rather than a clause.
			Assert.Equal("", SearchTreeNode.BuildSQLQuery("Body", SearchTreeNode.ContructSearchTree("  ")));
		}

		[Fact]
		public void PostGivesItsTagsAndAdultFlag()
		{
			CustomTypes.LJPost post = new CustomTypes.LJPost();
			post.propertystring = "prop_adult_content=explicit&prop_taglist=tea, cake";
			Assert.Equal("tea, cake", post.tags());
			Assert.Equal("explicit", post.adultflag());
			// With neither prop in the string, both helpers return an empty string.
			post.propertystring = "prop_current_mood=happy";
			Assert.Equal("", post.tags());
			Assert.Equal("", post.adultflag());
		}

		[Fact]
		public void SorterComparesDatesAsDatesAndTextIgnoringCase()
		{
			ListViewColumnSorter sorter = new ListViewColumnSorter();
			sorter.SortColumn = 1;
			sorter.Order = SortOrder.Descending;
			DateTime newer = new DateTime(2026, 2, 1, 9, 0, 0), older = new DateTime(2025, 12, 31, 10, 0, 0);
			ListViewItem a = new ListViewItem(new string[] { "Tea", newer.ToShortDateString() + " " + newer.ToShortTimeString() });
			ListViewItem b = new ListViewItem(new string[] { "cake", older.ToShortDateString() + " " + older.ToShortTimeString() });
			// Column 1 is compared as dates, so in descending order the newer row sorts first even
			// though its text does not sort first.
			Assert.True(sorter.Compare(a, b) < 0);
			sorter.SortColumn = 0;
			sorter.Order = SortOrder.Ascending;
			// Column 0 ignores case, so cake sorts before Tea in ascending order.
			Assert.True(sorter.Compare(b, a) < 0);
		}
	}
}
