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
	/// <summary>
	/// Gives a window what its page would when shown, read from the view files in src/: the trees'
	/// rules, the grids (their markup attributes and columns, on the page as controls; a swapped view's
	/// grids under the container's prefix, afresh when another view is swapped in), the first values of
	/// edit and check boxes, the search boxes and the values of the bound boxes; and acts on it as the
	/// user does (clicks, look-ups, picks, grid rows, requests that post the bound boxes).
	/// </summary>
	public abstract class ViewTest : HostTest
	{
		/// <summary>The view each declared grid came from: a view swapped in over it starts its grids afresh.</summary>
		readonly Dictionary<GridState, string> gridViews = new Dictionary<GridState, string>();
		/// <summary>The view each window was last shown from.</summary>
		readonly Dictionary<AppletWindow, string> shown = new Dictionary<AppletWindow, string>();

		static string srcDir;
		static string SrcDir
		{
			get
			{
				for (var d = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory); srcDir == null && d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "src", "Default.aspx"))) srcDir = Path.Combine(d.FullName, "src");
				return srcDir;
			}
		}

		/// <summary>Starts an applet and shows its window as the page does.</summary>
		protected AppletWindow OpenView(string moniker, params object[] args)
		{
			Host.Start(moniker, args);
			return ShowView(Host.Target);
		}

		/// <summary>Shows the window: its page's controls, then the first showing (InitialLoad), then the views swapped in and the bound boxes' values.</summary>
		protected AppletWindow ShowView(AppletWindow w)
		{
			if (w == null) return null;
			shown[w] = w.Url;
			Declare(w);
			Host.Show(w);
			Declare(w);
			Render(w);
			return w;
		}

		/// <summary>
		/// Shows a window whose rules work on its page's controls (find them, validate them): first its page
		/// is built from its view, an instance of its code-behind class holding the view's controls (also in
		/// the class's fields); a drop-down starts on its first item.
		/// </summary>
		protected AppletWindow ShowForm(AppletWindow w)
		{
			string text = Markup(w.Url), inherits = Regex.Match(text, "Inherits=\"([^\"]+)\"").Groups[1].Value;
			w.Page = (Page)System.Activator.CreateInstance(new[] { typeof(Default), typeof(Page) }.Select(t => t.Assembly.GetType(inherits)).First(t => t != null));
			foreach (Match m in Regex.Matches(text, "<wx:(\\w+)\\b((?:[^>\"]|\"[^\"]*\")*)>"))
			{
				var type = typeof(Page).Assembly.GetType("Welririx.UI.Web.Controls." + m.Groups[1].Value);
				if (type == null || typeof(Grid).IsAssignableFrom(type) || typeof(GridColumn).IsAssignableFrom(type)) continue;
				var c = (System.Web.UI.Control)System.Activator.CreateInstance(type);
				foreach (Match a in Regex.Matches(m.Groups[2].Value, "(\\w+)=\"([^\"]*)\""))
				{
					PropertyInfo p = type.GetProperty(a.Groups[1].Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					if (p != null && p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(bool)))
						p.SetValue(c, ComponentRegistry.ConvertTo(p.PropertyType, a.Groups[2].Value));
				}
				w.Page.Controls.Add(c);
				FieldInfo f = w.Page.GetType().GetField(c.ID, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null && f.FieldType.IsInstanceOfType(c)) f.SetValue(w.Page, c);
				if (c is DropDownBox box)
				{
					foreach (Match i in Regex.Matches(Regex.Match(text.Substring(m.Index), "^.*?</wx:DropDownBox>", RegexOptions.Singleline).Value, "<asp:ListItem Value=\"([^\"]*)\" Text=\"([^\"]*)\""))
						box.Items.Add(new System.Web.UI.WebControls.ListItem(i.Groups[2].Value, i.Groups[1].Value));
					if (!w.ControlValues.ContainsKey(c.ID)) w.ControlValues[c.ID] = box.Items.Count > 0 ? box.Items[0].Value : "";
				}
			}
			return ShowView(w);
		}

		/// <summary>The window the browser is sent to after a rule; one not shown yet is shown from its view.</summary>
		protected AppletWindow FollowView()
		{
			AppletWindow w = Host.Target;
			return w == null || shown.TryGetValue(w, out string url) && url == w.Url ? w : ShowView(w);
		}

		/// <summary>A request as the page makes it: the bound boxes' values go into their components, the rule runs (with the source), the page shows the components' values where the rule set none; gives the window the browser is sent to.</summary>
		protected AppletWindow Post(AppletWindow w, string rule, string source = "")
		{
			foreach (var b in Bound(w).Where(b => w.ControlValues.ContainsKey(b.Key)))
				w.Applet.CompList.GetByID(b.Value.Split('.')[0]).SetProperty(b.Value.Substring(b.Value.IndexOf('.') + 1), w.ControlValues[b.Key]);
			w.ChangedValues.Clear();
			w.SourceID = source;
			Host.Invoke(w, rule);
			if (!w.Closed)
			{
				Declare(w);
				Render(w);
			}
			return FollowView();
		}

		/// <summary>The bound edit boxes and drop-downs of the window's page and swapped views: (control key, Bind).</summary>
		static List<KeyValuePair<string, string>> Bound(AppletWindow w) =>
			new[] { new KeyValuePair<string, string>("", w.Url) }.Concat(w.Swaps.Select(s => new KeyValuePair<string, string>(s.Key + "_uc_", s.Value)))
				.Where(v => v.Value != null && !v.Value.Contains(".axd"))
				.SelectMany(v => Regex.Matches(Markup(v.Value), "<wx:(?:EditBox|DropDownBox)\\b(?:[^>\"]|\"[^\"]*\")*>").Cast<Match>()
					.Where(m => Attr(m, "Bind") != "").Select(m => new KeyValuePair<string, string>(v.Key + Attr(m, "id"), Attr(m, "Bind")))).ToList();

		/// <summary>The page shows the bound boxes' component values, where the last request set no value itself.</summary>
		void Render(AppletWindow w)
		{
			foreach (var b in Bound(w).Where(b => !w.ChangedValues.ContainsKey(b.Key)))
			{
				object v = w.Applet.CompList.GetByID(b.Value.Split('.')[0]);
				foreach (string p in b.Value.Split('.').Skip(1)) v = v?.GetType().GetProperty(p)?.GetValue(v);
				w.ControlValues[b.Key] = Converter.CastToString(v);
			}
		}

		/// <summary>Joins the controls of the window's page and swapped views (after a rule that swaps a view).</summary>
		protected void Declare(AppletWindow w)
		{
			Apply(w, w.Url, "");
			foreach (var s in w.Swaps.ToList())
			{
				string prefix = s.Key + "_uc_";
				foreach (string k in w.ControlValues.Keys.Cast<string>().Where(k => k.StartsWith(prefix) && !Markup(s.Value).Contains("id=\"" + k.Substring(prefix.Length) + "\"")).ToList())
					w.ControlValues.Remove(k);
				Apply(w, s.Value, prefix);
			}
			Host.Run(w, () => { foreach (var g in w.ControlValues.Values.OfType<GridState>()) g.Refresh(true); return null; });
		}

		/// <summary>
		/// Loads a view into a container ahead of a rule that swaps it in and then finds its grid controls
		/// (the page loads a view swapped in during the rule): its grids start afresh.
		/// </summary>
		protected void LoadView(AppletWindow w, string container, string url)
		{
			string prefix = container + "_uc_";
			foreach (string k in w.ControlValues.Keys.Cast<string>().Where(k => k.StartsWith(prefix) && w.ControlValues[k] is GridState).ToList())
				w.ControlValues.Remove(k);
			Apply(w, url, prefix);
		}

		protected static string Markup(string url) => File.ReadAllText(Path.Combine(SrcDir, url.Split('?')[0].TrimStart('~', '/')));

		void Apply(AppletWindow w, string url, string prefix)
		{
			if (url == null || url.Contains(".axd")) return;
			string text = Markup(url);
			foreach (Match t in Regex.Matches(text, "<wx:Tree\\b((?:[^>\"]|\"[^\"]*\")*)/>"))
				Set(w.Tree(Attr(t, "id")), t.Groups[1].Value);
			foreach (Match g in Regex.Matches(text, "<wx:Grid\\b((?:[^>\"]|\"[^\"]*\")*?)(?:/>|>(.*?)</wx:Grid>)", RegexOptions.Singleline))
			{
				string key = prefix + Attr(g, "id");
				if (w.ControlValues[key] is GridState old && (!gridViews.TryGetValue(old, out string from) || from == url)) continue;
				var grid = new Grid { ID = Attr(g, "id") };
				GridState state = StateOf(grid);
				Set(state, g.Groups[1].Value);
				state.ID = key;
				foreach (Match c in Regex.Matches(g.Groups[2].Value, "<wx:GridColumn\\b((?:[^>\"]|\"[^\"]*\")*)/>"))
				{
					var col = new GridColumn();
					Set(col, c.Groups[1].Value);
					grid.Columns.Add(col);
				}
				w.Page.Controls.Remove(w.Page.FindControlDeep(grid.ID));
				w.Page.Controls.Add(grid);
				w.ControlValues[key] = state;
				gridViews[state] = url;
			}
			foreach (Match b in Regex.Matches(text, "<wx:(EditBox|CheckBox)\\b((?:[^>\"]|\"[^\"]*\")*)/>"))
			{
				string key = prefix + Attr(b, "id"), searchId = Attr(b, "SearchId");
				if (!w.ControlValues.ContainsKey(key))
					w.ControlValues[key] = b.Groups[1].Value == "CheckBox" ? (object)(Attr(b, "Checked") == "true") : "";
				if (searchId != "" && !w.SearchFields.Any(f => f.Key == key))
					w.SearchFields.Add(new KeyValuePair<string, string>(key, searchId));
			}
		}

		/// <summary>The state a grid control keeps its rows and settings in (the page joins it to the window's).</summary>
		static GridState StateOf(Grid grid) => (GridState)typeof(Grid).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);

		static string Attr(Match m, string name) => Regex.Match(m.Value, "\\b" + name + "=\"([^\"]*)\"").Groups[1].Value;

		static void Set(object target, string attributes)
		{
			foreach (Match a in Regex.Matches(attributes, "(\\w+)=\"([^\"]*)\""))
			{
				PropertyInfo p = target.GetType().GetProperty(a.Groups[1].Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (p != null && p.CanWrite)
					p.SetValue(target, ComponentRegistry.ConvertTo(p.PropertyType, a.Groups[2].Value));
			}
		}

		protected static GridState Grid(AppletWindow w, string id) =>
			w.ControlValues.Values.OfType<GridState>().FirstOrDefault(g => g.ID == id || g.ID.EndsWith("_" + id));

		/// <summary>The cell texts of a column as the page shows them (it reads the grid's rows when it renders), row by row.</summary>
		protected string[] Column(AppletWindow w, string grid, string column)
		{
			Host.Run(w, () => Grid(w, grid).Refresh(true));
			return Grid(w, grid).Rows.Cast<GridState.GridRow>().Select(r => Converter.CastToString(r.Cells.GetByInternalColumnID(column).Value)).ToArray();
		}

		/// <summary>The grid row whose cell in the column (no column: whose key) holds the value, as the page shows the rows.</summary>
		protected string RowId(AppletWindow w, string grid, string column, object value)
		{
			Host.Run(w, () => Grid(w, grid).Refresh(true));
			return Grid(w, grid).Rows.Cast<GridState.GridRow>().First(r => Converter.CastToString(column == null ? r.Key : r.Cells.GetByInternalColumnID(column).Value) == Converter.CastToString(value)).RowId;
		}

		/// <summary>Clicks a tree node and shows the view it swaps in.</summary>
		protected AppletWindow Click(AppletWindow w, string tree, string node)
		{
			Host.ClickNode(w, tree, node);
			Declare(w);
			return w;
		}

		/// <summary>Uses a tree node's context menu; gives the window the browser is sent to.</summary>
		protected AppletWindow Menu(AppletWindow w, string tree, string node, string rule)
		{
			Host.ClickNode(w, tree, node, rule);
			return FollowView();
		}

		/// <summary>Double-clicks the grid row whose cell in the column (no column: whose key) holds the value; gives the window its rule opened, shown.</summary>
		protected AppletWindow OpenRow(AppletWindow w, string grid, string column, object value)
		{
			Host.GridAction(w, Grid(w, grid).ID, "dblclick", RowId(w, grid, column, value));
			return FollowView();
		}

		/// <summary>A look-up button: the rule (for a grid cell "&lt;grid&gt;!&lt;column&gt;", by default the column's LookupRule) runs with the box or cell as its source; gives the pick-list it opened, shown.</summary>
		protected AppletWindow LookUp(AppletWindow w, string source, string rule = null)
		{
			string[] cell = source.Split('!');
			w.SourceID = cell.Length == 2 ? Grid(w, cell[0]).ID + "!" + cell[1] : source;
			Host.Invoke(w, rule ?? Grid(w, cell[0]).Columns[cell[1]].LookupRule);
			return FollowView();
		}

		/// <summary>Selects the pick-list's row whose cell in the column (no column: whose key) holds the value and picks it; the pick-list closes.</summary>
		protected void Pick(AppletWindow list, string grid, string column, object value, string rule = "OnSelect")
		{
			Host.GridAction(list, Grid(list, grid).ID, "select", RowId(list, grid, column, value));
			Host.Invoke(list, rule);
			Assert.True(list.Closed);
		}

		/// <summary>Types text into a cell of a grid's editor row, converted as the grid converts a posted cell.</summary>
		protected Result GridType(AppletWindow w, string grid, string column, string text) => Host.Run(w, () =>
		{
			GridState state = Grid(w, grid);
			GridState.GridColumn col = state?.Columns[column];
			if (col == null) return Result.NoDataFound;
			object value = typeof(GridState).GetMethod("ConvertText", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(state, new object[] { col, text });
			return state.SetCellValue(GridState.EditorRecord, col, value);
		});

		/// <summary>
		/// Several rows edited and saved with one post, as the grid sends them: each row is its key, then
		/// column and value pairs; gives what the grid's update rule returned.
		/// </summary>
		protected Result SaveRows(AppletWindow w, string grid, params object[][] rows)
		{
			Grid(w, grid).UpdatedRows.Clear();
			var edited = new List<GridState.GridRow>();
			foreach (object[] row in rows)
			{
				string rowId = RowId(w, grid, null, row[0]);
				edited.Add(Grid(w, grid).Rows.Cast<GridState.GridRow>().Single(r => r.RowId == rowId));
				for (int i = 1; i < row.Length; i += 2) Grid(w, grid).SetCellData(rowId, (string)row[i], row[i + 1]);
			}
			foreach (GridState.GridRow row in edited) Grid(w, grid).UpdatedRows.Add(row);
			return Host.Invoke(w, Grid(w, grid).UpdateRule);
		}

		/// <summary>Types the cells of a grid's editor row (column, text, ...) and saves the row; gives what the grid's rule returned.</summary>
		protected Result SaveRow(AppletWindow w, string grid, params string[] cells)
		{
			for (int i = 0; i < cells.Length; i += 2) GridType(w, grid, cells[i], cells[i + 1]);
			return Host.GridAction(w, Grid(w, grid).ID, "save");
		}
	}
}
