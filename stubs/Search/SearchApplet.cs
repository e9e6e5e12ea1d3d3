// Stand-in for the Welririx platform (not the real platform): the search applet. It shows its search
// view (a user control) on the platform's search page, runs the query built from the view's search
// fields over the store and hands the GridState of the picked row to its opener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Search
{
	/// <summary>
	/// A search dialog. Its view holds search edit boxes (SearchId = common id, searched with Like, in
	/// page order) and a results grid (columns bound to common ids of one class; SearchFamily names
	/// their family where the class name alone is ambiguous). Rules: OnSearch, OnSelect, OnClear, OnClose.
	/// </summary>
	public class SearchApplet : ChildVisualApplet
	{
		const string SearchOnLoadKey = "__SearchOnLoad", PresetKey = "__SearchPreset";

		/// <summary>Set by a subclass: the search returns each row once.</summary>
		protected bool UseDistinctSelect { get; set; }

		protected Result InitView(bool modal, string ascxPath) => InitView(modal, false, ascxPath, null);
		protected Result InitView(bool modal, bool searchOnLoad, string ascxPath) => InitView(modal, searchOnLoad, ascxPath, null);

		/// <summary>Opens the search page with the view; preset filters fill the matching search fields (the others only restrict the first search).</summary>
		protected Result InitView(bool modal, bool searchOnLoad, string ascxPath, DBOperativeCollection presetFilters)
		{
			SaveStateValue(SearchOnLoadKey, searchOnLoad);
			SaveStateValue(PresetKey, presetFilters);
			Result r = modal ? OpenModalWindow(SearchPage.Url, 640, 480, DefaultTitle ?? "Search") : SetViewPage(SearchPage.Url);
			if (r.IsSuccess && ascxPath != null) r += SwapView(SearchPage.ViewContainer, ascxPath);
			return r;
		}

		protected override Result InitialLoad()
		{
			Result r = base.InitialLoad();
			GridState grid = ResultsGrid();
			if (grid != null && string.IsNullOrEmpty(grid.OnDoubleClickRuleId)) grid.OnDoubleClickRuleId = "OnSelect";
			var rest = new DBOperativeCollection();
			if (GetStateValue(PresetKey) is DBOperativeCollection preset)
				foreach (DBOperative op in preset)
				{
					var field = CurrentWindow?.SearchFields.FirstOrDefault(f => op is IDOperativeByCommonID id && f.Value == id.CommonID);
					if (field?.Key != null) SetControlValue(field.Value.Key, Converter.CastToString(op.Value));
					else rest.Add(op);
				}
			if (GetStateValue(SearchOnLoadKey) is bool now && now)
			{
				DBOperativeCollection wheres = SearchWheres();
				foreach (DBOperative op in rest) wheres.Add(op);
				r += PerformSearch(wheres, true);
			}
			return r;
		}

		/// <summary>The grid the results go to: the one with a SearchFamily, else the first grid of the view.</summary>
		protected GridState ResultsGrid()
		{
			if (CurrentWindow == null) return null;
			var grids = CurrentWindow.ControlValues.Values.OfType<GridState>().ToList();
			return grids.FirstOrDefault(g => !string.IsNullOrEmpty(g.SearchFamily)) ?? grids.FirstOrDefault();
		}

		static string FamilyOf(string commonId)
		{
			Type t = ComponentRegistry.ClassByName(commonId.Split('.')[0]);
			return t == null ? "" : Moniker.GetFamilyName(t.FullName);
		}

		/// <summary>One Like term per search field, in page order (empty fields included, so wheres[0] is always the first field).</summary>
		DBOperativeCollection SearchWheres()
		{
			var wheres = new DBOperativeCollection();
			string family = ResultsGrid()?.SearchFamily;
			if (CurrentWindow != null)
				foreach (var f in CurrentWindow.SearchFields)
					wheres.Add(new IDOperativeByCommonID(string.IsNullOrEmpty(family) ? FamilyOf(f.Value) : family, f.Value, ComparisonOperator.Like, Converter.CastToString(GetControlValue(f.Key))));
			return wheres;
		}

		/// <summary>Runs the search; with substitute the rows found replace the ones shown, otherwise they are added below them.</summary>
		protected virtual Result PerformSearch(DBOperativeCollection wheres, bool substitute) =>
			PerformSearch(wheres, substitute, new SqlBuilder(Context.CurrentUser.UsersDefaultProvider));

		protected Result PerformSearch(DBOperativeCollection wheres, bool substitute, SqlBuilder builder)
		{
			GridState grid = ResultsGrid();
			var columns = grid?.Columns.Cast<GridColumn>().Where(c => c.Bind != "").ToList();
			if (columns == null || columns.Count == 0) return new Result(100, ResultSeverity.Error, "The search view has no results grid with bound columns.");
			string family = string.IsNullOrEmpty(grid.SearchFamily) ? FamilyOf(columns[0].Bind) : grid.SearchFamily;
			builder.InitializeQuery();
			builder.SelectDistinct = UseDistinctSelect;
			if (wheres != null) builder.SetAllWhereOperatives(wheres);
			builder.AddTableToQuery(family, columns[0].Bind.Split('.')[0]);
			foreach (GridColumn c in columns) builder.AddSelectColumn(family, c.Bind);
			builder.AddOrderBy(family, columns[0].Bind);
			Result r = builder.ExecuteSql(out DataSetPager found);
			if (substitute) grid.ClearData();
			if (r.IsSuccess && found != null && found.Tables.Count > 0) r = grid.AddData(found.Tables[0]);
			return r;
		}

		public Result OnSearch() => PerformSearch(SearchWheres(), true);

		/// <summary>Hands the results grid's state (selection included) to the opener.</summary>
		public Result OnSelect()
		{
			GridState grid = ResultsGrid();
			if (grid == null || grid.SelectedRows.Count == 0) return OpenMessageBox("Select a row first.");
			return CloseModalView(grid);
		}

		public Result OnClear() => ForcedClearForm();

		public Result OnClose() => CloseModalView();

		/// <summary>Empties the form's text boxes and check boxes, except those OnClearingControlValue keeps, and the results.</summary>
		public Result ForcedClearForm()
		{
			if (CurrentWindow == null) return Result.NoDataFound;
			foreach (string key in CurrentWindow.ControlValues.Keys.Cast<string>().ToList())
			{
				object v = CurrentWindow.ControlValues[key];
				if ((v is string || v is bool) && !OnClearingControlValue(key, v)) SetControlValue(key, v is bool ? (object)false : "");
			}
			ResultsGrid()?.ClearData();
			return Result.Success;
		}

		/// <summary>True keeps the control's value when the form is cleared.</summary>
		protected virtual bool OnClearingControlValue(string controlId, object currentValue) => false;
	}

	/// <summary>The generic search: any component class, one search field on the common id, the common id as the key of the pick.</summary>
	public class GenericSearchApplet : SearchApplet
	{
		const string SearchBoxId = "ebSearch";

		/// <summary>Opens the search page and sets up its view: a search box on the common id and a results grid keyed by it, with the class's other text properties.</summary>
		public Result InitView(string componentMoniker, string commonId, bool modal, bool searchOnLoad)
		{
			Type t = ComponentRegistry.ClassByMoniker(componentMoniker);
			if (t == null) return OpenMessageBox("There is no component " + componentMoniker + " to search.") + new Result(100, ResultSeverity.Error, "No component " + componentMoniker);
			string id = commonId.StartsWith(t.Name + ".") ? commonId : t.Name + "." + commonId;
			DefaultTitle = "Search " + t.Name;
			Result r = InitView(modal, searchOnLoad, null);
			if (!r.IsSuccess || CurrentWindow == null) return r;
			var grid = new GridState(SearchPage.ResultsGridId) { KeyColumn = "gc0", SearchFamily = Moniker.GetFamilyName(componentMoniker), OnDoubleClickRuleId = "OnSelect", Owner = this };
			grid.Columns.Add(new GridColumn("gc0", id.Substring(id.LastIndexOf('.') + 1), id));
			int n = 1;
			foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
				.Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0 && t.Name + "." + p.Name != id).Take(3))
				grid.Columns.Add(new GridColumn("gc" + n++, p.Name, t.Name + "." + p.Name));
			CurrentWindow.ControlValues[SearchPage.ResultsGridId] = grid;
			CurrentWindow.ControlValues[SearchBoxId] = "";
			CurrentWindow.SearchFields.Add(new KeyValuePair<string, string>(SearchBoxId, id));
			SaveStateValue("__GenericField", id.Substring(t.Name.Length + 1));
			return r;
		}

		/// <summary>The controls of the view on the search page; the grid takes the state InitView made.</summary>
		internal void BuildView(Control form, AppletWindow w)
		{
			form.Controls.Add(new LiteralControl("<p>" + HttpUtility.HtmlEncode(GetStateValue("__GenericField") as string) + ": "));
			form.Controls.Add(new EditBox { ID = SearchBoxId, SearchId = w.SearchFields.Select(f => f.Value).FirstOrDefault() });
			form.Controls.Add(new LiteralControl("</p>"));
			form.Controls.Add(new Grid { ID = SearchPage.ResultsGridId });
		}
	}

	/// <summary>
	/// The platform's search page (served through Web.config as ~/WxSearch.axd, no markup): a
	/// navigation bar with the search rules, then the applet's search view swapped into "uccSearch",
	/// or the generic search's own box and grid.
	/// </summary>
	public class SearchPage : CodePage
	{
		public const string Url = "~/WxSearch.axd";
		public const string ViewContainer = "uccSearch";
		public const string ResultsGridId = "gSearchResults";

		public SearchPage() : base(Url) { }

		protected override void Build(HtmlForm form, AppletWindow w)
		{
			form.Controls.Add(new NavigationBar { ID = "nbSearch", Buttons = "Search|OnSearch;Select|OnSelect;Clear|OnClear;Close|OnClose" });
			if (w?.Applet is GenericSearchApplet generic) generic.BuildView(form, w);
			else form.Controls.Add(new UserControlContainer { ID = ViewContainer });
		}
	}
}
