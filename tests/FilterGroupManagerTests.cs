/*
 * Tests the filter group manager applet, a tree of four category roots whose group nodes expand
 * into list nodes. Node ids follow fixed patterns: "CAT_<cat>Root" for a root,
 * "GROUP_<name>¯<cat>" for a group, and "CODE_<name>¯<list>" for a list. Context-menu rules on
 * nodes open a dialog to create, rename or delete groups. Clicking a list node swaps a grid
 * control into the container, where link rows are typed, picked from popups, checked and deleted.
 * Assertions read both the tree and grids and the stored tables, and groups are looked up by name
 * through Group.
 */
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	public class FilterGroupManagerTests : ViewTest
	{
		/// <summary>
		/// Tree is the tree every test drives. Container is the user control container; its Swaps
		/// entry records which control a click loaded.
		/// </summary>
		const string Tree = "trFilterGroupTree", Container = "uccFilterCodeType";

		AppletWindow OpenManager() => OpenView("Welririx.CDR.Building.BldgFilterCodeTypeManagerApplet");

		/// <summary>
		/// Loads a group by its name; IsNoDataFound becomes null, so tests can assert that a group
		/// is gone.
		/// </summary>
		static FilterGroup Group(string name)
		{
			var g = new FilterGroup { Name = name };
			return g.LoadByID().IsNoDataFound ? null : g;
		}

		/// <summary>Opens the group dialog from a node's context menu, types the name, saves; gives the dialog window.</summary>
		AppletWindow SaveGroupDialog(AppletWindow w, string node, string menuRule, string name)
		{
			// The name goes on the manager window's FilterGroup component, not on the dialog, and
			// the dialog's OnCreateGroupSave then saves that component.
			AppletWindow dialog = Menu(w, Tree, node, menuRule);
			Assert.EndsWith("/BldgFilterCodeManagerFilterGroup.aspx", dialog.Url);
			((IFilterGroup)w.Applet.CompList.GetByID("FilterGroup")).Name = name;
			Host.Invoke(dialog, "OnCreateGroupSave");
			return dialog;
		}

		[Fact]
		public void OpenShowsFourRootsWhoseGroupsAndListsExpand()
		{
			var w = OpenManager();
			Assert.EndsWith("/BldgFilterCodeTypeManagerTree.aspx", w.Url);
			// The roots come in a fixed order: work groups, work-occupancy groups, review results,
			// inspection results.
			Assert.Equal(new[] { "CAT_AWRoot", "CAT_WORoot", "CAT_RRRoot", "CAT_IRRoot" }, w.Tree(Tree).Roots);
			Assert.Equal(new[] { "Work Group", "Occupancy Group", "Review - Result", "Inspection - Result" }, w.Tree(Tree).Roots.Select(r => Text(w, Tree, r)));

			Host.ExpandNode(w, Tree, "CAT_AWRoot");
			Assert.Equal(new[] { "GROUP_Any Work¯AW", "GROUP_Commercial Work¯AW", "GROUP_Residential Work¯AW" }, Children(w, Tree, "CAT_AWRoot"));
			// A group with ShowAllCode set shows the suffix " (ALL)", as the rename test confirms.
			// Residential Work has no suffix.
			Assert.Equal("Any Work (ALL)", Text(w, Tree, "GROUP_Any Work¯AW"));
			Assert.Equal("Residential Work", Text(w, Tree, "GROUP_Residential Work¯AW"));

			Host.ExpandNode(w, Tree, "GROUP_Residential Work¯AW");
			// A work group has two lists, application types and work types, and list nodes are
			// leaves.
			Assert.Equal(new[] { "CODE_Residential Work¯ApplicationTypeAW", "CODE_Residential Work¯WorkTypeAW" }, Children(w, Tree, "GROUP_Residential Work¯AW"));
			Assert.True(w.Tree(Tree).Node("CODE_Residential Work¯WorkTypeAW").Leaf);
			Host.ExpandNode(w, Tree, "CAT_WORoot");
			Host.ExpandNode(w, Tree, "GROUP_Residential Occupancy¯WO");
			// A work-occupancy group instead lists its work groups and its occupancy types.
			Assert.Equal(new[] { "Work Group", "Occupancy Type" }, Texts(w, Tree, "GROUP_Residential Occupancy¯WO"));
		}

		[Fact]
		public void CreateAddsAGroupToTheRootAndRefusesADuplicateName()
		{
			var w = OpenManager();
			// The group type of a new group comes from the root it was created under, here
			// ReviewResult from the RR root.
			Host.ExpandNode(w, Tree, "CAT_RRRoot");
			var dialog = SaveGroupDialog(w, "CAT_RRRoot", "OnCreateGroup", "Fire Reviews");
			Assert.True(dialog.Closed);
			Assert.Equal(CDRFilterCodeGroupType.ReviewResult, Group("Fire Reviews").GroupType);
			Assert.Contains("GROUP_Fire Reviews¯RR", Children(w, Tree, "CAT_RRRoot"));

			dialog = SaveGroupDialog(w, "CAT_RRRoot", "OnCreateGroup", "Plan Reviews");
			// A duplicate name keeps the dialog open with a message on the name box. Ten stored
			// groups after one successful add means no second row was written.
			Assert.False(dialog.Closed);
			Assert.Contains(new KeyValuePair<string, string>("ebGroupName", "Duplicate group name found."), dialog.ValidationMessages);
			Assert.Equal(10, Store.Table("FilterGroup").Count);
		}

		[Fact]
		public void ModifyRenamesAndDeleteRemovesAfterYesOnlyWhenUnused()
		{
			var w = OpenManager();
			Host.ExpandNode(w, Tree, "CAT_IRRoot");
			// A rename keeps the group's key, 8.
			Assert.True(SaveGroupDialog(w, "GROUP_Structural Inspections¯IR", "OnModifyGroup", "Framing Inspections").Closed);
			Assert.Equal(8, Group("Framing Inspections").FilterGroupKey);
			Assert.Contains("GROUP_Framing Inspections¯IR", Children(w, Tree, "CAT_IRRoot"));

			Host.ClickNode(w, Tree, "GROUP_Framing Inspections¯IR", "OnDeleteGroup");
			// Deleting asks first. "No" keeps the group; "Yes" removes it together with its
			// InspectionTypeGroupLink rows.
			Assert.Equal("Do you want to remove this group?", LastMessage);
			Host.Answer(Host.Messages.Last(), "No");
			Assert.NotNull(Group("Framing Inspections"));
			Host.ClickNode(w, Tree, "GROUP_Framing Inspections¯IR", "OnDeleteGroup");
			Host.Answer(Host.Messages.Last(), "Yes");
			Assert.Null(Group("Framing Inspections"));
			Assert.DoesNotContain("GROUP_Framing Inspections¯IR", Children(w, Tree, "CAT_IRRoot"));
			Assert.DoesNotContain(Store.Table("InspectionTypeGroupLink"), r => (int)r["FilterGroup"] == 8);

			Host.ExpandNode(w, Tree, "CAT_AWRoot");
			Host.ClickNode(w, Tree, "GROUP_Residential Work¯AW", "OnDeleteGroup");
			Host.Answer(Host.Messages.Last(), "Yes");
			// The in-use check runs only after the "Yes" answer, so the refusal is the last
			// message shown and the group stays.
			Assert.Equal("This group is being used by Work-Occupancy Type. Remove it before deleting this group.", LastMessage);
			Assert.NotNull(Group("Residential Work"));

			Host.ExpandNode(w, Tree, "CAT_WORoot");
			Host.ClickNode(w, Tree, "GROUP_Commercial Occupancy¯WO", "OnDeleteGroup");
			Host.Answer(Host.Messages.Last(), "Yes");
			// A work-occupancy group linked to application/work type groups is refused with a
			// different message.
			Assert.Equal("Remove ApplicationType-WorkType Group link before deleting this group.", LastMessage);
			Assert.NotNull(Group("Commercial Occupancy"));
		}

		[Fact]
		public void ClickingAListSwapsInItsGridOrTheBlankMessage()
		{
			var w = OpenManager();
			Host.ExpandNode(w, Tree, "CAT_AWRoot");
			Host.ExpandNode(w, Tree, "GROUP_Residential Work¯AW");
			Click(w, Tree, "CODE_Residential Work¯WorkTypeAW");
			// A work group's work type list loads the work type link grid, which shows ADD, ALT
			// and NEW for Residential Work.
			Assert.Equal("~/BldgWorkTypeGroupGrid.ascx", w.Swaps[Container]);
			Assert.Equal(new[] { "ADD", "ALT", "NEW" }, Column(w, "grWorkTypeGroupLink", "gcWorkType"));

			Host.ExpandNode(w, Tree, "GROUP_Any Work¯AW");
			Host.ClickNode(w, Tree, "CODE_Any Work¯WorkTypeAW");
			// Any Work, the "(ALL)" group, gets the blank-message control for its work types. Its
			// application type list still shows a grid.
			Assert.Equal("~/BldgBlankMsg.ascx", w.Swaps[Container]);
			Click(w, Tree, "CODE_Any Work¯ApplicationTypeAW");
			Assert.Equal(new[] { "Residential Addition" }, Column(w, "grApplTypeGroupLink", "gcApplType"));

			Host.ClickNode(w, Tree, "GROUP_Any Work¯AW");
			// Clicking a group node rather than a list clears the container entry.
			Assert.False(w.Swaps.ContainsKey(Container));
		}

		/// <summary>Expands a group and clicks one of its lists; the list's view is shown.</summary>
		AppletWindow ShowList(string cat, string group, string list)
		{
			var w = OpenManager();
			Host.ExpandNode(w, Tree, "CAT_" + cat + "Root");
			Host.ExpandNode(w, Tree, "GROUP_" + group + "¯" + cat);
			Click(w, Tree, "CODE_" + group + "¯" + list);
			return w;
		}

		/// <summary>
		/// Clicks away to the selected leaf's parent and back, so the list's grid is shown again
		/// from a fresh click. An assertion repeated after it shows the change outlasts the view
		/// that made it.
		/// </summary>
		void Reclick(AppletWindow w)
		{
			string leaf = w.Tree(Tree).Selected;
			Host.ClickNode(w, Tree, w.Tree(Tree).Node(leaf).ParentId);
			Click(w, Tree, leaf);
		}

		/// <summary>
		/// Validation keys use the grid's runtime ID plus "!" and the column, so the key is built
		/// from Grid(w, grid).ID.
		/// </summary>
		static KeyValuePair<string, string> Message(AppletWindow w, string grid, string column, string text) =>
			new KeyValuePair<string, string>(Grid(w, grid).ID + "!" + column, text);

		/// <summary>
		/// Each row lists: category, group, list node, grid, column, a valid new code, a wrong code
		/// with its message, the row to delete, and the column expected afterwards. For example,
		/// the IR row adds NOTREADY, deletes kPART and leaves FAIL,NOTREADY,PASS.
		/// </summary>
		public static readonly object[][] TypedLists =
		{
			new object[] { "AW", "Commercial Work", "ApplicationTypeAW", "grApplTypeGroupLink", "gcApplType", "Single Family Dwelling", "Garage", "Invalid application type.", "k4", "Single Family Dwelling" },
			new object[] { "AW", "Commercial Work", "WorkTypeAW", "grWorkTypeGroupLink", "gcWorkType", "ADD", "XYZ", "Invalid work type.", "kDEMO", "ADD,ALT,NEW" },
			new object[] { "WO", "Residential Occupancy", "OccupancyTypeWO", "grOccupancyTypeGroupLink", "gcOccupancyType", "R2", "Z9", "Invalid occupancy type.", "kU", "R2,R3" },
			new object[] { "IR", "Structural Inspections", "ResultIR", "grInspectionResultGroupLink", "gcInspectionResult", "NOTREADY", "OK", "Invalid inspection result.", "kPART", "FAIL,NOTREADY,PASS" },
			new object[] { "RR", "Zoning Reviews", "ResultRR", "grReviewResultGroupLink", "gcReviewResult", "CORR", "OK", "Invalid review result.", "kDENY", "APPR,CORR" },
		};

		[Theory, MemberData(nameof(TypedLists))]
		public void TypedRowsAddLinksWrongCodesGetTheMessageAndDeleteRemoves(string cat, string group, string list, string grid, string column,
			string code, string wrong, string message, string deleteRow, string after)
		{
			var w = ShowList(cat, group, list);
			// The wrong code is refused with exactly one message on the typed column.
			SaveRow(w, grid, column, wrong);
			Assert.Equal(new[] { Message(w, grid, column, message) }, w.ValidationMessages);

			SaveRow(w, grid, column, code);
			Assert.Empty(w.ValidationMessages);
			Host.GridAction(w, grid, "delete", deleteRow);
			Assert.Equal(after.Split(','), Column(w, grid, column));
			// The column is checked again after Reclick, so the add and delete must be stored and
			// not only shown.
			Reclick(w);
			Assert.Equal(after.Split(','), Column(w, grid, column));
		}

		[Fact]
		public void WorkGroupListTakesThePickOfTheWorkGroupSearch()
		{
			// The group is added straight to the store with no links, so its work group list
			// starts empty.
			new FilterGroup { Name = "Spare Occupancy", GroupType = CDRFilterCodeGroupType.WorkOccupancy, ShowAllCode = false }.Add();
			var w = ShowList("WO", "Spare Occupancy", "WorkTypeWO");
			var search = LookUp(w, "grApplWorkGroupLink!gcApplType", "OnWorkGroupPopup");
			Assert.Equal(new[] { "Any Work", "Commercial Work", "Residential Work" }, Column(search, "gSearchResults", "gc0"));
			// The pick returns control to the manager window and fills the typed grid cell, the
			// window's source control. The grid save then stores the link.
			Pick(search, "gSearchResults", "gc0", "Commercial Work");
			Assert.Same(w, Host.Target);
			Assert.Equal("Commercial Work", w.Applet.GetControlValue(w.SourceID));
			Host.GridAction(w, "grApplWorkGroupLink", "save");
			Assert.Equal(new[] { "Commercial Work" }, Column(w, "grApplWorkGroupLink", "gcApplType"));

			// The name of a group of another type gets one message, and an unknown name gets
			// another.
			SaveRow(w, "grApplWorkGroupLink", "gcApplType", "Residential Occupancy");
			Assert.Equal(new[] { Message(w, "grApplWorkGroupLink", "gcApplType", "Enter an ApplicationType/WorkType group.") }, w.ValidationMessages);
			SaveRow(w, "grApplWorkGroupLink", "gcApplType", "Nothing");
			Assert.Equal(new[] { Message(w, "grApplWorkGroupLink", "gcApplType", "Invalid group link.") }, w.ValidationMessages);

			Host.GridAction(w, "grApplWorkGroupLink", "delete", "k3");
			Reclick(w);
			Assert.Empty(Column(w, "grApplWorkGroupLink", "gcApplType"));
		}

		[Fact]
		public void TypeAndResultPickListsAddTheirPicksToTheLists()
		{
			var w = ShowList("RR", "Zoning Reviews", "ReviewTypeRR");
			// Picks from the review type popup add rows straight away. A repeated pick is refused
			// with a host message rather than a validation message.
			Pick(LookUp(w, "", "OnReviewTypePopup"), "gReviewTypes", "gcKey", 5);
			Assert.Equal(new[] { "FIRE", "ZONING" }, Column(w, "grReviewTypeGroupLink", "gcReviewType"));
			Pick(LookUp(w, "", "OnReviewTypePopup"), "gReviewTypes", "gcKey", 3);
			Assert.Equal("Duplicate found.", LastMessage);
			Host.GridAction(w, "grReviewTypeGroupLink", "delete", "k3");
			Reclick(w);
			Assert.Equal(new[] { "FIRE" }, Column(w, "grReviewTypeGroupLink", "gcReviewType"));

			w = ShowList("IR", "Structural Inspections", "InspectionTypeIR");
			Pick(LookUp(w, "", "OnInspectionTypePopup"), "gInspectionTypes", "gcKey", 8);
			Host.GridAction(w, "grInspectionTypeGroupLink", "delete", "k2");
			Reclick(w);
			// The column can list the same description twice, here FRAMING.
			Assert.Equal(new[] { "FIRE", "FRAMING", "FRAMING" }, Column(w, "grInspectionTypeGroupLink", "gcInspectionType"));

			Click(w, Tree, "CODE_Structural Inspections¯ResultIR");
			// Partial text is typed into the cell before the lookup, and the pick then replaces
			// the cell value with NOTREADY.
			GridType(w, "grInspectionResultGroupLink", "gcInspectionResult", "NOT");
			Pick(LookUp(w, "grInspectionResultGroupLink!gcInspectionResult", "OnInspectionResPopup"), "gInspectionResults", "gcCode", "NOTREADY");
			Assert.Equal("NOTREADY", w.Applet.GetControlValue(w.SourceID));
			Host.GridAction(w, "grInspectionResultGroupLink", "save");
			Assert.Equal(new[] { "FAIL", "NOTREADY", "PART", "PASS" }, Column(w, "grInspectionResultGroupLink", "gcInspectionResult"));

			w = ShowList("RR", "Plan Reviews", "ResultRR");
			Pick(LookUp(w, "grReviewResultGroupLink!gcReviewResult", "OnReviewResPopup"), "gReviewResults", "gcCode", "APPR");
			Host.GridAction(w, "grReviewResultGroupLink", "save");
			// Saving a result the group already has is refused on the column itself, unlike the
			// repeated popup pick above.
			Assert.Equal(new[] { Message(w, "grReviewResultGroupLink", "gcReviewResult", "Duplicate found.") }, w.ValidationMessages);
		}

		[Fact]
		public void RenamingToAnotherGroupsNameIsRefusedKeepingItsOwnNameIsNot()
		{
			var w = OpenManager();
			Host.ExpandNode(w, Tree, "CAT_RRRoot");
			var dialog = SaveGroupDialog(w, "GROUP_Plan Reviews¯RR", "OnModifyGroup", "Zoning Reviews");
			// Renaming to another group's name keeps the dialog open, so the component can be
			// corrected and saved again from the same dialog.
			Assert.False(dialog.Closed);
			Assert.Contains(new KeyValuePair<string, string>("ebGroupName", "Duplicate group name found."), dialog.ValidationMessages);
			((IFilterGroup)w.Applet.CompList.GetByID("FilterGroup")).Name = "Plan Reviews";
			((IFilterGroup)w.Applet.CompList.GetByID("FilterGroup")).ShowAllCode = true;
			Host.Invoke(dialog, "OnCreateGroupSave");
			Assert.True(dialog.Closed);
			// Saving under the group's own name is allowed, and setting ShowAllCode adds the
			// "(ALL)" suffix to the node text.
			Assert.True(Group("Plan Reviews").ShowAllCode);
			Assert.Equal("Plan Reviews (ALL)", Text(w, Tree, "GROUP_Plan Reviews¯RR"));
		}

		[Fact]
		public void ACodeTypedAgainInAnyCaseIsADuplicate()
		{
			var w = ShowList("AW", "Residential Work", "WorkTypeAW");
			// "add" collides with the stored ADD, so the duplicate check ignores case. Group 2
			// still has three links, the ADD, ALT and NEW rows its list shows.
			SaveRow(w, "grWorkTypeGroupLink", "gcWorkType", "add");
			Assert.Equal(new[] { Message(w, "grWorkTypeGroupLink", "gcWorkType", "Duplicate found.") }, w.ValidationMessages);
			Assert.Equal(3, Store.Table("WorkTypeGroupLink").Count(r => (int)r["FilterGroup"] == 2));
		}

		[Fact]
		public void CloseEndsTheManager()
		{
			var w = OpenManager();
			// Closing ends the manager, and the host is left with no target window.
			Host.Invoke(w, "OnFilterSetupClosed");
			Assert.True(w.Closed);
			Assert.Null(Host.Target);
		}
	}
}
