using System.Collections.Generic;
using System.IO;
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
	public class MilestoneTests : ViewTest
	{
		const string Tree = "trProcessManagerTree";

		/// <summary>Opens the process manager and expands the nodes, as the user does (the tree's rules as its page declares them).</summary>
		AppletWindow OpenPM(params string[] expand)
		{
			var w = OpenView("Welririx.CDR.Building.BldgProcessManagerApplet");
			w.Tree(Tree).ExpandRule = "LoadChildNodes";
			w.Tree(Tree).ClickRule = "DisplayNodeGrid";
			foreach (string node in new[] { "treeNodeApplicationTypes" }.Concat(expand)) Host.ExpandNode(w, Tree, node);
			return w;
		}

		/// <summary>Clicks a node and shows the list it swaps in.</summary>
		AppletWindow Click(AppletWindow w, string node)
		{
			Host.ClickNode(w, Tree, node);
			Declare(w);
			return w;
		}

		/// <summary>Uses a node's context menu and shows the window it opens.</summary>
		AppletWindow Menu(AppletWindow w, string node, string rule)
		{
			Host.ClickNode(w, Tree, node, rule);
			return ShowView(Host.Target);
		}

		/// <summary>Presses a look-up button (its source is the box, or a grid cell "&lt;grid&gt;!&lt;column&gt;") and shows the pick-list.</summary>
		AppletWindow LookUp(AppletWindow w, string source, string rule)
		{
			w.SourceID = source.Contains("!") ? Grid(w, source.Split('!')[0]).ID + "!" + source.Split('!')[1] : source;
			Host.Invoke(w, rule);
			AppletWindow list = Host.Target;
			if (list.Swaps.TryGetValue(SearchPage.ViewContainer, out string view))
				foreach (Match b in Regex.Matches(File.ReadAllText(SrcFile(view)), "<wx:EditBox id=\"(\\w+)\"[^>]*SearchId=\"([^\"]+)\""))
					list.SearchFields.Add(new KeyValuePair<string, string>(SearchPage.ViewContainer + "_uc_" + b.Groups[1].Value, b.Groups[2].Value));
			return ShowView(list);
		}

		/// <summary>Picks the row of a pick-list whose cell in the column holds the value.</summary>
		void Pick(AppletWindow list, string grid, string column, object value, string rule = "OnSelect")
		{
			Host.GridAction(list, Grid(list, grid).ID, "select", RowId(list, grid, column, value));
			Host.Invoke(list, rule);
			Assert.True(list.Closed);
		}

		string RowId(AppletWindow w, string grid, string column, object value)
		{
			Host.Run(w, () => Grid(w, grid).Refresh(true));
			return Grid(w, grid).Rows.Cast<GridState.GridRow>().First(r => Equals(Converter.CastToString(r.Cells.GetByInternalColumnID(column).Value), Converter.CastToString(value))).RowId;
		}

		/// <summary>Types the cells of a grid's editor row (column, text, ...) and adds or updates the row.</summary>
		void SaveRow(AppletWindow w, string grid, params string[] cells)
		{
			for (int i = 0; i < cells.Length; i += 2) Host.GridType(w, Grid(w, grid).ID, cells[i], cells[i + 1]);
			Host.GridAction(w, Grid(w, grid).ID, "save");
		}

		string CellMessage(AppletWindow w, string grid, string column) =>
			w.ValidationMessages.Where(m => m.Key == Grid(w, grid).ID + "!" + column).Select(m => m.Value).LastOrDefault();

		static string SrcFile(string url)
		{
			var d = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
			while (!File.Exists(Path.Combine(d.FullName, "src", "Default.aspx"))) d = d.Parent;
			return Path.Combine(d.FullName, "src", url.TrimStart('~', '/'));
		}

		static IApplicationProcessState Milestone(AppletWindow w, string id = "ApplicationProcessState") => (IApplicationProcessState)w.Applet.CompList.GetByID(id);
		static IProcessStateStatusCheck Check(AppletWindow w) => (IProcessStateStatusCheck)w.Applet.CompList.GetByID("ProcessStateStatusCheck");
		static Dictionary<string, object> Row(string table, string key, int value) => Store.Table(table).FirstOrDefault(r => Converter.CastToInt(r[key]) == value);
		string[] Texts(AppletWindow w, string node) => Children(w, Tree, node).Select(c => w.Tree(Tree).Node(c).Node.Text).ToArray();

		[Fact]
		public void AnApplicationTypesStatusCodesAreListedAddedThroughTheSearchAndDeleted()
		{
			var w = Click(OpenPM("2@AT", "5@AT", "TYPE_3@AT", "CAF_3@AT"), "SCAT_3@AT");
			Assert.Equal("~/BldgStatusCodesGrid.ascx", w.Swaps["uccTypes"]);
			Assert.Equal(new[] { "APPLIED", "FINALED", "ISSUED" }, Column(w, "gStatusCodes", "gcCode"));

			AppletWindow search = LookUp(w, "gStatusCodes!gcCode", "OnStatusCodePopup");
			Pick(search, SearchPage.ResultsGridId, "gc0", "INREVIEW");
			Host.GridAction(w, Grid(w, "gStatusCodes").ID, "save");
			Assert.Equal(new[] { "APPLIED", "FINALED", "INREVIEW", "ISSUED" }, Column(w, "gStatusCodes", "gcCode"));
			Assert.Equal(new[] { "Application received", "Final inspection passed", "Plans in review", "Permit issued" }, Column(w, "gStatusCodes", "gcDescription"));
			Assert.Contains(Store.Table("StatusCodeLink"), r => Converter.CastToInt(r["BuildingTypeKey"]) == 3 && Converter.CastToInt(r["StatusCode"]) == 3);

			SaveRow(w, "gStatusCodes", "gcCode", "NOPE");
			Assert.Equal("Invalid Status Code", CellMessage(w, "gStatusCodes", "gcCode"));
			SaveRow(w, "gStatusCodes", "gcCode", "ISSUED");
			Assert.Equal("The Status Code has already been defined for this Application Type", CellMessage(w, "gStatusCodes", "gcCode"));
			Assert.Equal(4, Store.Table("StatusCodeLink").Count(r => Converter.CastToInt(r["BuildingTypeKey"]) == 3));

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
			Pick(LookUp(dialog, "ebApplicationStatus", "OnRuleStatusSearch"), "gStatusCodes", "gcCode", status);
			Pick(LookUp(dialog, "ebNextStateFormula", "OnNextStateFormulaPopup"), "gFormulas", "FormulaName", formula);
			Pick(LookUp(dialog, "ebDefaultNextState", "OnProcessDefultMileStone"), "gMilestones", "gcCode", next);
			Milestone(dialog).DefaultNextState.Code = (string)dialog.ControlValues["ebDefaultNextState"];
		}

		void SaveFlags(AppletWindow dialog, bool initial, bool completed)
		{
			dialog.ControlValues["cbInitialProcessState"] = Milestone(dialog).IsInitialProcessState = initial;
			dialog.ControlValues["cbCompletedProcessState"] = Milestone(dialog).IsCompletedProcessState = completed;
			Host.Invoke(dialog, "OnProcessStateSave");
		}

		[Fact]
		public void AMilestoneIsCreatedWithItsPicksOpenedChangedAndDeleted()
		{
			var w = OpenPM("2@AT", "4@AT", "TYPE_2@AT", "IPS_2@PS");
			var dialog = Menu(w, "IPS_2@PS", "OnCreateProcessState");
			Assert.Equal("~/BldgProcessManagerProcessState.aspx", dialog.Url);
			FillMilestone(dialog, "INSPECT", "ISSUED", "Issue When Fees Paid", "FINALED");
			Assert.Equal(new object[] { "ISSUED", "Issue When Fees Paid", "FINALED" }, new[] { "ebApplicationStatus", "ebNextStateFormula", "ebDefaultNextState" }.Select(k => dialog.ControlValues[k]));
			Milestone(dialog).DisplayOrder = 5;
			SaveFlags(dialog, true, false);
			Assert.Equal("Application Type already has an Initial Milestone", LastMessage);
			SaveFlags(dialog, false, true);
			Assert.Equal("Application Type already has a Completed Milestone", LastMessage);
			Host.Messages.Clear();
			SaveFlags(dialog, false, false);
			Assert.True(dialog.Closed);
			Assert.Equal(new[] { "APPLIED", "PLANREVIEW", "ISSUED", "FINALED", "INSPECT" }, Texts(w, "IPS_2@PS"));
			var added = Row("ApplicationProcessState", "ProcessStateKey", 11);
			Assert.Equal(new object[] { "INSPECT", 2, 4, 2, 5 }, new[] { "Code", "ApplicationType", "BuildingApplicationStatus", "NextStateFormula", "DefaultNextState" }.Select(f => f == "Code" ? added[f] : Converter.CastToInt(added[f])));

			dialog = Menu(w, "IPS_2@PS", "OnCreateProcessState");
			FillMilestone(dialog, "ISSUED", "ISSUED", "Issue When Fees Paid", "FINALED");
			SaveFlags(dialog, false, false);
			Assert.Equal("Milestone ISSUED already exists.", LastMessage);
			Assert.False(dialog.Closed);
			Host.Invoke(dialog, "OnProcessStateCancel");
			Assert.Equal(11, Store.Table("ApplicationProcessState").Count);

			dialog = Menu(w, "PS@11", "OnEditProcessState");
			Assert.Equal("INSPECT", Milestone(dialog).Code);
			dialog.ControlValues["ebApplicationStatus"] = "APPLIED";
			dialog.ControlValues["ebNextStateFormula"] = "";
			SaveFlags(dialog, false, false);
			Assert.True(dialog.Closed);
			Assert.Equal(2, Converter.CastToInt(Row("ApplicationProcessState", "ProcessStateKey", 11)["BuildingApplicationStatus"]));
			Assert.Equal(1, Converter.CastToInt(Row("ApplicationProcessState", "ProcessStateKey", 11)["NextStateFormula"]));

			Host.ClickNode(w, Tree, "PS@4", "OnDeleteProcessState");
			Assert.Equal("Milestone is being used as a default milestone.", LastMessage);
			Host.ClickNode(w, Tree, "PS@11", "OnDeleteProcessState");
			Assert.Null(Row("ApplicationProcessState", "ProcessStateKey", 11));
			Assert.Equal(new[] { "APPLIED", "PLANREVIEW", "ISSUED", "FINALED" }, Texts(w, "IPS_2@PS"));
		}
	}
}
