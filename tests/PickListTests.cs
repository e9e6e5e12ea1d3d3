using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Welririx.Common;
using Welririx.Search;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>The module's pick-lists, each opened with its callers' arguments; the pick is what the callers' callbacks read.</summary>
	public class PickListTests : ViewTest
	{
		const string BA = "Welririx.CDR.Building.BuildingApplication";

		static string SrcFile(string url)
		{
			var d = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
			while (!File.Exists(Path.Combine(d.FullName, "src", "Default.aspx"))) d = d.Parent;
			return Path.Combine(d.FullName, "src", url.TrimStart('~', '/'));
		}

		/// <summary>Starts a search pick-list and shows it, its view's search boxes listed as the search page lists them.</summary>
		AppletWindow OpenSearch(string applet, params object[] args)
		{
			Host.Start("Welririx.CDR.Building." + applet, args);
			AppletWindow w = Host.Target;
			foreach (Match b in Regex.Matches(File.ReadAllText(SrcFile(w.Swaps[SearchPage.ViewContainer])), "<wx:EditBox id=\"(\\w+)\"[^>]*SearchId=\"([^\"]+)\""))
				w.SearchFields.Add(new KeyValuePair<string, string>(SearchPage.ViewContainer + "_uc_" + b.Groups[1].Value, b.Groups[2].Value));
			return ShowView(w);
		}

		/// <summary>Selects the row whose cell in the column holds the value, then runs the select rule; gives what the opener got.</summary>
		GridState Pick(AppletWindow w, string grid, string column, object value, string rule = "OnSelect")
		{
			GridState g = Grid(w, grid);
			var row = g.Rows.Cast<GridState.GridRow>().First(r => Equals(r.Cells.GetByInternalColumnID(column).Value, value));
			Host.GridAction(w, g.ID, "select", row.RowId);
			Host.Invoke(w, rule);
			Assert.True(w.Closed);
			return (GridState)Host.LastReturn[0];
		}

		static object CellByBind(GridState pick, string bind) =>
			pick.SelectedRows[0].Cells.Cast<GridState.GridCell>().Single(c => c.Column.ID != null && c.Column.Bind == bind).Value;

		[Fact]
		public void CheckTypePickListSearchesClearsPicksAndCloses()
		{
			AppletWindow Start()
			{
				Host.Start("Welririx.CDR.Building.BldgProcessManagerCheckTypePopupApplet", "", "Inspection", "Inspection Types", 2);
				var grid = new Welririx.UI.Web.Controls.Grid { ID = "gAllCheckTypes" };
				grid.State.ID = grid.ID;
				Host.Target.Page.Controls.Add(grid);
				Host.Target.ControlValues[grid.ID] = grid.State;
				return ShowView(Host.Target);
			}
			var w = Start();
			Assert.EndsWith("/BldgProcessManagerAllCheckTypesPopup.aspx", w.Url);
			Assert.Equal(new[] { "FOOTING", "FRAMING", "FINAL", "REINSPECT", "INSULATION" }, Column(w, "gAllCheckTypes", "gcCode"));

			w.ControlValues["ebCode"] = "F";
			Host.Invoke(w, "OnCheckTypeSearch");
			Assert.Equal(new[] { "FOOTING", "FRAMING", "FINAL" }, Column(w, "gAllCheckTypes", "gcCode"));
			Host.Invoke(w, "OnClearSearchCriteria");
			Assert.Equal("", w.ControlValues["ebCode"]);

			GridState pick = Pick(w, "gAllCheckTypes", "gcCode", "FINAL", "OnCheckTypeSelect");
			Assert.Equal("gcCode", Host.LastReturn[1]);
			Assert.Equal(4, pick.SelectedKey);
			Assert.Equal("FINAL", pick.SelectedRows[0].Cells["gcCode"].Value);

			w = Start();
			Host.Invoke(w, "OnCheckTypeClose");
			Assert.True(w.Closed);
			Assert.Empty(Host.LastReturn);
		}

		[Fact]
		public void StatusCodePickListListsTheTypesCodesInEffectAndGivesTheCode()
		{
			var w = OpenSearch("BldgStatusCodePopupApplet", true, 2);
			Assert.Equal(new[] { "APPLIED", "EXPIRED", "FINALED", "INREVIEW", "ISSUED" }, Column(w, "gStatusCodes", "gcCode"));
			w.ControlValues["uccSearch_uc_ebCode"] = "IN%";
			Host.Invoke(w, "OnSearch");
			Assert.Equal(new[] { "INREVIEW" }, Column(w, "gStatusCodes", "gcCode"));
			Assert.Equal("INREVIEW", Pick(w, "gStatusCodes", "gcCode", "INREVIEW").SelectedKey);
		}

		[Fact]
		public void FeeLibraryPickListSearchesTheClassesFeesInEffectAndGivesTheLibraryKey()
		{
			var w = OpenSearch("FeeLibraryPopupApplet", CDRProductFamily.Building, ApplicationFeeType.Standard, "PL", "");
			Assert.Equal(new[] { "PLB", "PLN" }, Column(w, "gFeeLibrary", "gcFeeCode"));
			Host.Invoke(w, "OnClickClear");
			Host.Invoke(w, "OnSearch");
			Assert.Equal(new[] { "BLD", "ELE", "MEC", "PLB", "PLN" }, Column(w, "gFeeLibrary", "gcFeeCode"));
			Assert.Equal(3, Pick(w, "gFeeLibrary", "gcFeeCode", "PLN").SelectedKey);
		}

		[Theory]
		[InlineData("BldgInspectionTypePopupApplet", "InspectionType", 1, "FR", new[] { "FRAMING", "FRAMING" }, 6)]
		[InlineData("BldgReviewTypePopupApplet", "ReviewType", 2, "", new[] { "BLDG", "ZONING" }, 3)]
		[InlineData("BldgConditionTypePopupApplet", "ConditionType", 2, "S", new[] { "SETBACK", "SOILS" }, 3)]
		public void TypePickListsGiveTheKeyAndTheCodeColumnTheCallersRead(string applet, string cls, int applType, string code, string[] found, int key)
		{
			var w = OpenSearch(applet, true, applType);
			string grid = "g" + cls + "s";
			w.ControlValues["uccSearch_uc_ebCode"] = code;
			Host.Invoke(w, "OnSearch");
			Assert.Equal(found, Column(w, grid, cls + ".Code"));

			GridState pick = Pick(w, grid, "gcKey", key);
			Assert.Equal(key, pick.SelectedKey);
			int codeColumn = Enumerable.Range(0, pick.Columns.Count).Single(i => pick.Columns[i].ID == cls + ".Code");
			Assert.Equal(found.Last(), pick.SelectedRows[0].Cells[codeColumn].Value);
			Assert.Equal(key, CellByBind(pick, cls + "." + cls + "Key"));
		}

		[Theory]
		[InlineData("BldgInspectionResultCodePopupApplet", "gInspectionResults", "PA", new[] { "PART", "PASS" })]
		[InlineData("BldgReviewResultCodePopupApplet", "gReviewResults", "CO", new[] { "COND", "CORR" })]
		public void ResultCodePickListsSearchFromTheCellsCodeAndGiveTheCode(string applet, string grid, string typed, string[] found)
		{
			Welririx.Core.Business.Component item = applet.StartsWith("BldgInspection") ? (Welririx.Core.Business.Component)new InspectionResult { Code = typed } : new ReviewResult { Code = typed };
			var w = OpenSearch(applet, item);
			Assert.Equal(found, Column(w, grid, "gcCode"));
			Assert.Equal(found[1], Pick(w, grid, "gcCode", found[1]).SelectedKey);
		}

		[Fact]
		public void MilestonePickListListsTheTypesMilestonesAndGivesCodeAndKey()
		{
			var w = OpenSearch("BldgProcessStatePopupApplet", true, 2);
			Assert.Equal(new[] { "APPLIED", "PLANREVIEW", "ISSUED", "FINALED" }, Column(w, "gMilestones", "gcCode"));
			GridState pick = Pick(w, "gMilestones", "gcCode", "ISSUED");
			Assert.Equal("ISSUED", pick.SelectedKey);
			Assert.Equal("ISSUED", CellByBind(pick, "ApplicationProcessState.Code"));
			Assert.Equal(4, CellByBind(pick, "ApplicationProcessState.ProcessStateKey"));
		}

		[Fact]
		public void FeePickListListsTheTypesFeesAndGivesFeeTypeAndLibraryFee()
		{
			var fee = new FeeType();
			fee.ApplicationType.ApplicationTypeKey = 2;
			var w = OpenSearch("BldgFeeDescPopupApplet", fee);
			Assert.Equal(new[] { "ADEP", "BLD", "DEP", "INSAC", "PLN", "REINS", "REVAC" }, Column(w, "gFees", "gcFeeCode"));
			GridState pick = Pick(w, "gFees", "gcFeeCode", "DEP");
			Assert.Equal(10, pick.SelectedKey);
			Assert.Equal("Initial Deposit", pick.SelectedRows[0].Cells["ebFeeDesc"].Value);
			Assert.Equal(6, CellByBind(pick, "FeeType.FeeTypeKey"));
			Assert.Equal("DEP", CellByBind(pick, "FeeType.FeeLibraryType.FeeCode"));
			Assert.Equal("Initial Deposit", CellByBind(pick, "FeeType.FeeLibraryType.FeeDescription"));

			fee.FeeDescription = "Plan Review";
			w = OpenSearch("BldgFeeDescPopupApplet", fee);
			Assert.Equal(new[] { "PLN" }, Column(w, "gFees", "gcFeeCode"));
		}

		public static IEnumerable<object[]> FormulaCallers() => new[]
		{
			new object[] { new object[] { true, BA, "AddOnCondition", -1, "Formula Popup", 1867, 1868, 1869 }, "Has Plumbing Work", 11 },
			new object[] { new object[] { true, BA, "AddOnCondition", -1, "Formulas", "Name", "Date Added", "Date Modified" }, "Commercial Occupancy", 10 },
			new object[] { new object[] { BA, "CalcQuantity", "Formulas", "Name", "Date Added", "Date Modified" }, "Square Footage", 23 },
			new object[] { new object[] { BA, "NextStateFormula", "Formula Popup", 1907, 1910, 1911 }, "Issue When Fees Paid", 2 },
			new object[] { new object[] { BA, "CalcValue", "Formula Popup", ProductFamilies.BU, ClassTypes.Calculation, TrackingTable.BuildingApplication }, "Flat Fee Amount", 22 },
		};

		[Theory]
		[MemberData(nameof(FormulaCallers))]
		public void FormulaPickerListsTheEventsFormulasAndGivesKeyAndName(object[] args, string name, int key)
		{
			var w = OpenView("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet", args);
			Assert.EndsWith("/BldgFeeSetupCalcIDPopup.aspx", w.Url);
			Assert.Equal(args[0] is bool ? args[4] : args[2], w.Title);
			Assert.Contains(name, Column(w, "gFormulas", "FormulaName"));
			Host.Invoke(w, "OnSelect");
			Assert.Equal("Select a formula first.", LastMessage);

			GridState pick = Pick(w, "gFormulas", "FormulaName", name);
			Assert.Equal(key, pick.SelectedKey);
			Assert.Equal(name, pick.SelectedRows[0].Cells["dispName"].Value);
			Assert.Equal(name, pick.SelectedRows[0].Cells.GetByInternalColumnID("FormulaName").Value);
		}
	}
}
