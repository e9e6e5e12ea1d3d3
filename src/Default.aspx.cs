/*
 * Serves as a launcher page. It lists every entry of Entries as a link, and a request carrying
 * ?open=i starts that entry's applet on the shared AppletHost and redirects to the host's target
 * page. When a later request arrives without a valid index, it shows the host's queued messages
 * and what the last dialog handed back (LastFlag and LastReturn), then clears the messages.
 */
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
		/// <summary>Title, moniker, and the arguments a caller passes to InitView.</summary>
		public static readonly object[][] Entries =
		{
			new object[] { "Process manager", "Welririx.CDR.Building.BldgProcessManagerApplet", Args() },
			new object[] { "Filter group manager", "Welririx.CDR.Building.BldgFilterCodeTypeManagerApplet", Args() },
			new object[] { "Category look-up (dialog)", "Welririx.CDR.Building.CategoryLookupApplet", Args(true) },
			new object[] { "Filter codes: work types of an application type (dialog)", FilterCodes, Args(CDRFilterCodeGroupType.WorkType, "Single Family Dwelling", "") },
			new object[] { "Filter codes: occupancy types of an application type and work type (dialog)", FilterCodes, Args("Single Family Dwelling", "NEW", "") },
			new object[] { "Filter codes: occupancy types of a work type (dialog)", FilterCodes, Args(CDRFilterCodeGroupType.OccupancyType, "DEMO", "") },
			new object[] { "Filter codes: legal occupancy types of an application type (dialog)", FilterCodes, Args(CDRFilterCodeGroupType.LegalOccupancyType, "Commercial Building", "") },
			new object[] { "Filter codes: inspection results of an inspection type (dialog)", FilterCodes, Args(CDRFilterCodeGroupType.InspectionResult, 2, "") },
			new object[] { "Filter codes: review results of a review type (dialog)", FilterCodes, Args(CDRFilterCodeGroupType.ReviewResult, 3, "") },
			new object[] { "Filter codes: review results, any review type, initial code C (dialog)", FilterCodes, Args(CDRFilterCodeGroupType.ReviewResult, null, "C") },
			new object[] { "Filter codes: work types, no application type (dialog)", FilterCodes, Args(CDRFilterCodeGroupType.WorkType, null, "") },
			new object[] { "Check-type pick-list (dialog)", "Welririx.CDR.Building.BldgProcessManagerCheckTypePopupApplet", Args("", "Inspection", "Inspection Types", 2) },
			new object[] { "Status-code pick-list (dialog)", "Welririx.CDR.Building.BldgStatusCodePopupApplet", Args(true, 2) },
			new object[] { "Fee library pick-list (dialog)", "Welririx.CDR.Building.FeeLibraryPopupApplet", Args(CDRProductFamily.Building, ApplicationFeeType.Standard, "", "") },
			new object[] { "Detail page wizard (dialog)", "Welririx.CDR.Building.BldgApplicationDetailWiz", (Func<object[]>)(() => new object[] { new ApplicationDetailType { ApplicationDetailTypeKey = 2 } }) },
			new object[] { "Detail page pick-list (dialog)", "Welririx.CDR.Building.BldgApplicationDetailsPopupApplet", Args() },
		};

		/// <summary>
		/// It is a compile-time constant, so the static Entries initializer above can use it
		/// regardless of declaration order.
		/// </summary>
		const string FilterCodes = "Welririx.CDR.Building.BldgFilterCodePopupApplet";
		/// <summary>
		/// The lambda returns the one captured array on every call, so each opening of an entry
		/// gets the same array object. The detail wizard entry instead builds a new component on
		/// each call.
		/// </summary>
		static Func<object[]> Args(params object[] args) => () => args;

		protected System.Web.UI.WebControls.Literal litEntries;
		protected System.Web.UI.WebControls.Literal litReturn;

		protected void Page_Load(object sender, EventArgs e)
		{
			AppletHost host = Welririx.UI.Web.Controls.Page.HostOf(Context);
			int open;
			// A missing, non-numeric or out-of-range index falls through to the list. For example,
			// with 16 entries, open=16 or open=-1 just shows the list.
			if (int.TryParse(Request.QueryString["open"], out open) && open >= 0 && open < Entries.Length)
			{
				// The previous dialog's results are cleared first, so a dialog that hands nothing
				// back is not shown with stale values.
				host.LastReturn = null;
				host.LastFlag = null;
				host.Start((string)Entries[open][1], ((Func<object[]>)Entries[open][2])());
				// With endResponse false the request is not aborted; CompleteRequest ends the
				// pipeline, and the return skips building the list.
				Response.Redirect(Welririx.UI.Web.Controls.Page.UrlOf(host.Target), false);
				Context.ApplicationInstance.CompleteRequest();
				return;
			}
			StringBuilder list = new StringBuilder("<ul>");
			for (int i = 0; i < Entries.Length; i++)
				list.AppendFormat("<li><a href=\"Default.aspx?open={0}\">{1}</a></li>", i, HttpUtility.HtmlEncode((string)Entries[i][0]));
			litEntries.Text = list.Append("</ul>").ToString();
			StringBuilder back = new StringBuilder();
			foreach (HostMessage m in host.Messages) back.Append("<p class=\"wxmsg\">").Append(HttpUtility.HtmlEncode(m.Text)).Append("</p>");
			// The messages are cleared once rendered, so each one is shown on a single load only.
			host.Messages.Clear();
			// An empty return with no flag counts as nothing handed back and shows no line.
			if (host.LastReturn != null && (host.LastReturn.Length > 0 || host.LastFlag != null))
			{
				back.Append("<p>The dialog handed back:");
				if (host.LastFlag != null) back.Append(" ").Append(host.LastFlag.Value ? "true" : "false");
				// Each value is bracketed, and a null value prints as "[]" because
				// Convert.ToString yields an empty string. For example, {"NEW", null} gives "
				// [NEW] []".
				foreach (object v in host.LastReturn) back.Append(" [").Append(HttpUtility.HtmlEncode(Convert.ToString(v))).Append("]");
				back.Append("</p>");
			}
			litReturn.Text = back.ToString();
		}
	}
}
