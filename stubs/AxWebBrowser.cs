// Stand-in for the Internet Explorer ActiveX control, a renderer that can't be had here: a plain
// read-only box that shows the text of the page it is sent to.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

namespace AxSHDocVw
{
	public class AxWebBrowser : TextBox
	{
		public AxWebBrowser()
		{
			Multiline = true;
			ReadOnly = true;
			ScrollBars = ScrollBars.Vertical;
		}

		/// <summary>
		/// Shows the text of the page in the file url, its tags left out and its line breaks kept
		/// </summary>
		public void Navigate(string url)
		{
			string page = Regex.Replace(File.ReadAllText(url), "<br>", "\r\n", RegexOptions.IgnoreCase);
			Text = HttpUtility.HtmlDecode(Regex.Replace(page, "<[^>]*>", "")).Trim();
		}
	}
}
