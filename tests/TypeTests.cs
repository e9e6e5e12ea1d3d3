using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>
	/// The process manager's inspection, review and condition type grids (application type and milestone
	/// level) and the code violation group links of the types, driven through their grid rules and pickers.
	/// </summary>
	public class TypeTests : ViewTest
	{
		const string Tree = "trProcessManagerTree";
		const string Sfd = "CDR/Building/Application Types/Single Family Dwelling/";

		/// <summary>Starts the process manager and opens the tree down to the types of application type 2.</summary>
		AppletWindow OpenPM()
		{
			var w = OpenView("Welririx.CDR.Building.BldgProcessManagerApplet");
			w.Tree(Tree).ExpandRule = "LoadChildNodes";
			w.Tree(Tree).ClickRule = "DisplayNodeGrid";
			foreach (string node in new[] { "treeNodeApplicationTypes", "2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "GRP_2@AT" })
				Host.ExpandNode(w, Tree, node);
			return w;
		}

		/// <summary>Clicks a tree node and shows the grid it swaps in (the grids of the view swapped out go, as on the page).</summary>
		void Show(AppletWindow w, string node)
		{
			Host.ClickNode(w, Tree, node);
			foreach (string key in w.ControlValues.Keys.Cast<string>().Where(k => k.StartsWith("uccTypes_uc_") && w.ControlValues[k] is GridState).ToList())
				w.ControlValues.Remove(key);
			Declare(w);
		}

		/// <summary>Presses a cell's look-up button in the editor row and picks the row whose column holds the value.</summary>
		void LookUp(AppletWindow w, string grid, string column, string pickColumn, object value)
		{
			GridState g = Grid(w, grid);
			w.SourceID = g.ID + "!" + column;
			Host.Invoke(w, g.Columns[column].LookupRule);
			AppletWindow popup = ShowView(Host.Target);
			GridState list = popup.ControlValues.Values.OfType<GridState>().First();
			GridState.GridRow row = list.Rows.Cast<GridState.GridRow>().First(r => Equals(r.Cells.GetByInternalColumnID(pickColumn).Value, value));
			Host.GridAction(popup, list.ID, "select", row.RowId);
			Host.Invoke(popup, "OnSelect");
			Assert.True(popup.Closed);
		}

		/// <summary>Fills the editor row (column, text pairs) and saves it; gives what the grid's rule returned.</summary>
		Result Save(AppletWindow w, string grid, params string[] cells)
		{
			for (int i = 0; i < cells.Length; i += 2)
				Host.GridType(w, Grid(w, grid).ID, cells[i], cells[i + 1]);
			return Host.GridAction(w, Grid(w, grid).ID, "save");
		}

		Result Edit(AppletWindow w, string grid, object key, params string[] cells)
		{
			Host.GridAction(w, Grid(w, grid).ID, "edit", "k" + key);
			return Save(w, grid, cells);
		}

		/// <summary>The stored row (the last one) whose field holds the value.</summary>
		static Dictionary<string, object> Row(string table, string field, object value) =>
			Store.Table(table).LastOrDefault(r => r.TryGetValue(field, out var v) && IDOperativeByCommonID.Same(v, value));

		/// <summary>The keys a stored row holds in the fields (held components are stored as their keys).</summary>
		static int[] Keys(Dictionary<string, object> row, params string[] fields) => fields.Select(f => Converter.CastToInt(row[f])).ToArray();

		static int Key(string table, string code) => Converter.CastToInt(Row(table, "Code", code)?[table + "Key"]);

		static int Access(string path)
		{
			Result found = Result.Success;
			return WelririxUser.Current.GetAccessId(Sfd + path, ref found);
		}

		static int Group(string path)
		{
			Result found = Result.Success;
			return WelririxUser.Current.GetGroupId(Sfd + path, ref found);
		}

		[Fact]
		public void InspectionTypesAreAddedWithTheirPicksAndAccessGroupEditedAndDeleted()
		{
			const string G = "gridInspectionTypes";
			var w = OpenPM();
			Show(w, "ICAT_2@AT");
			Assert.Equal(new[] { "FINAL", "FOOTING", "FRAMING", "INSULATION", "REINSPECT" }, Column(w, G, "gcType"));

			Host.GridType(w, Grid(w, G).ID, "gcType", "PLUMB");
			LookUp(w, G, "gcProcessState", "gcCode", "ISSUED");
			LookUp(w, G, "gcCondition", "FormulaName", "Has Plumbing Work");
			LookUp(w, G, "gcMaxInspFormula", "FormulaName", "More Than 3 Failed Inspections");
			LookUp(w, G, "gcMaxInspFee", "gcFeeCode", "REINS");
			LookUp(w, G, "gcAssignGroupFormula", "FormulaName", "Inspector By Trade");
			LookUp(w, G, "gcScheduleCondition", "FormulaName", "Permit Issued");
			Assert.True(Save(w, G, "gcDescription", "Plumbing inspection").IsSuccess);
			var row = Row("InspectionType", "Code", "PLUMB");
			Assert.Equal("Plumbing inspection", row["Description"]);
			Assert.Equal(new[] { 4, 11, 13, 8, 18, 15 }, Keys(row, "AddOnProcessState", "AddOnConditionFormula", "MaximumInspectionFormula", "MaximumInspectionFee",
				"AssignmentGroupFormula", "ScheduleConditionFormula"));
			Assert.Equal(new[] { "ISSUED", "Has Plumbing Work", "REINS", "Reinspection Fee", "Permit Issued" },
				new[] { "gcProcessState", "gcCondition", "gcFeeCode", "gcMaxInspFee", "gcScheduleCondition" }.Select(c => Column(w, G, c)[4]));
			Assert.True(Access("Inspection/PLUMB/PLUMB") > 0);

			Save(w, G, "gcType", "footing", "gcDescription", "Again");
			Assert.Equal("Inspection type FOOTING with Application type Single Family Dwelling already exists.", LastMessage);
			Assert.Null(Row("InspectionType", "Description", "Again"));

			int plumb = Key("InspectionType", "PLUMB");
			Assert.True(Edit(w, G, plumb, "gcType", "PLUMBING").IsSuccess);
			Assert.Equal("PLUMBING", Row("InspectionType", "InspectionTypeKey", plumb)["Code"]);
			Assert.Equal(new[] { 4, 8 }, Keys(Row("InspectionType", "InspectionTypeKey", plumb), "AddOnProcessState", "MaximumInspectionFee"));
			Assert.True(Access("Inspection/PLUMBING/PLUMBING") > 0);
			Assert.Equal(0, Access("Inspection/PLUMB/PLUMB"));

			Host.GridAction(w, Grid(w, G).ID, "delete", "k2");
			Assert.Equal("Inspection type FOOTING is in use by FeeInspectionTypeLink and cannot be deleted.", LastMessage);
			Assert.Contains("FOOTING", Column(w, G, "gcType"));
			Host.GridAction(w, Grid(w, G).ID, "delete", "k" + plumb);
			Assert.Null(Row("InspectionType", "InspectionTypeKey", plumb));
			Assert.Equal(0, Group("Inspection/PLUMBING"));

			Show(w, "PSI_2@PS3");
			Assert.Empty(Column(w, G, "gcType"));
			Save(w, G, "gcType", "ROOF", "gcDescription", "Roof inspection");
			Assert.Equal(new[] { "ROOF" }, Column(w, G, "gcType"));
			Assert.Equal(3, Keys(Row("InspectionType", "Code", "ROOF"), "AddOnProcessState")[0]);
		}

		[Fact]
		public void ReviewTypesAreAddedWithADepartmentTheirPicksAndAccessGroupEditedAndDeleted()
		{
			const string G = "gridReviewTypes";
			var w = OpenPM();
			Show(w, "PCAT_2@AT");
			Host.GridType(w, Grid(w, G).ID, "gcType", "PLUMB");
			LookUp(w, G, "gcProcessState", "gcCode", "PLANREVIEW");
			LookUp(w, G, "gcCondition", "FormulaName", "Has Plumbing Work");
			LookUp(w, G, "gcAssignGroupFormula", "FormulaName", "Reviewer By Department");
			Assert.Equal("Invalid value for Department 'XYZ'.", Save(w, G, "gcDescription", "Plumbing review", "gcDepartment", "XYZ").Description);
			Assert.Null(Row("ReviewType", "Code", "PLUMB"));
			Assert.True(Save(w, G, "gcDepartment", "PLN").IsSuccess);
			var row = Row("ReviewType", "Code", "PLUMB");
			Assert.Equal(new[] { "Plumbing review", "PLN" }, new[] { row["Description"], row["Department"] });
			Assert.Equal(new[] { 3, 11, 19 }, Keys(row, "AddOnProcessState", "AddOnConditionFormula", "AssignmentGroupFormula"));
			Assert.Equal(new[] { "BLDG", "PLUMB", "ZONING" }, Column(w, G, "gcType"));
			Assert.Equal("Reviewer By Department", Column(w, G, "gcAssignGroupFormula")[1]);
			Assert.True(Access("Review/PLUMB/PLUMB") > 0);

			Save(w, G, "gcType", "zoning");
			Assert.Equal("Review type ZONING with Application type Single Family Dwelling already exists.", LastMessage);

			int plumb = Key("ReviewType", "PLUMB");
			Assert.True(Edit(w, G, plumb, "gcType", "PLUMBING").IsSuccess);
			Assert.Equal("PLUMBING", Row("ReviewType", "ReviewTypeKey", plumb)["Code"]);
			Assert.True(Access("Review/PLUMBING/PLUMBING") > 0);
			Assert.Equal(0, Access("Review/PLUMB/PLUMB"));

			Host.GridAction(w, Grid(w, G).ID, "delete", "k2");
			Assert.Equal("Review type BLDG is in use by ProcessStateReviewStatusCheck and cannot be deleted.", LastMessage);
			Host.GridAction(w, Grid(w, G).ID, "delete", "k" + plumb);
			Assert.Null(Row("ReviewType", "ReviewTypeKey", plumb));
			Assert.Equal(0, Group("Review/PLUMBING"));
			Assert.Equal(new[] { "BLDG", "ZONING" }, Column(w, G, "gcType"));

			Show(w, "PSR_2@4");
			Save(w, G, "gcType", "FINALREV", "gcDescription", "Final review");
			Assert.Equal(4, Keys(Row("ReviewType", "Code", "FINALREV"), "AddOnProcessState")[0]);
		}

		[Fact]
		public void ConditionTypesAreAddedWithTheirFormulaEditedAndDeletedUnlessInUse()
		{
			const string G = "gridConditionTypes";
			var w = OpenPM();
			Show(w, "CCAT_2@AT");
			Host.GridType(w, Grid(w, G).ID, "gcType", "FENCE");
			LookUp(w, G, "gcProcessState", "gcCode", "ISSUED");
			LookUp(w, G, "gcCondition", "FormulaName", "Valuation Over 50000");
			Assert.True(Save(w, G, "gcDescription", "Fence height").IsSuccess);
			int fence = Key("ConditionType", "FENCE");
			Assert.Equal(new[] { 4, 9 }, Keys(Row("ConditionType", "Code", "FENCE"), "AddOnProcessState", "AddOnConditionFormula"));
			Assert.Equal(new[] { "FENCE", "SETBACK", "SOILS" }, Column(w, G, "gcType"));

			Assert.True(Edit(w, G, fence, "gcDescription", "Fence height verified").IsSuccess);
			Assert.Equal("Fence height verified", Row("ConditionType", "ConditionTypeKey", fence)["Description"]);
			Assert.Equal(new[] { 4, 9 }, Keys(Row("ConditionType", "ConditionTypeKey", fence), "AddOnProcessState", "AddOnConditionFormula"));

			Host.GridAction(w, Grid(w, G).ID, "delete", "k3");
			Assert.Equal("SOILS is In Use.", LastMessage);
			Assert.Equal(new[] { "FENCE", "SETBACK", "SOILS" }, Column(w, G, "gcType"));
			Host.GridAction(w, Grid(w, G).ID, "delete", "k" + fence);
			Assert.Null(Row("ConditionType", "ConditionTypeKey", fence));

			Show(w, "PSC_2@PS3");
			Save(w, G, "gcType", "PLANS", "gcDescription", "Stamped plans");
			Assert.Equal(3, Keys(Row("ConditionType", "Code", "PLANS"), "AddOnProcessState")[0]);
		}

		[Fact]
		public void TypesAreLinkedToCodeViolationGroupsThroughTheTypeLookUpAndALinkIsUpdatedButNotRepeated()
		{
			const string I = "grInspTypeCVGrps", R = "grReviewTypeCVGrps";
			var w = OpenPM();
			Show(w, "VCAT_2@AT");
			LookUp(w, I, "gcInspType", "gcKey", 3);
			Assert.True(Save(w, I, "gcCVGrp", "BLDG", "gcEffDate", "01/01/2024", "gcExpDate", "12/31/2030").IsSuccess);
			var link = Row("InspectionTypeCodeViolationGroup", "InspectionType", 3);
			Assert.Equal(new object[] { "BLDG", new System.DateTime(2024, 1, 1), new System.DateTime(2030, 12, 31) }, new[] { link["CodeViolationGroup"], link["EffectiveDate"], link["ExpireDate"] });
			Assert.Equal(new[] { "FRAMING" }, Column(w, I, "gcInspType"));

			int key = Converter.CastToInt(link["InspectionTypeCodeViolationGroupKey"]);
			Assert.True(Edit(w, I, key, "gcCVGrp", "FIRE", "gcExpDate", "").IsSuccess);
			Assert.Equal(new object[] { "FIRE", System.DateTime.MinValue }, new[] { link["CodeViolationGroup"], link["ExpireDate"] });

			Host.GridType(w, Grid(w, I).ID, "gcInspType", "framing");
			Save(w, I, "gcCVGrp", "FIRE");
			Assert.Equal("Unable to add Inspsection Type. The Inspection Type framing already exist in Code Violation Group FIRE.", LastMessage);
			Assert.Single(Store.Table("InspectionTypeCodeViolationGroup"));
			Assert.Equal(new[] { "FIRE" }, Column(w, I, "gcCVGrp"));

			Show(w, "RCAT_2@AT");
			LookUp(w, R, "gcReviewType", "gcKey", 3);
			Assert.True(Save(w, R, "gcCVGrp", "ZONING", "gcEffDate", "01/01/2024").IsSuccess);
			Assert.Equal("ZONING", Row("ReviewTypeCodeViolationGroup", "ReviewType", 3)["CodeViolationGroup"]);
			Assert.Equal(new[] { "ZONING" }, Column(w, R, "gcReviewType"));
		}

		[Fact]
		public void AnAddOnMilestoneMovesOnEditAndAnEditToACodeInUseIsRefused()
		{
			var w = OpenPM();
			Show(w, "ICAT_2@AT");
			Host.GridAction(w, Grid(w, "gridInspectionTypes").ID, "edit", "k5");
			LookUp(w, "gridInspectionTypes", "gcProcessState", "gcCode", "PLANREVIEW");
			Assert.True(Save(w, "gridInspectionTypes").IsSuccess);
			Assert.Equal(3, Keys(Row("InspectionType", "InspectionTypeKey", 5), "AddOnProcessState")[0]);

			Edit(w, "gridInspectionTypes", 3, "gcType", "FINAL");
			Assert.Equal("Inspection Type already exists", LastMessage);
			Assert.Equal("FRAMING", Row("InspectionType", "InspectionTypeKey", 3)["Code"]);

			Show(w, "PCAT_2@AT");
			Edit(w, "gridReviewTypes", 3, "gcType", "bldg");
			Assert.Equal("Review Type already exists", LastMessage);
			Assert.Equal("ZONING", Row("ReviewType", "ReviewTypeKey", 3)["Code"]);
		}

		[Fact]
		public void CodeViolationLinksToAnExpiredOrUnknownTypeOrGroupOrOntoAnotherLinkAreRefused()
		{
			const string I = "grInspTypeCVGrps";
			var w = OpenPM();
			Show(w, "VCAT_2@AT");
			Save(w, I, "gcInspType", "INSULATION", "gcCVGrp", "BLDG");
			Assert.Equal("Unable to find INSULATION Inspection type in this Application type. Or Inspection Type is expired.", LastMessage);
			Save(w, I, "gcInspType", "FRAMING", "gcCVGrp", "PLUMBING");
			Assert.Equal("Unable to find Code Violation Group PLUMBING.", LastMessage);
			Save(w, I, "gcInspType", "FRAMING", "gcCVGrp", "BLDG");
			Save(w, I, "gcInspType", "FINAL", "gcCVGrp", "BLDG");
			int final = Converter.CastToInt(Row("InspectionTypeCodeViolationGroup", "InspectionType", 4)["InspectionTypeCodeViolationGroupKey"]);
			Edit(w, I, final, "gcInspType", "FRAMING");
			Assert.Equal("Unable to update Inspsection Type. The Inspection Type FRAMING already exist in Code Violation Group BLDG.", LastMessage);
			Assert.Equal(new[] { "FINAL", "FRAMING" }, Column(w, I, "gcInspType"));

			Show(w, "RCAT_2@AT");
			Save(w, "grReviewTypeCVGrps", "gcReviewType", "FIRE", "gcCVGrp", "FIRE");
			Assert.Equal("Unable to find FIRE Review type in this Application type. Or Review Type is expired.", LastMessage);
			Assert.Empty(Store.Table("ReviewTypeCodeViolationGroup"));
		}
	}
}
