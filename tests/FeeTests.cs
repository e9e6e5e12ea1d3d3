using System;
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
	/// <summary>The process manager's fees: the Fees nodes and their grids, the four fee forms with their look-ups, the fee groups.</summary>
	public class FeeTests : ViewTest
	{
		const string PM = "Welririx.CDR.Building.BldgProcessManagerApplet", Tree = "trProcessManagerTree";

		static string Src(string url)
		{
			var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!File.Exists(Path.Combine(d.FullName, "src", "Default.aspx"))) d = d.Parent;
			return Path.Combine(d.FullName, "src", url.Split('?')[0].TrimStart('~', '/'));
		}

		/// <summary>The bound boxes and drop-downs of the window's page and swapped views: (control key, Bind).</summary>
		static List<KeyValuePair<string, string>> Bound(AppletWindow w) =>
			new[] { new KeyValuePair<string, string>("", w.Url) }.Concat(w.Swaps.Select(s => new KeyValuePair<string, string>(s.Key + "_uc_", s.Value)))
				.Where(v => !v.Value.Contains(".axd"))
				.SelectMany(v => Regex.Matches(File.ReadAllText(Src(v.Value)), "<wx:(?:EditBox|DropDownBox) id=\"(\\w+)\" runat=\"server\" Bind=\"([^\"]+)\"").Cast<Match>()
					.Select(m => new KeyValuePair<string, string>(v.Key + m.Groups[1].Value, m.Groups[2].Value))).ToList();

		/// <summary>A request as the page makes it: the bound controls' values go into their components, the rule runs, and the page shows the components' values where the rule set none.</summary>
		Result Request(AppletWindow w, string rule, string source = "")
		{
			foreach (var b in Bound(w).Where(b => w.ControlValues.ContainsKey(b.Key)))
				w.Applet.CompList.GetByID(b.Value.Split('.')[0]).SetProperty(b.Value.Substring(b.Value.IndexOf('.') + 1), w.ControlValues[b.Key]);
			w.ChangedValues.Clear();
			w.SourceID = source;
			Result r = Host.Invoke(w, rule);
			if (!w.Closed) Render(w);
			return r;
		}

		void Render(AppletWindow w)
		{
			Declare(w);
			foreach (var b in Bound(w).Where(b => !w.ChangedValues.ContainsKey(b.Key)))
			{
				object v = w.Applet.CompList.GetByID(b.Value.Split('.')[0]);
				foreach (string p in b.Value.Split('.').Skip(1)) v = v?.GetType().GetProperty(p)?.GetValue(v);
				w.ControlValues[b.Key] = Converter.CastToString(v);
			}
		}

		/// <summary>Shows the form a rule opened on a page built from its view (its code-behind class with the view's controls), filled from its components.</summary>
		AppletWindow Dialog()
		{
			AppletWindow w = Host.Target;
			string text = File.ReadAllText(Src(w.Url));
			w.Page = (Page)Activator.CreateInstance(typeof(BldgFeeStandard).Assembly.GetType(Regex.Match(text, "Inherits=\"([^\"]+)\"").Groups[1].Value));
			foreach (Match m in Regex.Matches(text, "<wx:(\\w+) id=\"(\\w+)\"([^>]*)>"))
			{
				var c = (System.Web.UI.Control)Activator.CreateInstance(typeof(Page).Assembly.GetType("Welririx.UI.Web.Controls." + m.Groups[1].Value));
				c.ID = m.Groups[2].Value;
				foreach (Match a in Regex.Matches(m.Groups[3].Value, "(\\w+)=\"([^\"]*)\""))
				{
					PropertyInfo p = c.GetType().GetProperty(a.Groups[1].Value);
					if (p != null && (p.PropertyType == typeof(string) || p.PropertyType == typeof(bool)))
						p.SetValue(c, ComponentRegistry.ConvertTo(p.PropertyType, a.Groups[2].Value));
				}
				w.Page.Controls.Add(c);
				w.Page.GetType().GetField(c.ID, BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(w.Page, c);
				if (c is DropDownBox) w.ControlValues[c.ID] = "";
			}
			ShowView(w);
			Render(w);
			return w;
		}

		/// <summary>Shows the pick-list a rule opened, selects the row whose column holds the value and picks it.</summary>
		void Pick(string grid, string column, object value)
		{
			AppletWindow list = ShowView(Host.Target);
			GridState g = Grid(list, grid);
			Host.GridAction(list, g.ID, "select", g.Rows.Cast<GridState.GridRow>().First(r => Equals(r.Cells.GetByInternalColumnID(column).Value, value)).RowId);
			Host.Invoke(list, "OnSelect");
			Assert.True(list.Closed);
		}

		/// <summary>Opens the process manager on an application type's nodes.</summary>
		AppletWindow OpenType(string category, int type)
		{
			var w = OpenView(PM);
			foreach (string node in new[] { "treeNodeApplicationTypes", "2@AT", category + "@AT", "TYPE_" + type + "@AT" })
				Host.ExpandNode(w, Tree, node);
			return w;
		}

		/// <summary>Clicks a node; the grid of the view it swaps in starts afresh, as on the page (the views share the grid id).</summary>
		void Click(AppletWindow w, string node)
		{
			Host.ClickNode(w, Tree, node);
			foreach (string k in w.ControlValues.Keys.Cast<string>().Where(k => k.StartsWith("uccTypes_uc_")).ToList())
				w.ControlValues.Remove(k);
			Declare(w);
		}

		string[] Texts(AppletWindow w, string node) => Children(w, Tree, node).Select(c => w.Tree(Tree).Node(c).Node.Text).ToArray();
		static Dictionary<string, object> FeeType(int key) => Store.Table("FeeType").Single(r => Converter.CastToInt(r["FeeTypeKey"]) == key);
		static int Key(object value) => Converter.CastToInt(value);
		static string RowOf(GridState grid, int key) => grid.Rows.Cast<GridState.GridRow>().First(r => Key(r.Key) == key).RowId;
		static int GroupId(string type, string fee)
		{
			Result found = Result.Success;
			return WelririxUser.Current.GetGroupId("CDR/Building/Application Types/" + type + "/Fee/" + fee, ref found);
		}
		static int AccessId(string type, string fee)
		{
			Result found = Result.Success;
			return WelririxUser.Current.GetAccessId("CDR/Building/Application Types/" + type + "/Fee/" + fee + "/" + fee, ref found);
		}

		[Fact]
		public void TheFeesNodesListTheFourKindsAndEachKindShowsItsFeeTypes()
		{
			var w = OpenType("4", 2);
			Assert.Equal(new[] { "Initial Deposit", "Additional Deposit", "At Cost", "Standard" }, Texts(w, "AF_2@AT"));
			Click(w, "AF_2@AT");
			Assert.Equal("~/BldgFeeTypesGridAddOn.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "ADEP", "BLD", "DEP", "INSAC", "PLN", "REINS", "REVAC" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Click(w, "REGULAR_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "BLD", "PLN", "REINS" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.Equal(new[] { "", "PLANREVIEW", "" }, Column(w, "gridFeeTypes", "gcProcess1"));
			Click(w, "ATCOST_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "Inspection", "Review" }, Column(w, "gridFeeTypes", "gcUsedFor"));
			Click(w, "INITIALDEPOSIT_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "PLANREVIEW" }, Column(w, "gridFeeTypes", "gcAdditionalMilestone"));
			Click(w, "ADDITIONALDEPOSIT_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "DEP" }, Column(w, "gridFeeTypes", "gcInitialDeposit"));

			Host.ExpandNode(w, Tree, "IPS_2@PS");
			Host.ExpandNode(w, Tree, "PS@3");
			Assert.Equal(new[] { "Initial Deposit", "Additional Deposit", "At Cost", "Standard" }, Texts(w, "PF_3*2@AT"));
			Click(w, "PF_3*2@AT");
			Assert.Equal("~/BldgFeeTypesGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "PLN" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Click(w, "REGULAR_3*2@PROCESSSTATE");
			Assert.Equal("~/BldgRegularFeeTypeGridMileStone.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "PLN" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Click(w, "ATCOST_3*2@PROCESSSTATE");
			Assert.Empty(Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void AFeeTypeOfEachKindIsMadeThroughItsFormsLookUpsAndListedWithItsAccessGroup()
		{
			var w = OpenType("5", 3);
			Click(w, "REGULAR_3@APPLICATIONTYPE");
			Request(w, "OnAddRegularFeeType");
			var form = Dialog();
			Assert.Equal("~/BldgFeeStandard.aspx", form.Url);
			form.ControlValues["ebFeeCode"] = "PL";
			Request(form, "OnFeeLibraryPopup", "ebFeeCode");
			Pick("gFeeLibrary", "gcFeeCode", "PLB");
			Request(form, "OnFeeGroupPopup", "ebFeeGroup");
			Pick("gSearchResults", "gc0", "PERMIT");
			Request(form, "OnFeeConditionFormulaPopup", "ebConditionFormula");
			Pick("gFormulas", "FormulaName", "Has Plumbing Work");
			form.ControlValues["ddbFeeQty"] = "QtyCalculationID";
			Request(form, "OnFeeQtySelect", "ddbFeeQty");
			Request(form, "OnFeeQtyCalcIDPopup", "uccQtySwap_uc_ebQtyCalcID");
			Pick("gFormulas", "FormulaName", "Number Of Fixtures");
			form.ControlValues["ddbFeeValue"] = "ValDecimalValue";
			Request(form, "OnFeeValueSelect", "ddbFeeValue");
			form.ControlValues["uccValueSwap_uc_ebValue"] = "75";
			Request(form, "OnSaveFeeType");
			Assert.True(form.Closed);
			Assert.Equal(new[] { "BLD", "PLB" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			var fee = FeeType(13);
			Assert.Equal(new[] { 5, 2, 11, 24 }, new[] { "FeeLibraryType", "FeeGroup", "AddOnConditionFormula", "QuantityFormula" }.Select(f => Key(fee[f])));
			Assert.Equal(75m, fee["Value"]);
			Assert.True(AccessId("Residential Addition", "PLB - Plumbing Permit Fee") > 0);

			Click(w, "ATCOST_3@APPLICATIONTYPE");
			Request(w, "OnAddAtCostFeeType");
			form = Dialog();
			form.ControlValues["ebFeeCode"] = "BLD";
			form.ControlValues["ebFeeDescription"] = "Building Permit Fee";
			Request(form, "OnSaveFeeType");
			Assert.Equal("The fee code is not a library fee of this kind of fee.", form.ValidationMessages.Single(m => m.Key == "ebFeeCode").Value);
			Assert.False(form.Closed);
			form.ControlValues["ebFeeCode"] = form.ControlValues["ebFeeDescription"] = "";
			Request(form, "OnFeeLibraryPopup", "ebFeeCode");
			Pick("gFeeLibrary", "gcFeeCode", "INSAC");
			form.ControlValues["ddbTestUsedFor"] = "Inspection";
			Request(form, "SwapAtCostSetup", "ddbTestUsedFor");
			Assert.Equal("~/BldgFeeAtCostInspectionGrid.ascx", form.Swaps["uccSwapInspectionReview"]);
			for (int i = 0; i < 2; i++)
			{
				Request(form, "OnFeeInspectionTypePopup", "uccSwapInspectionReview_uc_gridFeeTypeInspection");
				Pick("gInspectionTypes", "gcKey", 7);
			}
			Assert.Equal("Inspection Type already exists within this Fee Type.", LastMessage);
			Assert.Equal(new[] { "FINAL" }, Column(form, "gridFeeTypeInspection", "gcCode"));
			form.ControlValues["ddbFeeValue"] = "ValCalculationID";
			Request(form, "OnAtCostFeeQtyValueSwap", "ddbFeeValue");
			Request(form, "OnFeeInspectionValueCalcIDPopup", "uccValueSwap_uc_ebInspectionValueCalcID");
			Pick("gFormulas", "FormulaName", "Inspection Flat Amount");
			Request(form, "OnSaveFeeType");
			Assert.True(form.Closed);
			Assert.Equal(new[] { "INSAC" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.Equal(new[] { 8, 28, 1 }, new[] { "FeeLibraryType", "ValueFormula", "UsedFor" }.Select(f => Key(FeeType(14)[f])));
			Assert.Equal(7, Key(Store.Table("FeeInspectionTypeLink").Single(r => Key(r["FeeType"]) == 14)["InspectionType"]));

			Click(w, "INITIALDEPOSIT_3@APPLICATIONTYPE");
			Request(w, "OnAddInitialFeeType");
			form = Dialog();
			Request(form, "OnFeeLibraryPopup", "ebFeeCode");
			Pick("gFeeLibrary", "gcFeeCode", "PRDEP");
			Request(form, "OnProcessStateInitialFeePopup", "edAdditionalMilestone");
			Pick("gMilestones", "gcCode", "ISSUED");
			form.ControlValues["ddMinBalance"] = "QtyCalculationID";
			Request(form, "OnFeeMinBalanceSelect", "ddMinBalance");
			Request(form, "OnFeeMinBalanceValueCalcIDPopup", "uccMinBal_uc_ebMinBalanceCalcID");
			Pick("gFormulas", "FormulaName", "Minimum Balance 500");
			Request(form, "OnSaveFeeType");
			Assert.Equal(new[] { "PRDEP" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.Equal(new[] { 11, 7, 26 }, new[] { "FeeLibraryType", "AdditionalDepositMilestone", "MinimumBalanceFormula" }.Select(f => Key(FeeType(15)[f])));

			Click(w, "ADDITIONALDEPOSIT_3@APPLICATIONTYPE");
			Request(w, "OnAddAdditionalFeeType");
			form = Dialog();
			Request(form, "OnFeeLibraryPopup", "ebFeeCode");
			Pick("gFeeLibrary", "gcFeeCode", "ADEP");
			Request(form, "OnInitialDepositFeeTypePopup", "ebInitialDepositFee");
			Pick("gFees", "gcFeeCode", "PRDEP");
			Assert.Equal("Plan Review Deposit", form.ControlValues["ebInitialDepositFee"]);
			Request(form, "OnSaveFeeType");
			Assert.Equal(new[] { "ADEP" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.Equal(11, Key(FeeType(16)["InitialDepositFeeLibraryType"]));

			Host.ExpandNode(w, Tree, "IPS_3@PS");
			Host.ExpandNode(w, Tree, "PS@7");
			Host.ClickNode(w, Tree, "PF_7*3@AT", "OnAddFeeType");
			form = Dialog();
			Assert.Equal("ISSUED", form.ControlValues["ebProcessState"]);
			Request(form, "OnFeeLibraryPopup", "ebFeeCode");
			Pick("gFeeLibrary", "gcFeeCode", "ELE");
			Request(form, "OnSaveFeeType");
			Assert.True(form.Closed);
			Assert.Equal(7, Key(FeeType(17)["AddOnProcessState"]));
			Assert.True(AccessId("Residential Addition", "ELE - Electrical Permit Fee") > 0);
		}

		[Fact]
		public void AnOpenedFeeTypeSavesItsChangesAndADeletedOneTakesItsAccessGroupButOneInUseStays()
		{
			var w = OpenType("4", 2);
			Click(w, "REGULAR_2@APPLICATIONTYPE");
			GridState grid = Grid(w, "gridFeeTypes");
			Host.GridAction(w, grid.ID, "dblclick", RowOf(grid, 2));
			var form = Dialog();
			Assert.Equal(new[] { "BLD", "PERMIT" }, new[] { form.ControlValues["ebFeeCode"], form.ControlValues["ebFeeGroup"] });
			form.ControlValues["ebFeeCode"] = form.ControlValues["ebFeeDescription"] = "";
			Request(form, "OnFeeLibraryPopup", "ebFeeCode");
			Pick("gFeeLibrary", "gcFeeCode", "MEC");
			form.ControlValues["ebFeeGroup"] = "MISC";
			Request(form, "OnSaveFeeType");
			Assert.True(form.Closed);
			Assert.Equal(new[] { "MEC", "PLN", "REINS" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.Equal(new[] { 6, 4 }, new[] { "FeeLibraryType", "FeeGroup" }.Select(f => Key(FeeType(2)[f])));
			Assert.True(GroupId("Single Family Dwelling", "MEC - Mechanical Permit Fee") > 0);
			Assert.Equal(0, GroupId("Single Family Dwelling", "BLD - Building Permit Fee"));

			grid = Grid(w, "gridFeeTypes");
			Host.GridAction(w, grid.ID, "delete", RowOf(grid, 8));
			Assert.Equal("The fee type cannot be deleted: it is used by fees.", LastMessage);
			Host.GridAction(w, grid.ID, "delete", RowOf(grid, 3));
			Assert.Equal(new[] { "MEC", "REINS" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.DoesNotContain(Store.Table("FeeType"), r => Key(r["FeeTypeKey"]) == 3);
			Assert.Equal(0, GroupId("Single Family Dwelling", "PLN - Plan Review Fee"));
		}

		[Fact]
		public void FeeGroupsAreListedWithTheirFeeTypesMadeRenamedAndDeletedButNotWhileTheyHoldFeeTypes()
		{
			var w = OpenView(PM);
			Host.ExpandNode(w, Tree, "treeNodeFeeSchedules");
			Assert.Equal(new[] { "PERMIT - Permit fees", "DEPOSIT - Deposits", "MISC - Miscellaneous fees" }, Texts(w, "treeNodeFeeSchedules"));
			Host.ExpandNode(w, Tree, "DEPOSIT@FS");
			Assert.Equal(new[] { "Initial Deposit", "Additional Deposit", "Plan Review Deposit" }, Texts(w, "DEPOSIT@FS"));
			Assert.True(w.Tree(Tree).Node("MISC@FS").Leaf);

			Host.ClickNode(w, Tree, "treeNodeFeeSchedules", "OnAddFeeGroup");
			var form = Dialog();
			form.ControlValues["ebFeeGroup"] = "PLAN";
			form.ControlValues["ebDescription"] = "Plan fees";
			Request(form, "OnSaveFeeGroup");
			Assert.True(form.Closed);
			Assert.Equal("PLAN - Plan fees", Texts(w, "treeNodeFeeSchedules").Last());

			Host.ClickNode(w, Tree, "PLAN@FS", "OnUpdateFeeGroup");
			form = Dialog();
			Assert.False(((EditBox)form.Page.FindControlDeep("ebFeeGroup")).Enabled);
			form.ControlValues["ebDescription"] = "Plan review fees";
			Request(form, "OnSaveFeeGroup");
			Assert.Equal("PLAN - Plan review fees", Texts(w, "treeNodeFeeSchedules").Last());
			Assert.Equal("Plan review fees", Store.Table("FeeGroup").Single(r => (string)r["Code"] == "PLAN")["Description"]);

			Host.ClickNode(w, Tree, "PERMIT@FS", "OnUpdateFeeGroup");
			Assert.Equal("The selected fee group has fee(s)", LastMessage);
			Host.ClickNode(w, Tree, "PERMIT@FS", "OnDeleteFeeGroup");
			Assert.Equal("Remove the child nodes before deleting this fee group.", LastMessage);
			Host.ClickNode(w, Tree, "PLAN@FS", "OnDeleteFeeGroup");
			Assert.Equal(new[] { "PERMIT@FS", "DEPOSIT@FS", "MISC@FS" }, Children(w, Tree, "treeNodeFeeSchedules"));
			Assert.DoesNotContain(Store.Table("FeeGroup"), r => (string)r["Code"] == "PLAN");
		}

		[Fact]
		public void AFeeTypeOrFeeGroupThatExistsIsNotMadeAgain()
		{
			var w = OpenType("4", 2);
			Click(w, "REGULAR_2@APPLICATIONTYPE");
			Request(w, "OnAddRegularFeeType");
			var form = Dialog();
			form.ControlValues["ebFeeCode"] = "BLD";
			Request(form, "OnFeeLibraryPopup", "ebFeeCode");
			Pick("gFeeLibrary", "gcFeeCode", "BLD");
			Request(form, "OnSaveFeeType");
			Assert.Equal("Fee Type Building Permit Fee already exists.", LastMessage);
			Assert.False(form.Closed);

			Host.ClickNode(w, Tree, "treeNodeFeeSchedules", "OnAddFeeGroup");
			form = Dialog();
			form.ControlValues["ebFeeGroup"] = "MISC";
			Request(form, "OnSaveFeeGroup");
			Assert.Equal("Fee Group MISC already exists.", LastMessage);
			Assert.Equal(3, Store.Table("FeeGroup").Count);
		}
	}
}
