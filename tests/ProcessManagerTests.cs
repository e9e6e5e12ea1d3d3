/*
 * Drives the building process manager through its views as a user would: the tree is opened and
 * expanded, node menus open the category, application type and change-category dialogs, and the
 * helpers below type into those dialogs and run their save rules. Each test then checks the tree's
 * node ids and texts, the view swapped into the types container, the messages shown and the stored
 * rows. Category nodes are named "<key>@AT" and application types "TYPE_<key>@AT", so the keys a
 * save creates can be read back from the tree.
 */
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	public class ProcessManagerTests : ProcessManagerTest
	{
		/// <summary>
		/// Reads the application type component from the window's component list; tests also read
		/// it from the process manager window right after a dialog opens, to see what the opening
		/// rule loaded, and expect it gone once the manager closes.
		/// </summary>
		static IApplicationType ApplType(AppletWindow w) => (IApplicationType)w.Applet.CompList.GetByID("ApplType");

		/// <summary>Types the category name in the category dialog (the box is bound) and saves.</summary>
		void SaveCategory(AppletWindow dialog, string name)
		{
			((IApplicationTypeCategory)dialog.Applet.CompList.GetByID("ApplicationTypeCategory")).CategoryName = name;
			// The save rule runs through Host.Invoke rather than Post, which is what copies bound
			// boxes into components, so both the component property and the box's value are set
			// here.
			dialog.ControlValues["ebCatName"] = name;
			Host.Invoke(dialog, "OnSaveCategory");
		}

		/// <summary>Types name and description in the application type page (both bound) and saves.</summary>
		void SaveType(AppletWindow dialog, string name, string description)
		{
			// Only the name box gets a control value; the description reaches the rule through the
			// component alone.
			ApplType(dialog).ApplicationType = name;
			ApplType(dialog).Description = description;
			dialog.ControlValues["ebApplicationType"] = name;
			Host.Invoke(dialog, "OnSaveApplicationType");
		}

		/// <summary>Picks a node in the category look-up opened from the dialog.</summary>
		void PickCategory(AppletWindow dialog, string node)
		{
			// FollowView shows the pick-list from its view so its tree exists; Root is expanded
			// first because the category nodes sit under it, and the assertion checks the browser
			// is back on the dialog that opened the look-up.
			Host.Invoke(dialog, "OnCategoryPopup");
			var lookup = FollowView();
			Host.ExpandNode(lookup, "trCategoryTree", "Root");
			Host.ClickNode(lookup, "trCategoryTree", node);
			Host.Invoke(lookup, "OnSelect");
			Assert.Same(dialog, Host.Target);
		}

		/// <summary>
		/// Expanding a category shows its subcategories or types; a type node joins name and
		/// description with " - ". Clicking a node swaps a view into "uccTypes": the inspection
		/// types grid, an empty grid for the milestone node, the application types grid for a type.
		/// </summary>
		[Fact]
		public void OpenShowsCategoriesTypesAndTheirPartsAndAClickSwapsInTheNodesGrid()
		{
			var w = OpenPM();
			Assert.Equal("~/BldgProcessManagerTree.aspx", w.Url);
			Assert.Equal(new[] { "Residential", "Commercial" }, Texts(w, Root));
			Host.ExpandNode(w, Tree, "2@AT");
			Assert.Equal(new[] { "Alterations", "New Construction" }, Texts(w, "2@AT"));
			Host.ExpandNode(w, Tree, "4@AT");
			Assert.Equal(new[] { "TYPE_2@AT" }, Children(w, Tree, "4@AT"));
			Assert.Equal("Single Family Dwelling - New single family dwelling", Text(w, "TYPE_2@AT"));

			Host.ExpandNode(w, Tree, "TYPE_2@AT");
			Assert.Equal(new[] { "Activities and Fees", "Milestones" }, Texts(w, "TYPE_2@AT"));
			// The nine part nodes under the activities and fees node, in tree order.
			Assert.Equal(new[] { "Required Licenses", "Inspections", "Reviews", "Conditions", "Fees", "Constraints", "Status Codes", "Details", "Code Violation Groups" }, Texts(w, "CAF_2@AT"));
			Host.ExpandNode(w, Tree, "IPS_2@PS");
			Assert.Equal(new[] { "APPLIED", "PLANREVIEW", "ISSUED", "FINALED" }, Texts(w, "IPS_2@PS"));
			Host.ExpandNode(w, Tree, "GRP_2@AT");
			Assert.Equal(new[] { "Inspections", "Reviews" }, Texts(w, "GRP_2@AT"));

			Host.ClickNode(w, Tree, "ICAT_2@AT");
			Assert.Equal("~/BldgInspectionTypesGridAddOn.ascx", w.Swaps["uccTypes"]);
			Host.ClickNode(w, Tree, "IPS_2@PS");
			Assert.Equal("~/BldgProcessManagerCheckTypeGridEmpty.ascx", w.Swaps["uccTypes"]);
			Host.ClickNode(w, Tree, "TYPE_2@AT");
			Assert.Equal("~/BldgApplicationTypesGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void PartsTheUserHasNoAccessToAreNotListed()
		{
			// Access items 1321 and 1875 are removed before the tree is built on open, so type 4
			// keeps only its activities and fees node, without Inspections.
			Store.Table("AccessItem").RemoveAll(r => new[] { 1321, 1875 }.Contains(Converter.CastToInt(r["AccessId"])));
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "3@AT");
			Host.ExpandNode(w, Tree, "TYPE_4@AT");
			Assert.Equal(new[] { "CAF_4@AT" }, Children(w, Tree, "TYPE_4@AT"));
			Assert.DoesNotContain("Inspections", Texts(w, "CAF_4@AT"));
		}

		[Fact]
		public void CategoriesAreCreatedUnderTheRootAndACategoryRenamedAndDeletedAfterYes()
		{
			var w = OpenPM();
			var dialog = Menu(w, Root, "OnAddCategory");
			Assert.Equal("~/BldgApplicationTypeCat.aspx", dialog.Url);
			SaveCategory(dialog, "Signs");
			Assert.True(dialog.Closed);
			Assert.Equal(new[] { "Residential", "Commercial", "Signs" }, Texts(w, Root));
			Assert.True(w.Tree(Tree).Node("6@AT").Leaf);

			Host.ExpandNode(w, Tree, "2@AT");
			SaveCategory(Menu(w, "2@AT", "OnAddCategory"), "Pools");
			Assert.Equal(new[] { "Alterations", "New Construction", "Pools" }, Texts(w, "2@AT"));
			// A category added from node 2@AT is stored with key 7 and parent 2.
			Assert.Equal(2, Converter.CastToInt(Stored("ApplicationTypeCategory", "ApplicationTypeCategoryKey", 7)["ParentCategory"]));

			SaveCategory(Menu(w, "7@AT", "OnUpdateCategory"), "Swimming Pools");
			Assert.Equal("Swimming Pools", Text(w, "7@AT"));
			// another category is deleted after the rename
			Host.ClickNode(w, Tree, "6@AT", "OnDeleteCategory");
			// The last message is the delete confirmation; answering Yes removes category 6.
			Host.Answer(Host.Messages.Last(), "Yes");
			Assert.Null(Stored("ApplicationTypeCategory", "ApplicationTypeCategoryKey", 6));

			Host.ClickNode(w, Tree, "7@AT", "OnDeleteCategory");
			Assert.Equal("Are you sure you want to delete this category?", LastMessage);
			Host.Answer(Host.Messages.Last(), "No");
			Assert.NotNull(Stored("ApplicationTypeCategory", "ApplicationTypeCategoryKey", 7));
			Host.ClickNode(w, Tree, "7@AT", "OnDeleteCategory");
			Host.Answer(Host.Messages.Last(), "Yes");
			Assert.Null(Stored("ApplicationTypeCategory", "ApplicationTypeCategoryKey", 7));
			Assert.Equal(new[] { "Alterations", "New Construction" }, Texts(w, "2@AT"));

			// Category 5 still holds application type 3, so the delete is refused with a message
			// and the row stays.
			Host.ClickNode(w, Tree, "5@AT", "OnDeleteCategory");
			Assert.Equal("Remove child nodes before deleting this category.", LastMessage);
			Assert.NotNull(Stored("ApplicationTypeCategory", "ApplicationTypeCategoryKey", 5));
		}

		[Fact]
		public void ANewApplicationTypeAppearsInItsCategoryWithItsNodesAndAccessGroupAndANameInUseIsRefused()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "2@AT");
			var dialog = Menu(w, "5@AT", "OnCreateApplicationType");
			Assert.Equal("~/BldgApplicationTypeData.aspx?Mode=Add", dialog.Url);
			// Opened in Add mode, the application type component read from the main window has
			// AutoFill set before anything is typed.
			Assert.True(ApplType(w).AutoFill);
			SaveType(dialog, "Garage", "Detached garage");
			Assert.True(dialog.Closed);
			Assert.Equal(new[] { "Garage - Detached garage", "Residential Addition - Addition or remodel of a dwelling" }, Texts(w, "5@AT"));
			// The new type takes key 5 after the four stored ones and is filed under category 5,
			// the node whose menu was used.
			Assert.Equal(5, Converter.CastToInt(Stored("ApplicationType", "ApplicationTypeKey", 5)["ApplicationTypeCategory"]));
			// Saving also creates three status code links and the type's inspection access item.
			Assert.Equal(3, Store.Table("StatusCodeLink").Count(r => Converter.CastToInt(r["BuildingTypeKey"]) == 5));
			Assert.True(AccessId("CDR/Building/Application Types/Garage/Inspection/Inspection") > 0);
			Host.ExpandNode(w, Tree, "TYPE_5@AT");
			Assert.Equal(new[] { "Activities and Fees", "Milestones" }, Texts(w, "TYPE_5@AT"));

			dialog = Menu(w, "5@AT", "OnCreateApplicationType");
			// The name differs from the stored Single Family Dwelling only in case and is refused:
			// the dialog stays open and the table still holds five types.
			SaveType(dialog, "single family dwelling", "");
			Assert.Equal("Application type single family dwelling already exists.", LastMessage);
			Assert.False(dialog.Closed);
			Assert.Equal(5, Store.Table("ApplicationType").Count);
		}

		[Fact]
		public void AnOpenedApplicationTypeSavesItsNewDescription()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "2@AT");
			var dialog = Menu(w, "TYPE_3@AT", "OnOpenApplicationType");
			Assert.Equal("~/BldgApplicationTypeData.aspx?Mode=Update", dialog.Url);
			Assert.Equal("Residential Addition", ApplType(w).ApplicationType);
			// The unchanged name must not count as a duplicate of the type being saved; only the
			// description changes, and the node text follows it.
			SaveType(dialog, "Residential Addition", "Addition to a dwelling");
			Assert.True(dialog.Closed);
			Assert.Equal("Addition to a dwelling", Stored("ApplicationType", "ApplicationTypeKey", 3)["Description"]);
			Assert.Equal("Residential Addition - Addition to a dwelling", Text(w, "TYPE_3@AT"));
		}

		[Fact]
		public void AClonedApplicationTypeGetsCopiesOfTheSourcesParts()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "2@AT");
			Host.ExpandNode(w, Tree, "4@AT");
			var dialog = Menu(w, "TYPE_2@AT", "OnCloneApplicationType");
			Assert.Equal("", ApplType(w).ApplicationType);
			SaveType(dialog, "Two Family Dwelling", "Duplex");
			Assert.True(dialog.Closed);
			Assert.Equal(new[] { "Single Family Dwelling - New single family dwelling", "Two Family Dwelling - Duplex" }, Texts(w, "4@AT"));

			var clone = Stored("ApplicationType", "ApplicationTypeKey", 5);
			Assert.Equal("Two Family Dwelling", clone["ApplicationType"]);
			Assert.Equal(4, Converter.CastToInt(clone["ApplicationTypeCategory"]));
			// Local helper: the codes of a type table's rows that belong to application type 5,
			// the clone.
			string[] Codes(string table) => Store.Table(table).Where(r => Converter.CastToInt(r["ApplicationType"]) == 5).Select(r => (string)r["Code"]).ToArray();
			// The clone lists four inspection type codes while the source, checked below, keeps
			// five rows; review and condition types, five status code links, the Milestone
			// constraint and access items named after the copied codes come along.
			Assert.Equal(new[] { "FOOTING", "FRAMING", "FINAL", "INSULATION" }, Codes("InspectionType"));
			Assert.Equal(new[] { "BLDG", "ZONING" }, Codes("ReviewType"));
			Assert.Equal(new[] { "SETBACK", "SOILS" }, Codes("ConditionType"));
			Assert.Equal(5, Store.Table("StatusCodeLink").Count(r => Converter.CastToInt(r["BuildingTypeKey"]) == 5));
			Assert.Equal("Required", Store.Table("Constraint").Single(r => Converter.CastToInt(r["ApplicationTypeKey"]) == 5 && (string)r["ConstraintName"] == "Milestone")["Setting"].ToString());
			Assert.Equal(5, Store.Table("InspectionType").Count(r => Converter.CastToInt(r["ApplicationType"]) == 2));
			Assert.True(AccessId("CDR/Building/Application Types/Two Family Dwelling/Inspection/FOOTING/FOOTING") > 0);
		}

		[Fact]
		public void TheCategoryChangesThroughTheChangeDialogAndThroughTheLookUpWhenCloning()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "2@AT");
			Host.ExpandNode(w, Tree, "5@AT");
			var dialog = Menu(w, "TYPE_3@AT", "OnChangeApplicationTypeCategory");
			Assert.Equal("~/BldgChangeApplicationTypeCategory.aspx?Mode=Update", dialog.Url);
			// Picking category 3 in the look-up sets the component's category before the change is
			// saved, and category 3 then lists its own type 4 and the moved type 3.
			PickCategory(dialog, "3@AT");
			Assert.Equal("Commercial", ApplType(w).ApplicationTypeCategory.CategoryName);
			Host.Invoke(dialog, "OnSaveChangeApplicationTypeCategory");
			Assert.True(dialog.Closed);
			Assert.Equal(3, Converter.CastToInt(Stored("ApplicationType", "ApplicationTypeKey", 3)["ApplicationTypeCategory"]));
			Host.ExpandNode(w, Tree, "3@AT");
			Assert.Equal(new[] { "TYPE_4@AT", "TYPE_3@AT" }, Children(w, Tree, "3@AT"));

			dialog = Menu(w, "TYPE_3@AT", "OnCloneApplicationType");
			// Picking the look-up's Root node while cloning files the clone under category 1,
			// shown directly under the tree root.
			PickCategory(dialog, "Root");
			SaveType(dialog, "Sign", "Sign permit");
			Assert.Equal(1, Converter.CastToInt(Stored("ApplicationType", "ApplicationTypeKey", 5)["ApplicationTypeCategory"]));
			Assert.Contains("TYPE_5@AT", Children(w, Tree, Root));
		}

		[Fact]
		public void AnApplicationTypeIsDeletedAfterYesButNotWhileItHasInspectionReviewOrConditionTypes()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "2@AT");
			Host.ExpandNode(w, Tree, "4@AT");
			Host.ClickNode(w, Tree, "TYPE_2@AT", "OnDeleteApplicationType");
			// Type 2 has inspection, review and condition types, so its delete is refused.
			Assert.Equal("Remove child nodes before deleting this application type.", LastMessage);

			// A fresh type with no parts (key 5) is deleted after Yes; its access group goes with
			// it, GroupId giving 0.
			SaveType(Menu(w, "4@AT", "OnCreateApplicationType"), "Garage", "Detached garage");
			Host.ClickNode(w, Tree, "TYPE_5@AT", "OnDeleteApplicationType");
			Assert.Equal("Are you sure you want to delete this application type?", LastMessage);
			Host.Answer(Host.Messages.Last(), "Yes");
			Assert.Null(Stored("ApplicationType", "ApplicationTypeKey", 5));
			Assert.Equal(new[] { "TYPE_2@AT" }, Children(w, Tree, "4@AT"));
			Assert.Equal(0, GroupId("CDR/Building/Application Types/Garage"));
		}

		[Fact]
		public void CloseEndsTheProcessManager()
		{
			var w = OpenPM();
			Host.Invoke(w, "OnValidate");
			Assert.True(w.Closed);
			Assert.Null(Host.Target);
			Assert.Null(w.Applet.CompList.GetByID("ApplType"));
		}

		[Fact]
		public void ARenameSavedUnchangedIsNotRefusedAsADuplicate()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "2@AT");
			var dialog = Menu(w, "4@AT", "OnUpdateCategory");
			SaveCategory(dialog, "New Construction");
			Assert.True(dialog.Closed);
			Assert.Empty(Host.Messages);
			SaveCategory(Menu(w, "4@AT", "OnUpdateCategory"), "Alterations");
			Assert.Equal("Category Alterations already exists.", LastMessage);
		}

		[Fact]
		public void ACloneUnderANameInUseIsRefused()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "3@AT");
			var dialog = Menu(w, "TYPE_4@AT", "OnCloneApplicationType");
			// Cloning type 4 under the name of type 3 is refused; the dialog stays open and no
			// fifth type is stored.
			SaveType(dialog, "Residential Addition", "");
			Assert.Equal("Application type Residential Addition already exists.", LastMessage);
			Assert.False(dialog.Closed);
			Assert.Equal(4, Store.Table("ApplicationType").Count);
		}

		[Fact]
		public void ATypeUsedByBuildingApplicationsIsNotDeleted()
		{
			var w = OpenPM();
			SaveType(Menu(w, Root, "OnCreateApplicationType"), "Garage", "");
			// A building application row using the new type 5 is added straight to the store, so
			// the delete is refused and the type kept.
			Store.Table("BuildingApplication").Add(new System.Collections.Generic.Dictionary<string, object> { { "BuildingApplicationKey", 3 }, { "ApplicationType", 5 } });
			Host.ClickNode(w, Tree, "TYPE_5@AT", "OnDeleteApplicationType");
			Assert.Equal("Unable to delete the record.  Building Applications are currently using this type.", LastMessage);
			Assert.NotNull(Stored("ApplicationType", "ApplicationTypeKey", 5));
		}
	}
}
