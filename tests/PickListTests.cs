/*
 * Opens each pick-list applet of the module on its own, with the arguments its callers pass, and
 * checks which rows it lists, how its search narrows them and what a pick returns. The pick is
 * read from the host's last return value, whose first item is the grid state holding the selected
 * key and row. CellByBind finds a cell in that row by its column's bind path rather than its ID.
 */
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>The module's pick-lists, each opened with its callers' arguments; the pick is what the callers' callbacks read.</summary>
	public class PickListTests : ViewTest
	{
		/// <summary>
		/// Ns prefixes every applet's type name. BA is the building application type name that the
		/// formula callers pass at index 1 or 0.
		/// </summary>
		const string Ns = "Welririx.CDR.Building.", BA = Ns + "BuildingApplication";

		/// <summary>What the opener got from the pick.</summary>
		GridState Picked => (GridState)Host.LastReturn[0];

		/// <summary>
		/// Columns without an ID are skipped. Single fails the test if no column, or more than one,
		/// has that bind.
		/// </summary>
		static object CellByBind(GridState pick, string bind) =>
			pick.SelectedRows[0].Cells.Cast<GridState.GridCell>().Single(c => c.Column.ID != null && c.Column.Bind == bind).Value;

		[Fact]
		public void CheckTypePickListSearchesClearsPicksAndCloses()
		{
			// Each call opens a fresh window with the same arguments, so the close case below
			// starts with nothing picked.
			AppletWindow Start() => OpenView(Ns + "BldgProcessManagerCheckTypePopupApplet", "", "Inspection", "Inspection Types", 2);
			var w = Start();
			Assert.EndsWith("/BldgProcessManagerAllCheckTypesPopup.aspx", w.Url);
			Assert.Equal(new[] { "FOOTING", "FRAMING", "FINAL", "REINSPECT", "INSULATION" }, Column(w, "gAllCheckTypes", "gcCode"));

			// Searching F leaves the three codes containing F in listed order, and XYZ leaves
			// none. Clearing sets the code box to an empty string, and the search after it lists
			// the rows again before the pick.
			w.ControlValues["ebCode"] = "F";
			Host.Invoke(w, "OnCheckTypeSearch");
			Assert.Equal(new[] { "FOOTING", "FRAMING", "FINAL" }, Column(w, "gAllCheckTypes", "gcCode"));
			w.ControlValues["ebCode"] = "XYZ";
			Host.Invoke(w, "OnCheckTypeSearch");
			Assert.Empty(Column(w, "gAllCheckTypes", "gcCode"));
			Host.Invoke(w, "OnClearSearchCriteria");
			Assert.Equal("", w.ControlValues["ebCode"]);
			Host.Invoke(w, "OnCheckTypeSearch");

			// The select handler returns the grid state and the code column's ID. The selected key
			// is the type's key, 4 for FINAL.
			Pick(w, "gAllCheckTypes", "gcCode", "FINAL", "OnCheckTypeSelect");
			GridState pick = Picked;
			Assert.Equal("gcCode", Host.LastReturn[1]);
			Assert.Equal(4, pick.SelectedKey);
			Assert.Equal("FINAL", pick.SelectedRows[0].Cells["gcCode"].Value);

			w = Start();
			// Closing without a pick closes the window and returns nothing.
			Host.Invoke(w, "OnCheckTypeClose");
			Assert.True(w.Closed);
			Assert.Empty(Host.LastReturn);
		}

		[Fact]
		public void StatusCodePickListListsTheTypesCodesInEffectAndGivesTheCode()
		{
			// an expired code and one in force next year are not listed
			Store.Table("StatusCode").Add(new Dictionary<string, object> { { "StatusCodeKey", 8 }, { "Code", "NEXTYEAR" }, { "EffectiveDate", System.DateTime.Today.AddYears(1) } });
			// Links code 8 and code 7 to type 2, so being linked does not by itself put a code in
			// the list below.
			foreach (int code in new[] { 7, 8 }) Store.Table("StatusCodeLink").Add(new Dictionary<string, object> { { "BuildingTypeKey", 2 }, { "StatusCode", code } });
			var w = OpenView(Ns + "BldgStatusCodePopupApplet", true, 2);
			Assert.Equal(new[] { "APPLIED", "EXPIRED", "FINALED", "INREVIEW", "ISSUED" }, Column(w, "gStatusCodes", "gcCode"));
			// IN% leaves only INREVIEW, not ISSUED. The pick returns the code string as the key.
			w.ControlValues["uccSearch_uc_ebCode"] = "IN%";
			Host.Invoke(w, "OnSearch");
			Assert.Equal(new[] { "INREVIEW" }, Column(w, "gStatusCodes", "gcCode"));
			Pick(w, "gStatusCodes", "gcCode", "INREVIEW");
			Assert.Equal("INREVIEW", Picked.SelectedKey);
		}

		[Fact]
		public void FeeLibraryPickListSearchesTheClassesFeesInEffectAndGivesTheLibraryKey()
		{
			// Opened for building standard fees with code PL, the list starts narrowed to PLB and
			// PLN. Clearing and searching lists all five codes, and the pick returns library key 3
			// for PLN.
			var w = OpenView(Ns + "FeeLibraryPopupApplet", CDRProductFamily.Building, ApplicationFeeType.Standard, "PL", "");
			Assert.Equal(new[] { "PLB", "PLN" }, Column(w, "gFeeLibrary", "gcFeeCode"));
			Host.Invoke(w, "OnClickClear");
			Host.Invoke(w, "OnSearch");
			Assert.Equal(new[] { "BLD", "ELE", "MEC", "PLB", "PLN" }, Column(w, "gFeeLibrary", "gcFeeCode"));
			Assert.Equal(new System.DateTime(2010, 1, 1), Grid(w, "gFeeLibrary").Rows[0].Cells.GetByInternalColumnID("gcEffDate").Value);
			Pick(w, "gFeeLibrary", "gcFeeCode", "PLN");
			Assert.Equal(3, Picked.SelectedKey);
		}

		[Theory]
		[InlineData("BldgInspectionTypePopupApplet", "InspectionType", 1, "FR", new[] { "FRAMING", "FRAMING" }, 6)]
		[InlineData("BldgReviewTypePopupApplet", "ReviewType", 2, "", new[] { "BLDG", "ZONING" }, 3)]
		public void TypePickListsGiveTheKeyAndTheCodeColumnTheCallersRead(string applet, string cls, int applType, string code, string[] found, int key)
		{
			var w = OpenView(Ns + applet, true, applType);
			// The grid ID and code column come from the class name; for example, InspectionType
			// gives gInspectionTypes and InspectionType.Code.
			string grid = "g" + cls + "s";
			w.ControlValues["uccSearch_uc_ebCode"] = code;
			Host.Invoke(w, "OnSearch");
			Assert.Equal(found, Column(w, grid, cls + ".Code"));

			// The pick is made by key because FR finds FRAMING twice for type 1. The code cell is
			// found by its column index, and the key also sits in the cell bound to the class's
			// key field.
			Pick(w, grid, "gcKey", key);
			GridState pick = Picked;
			Assert.Equal(key, pick.SelectedKey);
			int codeColumn = Enumerable.Range(0, pick.Columns.Count).Single(i => pick.Columns[i].ID == cls + ".Code");
			Assert.Equal(found.Last(), pick.SelectedRows[0].Cells[codeColumn].Value);
			Assert.Equal(key, CellByBind(pick, cls + "." + cls + "Key"));
		}

		[Fact]
		public void ResultCodePickListSearchesFromTheCellsCodeAndGivesTheCode()
		{
			// The cell's code PA starts the search, which lists PART and PASS.
			var w = OpenView(Ns + "BldgInspectionResultCodePopupApplet", new InspectionResult { Code = "PA" });
			Assert.Equal(new[] { "PART", "PASS" }, Column(w, "gInspectionResults", "gcCode"));
			Pick(w, "gInspectionResults", "gcCode", "PASS");
			Assert.Equal("PASS", Picked.SelectedKey);
		}

		[Fact]
		public void MilestonePickListListsTheTypesMilestonesAndGivesCodeAndKey()
		{
			var w = OpenView(Ns + "BldgProcessStatePopupApplet", true, 2);
			// Type 2's milestones are listed as APPLIED, PLANREVIEW, ISSUED, FINALED, not sorted
			// by code. The pick gives the code as key and the stored key, 4 for ISSUED, in a bound
			// cell.
			Assert.Equal(new[] { "APPLIED", "PLANREVIEW", "ISSUED", "FINALED" }, Column(w, "gMilestones", "gcCode"));
			Pick(w, "gMilestones", "gcCode", "ISSUED");
			GridState pick = Picked;
			Assert.Equal("ISSUED", pick.SelectedKey);
			Assert.Equal("ISSUED", CellByBind(pick, "ApplicationProcessState.Code"));
			Assert.Equal(4, CellByBind(pick, "ApplicationProcessState.ProcessStateKey"));
		}

		[Fact]
		public void FeePickListListsTheTypesFeesAndGivesFeeTypeAndLibraryFee()
		{
			// Only the application type key is set, so all seven of type 2's fees are listed. The
			// selected key 10 differs from fee type key 6, which is read through its bound cell.
			var fee = new FeeType();
			fee.ApplicationType.ApplicationTypeKey = 2;
			var w = OpenView(Ns + "BldgFeeDescPopupApplet", fee);
			Assert.Equal(new[] { "ADEP", "BLD", "DEP", "INSAC", "PLN", "REINS", "REVAC" }, Column(w, "gFees", "gcFeeCode"));
			Pick(w, "gFees", "gcFeeCode", "DEP");
			GridState pick = Picked;
			Assert.Equal(10, pick.SelectedKey);
			Assert.Equal("Initial Deposit", pick.SelectedRows[0].Cells["ebFeeDesc"].Value);
			Assert.Equal(6, CellByBind(pick, "FeeType.FeeTypeKey"));
			Assert.Equal("DEP", CellByBind(pick, "FeeType.FeeLibraryType.FeeCode"));
			Assert.Equal("Initial Deposit", CellByBind(pick, "FeeType.FeeLibraryType.FeeDescription"));

			// With a description set, the list narrows to PLN.
			fee.FeeDescription = "Plan Review";
			w = OpenView(Ns + "BldgFeeDescPopupApplet", fee);
			Assert.Equal(new[] { "PLN" }, Column(w, "gFees", "gcFeeCode"));
		}

		/// <summary>
		/// Each case holds a caller's arguments, a listed formula name and its key. A leading bool
		/// moves the title from index 2 to index 4, as the assert on w.Title reads it.
		/// </summary>
		public static IEnumerable<object[]> FormulaCallers() => new[]
		{
			new object[] { new object[] { true, BA, "AddOnCondition", -1, "Formula Popup", 1867, 1868, 1869 }, "Has Plumbing Work", 11 },
			new object[] { new object[] { BA, "CalcQuantity", "Formulas", "Name", "Date Added", "Date Modified" }, "Square Footage", 23 },
		};

		[Theory]
		[MemberData(nameof(FormulaCallers))]
		public void FormulaPickerListsTheEventsFormulasAndGivesKeyAndName(object[] args, string name, int key)
		{
			var w = OpenView(Ns + "BldgFeeSetupCalcIDPopupApplet", args);
			Assert.EndsWith("/BldgFeeSetupCalcIDPopup.aspx", w.Url);
			Assert.Equal(args[0] is bool ? args[4] : args[2], w.Title);
			Assert.Contains(name, Column(w, "gFormulas", "FormulaName"));
			// Selecting before any row is picked leaves a message. The name is then read back both
			// from dispName and by internal column ID.
			Host.Invoke(w, "OnSelect");
			Assert.Equal("Select a formula first.", LastMessage);

			Pick(w, "gFormulas", "FormulaName", name);
			GridState pick = Picked;
			Assert.Equal(key, pick.SelectedKey);
			Assert.Equal(name, pick.SelectedRows[0].Cells["dispName"].Value);
			Assert.Equal(name, pick.SelectedRows[0].Cells.GetByInternalColumnID("FormulaName").Value);
		}
	}
}
