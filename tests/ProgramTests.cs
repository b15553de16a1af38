/*
 * Drives the program's forms through their private handlers and fields to check how login, the
 * journal window, the options and the configuration file work together. Whatever a test writes to
 * disk is checked by building a fresh Config with NewStart, the way a new program start would read
 * it back. Tests set values on conf.GC before building a form, because each form reads them when
 * it is built.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LJ_Sec
{
	/// <summary>
	/// The program's windows as its start joins them, against the stand-in server
	/// </summary>
	public class ProgramTests : TestBase
	{
		private static Config NewStart()
		{
			// Config has no public constructor, so Activator with nonPublic true builds one, which
			// loads the saved configuration again.
			return (Config)Activator.CreateInstance(typeof(Config), true);
		}

		[Fact]
		public void LoginOpensTheJournalWindowWhoseRefreshFillsItAndTheFileKeepsIt()
		{
			conf.GC.RememberPassword = true;
			Login login = new Login(false);
			Click(login, "btLogin_Click");
			Assert.True(lj.ValidLogon);
			LJEntries journal = Field<LJEntries>(login, "journal");
			ListView list = Field<ListView>(journal, "lvJournalEntries");
			// Logging in opens the journal window, but its list stays empty until a refresh
			// fetches the posts.
			Assert.Empty(list.Items);
			Click(journal, "miRefresh_Click");
			// Rows are listed newest first by itemid.
			Assert.Equal(new[] { 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 }, Ids(list.Items));
			ListViewItem row = list.Items[3];
			// Row 3 is post 7, whose mask 6 selects the groups numbered 1 and 2, so they are shown
			// by name and joined with a comma.
			Assert.Equal("Book club, Family", row.Text);
			Assert.Equal(3, row.ImageIndex);
			Assert.Equal("Tea with friends", row.SubItems[2].Text);
			Assert.Equal("Private", list.Items[1].Text);
			journal.Close();
			Assert.False(login.Visible);
			// A new journal window reads the posts from the journal file saved on close, so it
			// shows all ten rows without a sync.
			Assert.Equal(10, Field<ListView>(new LJEntries(), "lvJournalEntries").Items.Count);
		}

		[Fact]
		public void OptionsCloseSavesTheConfigurationAndTellsItsListener()
		{
			Options options = new Options();
			BitArray changed = null;
			options.ConfigHasBeenSavedEvent += delegate(Options o, CustomTypes.ConfigHasBeenSaved e) { changed = e.changedsettings; };
			Field<TextBox>(options, "userEdit").Text = "hatter";
			Field<TextBox>(options, "passwdEdit").Text = "teatime";
			Field<CheckBox>(options, "keepPass").Checked = true;
			Click(options, "CloseBttn_Click");
			// The user and password edits set flags 0 and 1 of changedsettings and leave flag 2
			// clear.
			Assert.True(changed[0] && changed[1] && !changed[2]);
			Config restarted = NewStart();
			Assert.Equal("hatter", restarted.GC.LJUserName);
			Assert.Equal("teatime", restarted.UnencryptedPassword);
			// The login URL is saved as conf already held it, because no edit touched the server
			// field.
			Assert.Equal(url, restarted.GC.LJLoginURL);
		}

		[Fact]
		public void OptionsShowsTheChosenJournalFileUnlessItFollowsTheLogin()
		{
			conf.GC.JournalFollowsLogin = false;
			conf.GC.JournalFileName = "/tmp/mine.jrs";
			Options options = new Options();
			Label label = Field<Label>(options, "lblJournalFileName");
			Field<ComboBox>(options, "serverName").Text = "http://www.livejournal.com/interface/flat";
			Assert.Equal("Journal file name:\r\n/tmp/mine.jrs", label.Text);
			Field<CheckBox>(options, "chkFollowLogin").Checked = true;
			// Following the login builds the name from the user, an @ sign and the host taken from
			// the server text.
			Assert.EndsWith("alice@www.livejournal.com.jrs", label.Text);
		}

		[Fact]
		public void WindowSizeIsKeptOnceTheWindowIsShown()
		{
			LJEntries journal = new LJEntries();
			journal.Show();
			// The shown window takes its width from conf.SC.SecWidth, and the width it has on
			// close is written back.
			Assert.Equal(conf.SC.SecWidth, journal.Width);
			journal.Width = 700;
			journal.Close();
			Assert.Equal(700, NewStart().SC.SecWidth);
		}

		[Fact]
		public void ConfigurationFileHoldsThePasswordEncryptedAndOnlyWhenRemembered()
		{
			conf.GC.RememberPassword = true;
			conf.UnencryptedRepostPassword = "teatime";
			conf.WriteConfig(true);
			// The password must not appear as plain text in the file, yet a new start still
			// recovers it.
			Assert.DoesNotContain("wonderland", File.ReadAllText(conf.GC.ConfigurationFileName));
			Config restarted = NewStart();
			Assert.Equal("wonderland", restarted.UnencryptedPassword);
			Assert.Equal("teatime", restarted.UnencryptedRepostPassword);
			conf.GC.RememberPassword = false;
			conf.WriteConfig();
			// Without RememberPassword the file holds an empty password, while the running conf
			// keeps it in memory.
			Assert.Equal("", NewStart().GC.LJPassword);
			Assert.Equal("wonderland", conf.UnencryptedPassword);
		}

		[Fact]
		public void JournalFileFollowsTheLoginOrIsTheChosenFile()
		{
			// The name joins user and community with an underscore, adds the server host, and is
			// placed under an LJ-Sec folder.
			string name = conf.GetJournalFileName(true, "alice", "teaparty", "", "http://www.livejournal.com/interface/flat");
			Assert.Equal(Path.Combine(folder, "LJ-Sec", "alice_teaparty@www.livejournal.com.jrs"), name);
			// Without arguments the current login is used, with no community part, and a colon in
			// the host becomes an underscore.
			Assert.Equal("alice@" + url.Split('/')[2].Replace(':', '_') + ".jrs", Path.GetFileName(conf.GetJournalFileName()));
			conf.GC.JournalFollowsLogin = false;
			conf.GC.JournalFileName = "/tmp/mine.jrs";
			Assert.Equal("/tmp/mine.jrs", conf.GetJournalFileName());
		}
	}
}
