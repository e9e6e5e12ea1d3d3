/*
 * Tests licence groups, constraint settings and detail types of an application type and its
 * milestones, all through the process manager window. OpenPM opens the manager with a path of
 * nodes expanded. Clicking a category node swaps a grid control into "uccTypes", and rules on that
 * grid open dialogs or editors. The licence dialog edits the manager window's LicenseGroup
 * component. Detail editors carry their own Detail component. Assertions compare grid columns and
 * rows in the Store tables, and Host.Messages is checked where no error is expected.
 */
using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>Required licences, constraints and detail types of application types and milestones, through the process manager's rules.</summary>
	public class LicenseConstraintDetailTests : ProcessManagerTest
	{
		/// <summary>
		/// The manager window's LicenseGroup component is what the licence dialog saves; fields set
		/// on it show up in the stored row.
		/// </summary>
		static ILicenseGroup Group(AppletWindow w) => (ILicenseGroup)w.Applet.CompList.GetByID("LicenseGroup");

		/// <summary>The stored licence types of a group: code and group number.</summary>
		static string[] Types(int group) =>
			Store.Table("LicenseGroupType").Where(r => Converter.CastToInt(r["LicenseGroup"]) == group).Select(r => r["ContractorLicenseType"] + "" + r["GroupNumber"]).ToArray();

		[Fact]
		public void LicenseGroupsAreAddedChangedAndDeletedWithTheirLicenseTypes()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT");
			Click(w, "LCAT_2@AT");
			Assert.Equal("~/BldgContractorLicensesGridAddOn.ascx", w.Swaps["uccTypes"]);
			// The application type starts with two licence groups, Builder and Trades.
			Assert.Equal(new[] { "Builder", "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));

			// a new group: the page binds description and dates; condition and milestone through their pickers
			Host.Invoke(w, "OnContractorLicensesAdd");
			var dialog = ShowView(Host.Target);
			Assert.Equal("~/BldgContractorLicenseGroupAddOn.aspx", dialog.Url);
			Group(w).Description = "Electrical";
			((LicenseGroup)Group(w)).EffectiveDate = new System.DateTime(2024, 1, 1);
			// Formula key 10 shows as "Commercial Occupancy" in the box and is stored as
			// AddOnConditionFormula 10.
			Pick(LookUp(dialog, "EBAddOnConditionFormula", "OnContractorLicenseConditionFormulaPopup"), "gFormulas", null, 10);
			Assert.Equal("Commercial Occupancy", dialog.ControlValues["EBAddOnConditionFormula"]);
			Pick(LookUp(dialog, "EBAddOnProcessState", "OnApTypePopup"), "gMilestones", null, "ISSUED");
			Assert.Equal("ISSUED", dialog.ControlValues["EBAddOnProcessState"]);
			Group(w).AddOnProcessState.Code = "ISSUED"; // the bound box posts the code
			SaveRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "ELEC", "GDColGroupNumber", "1");
			SaveRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "GC", "GDColGroupNumber", "2");
			// ELEC in group 1 a second time is refused with one message, and cancel drops the
			// unsaved row.
			SaveRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "ELEC", "GDColGroupNumber", "1");
			Assert.Equal("ELEC already present for group 1.", dialog.ValidationMessages.Single().Value);
			Host.GridAction(dialog, "gLicenseGroupTypes", "cancel", "");
			SaveRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "MECH", "GDColGroupNumber", "4");
			Host.GridAction(dialog, "gLicenseGroupTypes", "delete", RowId(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "GC"));
			Host.GridAction(dialog, "gLicenseGroupTypes", "edit", RowId(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "MECH"));
			// Tracing the grid: MECH is added in group 4, GC is deleted, then MECH is moved to
			// group 3. This leaves ELEC1 and MECH3.
			SaveRow(dialog, "gLicenseGroupTypes", "GDColGroupNumber", "3");
			Assert.Equal(new[] { "ELEC", "MECH" }, Column(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType"));
			Host.Invoke(dialog, "OnSaveLicenseGroup");

			Assert.True(dialog.Closed);
			Assert.Equal(new[] { "Builder", "Electrical", "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));
			// The new group is stored as key 6 with application type 2, milestone 4 (ISSUED) and
			// formula 10.
			var stored = Stored("LicenseGroup", "LicenseGroupKey", 6);
			Assert.Equal(new object[] { "Electrical", 2, 4, 10, new System.DateTime(2024, 1, 1) },
				new[] { stored["Description"], stored["ApplicationType"], stored["AddOnProcessState"], stored["AddOnConditionFormula"], stored["EffectiveDate"] });
			Assert.Equal(new[] { "ELEC1", "MECH3" }, Types(6));

			// the same description again is refused
			Host.Invoke(w, "OnContractorLicensesAdd");
			dialog = ShowView(Host.Target);
			Group(w).Description = "Electrical";
			Host.Invoke(dialog, "OnSaveLicenseGroup");
			// The same description on the same application type is refused through a host message,
			// and the dialog is then closed without a save.
			Assert.Equal("License Group Electrical with Application type Single Family Dwelling already exists.", LastMessage);
			Host.Invoke(dialog, "OnLicenseGroupClose");

			// changed: a new description, one licence type removed, one added
			dialog = OpenRow(w, "gContractorLicenseGrid", null, 6);
			Assert.Equal(new[] { "ELEC", "MECH" }, Column(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType"));
			Group(w).Description = "Electrical work";
			Group(w).AddOnProcessState.Code = "NOPE"; // an unknown milestone code keeps the milestone
			// Row 9 is MECH3, since after this delete and the RB add the stored types are ELEC1
			// and RB2.
			Host.GridAction(dialog, "gLicenseGroupTypes", "delete", RowId(dialog, "gLicenseGroupTypes", null, 9));
			SaveRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "RB", "GDColGroupNumber", "2");
			Host.Invoke(dialog, "OnSaveLicenseGroup");
			Assert.True(dialog.Closed);
			Assert.Equal("Electrical work", Stored("LicenseGroup", "LicenseGroupKey", 6)["Description"]);
			Assert.Equal(4, Stored("LicenseGroup", "LicenseGroupKey", 6)["AddOnProcessState"]);
			Assert.Equal(new[] { "ELEC1", "RB2" }, Types(6));

			// deleted with its licence types
			Host.GridAction(w, Grid(w, "gContractorLicenseGrid").ID, "delete", RowId(w, "gContractorLicenseGrid", null, 6));
			Assert.Null(Stored("LicenseGroup", "LicenseGroupKey", 6));
			Assert.Empty(Types(6));
			Assert.Equal(new[] { "Builder", "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));

			// a milestone's groups; a new one belongs to the milestone (the page shows its code)
			Host.ExpandNode(w, Tree, "IPS_2@PS");
			Host.ExpandNode(w, Tree, "PS@4");
			Click(w, "PSL_2@4");
			// At milestone level the grid control and dialog page are the non-AddOn ones. A new
			// group there gets AddOnProcessState 4 without any milestone pick.
			Assert.Equal("~/BldgContractorLicensesGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));
			Host.Invoke(w, "OnContractorLicensesAdd");
			dialog = ShowView(Host.Target);
			Assert.Equal("~/BldgContractorLicenseGroup.aspx", dialog.Url);
			Group(w).Description = "Mechanical";
			SaveRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "MECH", "GDColGroupNumber", "1");
			Host.Invoke(dialog, "OnSaveLicenseGroup");
			Assert.Equal(new[] { "Mechanical", "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));
			Assert.Equal(4, Store.Table("LicenseGroup").Single(r => (string)r["Description"] == "Mechanical")["AddOnProcessState"]);
			// Only the one duplicate-description message was raised during the whole test.
			Assert.Empty(Host.Messages.Skip(1));
		}

		[Fact]
		public void ConstraintSettingsAreSavedCascadedToEarlierMilestonesAndReloaded()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "PS@4");
			void Show(string node)
			{
				// Loads the constraints grid into the container before the click, and every Show
				// call does the same.
				LoadView(w, "uccTypes", "~/BldgConstraintsGrid.ascx");
				Click(w, node);
			}
			string[] Settings() => Column(w, "gConstraintsGrid", "gcSetting");
			void Set(string constraint, string setting)
			{
				Host.GridAction(w, "gConstraintsGrid", "edit", RowId(w, "gConstraintsGrid", "gcConstraint", constraint));
				SaveRow(w, "gConstraintsGrid", "gcSetting", setting);
			}
			// Reads the stored Setting of a Constraint row by its key.
			string Setting(int key) => Stored("Constraint", "ConstraintKey", key)["Setting"].ToString();

			Show("PSCS_2@4");
			Assert.Equal("~/BldgConstraintsGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "Milestone", "Reports" }, Column(w, "gConstraintsGrid", "gcConstraint"));
			Assert.Equal(new[] { "Default", "Required" }, Settings());
			Set("Reports", "DisplayOnly");
			Assert.Equal(new[] { "Default", "DisplayOnly" }, Settings());
			// Setting Reports to DisplayOnly on the milestone changes stored rows 19 and 17, while
			// row 10 stays Default.
			Assert.Equal(new[] { "DisplayOnly", "DisplayOnly", "Default" }, new[] { Setting(19), Setting(17), Setting(10) });

			Show("CSCAT_2@AT");
			// The application type level lists seven constraints.
			Assert.Equal(7, Column(w, "gConstraintsGrid", "gcConstraint").Length);
			Set("Quick Status", "NotPresent");
			// The row is found by name, since the order of the seven rows is not asserted.
			Assert.Equal("NotPresent", Settings()[Column(w, "gConstraintsGrid", "gcConstraint").ToList().IndexOf("Quick Status")]);
			// Quick Status is stored as NotPresent in row 13, while row 6 stays Available.
			Assert.Equal(new[] { "NotPresent", "Available" }, new[] { Setting(13), Setting(6) });
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void DetailTypesAreCreatedEditedAndDeletedWithTheirAccessGroups()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "PS@4");
			// Access groups of detail types sit under "CDR/Building/Details/", then the detail
			// kind, then the description. A missing path gives 0.
			int GroupOf(string path) => GroupId("CDR/Building/Details/" + path);

			// an application detail type of the type: its page made through the wizard
			Click(w, "APPLICATIONDETAILS_2@APPLICATIONTYPE");
			Assert.Equal("~/BldgApplicationDetailsAddOn.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "Valuation", "Contacts" }, Column(w, "gridApplicationDetails", "gcDescription"));
			Host.Invoke(w, "OnCreateApplicationDetailType");
			var editor = ShowView(Host.Target);
			var detail = (IApplicationDetailType)editor.Applet.CompList.GetByID("Detail");
			detail.Description = "Permit notes";
			detail.DisplayOrder = 3;
			detail.IsShownInStartApplication = true;
			Pick(LookUp(editor, "ebConditionFormula", "OnConditionFormulaPopup"), "gFormulas", null, 10);
			Pick(LookUp(editor, "ebProcessState", "OnProcessStatePopup"), "gMilestones", null, "ISSUED");
			// The wizard makes the detail's page class. Option 1 and the name "PermitNotes" are
			// stored as ClassName "Welririx.CDR.Building.PermitNotes".
			Host.Invoke(editor, "OnPageClass");
			var wizard = ShowView(Host.Target);
			wizard.ControlValues["rbaBldgDetail1"] = "1";
			Host.Invoke(wizard, "OnNext");
			var create = ShowView(Host.Target);
			create.ControlValues["ebClassName"] = "PermitNotes";
			Host.Invoke(create, "OnCreate");
			Host.Invoke(editor, "OnSave");
			Assert.True(editor.Closed);
			Assert.Equal(new[] { "Valuation", "Contacts", "Permit notes" }, Column(w, "gridApplicationDetails", "gcDescription"));
			// The milestone column is empty for a detail with no milestone.
			Assert.Equal(new[] { "", "PLANREVIEW", "ISSUED" }, Column(w, "gridApplicationDetails", "gridColumn5"));
			int key = detail.ApplicationDetailTypeKey;
			var stored = Stored("ApplicationDetailType", "ApplicationDetailTypeKey", key);
			Assert.Equal(new object[] { 2, 4, 10, "Welririx.CDR.Building.PermitNotes" }, new[] { stored["ApplicationType"], stored["AddOnProcessState"], stored["AddOnConditionFormula"], stored["ClassName"] });
			Assert.True(GroupOf("Application Details/Permit notes") > 0);

			// edited: the access group follows the description
			editor = OpenRow(w, "gridApplicationDetails", null, key);
			detail.Description = "Permit remarks";
			Host.Invoke(editor, "OnSave");
			Assert.Equal("Permit remarks", Column(w, "gridApplicationDetails", "gcDescription")[2]);
			// Renaming moves the access group: the old path now gives 0.
			Assert.Equal(0, GroupOf("Application Details/Permit notes"));
			int group = GroupOf("Application Details/Permit remarks");

			// deleted with its access group
			Host.GridAction(w, Grid(w, "gridApplicationDetails").ID, "delete", RowId(w, "gridApplicationDetails", null, key));
			Assert.Null(Stored("ApplicationDetailType", "ApplicationDetailTypeKey", key));
			Assert.Null(Stored("AccessGroup", "AccessGroupKey", group));
			Assert.Equal(new[] { "Valuation", "Contacts" }, Column(w, "gridApplicationDetails", "gcDescription"));

			// a review detail type of the type is deleted with its group; one of a milestone's inspection type is created
			Click(w, "REVIEWDETAILS_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "BLDG" }, Column(w, "gridReviewDetails", "gcReviewType"));
			// Deleting review detail 2 also removes its access group, 53.
			Host.GridAction(w, Grid(w, "gridReviewDetails").ID, "delete", RowId(w, "gridReviewDetails", null, 2));
			Assert.Empty(Column(w, "gridReviewDetails", "gcDescription"));
			Assert.Null(Stored("ReviewDetailType", "ReviewDetailTypeKey", 2));
			Assert.Null(Stored("AccessGroup", "AccessGroupKey", 53));
			Click(w, "INSPECTIONDETAILS_4@PROCESSSTATE");
			Assert.Equal("~/BldgInspectionDetailTypes.ascx", w.Swaps["uccTypes"]);
			Host.Invoke(w, "OnCreateInspectionDetailType");
			editor = ShowView(Host.Target);
			((IDetailType)editor.Applet.CompList.GetByID("Detail")).Description = "Correction notice";
			// The check type box takes the inspection type code. REINSPECT is stored as
			// InspectionType 5.
			editor.ControlValues["uccCheckType_uc_ebCheckType"] = "REINSPECT";
			Host.Invoke(editor, "OnSave");
			Assert.Equal(new[] { "REINSPECT" }, Column(w, "gridInspectionDetails", "gcInspectionType"));
			Assert.Equal(5, Store.Table("InspectionDetailType").Single(r => (string)r["Description"] == "Correction notice")["InspectionType"]);
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void DetailRowsDeletedTogetherTakeEachRowsAccessGroup()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT");
			// Runs the same case for the application, review and inspection detail grids. Each
			// seeded row 2 comes with its seeded access group.
			foreach (var (node, gridId, table, seeded, group, parent) in new[] {
				("APPLICATIONDETAILS_2@APPLICATIONTYPE", "gridApplicationDetails", "ApplicationDetailType", 2, 50, "ApplicationType"),
				("REVIEWDETAILS_2@APPLICATIONTYPE", "gridReviewDetails", "ReviewDetailType", 2, 53, "ReviewType"),
				("INSPECTIONDETAILS_2@APPLICATIONTYPE", "gridInspectionDetails", "InspectionDetailType", 2, 52, "InspectionType") })
			{
				// a second row of the grid's kind with an access group of its own
				int added = 900 + seeded + group;
				Store.Table("AccessGroup").Add(new Dictionary<string, object> { { "AccessGroupKey", added }, { "AccessGroupName", "Second" } });
				Store.Table("AccessItem").Add(new Dictionary<string, object> { { "AccessId", added }, { "AccessName", "Second" }, { "AccessGroup", added } });
				Store.Table(table).Add(new Dictionary<string, object> { { table + "Key", added }, { "Description", "Second" }, { parent, 2 }, { "AccessItem", added } });
				Click(w, node);
				var grid = Grid(w, gridId);
				// Both rows are marked as deleted, and one run of the grid's DeleteRule must
				// remove the access group of each row.
				grid.DeletedKeys.AddRange(new object[] { seeded, added });
				Assert.True(Host.Invoke(w, grid.DeleteRule).IsSuccess);
				Assert.Null(Stored(table, table + "Key", added));
				Assert.Null(Stored("AccessGroup", "AccessGroupKey", group));
				Assert.Null(Stored("AccessGroup", "AccessGroupKey", added));
			}
		}

		[Fact]
		public void LicenseTypesOfAStoredGroupAreCheckedAgainstTheKnownTypesAndTheGroupsOtherRows()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT");
			Click(w, "LCAT_2@AT");
			// Opens stored licence group 2, whose types are GC1 and RB2.
			var dialog = OpenRow(w, "gContractorLicenseGrid", null, 2);

			SaveRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "NOPE", "GDColGroupNumber", "2");
			// An unknown licence type is refused with a message keyed on the type column of the
			// dialog grid.
			Assert.Equal("Invalid value for Required License Type", dialog.ValidationMessages.Single(m => m.Key.EndsWith("gLicenseGroupTypes!GDColContractorLicenseType")).Value);

			Host.GridAction(dialog, "gLicenseGroupTypes", "edit", RowId(dialog, "gLicenseGroupTypes", null, 3));
			SaveRow(dialog, "gLicenseGroupTypes", "GDColGroupNumber", "2");
			Host.GridAction(dialog, "gLicenseGroupTypes", "edit", RowId(dialog, "gLicenseGroupTypes", null, 3));
			SaveRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "GC", "GDColGroupNumber", "1");
			// Row 3 moved to GC in group 1 collides with the group's other row. The stored types
			// stay GC1 and RB2.
			Assert.Equal("GC already present for group 1.", dialog.ValidationMessages.Single().Value);
			Assert.Equal(new[] { "GC1", "RB2" }, Types(2));
		}

		[Fact]
		public void ADetailTypeIsCreatedForTheShownNodeAfterAnotherWasExpandedAndOneWithoutAccessGroupIsDeleted()
		{
			var w = OpenPM("3@AT", "TYPE_4@AT");
			Click(w, "APPLICATIONDETAILS_4@APPLICATIONTYPE");
			// Expanding another node after the click must not change the type a new detail is
			// created for. The editor still gets application type 4.
			Host.ExpandNode(w, Tree, "IPS_4@PS");
			Host.Invoke(w, "OnCreateApplicationDetailType");
			var editor = ShowView(Host.Target);
			Assert.Equal(4, ((IApplicationDetailType)editor.Applet.CompList.GetByID("Detail")).ApplicationType.ApplicationTypeKey);
			Host.Invoke(editor, "OnCancel");

			// Detail 4 has no access group, yet it deletes with no message.
			Host.GridAction(w, Grid(w, "gridApplicationDetails").ID, "delete", RowId(w, "gridApplicationDetails", null, 4));
			Assert.Null(Stored("ApplicationDetailType", "ApplicationDetailTypeKey", 4));
			Assert.Empty(Column(w, "gridApplicationDetails", "gcDescription"));
			Assert.Empty(Host.Messages);
		}
	}
}
