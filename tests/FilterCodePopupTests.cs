/*
 * Tests the code picker popup applet, which lists the codes of one filter group type, searches
 * them and hands the picked code back to its caller. Each test opens the popup with the InitView
 * arguments a caller would pass, then drives it through control values, invoked rules and grid
 * actions. Results are checked in two places: the codes of the single grid, read through Codes,
 * and the rows of the stored table named after the group type. Search must run after OpenPopup
 * because it writes to the open window's controls.
 */
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	public class FilterCodePopupTests : ViewTest
	{
		/// <summary>
		/// The only grid of the popup; Codes and every GridAction here act on it.
		/// </summary>
		const string GridId = "gFilterCodePopup";

		/// <summary>
		/// The first argument picks the code list; in Callers it is a group type, or a plain string
		/// as in the row that opens the occupancy page.
		/// </summary>
		AppletWindow OpenPopup(object[] args) => OpenView("Welririx.CDR.Building.BldgFilterCodePopupApplet", args);

		string[] Codes(AppletWindow w) => Column(w, GridId, "gcCode");

		/// <summary>
		/// All three boxes are written before OnSearch runs, so each search replaces every
		/// criterion of the one before. Passing effectiveOnly false lets expired codes through.
		/// </summary>
		void Search(AppletWindow w, string code, string desc, bool effectiveOnly)
		{
			w.ControlValues["ebCode"] = code;
			w.ControlValues["ebDesc"] = desc;
			w.ControlValues["cbEffectiveOnly"] = effectiveOnly;
			Host.Invoke(w, "OnSearch");
		}

		/// <summary>InitView arguments as a caller passes them; the page; the codes listed (effective only); the codes with expired ones too.</summary>
		public static readonly object[][] Callers =
		{
			new object[] { new object[] { CDRFilterCodeGroupType.WorkType, "Single Family Dwelling", "" }, "BldgFilterWorkTypePopup.aspx", "ADD,ALT,NEW", "ADD,ALT,NEW" },
			new object[] { new object[] { CDRFilterCodeGroupType.WorkType, null, "" }, "BldgFilterWorkTypePopup.aspx", "ADD,ALT,DEMO,NEW", "ADD,ALT,DEMO,MOVE,NEW" },
			new object[] { new object[] { "Single Family Dwelling", "NEW", "" }, "BldgFilterOccupancyTypePopup.aspx", "R3,U", "R3,U" },
			new object[] { new object[] { CDRFilterCodeGroupType.OccupancyType, "DEMO", "" }, "BldgFilterOccupancyTypePopup.aspx", "A2,B,M", "A2,B,M" },
			new object[] { new object[] { CDRFilterCodeGroupType.LegalOccupancyType, "Single Family Dwelling", "" }, "BldgFilterOccupancyTypePopup.aspx", "R3,U", "R3,U" },
			new object[] { new object[] { CDRFilterCodeGroupType.InspectionResult, 2, "" }, "BldgFilterInspectionResultPopup.aspx", "FAIL,PART,PASS", "FAIL,PART,PASS" },
			new object[] { new object[] { CDRFilterCodeGroupType.InspectionResult, 4, "" }, "BldgFilterInspectionResultPopup.aspx", "FAIL,NOTREADY,PART,PASS", "CANC,FAIL,NOTREADY,PART,PASS" },
			new object[] { new object[] { CDRFilterCodeGroupType.ReviewResult, 3, "" }, "BldgFilterReviewResultPopup.aspx", "APPR,DENY", "APPR,DENY" },
		};

		[Theory, MemberData(nameof(Callers))]
		public void ListsTheCallersCodesSearchesAndHandsBackThePick(object[] args, string page, string shown, string withExpired)
		{
			var w = OpenPopup(args);
			// The page follows the group type, and the string-first row lands on the occupancy
			// page like OccupancyType and LegalOccupancyType.
			Assert.EndsWith("/" + page, w.Url);
			Assert.Equal(shown.Split(','), Codes(w));
			// An empty search without the effective-only box widens the list. For example,
			// WorkType with a null second argument grows from ADD,ALT,DEMO,NEW to
			// ADD,ALT,DEMO,MOVE,NEW.
			Search(w, "", "", false);
			Assert.Equal(withExpired.Split(','), Codes(w));

			string first = shown.Split(',')[0], second = shown.Split(',')[1];
			// Derives the stored table from the page name, for example
			// "BldgFilterWorkTypePopup.aspx" gives "WorkType".
			string table = page.Replace("BldgFilter", "").Replace("Popup.aspx", "");
			// Searches on the first word of the second code's stored description, upper-cased.
			// Contains rather than Equal is used, since other codes may share that word.
			Search(w, "", Store.Table(table).First(r => (string)r["Code"] == second)["Description"].ToString().Split(' ')[0].ToUpper(), true);
			Assert.Contains(second, Codes(w));
			// A lower-cased code must still find exactly the first code, for example "add" lists
			// only ADD.
			Search(w, first.ToLower(), "", true);
			Assert.Equal(new[] { first }, Codes(w));

			// Grid rows are keyed "k" plus the code, for example "kADD".
			Host.GridAction(w, GridId, "select", "k" + first);
			Host.Invoke(w, "OnSelect");
			Assert.True(w.Closed);
			// The pick comes back to the caller as the code, an empty string and 1.
			Assert.Equal(new object[] { first, "", 1 }, Host.LastReturn);
		}

		/// <summary>
		/// Runs once for each of four group types, each stored in the table of the same name. The
		/// test adds, changes, re-keys and deletes a temporary code X1 through the popup grid.
		/// </summary>
		[Theory]
		[InlineData(CDRFilterCodeGroupType.WorkType, "WorkType")]
		[InlineData(CDRFilterCodeGroupType.OccupancyType, "OccupancyType")]
		[InlineData(CDRFilterCodeGroupType.InspectionResult, "InspectionResult")]
		[InlineData(CDRFilterCodeGroupType.ReviewResult, "ReviewResult")]
		public void GridAddsChangesAndDeletesCodesWithTheCodesMessages(CDRFilterCodeGroupType type, string table)
		{
			var w = OpenPopup(new object[] { type, null, "" });
			// A row with a description but no code is refused with one message, keyed
			// "grid!gcCode".
			SaveRow(w, GridId, "gcDescription", "Temporary code");
			Assert.Equal(new[] { new KeyValuePair<string, string>("grid!gcCode", "Enter a code.") }, w.ValidationMessages);

			// A past effective date and an empty expire date keep X1 inside the effective-only
			// search that follows.
			SaveRow(w, GridId, "gcCode", "X1", "gcDescription", "Temporary code", "gcEffectiveDate", "01/15/2020", "gcExpireDate", "");
			Assert.Empty(w.ValidationMessages);
			Assert.Contains("X1", Codes(w));
			Search(w, "X1", "", true);
			Assert.Equal(new[] { "X1" }, Codes(w));

			Host.GridAction(w, GridId, "edit", "kX1");
			// Changing the description updates the stored row. The grid still shows only X1, so
			// the earlier search filter survives the save.
			SaveRow(w, GridId, "gcDescription", "Changed code");
			Assert.Equal("Changed code", Store.Table(table).Single(r => (string)r["Code"] == "X1")["Description"]);
			Assert.Equal(new[] { "X1" }, Codes(w));

			Host.GridAction(w, GridId, "edit", "kX1");
			// Changing the code of an existing row is refused, because the row's key is its code.
			SaveRow(w, GridId, "gcCode", "ZZ");
			Assert.Equal(new[] { new KeyValuePair<string, string>("grid!gcCode", "Cannot find updating code.") }, w.ValidationMessages);

			// With the X1 search still in force, deleting X1 leaves the grid empty.
			Host.GridAction(w, GridId, "delete", "kX1");
			Assert.DoesNotContain(Store.Table(table), r => (string)r["Code"] == "X1");
			Assert.Empty(Codes(w));
		}

		/// <summary>
		/// The popup opened for Single Family Dwelling lists ADD, ALT and NEW. Deleting NEW leaves
		/// the other two and also removes NEW's rows from WorkTypeGroupLink.
		/// </summary>
		[Fact]
		public void DeletingACodeOfAGroupTakesItsLinksAndKeepsTheGroupsOtherCodes()
		{
			var w = OpenPopup(new object[] { CDRFilterCodeGroupType.WorkType, "Single Family Dwelling", "" });
			Host.GridAction(w, GridId, "delete", "kNEW");
			Assert.Equal(new[] { "ADD", "ALT" }, Codes(w));
			Assert.DoesNotContain(Store.Table("WorkTypeGroupLink"), r => (string)r["WorkType"] == "NEW");
		}
	}
}
