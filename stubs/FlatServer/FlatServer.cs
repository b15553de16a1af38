// Stand-in for a blogging server's flat interface, which can't be had here: a small working
// server on this machine for trying the program. It serves the accounts and posts of its data
// file (flatserver.xml) at http://127.0.0.1:PORT/interface/flat and keeps the changes in
// memory while it runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace LJ_Sec
{
	public class FlatServer
	{
		public int PageSize = 5;			// posts in one syncitems or getevents reply
		public string Busy = "";			// a mode refused as too frequent, as a busy server does
		private XElement data;
		private HttpListener listener = new HttpListener();
		private List<string> challenges = new List<string>();
		private DateTime lastchange;		// the newest change time given out

		public FlatServer(string datafile)
		{
			data = XElement.Load(datafile);
			foreach (XElement post in data.Elements("post"))
				post.SetElementValue("text", post.Element("text").Value.Replace("\n", "\r\n"));
			lastchange = data.Elements("post").Max(p => Time(p, "changed"));
		}

		/// <summary>
		/// FlatServer PORT [DATAFILE]
		/// </summary>
		public static void Main(string[] args)
		{
			FlatServer server = new FlatServer(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flatserver.xml"));
			server.Start(Convert.ToInt32(args[0]));
			Console.WriteLine("Serving http://127.0.0.1:" + args[0] + "/interface/flat");
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start(int port)
		{
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/interface/flat/");
			listener.Start();
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;		// stopped
				}
				string body;
				using (StreamReader r = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					body = r.ReadToEnd();
				byte[] reply = Encoding.UTF8.GetBytes(Handle(HttpUtility.ParseQueryString(body, Encoding.UTF8)));
				context.Response.ContentType = "text/plain; charset=utf-8";
				context.Response.OutputStream.Write(reply, 0, reply.Length);
				context.Response.Close();
			}
		}

		/// <summary>
		/// Answers one request of the flat interface
		/// </summary>
		public string Handle(NameValueCollection f)
		{
			// A real flat server also sends server_time and expire_time with a challenge and lets
			// the challenge lapse. Here no times are sent, and a challenge stays good until it is
			// used.
			if (f["mode"] == "getchallenge")
			{
				string challenge = "c0:" + Guid.NewGuid().ToString("N");
				challenges.Add(challenge);
				return Reply("success", "OK", "challenge", challenge, "auth_scheme", "c0");
			}
			// Only challenge-response login is checked below. The clear password and hpassword
			// fields that a real server also accepts are ignored, so such a request fails as
			// Invalid password.
			XElement user = data.Elements("user").FirstOrDefault(u => u.Attribute("name").Value == f["user"]);
			if (user == null)
				return Fail("Invalid username");
			// A challenge is good for one request only
			if (!challenges.Remove(f["auth_challenge"] ?? "") || f["auth_response"] != Md5(f["auth_challenge"] + Md5(user.Attribute("password").Value)))
				return Fail("Invalid password");
			string journal = f["usejournal"] ?? f["user"];
			if (journal != f["user"] && !user.Elements("access").Any(a => a.Attribute("journal").Value == journal))
				return Fail("You do not have access to post to this journal");
			if (f["mode"] == Busy)
				return Fail("Client is making repeated requests.  Perhaps it's broken?");
			switch (f["mode"])
			{
				case "login":
					return Login(user);
				case "syncitems":
					return SyncItems(Changed(journal, f["lastsync"]));
				// The selecttype, itemid and howmany fields that a real server reads are ignored.
				// Every getevents is answered like a syncitems selection from lastsync, one page
				// at a time.
				case "getevents":
					return GetEvents(Changed(journal, f["lastsync"]));
				case "editevent":
					return EditEvent(journal, f);
				case "postevent":
					return PostEvent(journal, f);
			}
			return Fail("Unknown method");
		}

		private string Login(XElement user)
		{
			List<string> r = new List<string> { "success", "OK", "name", user.Attribute("fullname").Value };
			int maxnum = 0;
			foreach (XElement group in user.Elements("group"))
			{
				string id = group.Attribute("id").Value;
				r.AddRange(new string[] { "frgrp_" + id + "_name", group.Attribute("name").Value, "frgrp_" + id + "_sortorder", group.Attribute("sortorder").Value });
				maxnum = Math.Max(maxnum, Convert.ToInt32(id));
			}
			r.AddRange(new string[] { "frgrp_maxnum", maxnum.ToString() });
			int n = 0;
			foreach (XElement access in user.Elements("access"))
				r.AddRange(new string[] { "access_" + ++n, access.Attribute("journal").Value });
			r.AddRange(new string[] { "access_count", n.ToString() });
			if (user.Attribute("message") != null)
				r.AddRange(new string[] { "message", user.Attribute("message").Value });
			return Reply(r.ToArray());
		}

		/// <summary>
		/// The posts of the journal changed at or after lastsync ("yyyy-MM-dd HH:mm:ssZ", read
		/// as the server's clock), oldest first
		/// </summary>
		private List<XElement> Changed(string journal, string lastsync)
		{
			DateTime since = DateTime.ParseExact(lastsync.TrimEnd('Z'), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			return data.Elements("post").Where(p => p.Attribute("journal").Value == journal && Time(p, "changed") >= since).OrderBy(p => Time(p, "changed")).ToList();
		}

		private string SyncItems(List<XElement> changed)
		{
			List<string> r = new List<string> { "success", "OK" };
			int n = 0;
			foreach (XElement post in changed.Take(PageSize))
			{
				n++;
				r.AddRange(new string[] { "sync_" + n + "_item", "L-" + post.Attribute("itemid").Value, "sync_" + n + "_action", (string)post.Attribute("action") ?? "create", "sync_" + n + "_time", post.Attribute("changed").Value });
			}
			r.AddRange(new string[] { "sync_count", n.ToString(), "sync_total", changed.Count.ToString() });
			return Reply(r.ToArray());
		}

		private string GetEvents(List<XElement> changed)
		{
			List<string> r = new List<string> { "success", "OK" };
			int n = 0, props = 0;
			foreach (XElement post in changed.Take(PageSize))
			{
				string e = "events_" + ++n + "_";
				string itemid = post.Attribute("itemid").Value;
				r.AddRange(new string[] { e + "itemid", itemid, e + "eventtime", post.Attribute("eventtime").Value, e + "event", HttpUtility.UrlEncode(post.Element("text").Value), e + "subject", post.Attribute("subject").Value, e + "allowmask", post.Attribute("allowmask").Value, e + "poster", post.Attribute("poster").Value });
				// Public posts come without a security
				if (post.Attribute("security").Value != "public" && post.Attribute("security").Value != "")
					r.AddRange(new string[] { e + "security", post.Attribute("security").Value });
				foreach (XElement prop in post.Elements("prop"))
				{
					string p = "prop_" + ++props + "_";
					r.AddRange(new string[] { p + "itemid", itemid, p + "name", prop.Attribute("name").Value, p + "value", prop.Attribute("value").Value });
				}
			}
			r.AddRange(new string[] { "events_count", n.ToString(), "prop_count", props.ToString() });
			return Reply(r.ToArray());
		}

		/// <summary>
		/// Changes a post; an empty event deletes it
		/// </summary>
		private string EditEvent(string journal, NameValueCollection f)
		{
			XElement post = data.Elements("post").FirstOrDefault(p => p.Attribute("journal").Value == journal && p.Attribute("itemid").Value == f["itemid"]);
			if (post == null)
				return Fail("Can't edit post from requested journal");
			if ((f["event"] ?? "") == "")
				post.Remove();
			else
			{
				SetPost(post, f);
				post.SetAttributeValue("action", "update");
			}
			return Reply("success", "OK", "itemid", f["itemid"]);
		}

		private string PostEvent(string journal, NameValueCollection f)
		{
			int itemid = data.Elements("post").Where(p => p.Attribute("journal").Value == journal).Select(p => Convert.ToInt32(p.Attribute("itemid").Value)).DefaultIfEmpty(0).Max() + 1;
			DateTime eventtime = new DateTime(Convert.ToInt32(f["year"]), Convert.ToInt32(f["mon"]), Convert.ToInt32(f["day"]), Convert.ToInt32(f["hour"]), Convert.ToInt32(f["min"]), 0);
			XElement post = new XElement("post", new XAttribute("journal", journal), new XAttribute("itemid", itemid), new XAttribute("poster", f["user"]), new XAttribute("eventtime", eventtime.ToString("yyyy-MM-dd HH:mm:ss")));
			SetPost(post, f);
			data.Add(post);
			return Reply("success", "OK", "itemid", itemid.ToString());
		}

		/// <summary>
		/// Puts text, subject, security and props (opt_backdated among them) into the post and
		/// gives it a change time of its own: the server's clock in whole seconds, or a second
		/// after the last change time given out
		/// </summary>
		private void SetPost(XElement post, NameValueCollection f)
		{
			post.SetElementValue("text", f["event"]);
			post.SetAttributeValue("subject", f["subject"] ?? "");
			post.SetAttributeValue("security", f["security"] ?? "");
			post.SetAttributeValue("allowmask", f["allowmask"] ?? "0");
			post.Elements("prop").Remove();
			foreach (string key in f.AllKeys)
			{
				if (key != null && key.StartsWith("prop_"))
					post.Add(new XElement("prop", new XAttribute("name", key.Substring(5)), new XAttribute("value", f[key])));
			}
			DateTime now = DateTime.Now;
			now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			lastchange = now > lastchange ? now : lastchange.AddSeconds(1);
			post.SetAttributeValue("changed", lastchange.ToString("yyyy-MM-dd HH:mm:ss"));
		}

		private static DateTime Time(XElement post, string name)
		{
			return DateTime.ParseExact(post.Attribute(name).Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		private static string Md5(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)))
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		/// <summary>
		/// Key and value lines, each ending in \n
		/// </summary>
		private static string Reply(params string[] pairs)
		{
			return string.Join("\n", pairs) + "\n";
		}

		private static string Fail(string message)
		{
			return Reply("success", "FAIL", "errmsg", "Client error: " + message);
		}
	}
}
