using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>Required licences, constraints and detail types of application types and milestones, through the process manager's rules.</summary>
	public class LicenseConstraintDetailTests : ViewTest
	{
		const string Tree = "trProcessManagerTree";

		/// <summary>Starts the process manager with its tree as the page declares it and expands the nodes given.</summary>
		AppletWindow OpenPM(params string[] expand)
		{
			var w = OpenView("Welririx.CDR.Building.BldgProcessManagerApplet");
			w.Tree(Tree).ExpandRule = "LoadChildNodes";
			w.Tree(Tree).ClickRule = "DisplayNodeGrid";
			foreach (string node in new[] { "treeNodeApplicationTypes" }.Concat(expand))
				Host.ExpandNode(w, Tree, node);
			return w;
		}

		/// <summary>Clicks a node and shows the view it swaps in.</summary>
		void Click(AppletWindow w, string node)
		{
			Host.ClickNode(w, Tree, node);
			Declare(w);
		}

		/// <summary>The grid row whose key is given, as the page shows it.</summary>
		GridState.GridRow Row(AppletWindow w, string grid, object key)
		{
			Host.Run(w, () => Grid(w, grid).Refresh(true));
			return Grid(w, grid).Rows.Cast<GridState.GridRow>().First(r => Converter.CastToString(r.Key) == Converter.CastToString(key));
		}

		/// <summary>Selects a row of a pick-list and picks it; the pick-list closes.</summary>
		void Pick(AppletWindow list, string grid, object key)
		{
			list = ShowView(list);
			Host.GridAction(list, Grid(list, grid).ID, "select", Row(list, grid, key).RowId);
			Host.Invoke(list, "OnSelect");
			Assert.True(list.Closed);
		}

		/// <summary>A look-up button beside an edit box: the rule runs with the box as its source.</summary>
		AppletWindow LookUp(AppletWindow w, string box, string rule)
		{
			w.SourceID = box;
			Host.Invoke(w, rule);
			return Host.Target;
		}

		/// <summary>Double-clicks a grid row (its rule gets the row key) and shows the window it opens.</summary>
		AppletWindow Open(AppletWindow w, string grid, object key)
		{
			Host.GridAction(w, Grid(w, grid).ID, "dblclick", Row(w, grid, key).RowId);
			return ShowView(Host.Target);
		}

		/// <summary>Types a row into a grid's editor row and adds it.</summary>
		void AddRow(AppletWindow w, string grid, params string[] columnsAndTexts)
		{
			for (int i = 0; i < columnsAndTexts.Length; i += 2)
				Host.GridType(w, grid, columnsAndTexts[i], columnsAndTexts[i + 1]);
			Host.GridAction(w, grid, "save");
		}

		/// <summary>
		/// Puts a swapped view's grid on the window's page afresh, as the page builds it from the view's
		/// markup when the view is swapped in (for a rule that finds the grid control and fills it).
		/// </summary>
		void PageGrid(AppletWindow w, string container, string ascx, string id)
		{
			string dir = System.AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "src", ascx))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			Match m = Regex.Match(File.ReadAllText(Path.Combine(dir, "src", ascx)), "<wx:Grid\\b([^>]*)>(.*?)</wx:Grid>", RegexOptions.Singleline);
			var grid = new Welririx.UI.Web.Controls.Grid();
			SetAttributes(grid, m.Groups[1].Value);
			foreach (Match c in Regex.Matches(m.Groups[2].Value, "<wx:GridColumn\\b([^>]*)/>"))
			{
				var column = new GridColumn();
				SetAttributes(column, c.Groups[1].Value);
				grid.Columns.Add(column);
			}
			grid.State.ID = container + "_uc_" + id;
			w.Page.Controls.Remove(w.Page.FindControlDeep(grid.ID));
			w.Page.Controls.Add(grid);
			w.ControlValues[grid.State.ID] = grid.State;
		}

		static void SetAttributes(object target, string attributes)
		{
			foreach (Match a in Regex.Matches(attributes, "(\\w+)=\"([^\"]*)\""))
			{
				PropertyInfo p = target.GetType().GetProperty(a.Groups[1].Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				p?.SetValue(target, ComponentRegistry.ConvertTo(p.PropertyType, a.Groups[2].Value));
			}
		}

		static Dictionary<string, object> Stored(string table, string key, int value) =>
			Store.Table(table).FirstOrDefault(r => Converter.CastToInt(r[key]) == value);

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
			Assert.Equal(new[] { "Builder", "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));

			// a new group: the page binds description and dates; condition and milestone through their pickers
			Host.Invoke(w, "OnContractorLicensesAdd");
			var dialog = ShowView(Host.Target);
			Assert.Equal("~/BldgContractorLicenseGroupAddOn.aspx", dialog.Url);
			Group(w).Description = "Electrical";
			((LicenseGroup)Group(w)).EffectiveDate = new System.DateTime(2024, 1, 1);
			Pick(LookUp(dialog, "EBAddOnConditionFormula", "OnContractorLicenseConditionFormulaPopup"), "gFormulas", 10);
			Assert.Equal("Commercial Occupancy", dialog.ControlValues["EBAddOnConditionFormula"]);
			Pick(LookUp(dialog, "EBAddOnProcessState", "OnApTypePopup"), "gMilestones", "ISSUED");
			Assert.Equal("ISSUED", dialog.ControlValues["EBAddOnProcessState"]);
			Group(w).AddOnProcessState.Code = "ISSUED"; // the bound box posts the code
			AddRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "ELEC", "GDColGroupNumber", "1");
			AddRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "GC", "GDColGroupNumber", "2");
			AddRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "ELEC", "GDColGroupNumber", "1");
			Assert.Equal("ELEC already present for group 1.", dialog.ValidationMessages.Single().Value);
			Host.Invoke(dialog, "OnSaveLicenseGroup");

			Assert.True(dialog.Closed);
			Assert.Equal(new[] { "Builder", "Electrical", "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));
			var stored = Stored("LicenseGroup", "LicenseGroupKey", 6);
			Assert.Equal(new object[] { "Electrical", 2, 4, 10, new System.DateTime(2024, 1, 1) },
				new[] { stored["Description"], stored["ApplicationType"], stored["AddOnProcessState"], stored["AddOnConditionFormula"], stored["EffectiveDate"] });
			Assert.Equal(new[] { "ELEC1", "GC2" }, Types(6));

			// the same description again is refused
			Host.Invoke(w, "OnContractorLicensesAdd");
			dialog = ShowView(Host.Target);
			Group(w).Description = "Electrical";
			Host.Invoke(dialog, "OnSaveLicenseGroup");
			Assert.Equal("License Group Electrical with Application type Single Family Dwelling already exists.", LastMessage);
			Host.Invoke(dialog, "OnLicenseGroupClose");

			// changed: a new description, one licence type removed, one added
			dialog = Open(w, "gContractorLicenseGrid", 6);
			Assert.Equal(new[] { "ELEC", "GC" }, Column(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType"));
			Group(w).Description = "Electrical work";
			Host.GridAction(dialog, "gLicenseGroupTypes", "delete", Row(dialog, "gLicenseGroupTypes", 9).RowId);
			AddRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "RB", "GDColGroupNumber", "2");
			Host.Invoke(dialog, "OnSaveLicenseGroup");
			Assert.True(dialog.Closed);
			Assert.Equal("Electrical work", Stored("LicenseGroup", "LicenseGroupKey", 6)["Description"]);
			Assert.Equal(new[] { "ELEC1", "RB2" }, Types(6));

			// deleted with its licence types
			Host.GridAction(w, Grid(w, "gContractorLicenseGrid").ID, "delete", Row(w, "gContractorLicenseGrid", 6).RowId);
			Assert.Null(Stored("LicenseGroup", "LicenseGroupKey", 6));
			Assert.Empty(Types(6));
			Assert.Equal(new[] { "Builder", "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));

			// a milestone's groups; a new one belongs to the milestone (the page shows its code)
			Host.ExpandNode(w, Tree, "IPS_2@PS");
			Host.ExpandNode(w, Tree, "PS@4");
			Click(w, "PSL_2@4");
			Assert.Equal("~/BldgContractorLicensesGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));
			Host.Invoke(w, "OnContractorLicensesAdd");
			dialog = ShowView(Host.Target);
			Assert.Equal("~/BldgContractorLicenseGroup.aspx", dialog.Url);
			dialog.ControlValues["EBAddOnProcessState"] = Group(w).AddOnProcessState.Code; // the bound box shows it
			Group(w).Description = "Mechanical";
			AddRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "MECH", "GDColGroupNumber", "1");
			Host.Invoke(dialog, "OnSaveLicenseGroup");
			Assert.Equal(new[] { "Mechanical", "Trades" }, Column(w, "gContractorLicenseGrid", "gcDescription"));
			Assert.Equal(4, Store.Table("LicenseGroup").Single(r => (string)r["Description"] == "Mechanical")["AddOnProcessState"]);
			Assert.Empty(Host.Messages.Skip(1));
		}

		[Fact]
		public void ConstraintSettingsAreSavedCascadedToEarlierMilestonesAndReloaded()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "PS@4");
			void Show(string node)
			{
				PageGrid(w, "uccTypes", "BldgConstraintsGrid.ascx", "gConstraintsGrid");
				Click(w, node);
			}
			string[] Settings() => Column(w, "gConstraintsGrid", "gcSetting");
			void Set(string constraint, string setting)
			{
				var row = Grid(w, "gConstraintsGrid").Rows.Cast<GridState.GridRow>().First(r => (string)r.Cells["gcConstraint"].Value == constraint);
				Host.GridAction(w, "gConstraintsGrid", "edit", row.RowId);
				Host.GridType(w, "gConstraintsGrid", "gcSetting", setting);
				Host.GridAction(w, "gConstraintsGrid", "save");
			}
			string Setting(int key) => Stored("Constraint", "ConstraintKey", key)["Setting"].ToString();

			Show("PSCS_2@4");
			Assert.Equal("~/BldgConstraintsGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "Milestone", "Reports" }, Column(w, "gConstraintsGrid", "gcConstraint"));
			Assert.Equal(new[] { "Default", "Required" }, Settings());
			Set("Reports", "DisplayOnly");
			Assert.Equal(new[] { "Default", "DisplayOnly" }, Settings());
			Assert.Equal(new[] { "DisplayOnly", "DisplayOnly", "Default" }, new[] { Setting(19), Setting(17), Setting(10) });

			Show("CSCAT_2@AT");
			Assert.Equal(7, Column(w, "gConstraintsGrid", "gcConstraint").Length);
			Set("Quick Status", "NotPresent");
			Assert.Equal("NotPresent", Settings()[Column(w, "gConstraintsGrid", "gcConstraint").ToList().IndexOf("Quick Status")]);
			Assert.Equal(new[] { "NotPresent", "Available" }, new[] { Setting(13), Setting(6) });
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void DetailTypesAreCreatedEditedAndDeletedWithTheirAccessGroups()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "PS@4");
			Result found = Result.Success;
			int GroupOf(string path) => WelririxUser.Current.GetGroupId("CDR/Building/Details/" + path, ref found);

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
			Pick(LookUp(editor, "ebConditionFormula", "OnConditionFormulaPopup"), "gFormulas", 10);
			Pick(LookUp(editor, "ebProcessState", "OnProcessStatePopup"), "gMilestones", "ISSUED");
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
			Assert.Equal(new[] { "", "PLANREVIEW", "ISSUED" }, Column(w, "gridApplicationDetails", "gridColumn5"));
			int key = detail.ApplicationDetailTypeKey;
			var stored = Stored("ApplicationDetailType", "ApplicationDetailTypeKey", key);
			Assert.Equal(new object[] { 2, 4, 10, "Welririx.CDR.Building.PermitNotes" }, new[] { stored["ApplicationType"], stored["AddOnProcessState"], stored["AddOnConditionFormula"], stored["ClassName"] });
			Assert.True(GroupOf("Application Details/Permit notes") > 0);

			// edited: the access group follows the description
			editor = Open(w, "gridApplicationDetails", key);
			detail.Description = "Permit remarks";
			Host.Invoke(editor, "OnSave");
			Assert.Equal("Permit remarks", Column(w, "gridApplicationDetails", "gcDescription")[2]);
			Assert.Equal(0, GroupOf("Application Details/Permit notes"));
			int group = GroupOf("Application Details/Permit remarks");

			// deleted with its access group
			Host.GridAction(w, Grid(w, "gridApplicationDetails").ID, "delete", Row(w, "gridApplicationDetails", key).RowId);
			Assert.Null(Stored("ApplicationDetailType", "ApplicationDetailTypeKey", key));
			Assert.Null(Stored("AccessGroup", "AccessGroupKey", group));
			Assert.Equal(new[] { "Valuation", "Contacts" }, Column(w, "gridApplicationDetails", "gcDescription"));

			// a review detail type of the type is deleted with its group; one of a milestone's inspection type is created
			Click(w, "REVIEWDETAILS_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "BLDG" }, Column(w, "gridReviewDetails", "gcReviewType"));
			Host.GridAction(w, Grid(w, "gridReviewDetails").ID, "delete", Row(w, "gridReviewDetails", 2).RowId);
			Assert.Empty(Column(w, "gridReviewDetails", "gcDescription"));
			Assert.Null(Stored("ReviewDetailType", "ReviewDetailTypeKey", 2));
			Assert.Null(Stored("AccessGroup", "AccessGroupKey", 53));
			Click(w, "INSPECTIONDETAILS_4@PROCESSSTATE");
			Assert.Equal("~/BldgInspectionDetailTypes.ascx", w.Swaps["uccTypes"]);
			Host.Invoke(w, "OnCreateInspectionDetailType");
			editor = ShowView(Host.Target);
			((IDetailType)editor.Applet.CompList.GetByID("Detail")).Description = "Correction notice";
			editor.ControlValues["uccCheckType_uc_ebCheckType"] = "REINSPECT";
			Host.Invoke(editor, "OnSave");
			Assert.Equal(new[] { "REINSPECT" }, Column(w, "gridInspectionDetails", "gcInspectionType"));
			Assert.Equal(5, Store.Table("InspectionDetailType").Single(r => (string)r["Description"] == "Correction notice")["InspectionType"]);
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void LicenseTypesOfAStoredGroupAreCheckedAgainstTheKnownTypesAndTheGroupsOtherRows()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT");
			Click(w, "LCAT_2@AT");
			var dialog = Open(w, "gContractorLicenseGrid", 2);

			AddRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "NOPE", "GDColGroupNumber", "2");
			Assert.Equal("Invalid value for Required License Type", dialog.ValidationMessages.Single(m => m.Key.EndsWith("gLicenseGroupTypes!GDColContractorLicenseType")).Value);

			Host.GridAction(dialog, "gLicenseGroupTypes", "edit", Row(dialog, "gLicenseGroupTypes", 3).RowId);
			AddRow(dialog, "gLicenseGroupTypes", "GDColGroupNumber", "2");
			Host.GridAction(dialog, "gLicenseGroupTypes", "edit", Row(dialog, "gLicenseGroupTypes", 3).RowId);
			AddRow(dialog, "gLicenseGroupTypes", "GDColContractorLicenseType", "GC", "GDColGroupNumber", "1");
			Assert.Equal("GC already present for group 1.", dialog.ValidationMessages.Single().Value);
			Assert.Equal(new[] { "GC1", "RB2" }, Types(2));
		}

		[Fact]
		public void ADetailTypeIsCreatedForTheShownNodeAfterAnotherWasExpandedAndOneWithoutAccessGroupIsDeleted()
		{
			var w = OpenPM("3@AT", "TYPE_4@AT");
			Click(w, "APPLICATIONDETAILS_4@APPLICATIONTYPE");
			Host.ExpandNode(w, Tree, "IPS_4@PS");
			Host.Invoke(w, "OnCreateApplicationDetailType");
			var editor = ShowView(Host.Target);
			Assert.Equal(4, ((IApplicationDetailType)editor.Applet.CompList.GetByID("Detail")).ApplicationType.ApplicationTypeKey);
			Host.Invoke(editor, "OnCancel");

			Host.GridAction(w, Grid(w, "gridApplicationDetails").ID, "delete", Row(w, "gridApplicationDetails", 4).RowId);
			Assert.Null(Stored("ApplicationDetailType", "ApplicationDetailTypeKey", 4));
			Assert.Empty(Column(w, "gridApplicationDetails", "gcDescription"));
			Assert.Empty(Host.Messages);
		}
	}
}
