// Stand-in for the outside HTTP helper library that the program calls: a small working
// replacement with only the members it uses. It posts form data to a web server, through a
// proxy when one is set, and returns the reply's text.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace BaseClassNameSpace.Web.BaseServices
{
	public class HttpBaseClass
	{
		private string proxyuser;
		private string proxypassword;
		private string proxyurl;
		private int proxyport;
		private string formdata;

		public HttpBaseClass(string proxyuser, string proxypassword, string proxyurl, int proxyport, string formdata)
		{
			this.proxyuser = proxyuser;
			this.proxypassword = proxypassword;
			this.proxyurl = proxyurl;
			this.proxyport = proxyport;
			this.formdata = formdata;
		}

		/// <summary>
		/// Makes a request to url, through the proxy when one is set, with its login when
		/// uselogin; the fields in query are added to the form data
		/// </summary>
		public HttpWebRequest CreateWebRequest(string url, NameValueCollection query, string method, bool uselogin)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = method;
			request.ContentType = "application/x-www-form-urlencoded";
			request.Proxy = null;
			if (proxyurl != "")
			{
				WebProxy proxy = proxyport == 0 ? new WebProxy(proxyurl) : new WebProxy(proxyurl, proxyport);
				if (uselogin)
					proxy.Credentials = new NetworkCredential(proxyuser, proxypassword);
				request.Proxy = proxy;
			}
			foreach (string key in query)
				formdata += (formdata == "" ? "" : "&") + HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(query[key]);
			return request;
		}

		/// <summary>
		/// Sends the form data, and moredata after it when given, and returns the reply's text
		/// </summary>
		public string GetFinalResponse(string url, string moredata, string method, bool uselogin)
		{
			HttpWebRequest request = CreateWebRequest(url, new NameValueCollection(), method, uselogin);
			byte[] body = Encoding.UTF8.GetBytes(moredata == "" ? formdata : formdata + "&" + moredata);
			request.ContentLength = body.Length;
			using (Stream s = request.GetRequestStream())
				s.Write(body, 0, body.Length);
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader r = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				return r.ReadToEnd();
		}
	}
}
