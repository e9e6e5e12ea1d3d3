using System;
using System.Text;
using System.Web;
using Welririx.UI.Web;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// The start page: the module's programs, and the dialogs it makes for other programs, each opened
	/// with the arguments a caller passes. A dialog opened here hands back to this page.
	/// </summary>
	public class Default : System.Web.UI.Page
	{
		public static readonly object[][] Entries =
		{
			new object[] { "Category look-up (dialog)", "Welririx.CDR.Building.CategoryLookupApplet", new object[] { true } },
		};

		protected System.Web.UI.WebControls.Literal litEntries;
		protected System.Web.UI.WebControls.Literal litReturn;

		protected void Page_Load(object sender, EventArgs e)
		{
			AppletHost host = Welririx.UI.Web.Controls.Page.HostOf(Context);
			int open;
			if (int.TryParse(Request.QueryString["open"], out open) && open >= 0 && open < Entries.Length)
			{
				host.LastReturn = null;
				host.LastFlag = null;
				host.Start((string)Entries[open][1], (object[])Entries[open][2]);
				Response.Redirect(Welririx.UI.Web.Controls.Page.UrlOf(host.Target), false);
				Context.ApplicationInstance.CompleteRequest();
				return;
			}
			var list = new StringBuilder("<ul>");
			for (int i = 0; i < Entries.Length; i++)
				list.AppendFormat("<li><a href=\"Default.aspx?open={0}\">{1}</a></li>", i, HttpUtility.HtmlEncode((string)Entries[i][0]));
			litEntries.Text = list.Append("</ul>").ToString();
			var back = new StringBuilder();
			foreach (var m in host.Messages) back.Append("<p class=\"wxmsg\">").Append(HttpUtility.HtmlEncode(m.Text)).Append("</p>");
			host.Messages.Clear();
			if (host.LastReturn != null)
			{
				back.Append("<p>The dialog handed back:");
				if (host.LastFlag != null) back.Append(" ").Append(host.LastFlag.Value ? "true" : "false");
				foreach (object v in host.LastReturn) back.Append(" [").Append(HttpUtility.HtmlEncode(Convert.ToString(v))).Append("]");
				back.Append("</p>");
			}
			litReturn.Text = back.ToString();
		}
	}
}
