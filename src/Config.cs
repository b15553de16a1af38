using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LJ_Sec
{
	/// <summary>
	/// Config holds the configuration and the window sizes, and keeps them in files
	/// in the user's application data folder
	/// </summary>
	public class Config
	{
		// the files live in the user's application data folder
		private static readonly string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LJ-Sec");
		private static readonly string currentfile = Path.Combine(folder, "current.txt");
		private static readonly string screenfile = Path.Combine(folder, "screensize.xml");

		#region Singleton Pattern
		private static readonly Config instance = new Config();

		public static Config Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Loads the configuration that was current last time, else the defaults
		/// </summary>
		private Config()
		{
			Init();
			GC.ConfigurationFileName = Path.Combine(folder, "LJ-Sec.ljc");
			if (File.Exists(currentfile))
				GC.ConfigurationFileName = File.ReadAllText(currentfile);
			if (File.Exists(GC.ConfigurationFileName))
				GC = (GeneralConfig)Read(typeof(GeneralConfig), GC.ConfigurationFileName);

			// the forms' designer sizes
			SC = new ScreenSizeConfig();
			SC.SecHeight = 480;
			SC.SecWidth = 648;
			SC.PreviewHeight = 400;
			SC.PreviewWidth = 560;
			SC.FindHeight = 400;
			SC.FindWidth = 496;
			if (File.Exists(screenfile))
				SC = (ScreenSizeConfig)Read(typeof(ScreenSizeConfig), screenfile);
		}
		#endregion

		public GeneralConfig GC;
		public ScreenSizeConfig SC;
		private EncDec encdec = new EncDec();

		/// <summary>
		/// The password, kept encrypted in GC.LJPassword
		/// </summary>
		public string UnencryptedPassword
		{
			get { return GC.LJPassword == "" ? "" : encdec.Decrypt(GC.LJPassword); }
			set { GC.LJPassword = value == "" ? "" : encdec.Encrypt(value); }
		}

		/// <summary>
		/// The repost password, kept encrypted in GC.RepostPassword
		/// </summary>
		public string UnencryptedRepostPassword
		{
			get { return GC.RepostPassword == "" ? "" : encdec.Decrypt(GC.RepostPassword); }
			set { GC.RepostPassword = value == "" ? "" : encdec.Encrypt(value); }
		}

		/// <summary>
		/// Sets the default configuration: every string empty but the servers, the first of the list
		/// </summary>
		public void Init()
		{
			GC = new GeneralConfig();
			foreach (System.Reflection.FieldInfo field in typeof(GeneralConfig).GetFields())
			{
				if (field.FieldType == typeof(string))
					field.SetValue(GC, "");
			}
			GC.LJLoginURL = "http://www.livejournal.com/interface/flat";
			GC.RepostURL = GC.LJLoginURL;
			GC.JournalFollowsLogin = true;
		}

		public void WriteConfig()
		{
			WriteConfig(false);
		}

		/// <summary>
		/// Writes the configuration to its file, the passwords only when they are remembered.
		/// makecurrent also makes it the configuration that the next start loads.
		/// </summary>
		public void WriteConfig(bool makecurrent)
		{
			string password = GC.LJPassword;
			string repostpassword = GC.RepostPassword;
			if (!GC.RememberPassword)
			{
				GC.LJPassword = "";
				GC.RepostPassword = "";
			}
			Write(GC, GC.ConfigurationFileName);
			GC.LJPassword = password;
			GC.RepostPassword = repostpassword;
			if (makecurrent)
				SaveCurrentConfigFile();
		}

		/// <summary>
		/// Makes the configuration file the one that the next start loads
		/// </summary>
		public void SaveCurrentConfigFile()
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(currentfile, GC.ConfigurationFileName);
		}

		public void WriteScreenSize()
		{
			Write(SC, screenfile);
		}

		/// <summary>
		/// Lets the user pick a configuration file and loads it; true when loaded
		/// </summary>
		public bool LoadNewConfiguration()
		{
			OpenFileDialog openFileDialog1 = new OpenFileDialog();
			openFileDialog1.Filter = "LJ-Sec Journal Configurations (*.ljc)|*.ljc";
			openFileDialog1.FileName = GC.ConfigurationFileName;
			openFileDialog1.RestoreDirectory = true;
			if (openFileDialog1.ShowDialog() != DialogResult.OK)
				return false;
			GC = (GeneralConfig)Read(typeof(GeneralConfig), openFileDialog1.FileName);
			GC.ConfigurationFileName = openFileDialog1.FileName;
			return true;
		}

		public string GetJournalFileName()
		{
			return GetJournalFileName(GC.JournalFollowsLogin, GC.LJUserName, GC.LJCommunity, GC.JournalFileName, GC.LJLoginURL);
		}

		public string GetJournalFileName(bool follow, string user, string community, string file)
		{
			return GetJournalFileName(follow, user, community, file, GC.LJLoginURL);
		}

		/// <summary>
		/// The journal file: when it follows the login, a name made from user, community and
		/// server, e.g. alice_bookclub@www.livejournal.com.jrs; else the chosen file
		/// </summary>
		public string GetJournalFileName(bool follow, string user, string community, string file, string server)
		{
			if (!follow)
				return file;
			string host = server.Replace("https://", "").Replace("http://", "").Split('/')[0].Replace(':', '_');
			return Path.Combine(folder, user + (community == "" ? "" : "_" + community) + "@" + host + ".jrs");
		}

		private object Read(Type type, string file)
		{
			using (StreamReader r = new StreamReader(file))
				return new XmlSerializer(type).Deserialize(r);
		}

		private void Write(object o, string file)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (StreamWriter w = new StreamWriter(file))
				new XmlSerializer(o.GetType()).Serialize(w, o);
		}
	}
}
