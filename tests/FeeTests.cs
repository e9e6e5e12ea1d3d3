/*
 * Exercises the process manager's fee setup through its tree. Fee-kind nodes swap a fee-type grid
 * into uccTypes and fill it. Add rules open one of four fee forms whose look-ups fill library fee,
 * group, formulas, milestone, deposit and inspection types. Saves are checked against stored
 * FeeType rows and against access groups named after application type and fee. New fee types are
 * read back as keys 13 to 17, in the order they are saved.
 */
using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>The process manager's fees: the Fees nodes and their grids, the four fee forms with their look-ups, the fee groups.</summary>
	public class FeeTests : ProcessManagerTest
	{
		/// <summary>
		/// Key reads a stored column as an int. GroupId and AccessId build paths under the
		/// application type's Fee folder, and AccessId repeats the fee name as folder and item,
		/// e.g. .../Residential Addition/Fee/ELE - Electrical Permit Fee/ELE - Electrical Permit
		/// Fee.
		/// </summary>
		static int Key(object value) => Converter.CastToInt(value);
		static Dictionary<string, object> FeeType(int key) => Stored("FeeType", "FeeTypeKey", key);
		static int GroupId(string type, string fee) => GroupId("CDR/Building/Application Types/" + type + "/Fee/" + fee);
		static int AccessId(string type, string fee) => AccessId("CDR/Building/Application Types/" + type + "/Fee/" + fee + "/" + fee);

		[Fact]
		public void TheFeesNodesListTheFourKindsAndEachKindShowsItsFeeTypes()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT");
			Assert.Equal(new[] { "Initial Deposit", "Additional Deposit", "At Cost", "Standard" }, Texts(w, "AF_2@AT"));
			Click(w, "AF_2@AT");
			// Clicking the application type's fees node swaps the AddOn fee-type grid into
			// uccTypes and lists every fee type of that type in code order; each kind node below
			// narrows the list.
			Assert.Equal("~/BldgFeeTypesGridAddOn.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "ADEP", "BLD", "DEP", "INSAC", "PLN", "REINS", "REVAC" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Click(w, "REGULAR_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "BLD", "PLN", "REINS" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			// gcProcess1 is empty for fee types without a process state; of these three, only PLN
			// has PLANREVIEW.
			Assert.Equal(new[] { "", "PLANREVIEW", "" }, Column(w, "gridFeeTypes", "gcProcess1"));
			Click(w, "ATCOST_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "Inspection", "Review" }, Column(w, "gridFeeTypes", "gcUsedFor"));
			Click(w, "INITIALDEPOSIT_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "PLANREVIEW" }, Column(w, "gridFeeTypes", "gcAdditionalMilestone"));
			Click(w, "ADDITIONALDEPOSIT_2@APPLICATIONTYPE");
			Assert.Equal(new[] { "DEP" }, Column(w, "gridFeeTypes", "gcInitialDeposit"));

			// Expanding these two nodes runs the tree's load rule for each, which is what brings
			// in the process state's fees node PF_3*2@AT.
			Host.ExpandNode(w, Tree, "IPS_2@PS");
			Host.ExpandNode(w, Tree, "PS@3");
			Assert.Equal(new[] { "Initial Deposit", "Additional Deposit", "At Cost", "Standard" }, Texts(w, "PF_3*2@AT"));
			Click(w, "PF_3*2@AT");
			// At the process state level the plain grid control is swapped in, and its regular
			// kind uses the milestone grid.
			Assert.Equal("~/BldgFeeTypesGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "PLN" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Click(w, "REGULAR_3*2@PROCESSSTATE");
			Assert.Equal("~/BldgRegularFeeTypeGridMileStone.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "PLN" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Click(w, "ATCOST_3*2@PROCESSSTATE");
			Assert.Empty(Column(w, "gridFeeTypes", "gcFeeCode"));
			// The empty at-cost list came without any message.
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void AFeeTypeOfEachKindIsMadeThroughItsFormsLookUpsAndListedWithItsAccessGroup()
		{
			var w = OpenPM("2@AT", "5@AT", "TYPE_3@AT");
			Click(w, "REGULAR_3@APPLICATIONTYPE");
			Host.Invoke(w, "OnAddRegularFeeType");
			var form = ShowForm(Host.Target);
			Assert.Equal("~/BldgFeeStandard.aspx", form.Url);
			form.ControlValues["ebFeeCode"] = "PL";
			// Each look-up rule is posted with the name of the field it serves, and a row is
			// picked by a column value. The save stores the picks as keys, read back below from
			// fee type 13.
			Pick(Post(form, "OnFeeLibraryPopup", "ebFeeCode"), "gFeeLibrary", "gcFeeCode", "PLB");
			Pick(Post(form, "OnFeeGroupPopup", "ebFeeGroup"), "gSearchResults", "gc0", "PERMIT");
			Pick(Post(form, "OnFeeConditionFormulaPopup", "ebConditionFormula"), "gFormulas", "FormulaName", "Has Plumbing Work");
			// Choosing a dropdown entry and posting its select rule swaps in the matching panel;
			// controls inside a swapped panel are addressed as container_uc_id.
			form.ControlValues["ddbFeeQty"] = "QtyCalculationID";
			Post(form, "OnFeeQtySelect", "ddbFeeQty");
			Pick(Post(form, "OnFeeQtyCalcIDPopup", "uccQtySwap_uc_ebQtyCalcID"), "gFormulas", "FormulaName", "Number Of Fixtures");
			form.ControlValues["ddbFeeValue"] = "ValDecimalValue";
			Post(form, "OnFeeValueSelect", "ddbFeeValue");
			form.ControlValues["uccValueSwap_uc_ebValue"] = "75";
			Post(form, "OnSaveFeeType");
			Assert.True(form.Closed);
			Assert.Equal(new[] { "BLD", "PLB" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			var fee = FeeType(13);
			// Keys 5, 2, 11 and 24 follow from picking PLB, PERMIT, Has Plumbing Work and Number
			// Of Fixtures, and the typed value 75 is stored as the decimal 75m.
			Assert.Equal(new[] { 5, 2, 11, 24 }, new[] { "FeeLibraryType", "FeeGroup", "AddOnConditionFormula", "QuantityFormula" }.Select(f => Key(fee[f])));
			Assert.Equal(75m, fee["Value"]);
			Assert.True(AccessId("Residential Addition", "PLB - Plumbing Permit Fee") > 0);

			Click(w, "ATCOST_3@APPLICATIONTYPE");
			Host.Invoke(w, "OnAddAtCostFeeType");
			form = ShowForm(Host.Target);
			form.ControlValues["ebFeeCode"] = "BLD";
			form.ControlValues["ebFeeDescription"] = "Building Permit Fee";
			Post(form, "OnSaveFeeType");
			// A hand-typed BLD is refused for an at-cost fee type. The chained assignment then
			// empties both code and description before the look-up.
			Assert.Equal("The fee code is not a library fee of this kind of fee.", form.ValidationMessages.Single(m => m.Key == "ebFeeCode").Value);
			Assert.False(form.Closed);
			form.ControlValues["ebFeeCode"] = form.ControlValues["ebFeeDescription"] = "";
			Pick(Post(form, "OnFeeLibraryPopup", "ebFeeCode"), "gFeeLibrary", "gcFeeCode", "INSAC");
			form.ControlValues["ddbTestUsedFor"] = "Inspection";
			Post(form, "SwapAtCostSetup", "ddbTestUsedFor");
			Assert.Equal("~/BldgFeeAtCostInspectionGrid.ascx", form.Swaps["uccSwapInspectionReview"]);
			// The same inspection type, key 7, is picked twice. The second pick is refused with a
			// message, and the grid keeps one FINAL row.
			for (int i = 0; i < 2; i++)
			{
				Pick(Post(form, "OnFeeInspectionTypePopup", "uccSwapInspectionReview_uc_gridFeeTypeInspection"), "gInspectionTypes", "gcKey", 7);
			}
			Assert.Equal("Inspection Type already exists within this Fee Type.", LastMessage);
			Assert.Equal(new[] { "FINAL" }, Column(form, "gridFeeTypeInspection", "gcCode"));
			form.ControlValues["ddbFeeValue"] = "ValCalculationID";
			Post(form, "OnAtCostFeeQtyValueSwap", "ddbFeeValue");
			Pick(Post(form, "OnFeeInspectionValueCalcIDPopup", "uccValueSwap_uc_ebInspectionValueCalcID"), "gFormulas", "FormulaName", "Inspection Flat Amount");
			Post(form, "OnSaveFeeType");
			Assert.True(form.Closed);
			Assert.Equal(new[] { "INSAC" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			// Used-for Inspection is stored as 1, and the inspection type goes into a
			// FeeInspectionTypeLink row for fee type 14.
			Assert.Equal(new[] { 8, 28, 1 }, new[] { "FeeLibraryType", "ValueFormula", "UsedFor" }.Select(f => Key(FeeType(14)[f])));
			Assert.Equal(7, Key(Store.Table("FeeInspectionTypeLink").Single(r => Key(r["FeeType"]) == 14)["InspectionType"]));

			Click(w, "INITIALDEPOSIT_3@APPLICATIONTYPE");
			Host.Invoke(w, "OnAddInitialFeeType");
			form = ShowForm(Host.Target);
			Pick(Post(form, "OnFeeLibraryPopup", "ebFeeCode"), "gFeeLibrary", "gcFeeCode", "PRDEP");
			// ISSUED is stored as milestone key 7, and the minimum balance formula as 26.
			Pick(Post(form, "OnProcessStateInitialFeePopup", "edAdditionalMilestone"), "gMilestones", "gcCode", "ISSUED");
			form.ControlValues["ddMinBalance"] = "QtyCalculationID";
			Post(form, "OnFeeMinBalanceSelect", "ddMinBalance");
			Pick(Post(form, "OnFeeMinBalanceValueCalcIDPopup", "uccMinBal_uc_ebMinBalanceCalcID"), "gFormulas", "FormulaName", "Minimum Balance 500");
			Post(form, "OnSaveFeeType");
			Assert.Equal(new[] { "PRDEP" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.Equal(new[] { 11, 7, 26 }, new[] { "FeeLibraryType", "AdditionalDepositMilestone", "MinimumBalanceFormula" }.Select(f => Key(FeeType(15)[f])));

			Click(w, "ADDITIONALDEPOSIT_3@APPLICATIONTYPE");
			Host.Invoke(w, "OnAddAdditionalFeeType");
			form = ShowForm(Host.Target);
			Pick(Post(form, "OnFeeLibraryPopup", "ebFeeCode"), "gFeeLibrary", "gcFeeCode", "ADEP");
			Pick(Post(form, "OnInitialDepositFeeTypePopup", "ebInitialDepositFee"), "gFees", "gcFeeCode", "PRDEP");
			// The field shows the picked deposit's description, while the save stores its library
			// key 11, the same PRDEP library as fee type 15.
			Assert.Equal("Plan Review Deposit", form.ControlValues["ebInitialDepositFee"]);
			Post(form, "OnSaveFeeType");
			Assert.Equal(new[] { "ADEP" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.Equal(11, Key(FeeType(16)["InitialDepositFeeLibraryType"]));

			Host.ExpandNode(w, Tree, "IPS_3@PS");
			Host.ExpandNode(w, Tree, "PS@7");
			// Passing OnAddFeeType makes ClickNode run that rule instead of the tree's click rule.
			// The form starts on the process state ISSUED, stored as key 7.
			Host.ClickNode(w, Tree, "PF_7*3@AT", "OnAddFeeType");
			form = ShowForm(Host.Target);
			Assert.Equal("ISSUED", form.ControlValues["ebProcessState"]);
			Pick(Post(form, "OnFeeLibraryPopup", "ebFeeCode"), "gFeeLibrary", "gcFeeCode", "ELE");
			Post(form, "OnSaveFeeType");
			Assert.True(form.Closed);
			Assert.Equal(7, Key(FeeType(17)["AddOnProcessState"]));
			Assert.True(AccessId("Residential Addition", "ELE - Electrical Permit Fee") > 0);
		}

		[Fact]
		public void AnOpenedFeeTypeSavesItsChangesAndADeletedOneTakesItsAccessGroupButOneInUseStays()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT");
			// Clicks the kind node, double-clicks the grid row with the given key and shows the
			// form the rule opened.
			Welririx.UI.Web.AppletWindow Open(string node, int key)
			{
				Click(w, node);
				Host.GridAction(w, Grid(w, "gridFeeTypes").ID, "dblclick", RowId(w, "gridFeeTypes", null, key));
				return ShowForm(Host.Target);
			}
			// each form opens with the kinds the fee type holds (its formula, else its value) and their panels
			FeeType(4)["ValueFormula"] = 28;
			// The stored rows are changed before opening so the forms show those values: formula
			// 28 for the at-cost value, and 500 as the minimum balance.
			FeeType(6)["MinimumBalance"] = 500m;
			var form = Open("ATCOST_2@APPLICATIONTYPE", 4);
			Assert.Equal(new object[] { "ValCalculationID", "~/BldgFeeAtCostInspectionValueFormula.ascx", "Inspection Flat Amount" },
				new[] { form.ControlValues["ddbFeeValue"], form.Swaps["uccValueSwap"], form.ControlValues["uccValueSwap_uc_ebInspectionValueCalcID"] });
			Post(form, "CloseModalView");
			form = Open("INITIALDEPOSIT_2@APPLICATIONTYPE", 6);
			Assert.Equal(new object[] { "QtyDecimalValue", "~/BldgFeeInitialValueMinBalanceQty.ascx", "500" },
				new[] { form.ControlValues["ddMinBalance"], form.Swaps["uccMinBal"], form.ControlValues["uccMinBal_uc_ebMinimumBalance"] });
			Post(form, "CloseModalView");
			FeeType(2)["Quantity"] = 3m;
			FeeType(2)["ValueFormula"] = 24;
			form = Open("REGULAR_2@APPLICATIONTYPE", 2);
			Assert.Equal(new[] { "BLD", "PERMIT" }, new[] { form.ControlValues["ebFeeCode"], form.ControlValues["ebFeeGroup"] });
			// Quantity 3 without a formula shows as a decimal value and formula 24 as a
			// calculation id, each with its own panel.
			Assert.Equal(new object[] { "QtyDecimalValue", "ValCalculationID", "~/BldgFeeSetupQty.ascx", "~/BldgFeeSetupValueCalcID.ascx", "3" },
				new[] { form.ControlValues["ddbFeeQty"], form.ControlValues["ddbFeeValue"], form.Swaps["uccQtySwap"], form.Swaps["uccValueSwap"], form.ControlValues["uccQtySwap_uc_ebQuantity"] });
			form.ControlValues["ebFeeCode"] = form.ControlValues["ebFeeDescription"] = "";
			Pick(Post(form, "OnFeeLibraryPopup", "ebFeeCode"), "gFeeLibrary", "gcFeeCode", "MEC");
			form.ControlValues["ebFeeGroup"] = "MISC";
			Post(form, "OnSaveFeeType");
			Assert.True(form.Closed);
			Assert.Equal(new[] { "MEC", "PLN", "REINS" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			// Code MEC and group MISC are stored as keys 6 and 4, while quantity and value formula
			// keep 3 and 24.
			Assert.Equal(new[] { 6, 4, 3, 24 }, new[] { "FeeLibraryType", "FeeGroup", "Quantity", "ValueFormula" }.Select(f => Key(FeeType(2)[f])));
			// Changing the code renames the access group: one for MEC exists and the BLD one is
			// gone.
			Assert.True(GroupId("Single Family Dwelling", "MEC - Mechanical Permit Fee") > 0);
			Assert.Equal(0, GroupId("Single Family Dwelling", "BLD - Building Permit Fee"));

			// A fee that refers to fee type 8 makes its delete refused. Fee type 3 (PLN) has no
			// such fee, so its row and its access group go.
			new Fee { FeeType = 8, ProductFamily = (int)Welririx.Common.ProductFamilies.BU }.Add();
			Host.GridAction(w, Grid(w, "gridFeeTypes").ID, "delete", RowId(w, "gridFeeTypes", null, 8));
			Assert.Equal("The fee type cannot be deleted: it is used by fees.", LastMessage);
			Host.GridAction(w, Grid(w, "gridFeeTypes").ID, "delete", RowId(w, "gridFeeTypes", null, 3));
			Assert.Equal(new[] { "MEC", "REINS" }, Column(w, "gridFeeTypes", "gcFeeCode"));
			Assert.DoesNotContain(Store.Table("FeeType"), r => Key(r["FeeTypeKey"]) == 3);
			Assert.Equal(0, GroupId("Single Family Dwelling", "PLN - Plan Review Fee"));
		}

		[Fact]
		public void FeeGroupsAreListedWithTheirFeeTypesMadeUnlessTheyExistRenamedAndDeletedUnlessTheyHoldFeeTypes()
		{
			var w = OpenPM();
			Host.ExpandNode(w, Tree, "treeNodeFeeSchedules");
			Assert.Equal(new[] { "PERMIT - Permit fees", "DEPOSIT - Deposits", "MISC - Miscellaneous fees" }, Texts(w, "treeNodeFeeSchedules"));
			Host.ExpandNode(w, Tree, "DEPOSIT@FS");
			Assert.Equal(new[] { "Initial Deposit", "Additional Deposit", "Plan Review Deposit" }, Texts(w, "DEPOSIT@FS"));
			Assert.True(w.Tree(Tree).Node("MISC@FS").Leaf);

			Host.ClickNode(w, Tree, "treeNodeFeeSchedules", "OnAddFeeGroup");
			var form = ShowForm(Host.Target);
			form.ControlValues["ebFeeGroup"] = "MISC";
			Post(form, "OnSaveFeeGroup");
			// A duplicate code is refused and nothing is added: the FeeGroup table still has three
			// rows.
			Assert.Equal("Fee Group MISC already exists.", LastMessage);
			Assert.Equal(3, Store.Table("FeeGroup").Count);
			form.ControlValues["ebFeeGroup"] = "PLAN";
			form.ControlValues["ebDescription"] = "Plan fees";
			Post(form, "OnSaveFeeGroup");
			Assert.True(form.Closed);
			Assert.Equal("PLAN - Plan fees", Texts(w, "treeNodeFeeSchedules").Last());

			Host.ClickNode(w, Tree, "PLAN@FS", "OnUpdateFeeGroup");
			form = ShowForm(Host.Target);
			// When updating, the code box is disabled, so only the description changes.
			Assert.False(((EditBox)form.Page.FindControlDeep("ebFeeGroup")).Enabled);
			form.ControlValues["ebDescription"] = "Plan review fees";
			Post(form, "OnSaveFeeGroup");
			Assert.Equal("PLAN - Plan review fees", Texts(w, "treeNodeFeeSchedules").Last());
			Assert.Equal("Plan review fees", Store.Table("FeeGroup").Single(r => (string)r["Code"] == "PLAN")["Description"]);

			Host.ClickNode(w, Tree, "PERMIT@FS", "OnUpdateFeeGroup");
			// PERMIT holds fee types, so both update and delete are refused with a message. PLAN,
			// which is empty, is deleted and its node leaves the tree.
			Assert.Equal("The selected fee group has fee(s)", LastMessage);
			Host.ClickNode(w, Tree, "PERMIT@FS", "OnDeleteFeeGroup");
			Assert.Equal("Remove the child nodes before deleting this fee group.", LastMessage);
			Host.ClickNode(w, Tree, "PLAN@FS", "OnDeleteFeeGroup");
			Assert.Equal(new[] { "PERMIT@FS", "DEPOSIT@FS", "MISC@FS" }, Children(w, Tree, "treeNodeFeeSchedules"));
			Assert.DoesNotContain(Store.Table("FeeGroup"), r => (string)r["Code"] == "PLAN");
		}

		[Fact]
		public void AFeeTypeThatExistsIsNotMadeAgain()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT");
			Click(w, "REGULAR_2@APPLICATIONTYPE");
			Host.Invoke(w, "OnAddRegularFeeType");
			var form = ShowForm(Host.Target);
			// BLD already has a fee type under this application type, so the save is refused and
			// the form stays open.
			form.ControlValues["ebFeeCode"] = "BLD";
			Pick(Post(form, "OnFeeLibraryPopup", "ebFeeCode"), "gFeeLibrary", "gcFeeCode", "BLD");
			Post(form, "OnSaveFeeType");
			Assert.Equal("Fee Type Building Permit Fee already exists.", LastMessage);
			Assert.False(form.Closed);
		}
	}
}
