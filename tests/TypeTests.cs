/*
 * Checks the inspection, review and condition type grids of application type 2 and the links of
 * its types to code violation groups, working the grids as the page does: clicking a tree node
 * swaps a grid in, GridType and the look-up pickers fill the editor row, SaveRow, Edit and
 * SaveRows post rows, and the grid's delete action removes one. Each test then compares stored
 * rows, the grid's column texts, the access items named after type codes, and the last message.
 * Row ids take the form "k" followed by the row's key, as Edit and the delete actions use them.
 */
using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>
	/// The process manager's inspection, review and condition type grids (application type and milestone
	/// level) and the code violation group links of the types, driven through their grid rules and pickers.
	/// </summary>
	public class TypeTests : ProcessManagerTest
	{
		/// <summary>
		/// Access path prefix of application type 2; a type's item appends its kind, then its code
		/// twice.
		/// </summary>
		const string Sfd = "CDR/Building/Application Types/Single Family Dwelling/";

		/// <summary>Opens the tree down to the types of application type 2.</summary>
		AppletWindow OpenPM() => OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "GRP_2@AT");

		/// <summary>
		/// Opens the stored row with the key for editing (row id "k" plus key), then types the
		/// cells and saves it through SaveRow like a new row.
		/// </summary>
		Result Edit(AppletWindow w, string grid, object key, params string[] cells)
		{
			Host.GridAction(w, Grid(w, grid).ID, "edit", "k" + key);
			return SaveRow(w, grid, cells);
		}

		/// <summary>The keys a stored row holds in the fields (held components are stored as their keys).</summary>
		static int[] Keys(Dictionary<string, object> row, params string[] fields) => fields.Select(f => Converter.CastToInt(row[f])).ToArray();

		/// <summary>
		/// The stored &lt;table&gt;Key of the row holding the code; when no row has the code, null
		/// is passed to CastToInt.
		/// </summary>
		static int Key(string table, string code) => Converter.CastToInt(Stored(table, "Code", code)?[table + "Key"]);

		[Fact]
		public void InspectionTypesAreAddedWithTheirPicksAndAccessGroupEditedAndDeleted()
		{
			const string G = "gridInspectionTypes";
			var w = OpenPM();
			Click(w, "ICAT_2@AT");
			// The application type level grid lists the five stored inspection types by code.
			Assert.Equal(new[] { "FINAL", "FOOTING", "FRAMING", "INSULATION", "REINSPECT" }, Column(w, G, "gcType"));

			// The code is typed into the editor row first; each Pick then fills one look-up column
			// of that same editor row before a single save.
			GridType(w, G, "gcType", "PLUMB");
			Pick(LookUp(w, G + "!gcProcessState"), "gMilestones", "gcCode", "ISSUED");
			Pick(LookUp(w, G + "!gcCondition"), "gFormulas", "FormulaName", "Has Plumbing Work");
			Pick(LookUp(w, G + "!gcMaxInspFormula"), "gFormulas", "FormulaName", "More Than 3 Failed Inspections");
			Pick(LookUp(w, G + "!gcMaxInspFee"), "gFees", "gcFeeCode", "REINS");
			Pick(LookUp(w, G + "!gcAssignGroupFormula"), "gFormulas", "FormulaName", "Inspector By Trade");
			Pick(LookUp(w, G + "!gcScheduleCondition"), "gFormulas", "FormulaName", "Permit Issued");
			Assert.True(SaveRow(w, G, "gcDescription", "Plumbing inspection").IsSuccess);
			var row = Stored("InspectionType", "Code", "PLUMB");
			Assert.Equal("Plumbing inspection", row["Description"]);
			// Each pick is stored as the key of the chosen row, in the order of the fields named.
			Assert.Equal(new[] { 4, 11, 13, 8, 18, 15 }, Keys(row, "AddOnProcessState", "AddOnConditionFormula", "MaximumInspectionFormula", "MaximumInspectionFee",
				"AssignmentGroupFormula", "ScheduleConditionFormula"));
			// Index 4 is the PLUMB row, between INSULATION and REINSPECT; the fee picker shows
			// REINS as code and its description in the fee column.
			Assert.Equal(new[] { "ISSUED", "Has Plumbing Work", "REINS", "Reinspection Fee", "Permit Issued" },
				new[] { "gcProcessState", "gcCondition", "gcFeeCode", "gcMaxInspFee", "gcScheduleCondition" }.Select(c => Column(w, G, c)[4]));
			Assert.True(AccessId(Sfd + "Inspection/PLUMB/PLUMB") > 0);

			// A lower-case "footing" is refused as a duplicate of FOOTING and no row with the
			// description is stored.
			SaveRow(w, G, "gcType", "footing", "gcDescription", "Again");
			Assert.Equal("Inspection type FOOTING with Application type Single Family Dwelling already exists.", LastMessage);
			Assert.Null(Stored("InspectionType", "Description", "Again"));

			int plumb = Key("InspectionType", "PLUMB");
			// Renaming keeps the picked milestone and fee keys and moves the access item to the
			// new code path, leaving the old one at 0.
			Assert.True(Edit(w, G, plumb, "gcType", "PLUMBING").IsSuccess);
			Assert.Equal("PLUMBING", Stored("InspectionType", "InspectionTypeKey", plumb)["Code"]);
			Assert.Equal(new[] { 4, 8 }, Keys(Stored("InspectionType", "InspectionTypeKey", plumb), "AddOnProcessState", "MaximumInspectionFee"));
			Assert.True(AccessId(Sfd + "Inspection/PLUMBING/PLUMBING") > 0);
			Assert.Equal(0, AccessId(Sfd + "Inspection/PLUMB/PLUMB"));

			// Row k2 is FOOTING, still used by fee links, so it stays; the renamed PLUMBING row is
			// deleted along with its access group.
			Host.GridAction(w, Grid(w, G).ID, "delete", "k2");
			Assert.Equal("Inspection type FOOTING is in use by FeeInspectionTypeLink and cannot be deleted.", LastMessage);
			Assert.Contains("FOOTING", Column(w, G, "gcType"));
			Host.GridAction(w, Grid(w, G).ID, "delete", "k" + plumb);
			Assert.Null(Stored("InspectionType", "InspectionTypeKey", plumb));
			Assert.Equal(0, GroupId(Sfd + "Inspection/PLUMBING"));

			// A milestone's inspection node shows an empty grid; a row saved there takes that
			// milestone, key 3, as its add-on process state.
			Click(w, "PSI_2@PS3");
			Assert.Empty(Column(w, G, "gcType"));
			SaveRow(w, G, "gcType", "ROOF", "gcDescription", "Roof inspection");
			Assert.Equal(new[] { "ROOF" }, Column(w, G, "gcType"));
			Assert.Equal(3, Keys(Stored("InspectionType", "Code", "ROOF"), "AddOnProcessState")[0]);
		}

		[Fact]
		public void ReviewTypesAreAddedWithADepartmentTheirPicksAndAccessGroupEditedAndDeleted()
		{
			const string G = "gridReviewTypes";
			var w = OpenPM();
			Click(w, "PCAT_2@AT");
			GridType(w, G, "gcType", "PLUMB");
			Pick(LookUp(w, G + "!gcProcessState"), "gMilestones", "gcCode", "PLANREVIEW");
			Pick(LookUp(w, G + "!gcCondition"), "gFormulas", "FormulaName", "Has Plumbing Work");
			Pick(LookUp(w, G + "!gcAssignGroupFormula"), "gFormulas", "FormulaName", "Reviewer By Department");
			// An unknown department fails the save with the department message in the result and
			// stores nothing.
			Assert.Equal("Invalid value for Department 'XYZ'.", SaveRow(w, G, "gcDescription", "Plumbing review", "gcDepartment", "XYZ").Description);
			Assert.Null(Stored("ReviewType", "Code", "PLUMB"));
			// Only the department is typed again: the description and picks typed before the
			// failed save remain in the editor row and are stored.
			Assert.True(SaveRow(w, G, "gcDepartment", "PLN").IsSuccess);
			var row = Stored("ReviewType", "Code", "PLUMB");
			Assert.Equal(new[] { "Plumbing review", "PLN" }, new[] { row["Description"], row["Department"] });
			Assert.Equal(new[] { 3, 11, 19 }, Keys(row, "AddOnProcessState", "AddOnConditionFormula", "AssignmentGroupFormula"));
			Assert.Equal(new[] { "BLDG", "PLUMB", "ZONING" }, Column(w, G, "gcType"));
			// Row 1 is PLUMB between BLDG and ZONING; the assignment formula column shows the
			// picked formula's name.
			Assert.Equal("Reviewer By Department", Column(w, G, "gcAssignGroupFormula")[1]);
			Assert.True(AccessId(Sfd + "Review/PLUMB/PLUMB") > 0);

			SaveRow(w, G, "gcType", "zoning");
			Assert.Equal("Review type ZONING with Application type Single Family Dwelling already exists.", LastMessage);

			int plumb = Key("ReviewType", "PLUMB");
			Assert.True(Edit(w, G, plumb, "gcType", "PLUMBING").IsSuccess);
			Assert.Equal("PLUMBING", Stored("ReviewType", "ReviewTypeKey", plumb)["Code"]);
			Assert.True(AccessId(Sfd + "Review/PLUMBING/PLUMBING") > 0);
			Assert.Equal(0, AccessId(Sfd + "Review/PLUMB/PLUMB"));

			// BLDG, key 2, is used by ProcessStateReviewStatusCheck and is kept.
			Host.GridAction(w, Grid(w, G).ID, "delete", "k2");
			Assert.Equal("Review type BLDG is in use by ProcessStateReviewStatusCheck and cannot be deleted.", LastMessage);
			Host.GridAction(w, Grid(w, G).ID, "delete", "k" + plumb);
			Assert.Null(Stored("ReviewType", "ReviewTypeKey", plumb));
			Assert.Equal(0, GroupId(Sfd + "Review/PLUMBING"));
			Assert.Equal(new[] { "BLDG", "ZONING" }, Column(w, G, "gcType"));

			// Under milestone node PSR_2@4 a new review type takes process state 4.
			Click(w, "PSR_2@4");
			SaveRow(w, G, "gcType", "FINALREV", "gcDescription", "Final review");
			Assert.Equal(4, Keys(Stored("ReviewType", "Code", "FINALREV"), "AddOnProcessState")[0]);
		}

		[Fact]
		public void ConditionTypesAreAddedWithTheirFormulaEditedAndDeletedUnlessInUse()
		{
			const string G = "gridConditionTypes";
			var w = OpenPM();
			Click(w, "CCAT_2@AT");
			GridType(w, G, "gcType", "FENCE");
			Pick(LookUp(w, G + "!gcProcessState"), "gMilestones", "gcCode", "ISSUED");
			Pick(LookUp(w, G + "!gcCondition"), "gFormulas", "FormulaName", "Valuation Over 50000");
			Assert.True(SaveRow(w, G, "gcDescription", "Fence height").IsSuccess);
			int fence = Key("ConditionType", "FENCE");
			Assert.Equal(new[] { 4, 9 }, Keys(Stored("ConditionType", "Code", "FENCE"), "AddOnProcessState", "AddOnConditionFormula"));
			Assert.Equal(new[] { "FENCE", "SETBACK", "SOILS" }, Column(w, G, "gcType"));

			Assert.True(Edit(w, G, fence, "gcDescription", "Fence height verified").IsSuccess);
			Assert.Equal("Fence height verified", Stored("ConditionType", "ConditionTypeKey", fence)["Description"]);
			Assert.Equal(new[] { 4, 9 }, Keys(Stored("ConditionType", "ConditionTypeKey", fence), "AddOnProcessState", "AddOnConditionFormula"));

			// A condition of type 3 is added straight through the business object, so SOILS is in
			// use and its delete is refused with the grid unchanged.
			var condition = new Condition();
			condition.ConditionType.ConditionTypeKey = 3;
			condition.Add();
			Host.GridAction(w, Grid(w, G).ID, "delete", "k3");
			Assert.Equal("SOILS is In Use.", LastMessage);
			Assert.Equal(new[] { "FENCE", "SETBACK", "SOILS" }, Column(w, G, "gcType"));
			// FENCE has no conditions and is deleted.
			Host.GridAction(w, Grid(w, G).ID, "delete", "k" + fence);
			Assert.Null(Stored("ConditionType", "ConditionTypeKey", fence));

			// Condition types saved under milestone node PSC_2@PS3 take process state 3.
			Click(w, "PSC_2@PS3");
			SaveRow(w, G, "gcType", "PLANS", "gcDescription", "Stamped plans");
			Assert.Equal(3, Keys(Stored("ConditionType", "Code", "PLANS"), "AddOnProcessState")[0]);
		}

		[Fact]
		public void TypesAreLinkedToCodeViolationGroupsThroughTheTypeLookUpAndALinkIsUpdatedButNotRepeated()
		{
			const string I = "grInspTypeCVGrps", R = "grReviewTypeCVGrps";
			var w = OpenPM();
			Click(w, "VCAT_2@AT");
			// The type is picked by key; key 3 is FRAMING, as the grid then shows. Dates are typed
			// month first.
			Pick(LookUp(w, I + "!gcInspType"), "gInspectionTypes", "gcKey", 3);
			Assert.True(SaveRow(w, I, "gcCVGrp", "BLDG", "gcEffDate", "01/01/2024", "gcExpDate", "12/31/2030").IsSuccess);
			var link = Stored("InspectionTypeCodeViolationGroup", "InspectionType", 3);
			Assert.Equal(new object[] { "BLDG", new System.DateTime(2024, 1, 1), new System.DateTime(2030, 12, 31) }, new[] { link["CodeViolationGroup"], link["EffectiveDate"], link["ExpireDate"] });
			Assert.Equal(new[] { "FRAMING" }, Column(w, I, "gcInspType"));

			int key = Converter.CastToInt(link["InspectionTypeCodeViolationGroupKey"]);
			// Emptying the expiry date stores DateTime.MinValue, and the group changes to FIRE on
			// the same row.
			Assert.True(Edit(w, I, key, "gcCVGrp", "FIRE", "gcExpDate", "").IsSuccess);
			Assert.Equal(new object[] { "FIRE", System.DateTime.MinValue }, new[] { link["CodeViolationGroup"], link["ExpireDate"] });

			// Adding framing to FIRE again is refused; the message repeats the code as typed and
			// the table keeps its single link.
			GridType(w, I, "gcInspType", "framing");
			SaveRow(w, I, "gcCVGrp", "FIRE");
			Assert.Equal("Unable to add Inspsection Type. The Inspection Type framing already exist in Code Violation Group FIRE.", LastMessage);
			Assert.Single(Store.Table("InspectionTypeCodeViolationGroup"));
			Assert.Equal(new[] { "FIRE" }, Column(w, I, "gcCVGrp"));

			Click(w, "RCAT_2@AT");
			// Review types are linked the same way in their own grid; key 3 is ZONING.
			Pick(LookUp(w, R + "!gcReviewType"), "gReviewTypes", "gcKey", 3);
			Assert.True(SaveRow(w, R, "gcCVGrp", "ZONING", "gcEffDate", "01/01/2024").IsSuccess);
			Assert.Equal("ZONING", Stored("ReviewTypeCodeViolationGroup", "ReviewType", 3)["CodeViolationGroup"]);
			Assert.Equal(new[] { "ZONING" }, Column(w, R, "gcReviewType"));
		}

		[Fact]
		public void RowsEditedTogetherKeepTheirOwnFormulaAndACodeInUseSkipsOnlyItsRow()
		{
			var w = OpenPM();
			// The same checks run over the three type grids; condition types have no second code
			// and skip the duplicate part.
			foreach (var (node, grid, table, first, second, secondCode) in new[] {
				("ICAT_2@AT", "gridInspectionTypes", "InspectionType", 2, 4, "FINAL"),
				("PCAT_2@AT", "gridReviewTypes", "ReviewType", 2, 3, "ZONING"),
				("CCAT_2@AT", "gridConditionTypes", "ConditionType", 2, 3, null) })
			{
				Click(w, node);
				// Two rows go in one post: the first clears its condition and the second sets one
				// with key 15, which must land on the second row.
				Assert.True(SaveRows(w, grid, new object[] { first, "gcCondition", "" }, new object[] { second, "gcCondition", "Permit Issued", "gcConditionKey", 15 }).IsSuccess);
				Assert.Equal(15, Keys(Stored(table, table + "Key", second), "AddOnConditionFormula")[0]);
				if (secondCode == null) continue;
				// Renaming the first row to the second's code is refused, yet the second row's
				// description is still saved in the same post.
				SaveRows(w, grid, new object[] { first, "gcType", secondCode }, new object[] { second, "gcDescription", "Edited with another row" });
				Assert.EndsWith("Type already exists", LastMessage);
				Assert.Equal("Edited with another row", Stored(table, table + "Key", second)["Description"]);
			}
		}

		[Fact]
		public void AnAddOnMilestoneMovesOnEditAndAnEditToACodeInUseIsRefused()
		{
			var w = OpenPM();
			Click(w, "ICAT_2@AT");
			// An existing row is opened for editing and only its milestone picked anew; saving
			// moves type 5 to process state 3.
			Host.GridAction(w, Grid(w, "gridInspectionTypes").ID, "edit", "k5");
			Pick(LookUp(w, "gridInspectionTypes!gcProcessState"), "gMilestones", "gcCode", "PLANREVIEW");
			Assert.True(SaveRow(w, "gridInspectionTypes").IsSuccess);
			Assert.Equal(3, Keys(Stored("InspectionType", "InspectionTypeKey", 5), "AddOnProcessState")[0]);

			// Renaming FRAMING, key 3, to FINAL is refused and the stored code kept; the review
			// grid refuses "bldg" the same way.
			Edit(w, "gridInspectionTypes", 3, "gcType", "FINAL");
			Assert.Equal("Inspection Type already exists", LastMessage);
			Assert.Equal("FRAMING", Stored("InspectionType", "InspectionTypeKey", 3)["Code"]);

			Click(w, "PCAT_2@AT");
			Edit(w, "gridReviewTypes", 3, "gcType", "bldg");
			Assert.Equal("Review Type already exists", LastMessage);
			Assert.Equal("ZONING", Stored("ReviewType", "ReviewTypeKey", 3)["Code"]);
		}

		[Fact]
		public void CodeViolationLinksToAnExpiredOrUnknownTypeOrGroupOrOntoAnotherLinkAreRefused()
		{
			const string I = "grInspTypeCVGrps";
			var w = OpenPM();
			Click(w, "VCAT_2@AT");
			// INSULATION is refused as not found or expired for this type, and the unknown group
			// PLUMBING is refused too.
			SaveRow(w, I, "gcInspType", "INSULATION", "gcCVGrp", "BLDG");
			Assert.Equal("Unable to find INSULATION Inspection type in this Application type. Or Inspection Type is expired.", LastMessage);
			SaveRow(w, I, "gcInspType", "FRAMING", "gcCVGrp", "PLUMBING");
			Assert.Equal("Unable to find Code Violation Group PLUMBING.", LastMessage);
			SaveRow(w, I, "gcInspType", "FRAMING", "gcCVGrp", "BLDG");
			SaveRow(w, I, "gcInspType", "FINAL", "gcCVGrp", "BLDG");
			// FINAL is inspection type 4; moving its link onto FRAMING, already in BLDG, is
			// refused and both links stay.
			int final = Converter.CastToInt(Stored("InspectionTypeCodeViolationGroup", "InspectionType", 4)["InspectionTypeCodeViolationGroupKey"]);
			Edit(w, I, final, "gcInspType", "FRAMING");
			Assert.Equal("Unable to update Inspsection Type. The Inspection Type FRAMING already exist in Code Violation Group BLDG.", LastMessage);
			Assert.Equal(new[] { "FINAL", "FRAMING" }, Column(w, I, "gcInspType"));

			Click(w, "RCAT_2@AT");
			// No review type FIRE is found, and no review link is stored.
			SaveRow(w, "grReviewTypeCVGrps", "gcReviewType", "FIRE", "gcCVGrp", "FIRE");
			Assert.Equal("Unable to find FIRE Review type in this Application type. Or Review Type is expired.", LastMessage);
			Assert.Empty(Store.Table("ReviewTypeCodeViolationGroup"));
		}
	}
}
