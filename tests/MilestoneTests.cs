/*
 * Drives the process manager's screens through the test host and checks both what the windows show
 * and what ends up in the store's tables. Each test opens the manager at a tree path and moves to
 * a node's page or dialog. It fills boxes or grid rows through their pick-lists, calls the page's
 * handlers by name, and then asserts on grid columns, cell validation messages and stored rows.
 * The helpers read a cell's message or the bound milestone or status-check component, and
 * FillMilestone, SaveFlags and ChooseKind repeat dialog steps that several tests share. Several
 * tests end by asserting the host's message list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Search;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>The process manager's milestones, their status checks and application types, and an application type's status codes.</summary>
	public class MilestoneTests : ProcessManagerTest
	{
		/// <summary>
		/// Validation messages are keyed by the grid's ID, an exclamation mark and the column name.
		/// Several may share a key, so the last one is taken, and null comes back when the cell has
		/// none.
		/// </summary>
		string CellMessage(AppletWindow w, string grid, string column) =>
			w.ValidationMessages.Where(m => m.Key == Grid(w, grid).ID + "!" + column).Select(m => m.Value).LastOrDefault();

		/// <summary>
		/// The cast assumes the component registered under that ID implements the milestone
		/// interface. The default ID serves the milestone dialog, while the application type detail
		/// page passes ApplicationTypeProcessState.
		/// </summary>
		static IApplicationProcessState Milestone(AppletWindow w, string id = "ApplicationProcessState") => (IApplicationProcessState)w.Applet.CompList.GetByID(id);
		static IProcessStateStatusCheck Check(AppletWindow w) => (IProcessStateStatusCheck)w.Applet.CompList.GetByID("ProcessStateStatusCheck");

		[Fact]
		public void AnApplicationTypesStatusCodesAreListedAddedThroughTheSearchAndDeleted()
		{
			// The path opens application type 3, and clicking its node swaps the status-code grid
			// into uccTypes. The grid lists the type's three codes sorted by code.
			var w = Click(OpenPM("2@AT", "5@AT", "TYPE_3@AT", "CAF_3@AT"), "SCAT_3@AT");
			Assert.Equal("~/BldgStatusCodesGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "APPLIED", "FINALED", "ISSUED" }, Column(w, "gStatusCodes", "gcCode"));

			// The search window is opened through the code cell's lookup. The pick fills the row,
			// and the grid's save action stores it: the link asserted below has status code key 3
			// for INREVIEW.
			AppletWindow search = LookUp(w, "gStatusCodes!gcCode", "OnStatusCodePopup");
			Pick(search, SearchPage.ResultsGridId, "gc0", "INREVIEW");
			Host.GridAction(w, Grid(w, "gStatusCodes").ID, "save");
			// Rows stay sorted by code after the add, and the description column follows the same
			// order.
			Assert.Equal(new[] { "APPLIED", "FINALED", "INREVIEW", "ISSUED" }, Column(w, "gStatusCodes", "gcCode"));
			Assert.Equal(new[] { "Application received", "Final inspection passed", "Plans in review", "Permit issued" }, Column(w, "gStatusCodes", "gcDescription"));
			Assert.Contains(Store.Table("StatusCodeLink"), r => Converter.CastToInt(r["BuildingTypeKey"]) == 3 && Converter.CastToInt(r["StatusCode"]) == 3);

			// An unknown code and a code already linked to the type are each refused with a
			// message on the code cell. The link count for type 3 stays at four.
			SaveRow(w, "gStatusCodes", "gcCode", "NOPE");
			Assert.Equal("Invalid Status Code", CellMessage(w, "gStatusCodes", "gcCode"));
			SaveRow(w, "gStatusCodes", "gcCode", "ISSUED");
			Assert.Equal("The Status Code has already been defined for this Application Type", CellMessage(w, "gStatusCodes", "gcCode"));
			Assert.Equal(4, Store.Table("StatusCodeLink").Count(r => Converter.CastToInt(r["BuildingTypeKey"]) == 3));

			// The row is deleted by its row ID, which removes just that code's link; the other
			// three stay.
			Host.GridAction(w, Grid(w, "gStatusCodes").ID, "delete", RowId(w, "gStatusCodes", "gcCode", "INREVIEW"));
			Assert.Equal(new[] { "APPLIED", "FINALED", "ISSUED" }, Column(w, "gStatusCodes", "gcCode"));
			Assert.DoesNotContain(Store.Table("StatusCodeLink"), r => Converter.CastToInt(r["BuildingTypeKey"]) == 3 && Converter.CastToInt(r["StatusCode"]) == 3);
			Assert.Empty(Host.Messages);
		}

		/// <summary>Fills the milestone window as the user does: the code typed, the status, formula and default next milestone through their pick-lists (bound boxes: what the binding writes is set too).</summary>
		void FillMilestone(AppletWindow dialog, string code, string status, string formula, string next)
		{
			dialog.ControlValues["ebProcessState"] = code;
			Milestone(dialog).Code = code;
			// Each pick goes through the handler that opens that box's pick-list, then chooses a
			// row by code or formula name in that list's grid.
			Pick(LookUp(dialog, "ebApplicationStatus", "OnRuleStatusSearch"), "gStatusCodes", "gcCode", status);
			Pick(LookUp(dialog, "ebNextStateFormula", "OnNextStateFormulaPopup"), "gFormulas", "FormulaName", formula);
			Pick(LookUp(dialog, "ebDefaultNextState", "OnProcessDefultMileStone"), "gMilestones", "gcCode", next);
			// Copies the code the pick left in ebDefaultNextState onto the component's default
			// next milestone. That object must already exist, because only its Code is set here.
			Milestone(dialog).DefaultNextState.Code = (string)dialog.ControlValues["ebDefaultNextState"];
		}

		void SaveFlags(AppletWindow dialog, bool initial, bool completed)
		{
			// Each chained assignment sets the component flag and the check box to the same value.
			// The save handler then runs, and the caller asserts whether the dialog closed or a
			// message was left.
			dialog.ControlValues["cbInitialProcessState"] = Milestone(dialog).IsInitialProcessState = initial;
			dialog.ControlValues["cbCompletedProcessState"] = Milestone(dialog).IsCompletedProcessState = completed;
			Host.Invoke(dialog, "OnProcessStateSave");
		}

		[Fact]
		public void AMilestoneIsCreatedWithItsPicksOpenedChangedAndDeleted()
		{
			// Opens application type 2 down to its milestones node. The create item of that node's
			// menu opens the milestone dialog page.
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS");
			var dialog = Menu(w, "IPS_2@PS", "OnCreateProcessState");
			Assert.Equal("~/BldgProcessManagerProcessState.aspx", dialog.Url);
			FillMilestone(dialog, "INSPECT", "ISSUED", "Issue When Fees Paid", "FINALED");
			Assert.Equal(new object[] { "ISSUED", "Issue When Fees Paid", "FINALED" }, new[] { "ebApplicationStatus", "ebNextStateFormula", "ebDefaultNextState" }.Select(k => dialog.ControlValues[k]));
			Milestone(dialog).DisplayOrder = 5;
			// Type 2 already has an initial and a completed milestone, so saving with either flag
			// set leaves the matching message. The messages are cleared so LastMessage below can
			// only come from later steps.
			SaveFlags(dialog, true, false);
			Assert.Equal("Application Type already has an Initial Milestone", LastMessage);
			SaveFlags(dialog, false, true);
			Assert.Equal("Application Type already has a Completed Milestone", LastMessage);
			Host.Messages.Clear();
			SaveFlags(dialog, false, false);
			Assert.True(dialog.Closed);
			// The new milestone is appended after the type's four milestones in the tree, and its
			// stored row gets key 11.
			Assert.Equal(new[] { "APPLIED", "PLANREVIEW", "ISSUED", "FINALED", "INSPECT" }, Texts(w, "IPS_2@PS"));
			var added = Stored("ApplicationProcessState", "ProcessStateKey", 11);
			// Code is compared as stored and the other fields as integers: application type 2,
			// status key 4 for ISSUED, formula key 2 for Issue When Fees Paid, and default next
			// milestone key 5 for FINALED.
			Assert.Equal(new object[] { "INSPECT", 2, 4, 2, 5 }, new[] { "Code", "ApplicationType", "BuildingApplicationStatus", "NextStateFormula", "DefaultNextState" }.Select(f => f == "Code" ? added[f] : Converter.CastToInt(added[f])));

			dialog = Menu(w, "IPS_2@PS", "OnCreateProcessState");
			// A second milestone coded ISSUED on the same type is refused, and the dialog stays
			// open. After cancel the table still has eleven rows, so nothing was stored.
			FillMilestone(dialog, "ISSUED", "ISSUED", "Issue When Fees Paid", "FINALED");
			SaveFlags(dialog, false, false);
			Assert.Equal("Milestone ISSUED already exists.", LastMessage);
			Assert.False(dialog.Closed);
			Host.Invoke(dialog, "OnProcessStateCancel");
			Assert.Equal(11, Store.Table("ApplicationProcessState").Count);

			// Editing milestone 11 changes only the status and formula boxes. The save stores
			// status key 2 for APPLIED and formula key 1 for the cleared formula box.
			dialog = Menu(w, "PS@11", "OnEditProcessState");
			Assert.Equal("INSPECT", Milestone(dialog).Code);
			dialog.ControlValues["ebApplicationStatus"] = "APPLIED";
			dialog.ControlValues["ebNextStateFormula"] = "";
			SaveFlags(dialog, false, false);
			Assert.True(dialog.Closed);
			Assert.Equal(2, Converter.CastToInt(Stored("ApplicationProcessState", "ProcessStateKey", 11)["BuildingApplicationStatus"]));
			Assert.Equal(1, Converter.CastToInt(Stored("ApplicationProcessState", "ProcessStateKey", 11)["NextStateFormula"]));

			// Milestone 4 is the default next milestone of another milestone, so its delete is
			// refused. The delete of milestone 11 succeeds and removes it from both the store and
			// the tree.
			Host.ClickNode(w, Tree, "PS@4", "OnDeleteProcessState");
			Assert.Equal("Milestone is being used as a default milestone.", LastMessage);
			Host.ClickNode(w, Tree, "PS@11", "OnDeleteProcessState");
			Assert.Null(Stored("ApplicationProcessState", "ProcessStateKey", 11));
			Assert.Equal(new[] { "APPLIED", "PLANREVIEW", "ISSUED", "FINALED" }, Texts(w, "IPS_2@PS"));
		}

		/// <summary>Chooses the kind of check in the drop-down (bound) and shows its rows.</summary>
		void ChooseKind(AppletWindow dialog, BuildingProcessStateCheckType kind)
		{
			// The kind is set on the component first, as the bound drop-down would set it, so that
			// the selection handler sees the new kind when it swaps in the grid.
			Check(dialog).CheckType = kind;
			Host.Invoke(dialog, "OnStatusCheckOptionSelect");
			Declare(dialog);
		}

		[Fact]
		public void AStatusCheckIsAddedWithItsRowsShownChangedAndDeleted()
		{
			// Opens milestone 4 and its status checks tab; the grid lists one existing check, key
			// 2.
			var w = Click(OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "PS@4"), "PSSTACHK_4");
			Assert.Equal("~/BldgProcessManagerTabStatusCheck.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "2" }, Column(w, "gBldgStatusChecks", "gcKey"));

			Host.Invoke(w, "OnBldgStatusCheckAdd");
			var dialog = ShowForm(Host.Target);
			Assert.Equal("~/BldgProcessManagerStatusCheck.aspx", dialog.Url);
			// With no kind chosen yet, the grid swap area holds the none message.
			Assert.Equal("~/BldgProcessManagerStatusCheckNoneMessage.ascx", dialog.Swaps["uccCheckTypeGridSwap"]);
			var kinds = new Welririx.Core.Configuration.EnumerationUtil(typeof(BuildingProcessStateCheckType));
			// The dialog carries exactly one command that removes a drop-down entry, and its text
			// is OpenCase's display text.
			Assert.Equal(kinds.GetDisplayText(BuildingProcessStateCheckType.OpenCase), dialog.Commands.OfType<CmdRemoveDropDownSelection>().Single().DisplayText);
			// The backreference makes each ListItem's Text equal its Value. Those values, in
			// markup order, must equal the distinct display texts of all check kinds in enum
			// order.
			Assert.Equal(System.Enum.GetValues(typeof(BuildingProcessStateCheckType)).Cast<object>().Select(kinds.GetDisplayText).Distinct(),
				Regex.Matches(Markup(dialog.Url), "<asp:ListItem Value=\"(\\w+)\" Text=\"\\1\" />").Cast<Match>().Select(m => m.Groups[1].Value));

			ChooseKind(dialog, BuildingProcessStateCheckType.Inspection);
			Assert.Equal("~/BldgProcessManagerStatusCheckInspection.ascx", dialog.Swaps["uccCheckTypeGridSwap"]);
			// The lookup puts FINAL in the editor, and saving adds it with result PASS. FOOTING is
			// then added with no result, which shows later as an empty string.
			Pick(LookUp(dialog, "gCheckTypeInspection!gcInspectionType", "OnBuildingProcessStateCheckTypesPopup"), "gInspectionTypes", "InspectionType.Code", "FINAL");
			SaveRow(dialog, "gCheckTypeInspection", "gcInspectionResult", "PASS");
			SaveRow(dialog, "gCheckTypeInspection", "gcInspectionType", "FOOTING");
			Assert.Equal(new[] { "FINAL", "FOOTING" }, Column(dialog, "gCheckTypeInspection", "gcInspectionType"));
			Host.Invoke(dialog, "OnProcessStateStatusCheckSave");
			Assert.True(dialog.Closed);
			Assert.Equal(new[] { "2", "4" }, Column(w, "gBldgStatusChecks", "gcKey"));
			// The new check got key 4. Its inspection rows hold type key 4 for FINAL and then 2
			// for FOOTING.
			Assert.Equal(new object[] { 4, 2 }, Store.Table("ProcessStateInspectionStatusCheck").Where(r => Converter.CastToInt(r["ProcessStateStatusCheck"]) == 4).Select(r => Converter.CastToInt(r["InspectionType"])).Cast<object>());

			// Reopening check 4 brings back the inspection grid without the kind being chosen
			// again.
			dialog = OpenRow(w, "gBldgStatusChecks", "gcKey", 4);
			Assert.Equal("~/BldgProcessManagerStatusCheckInspection.ascx", dialog.Swaps["uccCheckTypeGridSwap"]);
			Assert.Equal(new[] { "PASS", "" }, Column(dialog, "gCheckTypeInspection", "gcInspectionResult"));
			// The edit, save and delete are checked against the store before the dialog closes.
			// One row is left, with result FAIL.
			Host.GridAction(dialog, Grid(dialog, "gCheckTypeInspection").ID, "edit", RowId(dialog, "gCheckTypeInspection", "gcInspectionType", "FINAL"));
			SaveRow(dialog, "gCheckTypeInspection", "gcInspectionResult", "FAIL");
			Host.GridAction(dialog, Grid(dialog, "gCheckTypeInspection").ID, "delete", RowId(dialog, "gCheckTypeInspection", "gcInspectionType", "FOOTING"));
			Assert.Equal(new[] { "FAIL" }, Column(dialog, "gCheckTypeInspection", "gcInspectionResult"));
			Assert.Equal("FAIL", Store.Table("ProcessStateInspectionStatusCheck").Single(r => Converter.CastToInt(r["ProcessStateStatusCheck"]) == 4)["InspectionResult"]);
			Host.Invoke(dialog, "OnStatusCheckClose");

			// Deleting the check removes its own row and every inspection row that refers to key
			// 4.
			Host.GridAction(w, Grid(w, "gBldgStatusChecks").ID, "delete", RowId(w, "gBldgStatusChecks", "gcKey", 4));
			Assert.Null(Stored("ProcessStateStatusCheck", "ProcessStateStatusCheckKey", 4));
			Assert.DoesNotContain(Store.Table("ProcessStateInspectionStatusCheck"), r => Converter.CastToInt(r["ProcessStateStatusCheck"]) == 4);
			Assert.Equal(new[] { "2" }, Column(w, "gBldgStatusChecks", "gcKey"));
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void EachKindOfCheckIsSavedWithTheRowsFilledThroughItsPickList()
		{
			// Milestone 3's checks grid ends with five rows after the five saves below.
			var w = Click(OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "PS@3"), "PSSTACHK_3");
			// Adds one check through the add dialog, runs the fill step and saves. It returns one
			// field of the single stored row: a row of the named child table pointing at the new
			// check, or the check's own row when table is null. The new check is assumed to have
			// the highest key in the table.
			object Saved(BuildingProcessStateCheckType kind, System.Action<AppletWindow> fill, string table, string field)
			{
				Host.Invoke(w, "OnBldgStatusCheckAdd");
				var dialog = ShowView(Host.Target);
				ChooseKind(dialog, kind);
				fill(dialog);
				Host.Invoke(dialog, "OnProcessStateStatusCheckSave");
				Assert.True(dialog.Closed);
				int key = Store.Table("ProcessStateStatusCheck").Max(r => Converter.CastToInt(r["ProcessStateStatusCheckKey"]));
				Assert.Equal(kind, Stored("ProcessStateStatusCheck", "ProcessStateStatusCheckKey", key)["CheckType"]);
				var rows = table == null ? new[] { Stored("ProcessStateStatusCheck", "ProcessStateStatusCheckKey", key) }
					: Store.Table(table).Where(r => Converter.CastToInt(r["ProcessStateStatusCheck"]) == key).ToArray();
				// Single fails the test if the fill left zero or several rows for the new check.
				return rows.Single()[field];
			}
			// The code column is derived from the list name by dropping its first and last
			// characters. For example, gConditionTypes gives ConditionType.Code and gReviewTypes
			// gives ReviewType.Code.
			void PickType(AppletWindow d, string grid, string column, string list, string code) =>
				Pick(LookUp(d, grid + "!" + column, "OnBuildingProcessStateCheckTypesPopup"), list, list.Substring(1, list.Length - 2) + ".Code", code);

			// ConditionApproval stores condition type key 2 for SETBACK, and ConditionUnApproved
			// stores key 3 for SOILS. The second row is saved with no extra cell value.
			Assert.Equal(2, Converter.CastToInt(Saved(BuildingProcessStateCheckType.ConditionApproval, d =>
			{
				PickType(d, "gCheckTypeCond", "gcConditionType", "gConditionTypes", "SETBACK");
				SaveRow(d, "gCheckTypeCond", "gcApproval", "APPROVED");
			}, "ProcessStateConditionStatusCheck", "ConditionType")));
			Assert.Equal(3, Converter.CastToInt(Saved(BuildingProcessStateCheckType.ConditionUnApproved, d =>
			{
				PickType(d, "gCheckTypeCond", "gcConditionType", "gConditionTypes", "SOILS");
				SaveRow(d, "gCheckTypeCond");
			}, "ProcessStateConditionStatusCheck", "ConditionType")));
			Assert.Equal(3, Converter.CastToInt(Saved(BuildingProcessStateCheckType.Review, d =>
			{
				PickType(d, "gCheckTypeReview", "gcReviewType", "gReviewTypes", "ZONING");
				SaveRow(d, "gCheckTypeReview", "gcReviewResult", "APPR");
			}, "ProcessStateReviewStatusCheck", "ReviewType")));
			// The fee pick also fills the description cell. The status bogus makes the save leave
			// a message starting Exception adding grid data. After the messages are cleared, Paid
			// is saved and fee type key 6 is stored.
			Assert.Equal(6, Converter.CastToInt(Saved(BuildingProcessStateCheckType.Fee, d =>
			{
				Pick(LookUp(d, "gCheckTypeFee!gcFeeType", "OnFeeTypePopup"), "gFees", "gcFeeCode", "DEP");
				Assert.Equal("Initial Deposit", Grid(d, "gCheckTypeFee").Editor.Cells["gcFeeType"].Value);
				SaveRow(d, "gCheckTypeFee", "gcFeeStatus", "bogus");
				Assert.StartsWith("Exception adding grid data.", LastMessage);
				Host.Messages.Clear();
				SaveRow(d, "gCheckTypeFee", "gcFeeStatus", "Paid");
			}, "ProcessStateFeeStatusCheck", "FeeType")));
			// A formula check has no child rows, so table is null and the formula key 4 of All
			// Fees Paid is read from the check's own row.
			Assert.Equal(4, Converter.CastToInt(Saved(BuildingProcessStateCheckType.Formula, d =>
				Pick(LookUp(d, "ebBldgCheckFormula", "OnNextStateFormulaPopup"), "gFormulas", "FormulaName", "All Fees Paid"), null, "CheckFormula")));
			Assert.Equal(5, Column(w, "gBldgStatusChecks", "gcKey").Length);
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void ApplicationTypesAreLinkedToAMilestoneChangedInItsPageAndRemoved()
		{
			// Milestone 3's last child is its Application Types node, whose page lists the types
			// linked to this milestone.
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "PS@3");
			Assert.Equal("Application Types", Texts(w, "PS@3").Last());
			Click(w, Children(w, Tree, "PS@3").Last());
			Assert.Equal("~/BldgProcessManagerAppTypeGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "Single Family Dwelling" }, Column(w, "gApplicationTypes", "gcType"));

			// Adding Residential Addition creates a row for application type 3 with this
			// milestone's code, PLANREVIEW. link holds that same row object, so later asserts see
			// its change and its removal.
			SaveRow(w, "gApplicationTypes", "gcType", "Residential Addition");
			Assert.Equal(new[] { "Residential Addition", "Single Family Dwelling" }, Column(w, "gApplicationTypes", "gcType"));
			var link = Store.Table("ApplicationProcessState").Single(r => r.ContainsKey("Code") && (string)r["Code"] == "PLANREVIEW" && Converter.CastToInt(r["ApplicationType"]) == 3);
			// Each of these is refused with a message on the type cell: a type already linked, a
			// name that is not a type, and a type flagged initial when another milestone is its
			// initial one. The grid keeps two rows.
			SaveRow(w, "gApplicationTypes", "gcType", "Single Family Dwelling");
			Assert.Equal("Found existing Application Type", CellMessage(w, "gApplicationTypes", "gcType"));
			SaveRow(w, "gApplicationTypes", "gcType", "Garage");
			Assert.Equal("Invalid value for Application Type", CellMessage(w, "gApplicationTypes", "gcType"));
			SaveRow(w, "gApplicationTypes", "gcType", "Commercial Building", "gcInitial", "true");
			Assert.Equal("Another milestone is already the initial milestone for this Application Type", CellMessage(w, "gApplicationTypes", "gcType"));
			Assert.Equal(2, Column(w, "gApplicationTypes", "gcType").Length);

			// Each row opens the detail page. Residential Addition is saved as completed and the
			// other type as not, so the completed column reads True, False.
			foreach (string type in new[] { "Residential Addition", "Single Family Dwelling" })
			{
				var page = OpenRow(w, "gApplicationTypes", "gcType", type);
				Assert.Equal("~/BldgProcessManagerApTypeDetail.aspx", page.Url);
				Milestone(page, "ApplicationTypeProcessState").IsCompletedProcessState = type == "Residential Addition";
				Host.Invoke(page, "OnBldgApTypeProcessStateSave");
				Assert.True(page.Closed);
			}
			Assert.Equal(new[] { "True", "False" }, Column(w, "gApplicationTypes", "gcCompleted"));
			Assert.Equal(true, link["IsCompletedProcessState"]);

			// Cancel on the detail page returns the host's target to the manager window.
			Host.Invoke(OpenRow(w, "gApplicationTypes", "gcType", "Residential Addition"), "OnBldgApTypeProcessStateCancel");
			Assert.Same(w, Host.Target);
			Host.GridAction(w, Grid(w, "gApplicationTypes").ID, "delete", RowId(w, "gApplicationTypes", "gcType", "Residential Addition"));
			Assert.DoesNotContain(link, Store.Table("ApplicationProcessState"));
			Assert.Equal(new[] { "Single Family Dwelling" }, Column(w, "gApplicationTypes", "gcType"));
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void TheMilestonePickListAndCancelLeaveTheShownStatusCodesOfAnotherTypeAlone()
		{
			// The tree is expanded to type 2's milestones, but the page shown is type 3's status
			// codes.
			var w = Click(OpenPM("2@AT", "5@AT", "4@AT", "TYPE_3@AT", "CAF_3@AT", "TYPE_2@AT", "IPS_2@PS"), "SCAT_3@AT");
			var dialog = Menu(w, "IPS_2@PS", "OnCreateProcessState");
			// The milestone pick-list is closed without a pick and the dialog is cancelled. The
			// status-code grid still lists type 3's codes, and adding EXPIRED links status key 6
			// to type 3.
			Host.Invoke(LookUp(dialog, "ebDefaultNextState", "OnProcessDefultMileStone"), "OnClose");
			Host.Invoke(dialog, "OnProcessStateCancel");
			Assert.Same(w, Host.Target);
			Assert.Equal(new[] { "APPLIED", "FINALED", "ISSUED" }, Column(w, "gStatusCodes", "gcCode"));
			SaveRow(w, "gStatusCodes", "gcCode", "EXPIRED");
			Assert.Contains(Store.Table("StatusCodeLink"), r => Converter.CastToInt(r["BuildingTypeKey"]) == 3 && Converter.CastToInt(r["StatusCode"]) == 6);
			Assert.Empty(Host.Messages);
		}

		[Fact]
		public void AMilestoneUsedByAStatusCheckAndRowsOfUnknownOrRepeatedTypesAreRefusedWithTheCodesMessages()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS", "PS@4");
			// A fee check on milestone 2 is put straight into the store so the milestone is
			// referenced. Its delete is then refused and the row stays.
			Store.Table("ProcessStateStatusCheck").Add(new Dictionary<string, object> { { "ProcessStateStatusCheckKey", 4 }, { "ProcessState", 2 }, { "CheckType", BuildingProcessStateCheckType.Fee } });
			Host.ClickNode(w, Tree, "PS@2", "OnDeleteProcessState");
			Assert.Equal("Unable to delete the milestone becuase the process state is in use by other records.", LastMessage);
			Assert.NotNull(Stored("ApplicationProcessState", "ProcessStateKey", 2));

			// Opens status check 2 with its review grid. An unknown type, a repeat of the BLDG
			// row, and ZONING with an unknown result are each refused on the failing cell, leaving
			// one review row in both grid and store.
			var dialog = OpenRow(Click(w, "PSSTACHK_4"), "gBldgStatusChecks", "gcKey", 2);
			SaveRow(dialog, "gCheckTypeReview", "gcReviewType", "FIRE");
			Assert.Equal("Invalid value for Review Type", CellMessage(dialog, "gCheckTypeReview", "gcReviewType"));
			SaveRow(dialog, "gCheckTypeReview", "gcReviewType", "BLDG");
			Assert.Equal("Found existing Review Type and Review Result check", CellMessage(dialog, "gCheckTypeReview", "gcReviewType"));
			SaveRow(dialog, "gCheckTypeReview", "gcReviewType", "ZONING", "gcReviewResult", "NOPE");
			Assert.Equal("Invalid value for Review Result", CellMessage(dialog, "gCheckTypeReview", "gcReviewResult"));
			Assert.Equal(new[] { "BLDG" }, Column(dialog, "gCheckTypeReview", "gcReviewType"));
			Assert.Single(Store.Table("ProcessStateReviewStatusCheck"));
		}
	}
}
