using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LJ_Sec
{
	/// <summary>
	/// Each test gets its own stand-in server with the data file's accounts and posts, and a
	/// configuration in a folder of its own that logs alice in to it.
	/// </summary>
	public class TestBase : IDisposable
	{
		protected static readonly string folder = Path.Combine(Path.GetTempPath(), "lj-sec-tests-" + Guid.NewGuid().ToString("N"));
		protected FlatServer server;
		protected Config conf;
		protected Livejournal lj;
		protected string url;

		static TestBase()
		{
			// Config keeps its files in the application data folder
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
		}

		public TestBase()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			server = new FlatServer("flatserver.xml");
			server.Start(port);
			url = "http://127.0.0.1:" + port + "/interface/flat";
			conf = Config.Instance;
			conf.Init();
			conf.GC.ConfigurationFileName = Path.Combine(folder, "test.ljc");
			conf.GC.LJLoginURL = url;
			conf.GC.LJUserName = "alice";
			conf.UnencryptedPassword = "wonderland";
			lj = Livejournal.Instance;
		}

		public void Dispose()
		{
			server.Stop();
		}

		/// <summary>
		/// Runs a form's event handler, as a click or a menu choice does
		/// </summary>
		protected static void Click(object form, string handler)
		{
			Call(form, handler, null, EventArgs.Empty);
		}

		protected static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
		}

		/// <summary>
		/// The item ids of the list's rows, in their order
		/// </summary>
		protected static int[] Ids(IEnumerable rows)
		{
			return rows.Cast<ListViewItem>().Select(i => (int)i.Tag).ToArray();
		}

		/// <summary>
		/// Runs action once a modal window of type T is open, while the test waits in a dialog
		/// </summary>
		protected static void WhenOpen<T>(Action<T> action) where T : Form
		{
			Timer timer = new Timer();
			timer.Tick += delegate
			{
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Modal);
				if (form == null)
					return;
				timer.Stop();
				action(form);
			};
			timer.Start();
		}

		protected static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
		}
	}
}
