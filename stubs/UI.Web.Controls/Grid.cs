// Stand-in for the Welririx platform (not the real platform): the grid. Its state (GridState) lives in
// the applet window's control values, keyed by the grid's decorated id; rows come from the component
// its Bind names (a CompList id, optionally with a property path) or from data the applet adds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using WebGridColumn = Welririx.UI.Web.Controls.GridColumn;

namespace Welririx.UI.Web.Controls
{
	/// <summary>A grid column: its cell is the Bind path read on the row's component. LookupRule names the rule of the cell's look-up button.</summary>
	public class GridColumn : Control
	{
		string bind;
		bool visible = true;
		public GridColumn() { }
		public GridColumn(string id, string caption, string bind) { ID = id; Caption = caption; this.bind = bind; }
		public string Caption { get; set; }
		public string Bind { get => bind ?? ""; set => bind = value; }
		public EditBox.TextFormats Format { get; set; }
		public int MaxSize { get; set; }
		/// <summary>Never shown, but still part of every row.</summary>
		public bool HideAlways { get; set; }
		/// <summary>Shown but not editable in the editor row.</summary>
		public bool ReadOnly { get; set; }
		public string LookupRule { get; set; }
		public override bool Visible { get => visible; set => visible = value; }
		internal string Key => string.IsNullOrEmpty(ID) ? Bind : ID;
		internal bool Shown => visible && !HideAlways;
		protected override void Render(HtmlTextWriter w) { }
	}

	/// <summary>The posted state of a grid: its rows, the selection, the editor row and the rows added, updated or deleted by the last grid action.</summary>
	public class GridState
	{
		public const string EditorRecord = "_EDITOR_RECORD_";

		public class GridColumn : WebGridColumn
		{
			public GridColumn() { }
			public GridColumn(string id, string caption, string bind) : base(id, caption, bind) { }
			internal static GridColumn From(WebGridColumn c) => c as GridColumn ?? new GridColumn(c.ID, c.Caption, c.Bind)
			{ Format = c.Format, MaxSize = c.MaxSize, HideAlways = c.HideAlways, ReadOnly = c.ReadOnly, LookupRule = c.LookupRule, Visible = c.Visible };
		}

		public class ColumnCollection : IEnumerable
		{
			readonly List<GridColumn> items = new List<GridColumn>();
			public int Count => items.Count;
			public GridColumn this[int i] => items[i];
			public GridColumn this[string id] => items.FirstOrDefault(c => c.ID == id) ?? items.FirstOrDefault(c => c.Bind == id);
			public void Add(WebGridColumn column) => items.Add(GridColumn.From(column));
			public IEnumerator GetEnumerator() => items.GetEnumerator();
		}

		public class GridCell
		{
			readonly GridRow row;
			internal GridCell(GridRow row, GridColumn column) { this.row = row; Column = column; }
			public GridColumn Column { get; }
			public object Value => row.Get(Column);
		}

		/// <summary>The cells of a row: by Bind path (UseBindForId) or by column ID, by index, or always by ID through GetByInternalColumnID.</summary>
		public class GridCellCollection : IEnumerable
		{
			readonly GridRow row;
			internal GridCellCollection(GridRow row) { this.row = row; }
			public GridCell this[int i] => new GridCell(row, row.Grid.Columns[i]);
			public GridCell this[string id] => Cell(row.Grid.FindColumn(id, row.Grid.UseBindForId));
			public GridCell GetByInternalColumnID(string id) => Cell(row.Grid.FindColumn(id, false));
			GridCell Cell(GridColumn c) => c == null ? null : new GridCell(row, c);
			public IEnumerator GetEnumerator() => row.Grid.Columns.Cast<GridColumn>().Select(c => new GridCell(row, c)).ToList().GetEnumerator();
		}

		public class GridRow
		{
			internal readonly GridState Grid;
			internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
			internal readonly Dictionary<string, ListDictionary> Lists = new Dictionary<string, ListDictionary>();
			internal IComponent Item;
			internal GridRow(GridState grid, string rowId) { Grid = grid; RowId = rowId; }
			public string RowId { get; internal set; }
			public GridCellCollection Cells => new GridCellCollection(this);
			/// <summary>The KeyColumn cell; without one, the row component's key (or the first cell).</summary>
			public object Key
			{
				get
				{
					GridColumn k = string.IsNullOrEmpty(Grid.KeyColumn) ? null : Grid.FindColumn(Grid.KeyColumn, false);
					if (k != null) return Get(k);
					if (Item != null) return Item.PrimaryKey;
					return Grid.Columns.Count > 0 ? Get(Grid.Columns[0]) : null;
				}
			}
			internal object Get(GridColumn c) => Values.TryGetValue(c.Key, out var v) && v != null ? v : "";
			internal GridRow Copy(string rowId)
			{
				var r = new GridRow(Grid, rowId) { Item = Item };
				foreach (var kv in Values) r.Values[kv.Key] = kv.Value;
				foreach (var kv in Lists) r.Lists[kv.Key] = kv.Value;
				return r;
			}
		}

		public class GridRowCollection : IEnumerable
		{
			internal readonly List<GridRow> Items = new List<GridRow>();
			public int Count => Items.Count;
			public GridRow this[int i] => Items[i];
			public void Add(GridRow row) => Items.Add(row);
			public void Clear() => Items.Clear();
			public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
		}

		string bind;
		int nextRow;
		List<GridRow> rows = new List<GridRow>();
		readonly List<GridRow> dataRows = new List<GridRow>();
		object selectedKey;
		bool hasSelection, editingRow;
		string editedRowId;
		GridRow editor;
		internal bool Read { get; private set; }
		/// <summary>The applet whose CompList the Bind is resolved in.</summary>
		internal Applet Owner { get; set; }

		public GridState() { }
		public GridState(string id) { ID = id; }

		/// <summary>The grid's decorated id (the key of its control value).</summary>
		public string ID { get; set; }
		public string Bind { get => bind ?? ""; set => bind = value; }
		public string KeyColumn { get; set; }
		public bool UseBindForId { get; set; } = true;
		/// <summary>The selected row always travels with the request in this stand-in.</summary>
		public bool SendSelectedRow { get; set; }
		public string OnDoubleClickRuleId { get; set; }
		public string SortColumn { get; set; }
		public bool SortAscending { get; set; } = true;
		public string SelectRule { get; set; }
		public string AddRule { get; set; }
		public string UpdateRule { get; set; }
		public string DeleteRule { get; set; }
		public bool AllowAdd { get; set; }
		public bool AllowEdit { get; set; }
		public bool AllowDelete { get; set; }
		/// <summary>The common-id family of a search results grid (e.g. "CDR.Building").</summary>
		public string SearchFamily { get; set; }
		public ColumnCollection Columns { get; } = new ColumnCollection();

		public GridRowCollection Rows { get { var c = new GridRowCollection(); c.Items.AddRange(rows); return c; } }
		public GridRowCollection AddedRows { get; } = new GridRowCollection();
		public GridRowCollection UpdatedRows { get; } = new GridRowCollection();
		public ArrayList DeletedKeys { get; } = new ArrayList();
		/// <summary>The component of the row the last delete removed (rows not yet saved share key 0, so their own item is used).</summary>
		internal IComponent DeletedItem { get; private set; }
		public GridRow Editor => editor ?? (editor = new GridRow(this, EditorRecord));
		internal bool EditingExisting => editingRow;

		GridRow SelectedRow => hasSelection ? rows.FirstOrDefault(r => IDOperativeByCommonID.Same(r.Key, selectedKey)) : null;
		/// <summary>The KeyColumn value of the selected row; null when nothing is selected.</summary>
		public object SelectedKey => SelectedRow?.Key;
		public GridRowCollection SelectedRows { get { var c = new GridRowCollection(); var r = SelectedRow; if (r != null) c.Add(r); return c; } }

		internal GridColumn FindColumn(string id, bool byBind)
		{
			var cols = Columns.Cast<GridColumn>();
			return byBind ? cols.FirstOrDefault(c => c.Bind == id) ?? cols.FirstOrDefault(c => c.ID == id) : Columns[id];
		}

		GridRow NewRow() => new GridRow(this, "r" + nextRow++);
		GridRow FindRow(string rowId) => rowId == EditorRecord ? Editor : rows.Concat(dataRows).FirstOrDefault(r => r.RowId == rowId);

		public void Select(GridRow row) { hasSelection = row != null; selectedKey = row?.Key; }

		#region rows
		/// <summary>Re-reads the rows from the bound component (force), or reads them if they never were.</summary>
		public Result Refresh(bool force)
		{
			if (force || !Read) ReadRows();
			return Result.Success;
		}

		internal void ReadRows()
		{
			Read = true;
			object source = ResolveBind(out _);
			var list = new List<GridRow>();
			if (source == null) list.AddRange(dataRows);
			else
				foreach (IComponent item in Items(source))
				{
					var r = new GridRow(this, null) { Item = item };
					foreach (GridColumn c in Columns) r.Values[c.Key] = ReadPath(item, c.Bind) ?? "";
					r.RowId = "k" + IDOperativeByCommonID.Norm(r.Key);
					if (list.Exists(x => x.RowId == r.RowId)) r.RowId += "_" + list.Count;
					list.Add(r);
				}
			GridColumn sort = string.IsNullOrEmpty(SortColumn) ? null : FindColumn(SortColumn, false);
			if (sort != null)
			{
				list.Sort((a, b) => CompareValues(a.Get(sort), b.Get(sort)));
				if (!SortAscending) list.Reverse();
			}
			rows = list;
		}

		static IEnumerable Items(object source) => source is IEnumerable e && !(source is string) ? e.OfType<IComponent>() : new[] { (IComponent)source };

		/// <summary>The component the Bind names: CompList entry, then the property path. The owner is what holds the last property.</summary>
		internal object ResolveBind(out object owner)
		{
			owner = null;
			if (Owner == null || Bind == "") return null;
			string[] parts = Bind.Split('.');
			object cur = Owner.CompList.GetByID(parts[0]);
			for (int i = 1; i < parts.Length && cur != null; i++)
			{
				owner = cur;
				cur = Property(cur, parts[i])?.GetValue(cur);
			}
			return cur is IComponent ? cur : null;
		}

		static PropertyInfo Property(object obj, string name) => obj.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);

		/// <summary>Reads a Bind path on a component; a leading class name is skipped; a held component gives its key.</summary>
		internal static object ReadPath(object obj, string path)
		{
			if (obj == null || string.IsNullOrEmpty(path)) return null;
			string[] parts = path.Split('.');
			try
			{
				for (int i = 0; i < parts.Length && obj != null; i++)
				{
					PropertyInfo p = Property(obj, parts[i]);
					if (p == null)
					{
						if (i == 0 && parts.Length > 1 && (obj.GetType().Name == parts[0] || obj.GetType().GetInterfaces().Any(t => t.Name == "I" + parts[0]))) continue;
						return null;
					}
					obj = p.GetValue(obj);
				}
			}
			catch (TargetInvocationException) { return null; }
			return obj is IComponent c && !(obj is IEnumerable) ? c.PrimaryKey : obj;
		}

		static int CompareValues(object a, object b)
		{
			if (a is IComparable x && b != null && a.GetType() == b.GetType()) return x.CompareTo(b);
			return string.Compare(IDOperativeByCommonID.Norm(a), IDOperativeByCommonID.Norm(b), StringComparison.OrdinalIgnoreCase);
		}

		public Result ClearData()
		{
			dataRows.Clear();
			hasSelection = false;
			if (ResolveBind(out _) == null) rows = new List<GridRow>();
			return Result.Success;
		}

		public Result AddData(DataTablePager data) => data == null ? Result.NoDataFound : AddRows(data.Table, false);

		/// <summary>Appends a row per table row; a column takes the table column named by its ID or Bind (or captioned so).</summary>
		internal Result AddRows(DataTable table, bool byCaption)
		{
			foreach (DataRow dr in table.Rows)
			{
				var r = NewRow();
				foreach (GridColumn c in Columns)
				{
					DataColumn dc = table.Columns.Cast<DataColumn>().FirstOrDefault(d => byCaption ? d.Caption == c.ID || d.Caption == c.Bind : d.ColumnName == c.ID || d.ColumnName == c.Bind)
						?? table.Columns.Cast<DataColumn>().FirstOrDefault(d => d.ColumnName == c.ID || d.ColumnName == c.Bind || d.Caption == c.Bind);
					if (dc != null) r.Values[c.Key] = dr[dc] is DBNull ? "" : dr[dc];
				}
				dataRows.Add(r);
			}
			if (ResolveBind(out _) == null) ReadRows();
			return table.Rows.Count == 0 ? Result.NoDataFound : Result.Success;
		}

		public string AddRow()
		{
			var r = NewRow();
			dataRows.Add(r);
			if (ResolveBind(out _) == null) rows.Add(r);
			return r.RowId;
		}

		public Result SetCellData(string rowId, string columnId, object value)
		{
			GridRow r = FindRow(rowId);
			GridColumn c = FindColumn(columnId, false);
			if (r == null || c == null) return Result.NoDataFound;
			r.Values[c.Key] = value ?? "";
			return Result.Success;
		}

		/// <summary>Gives a cell a list of choices (display text → value) and its selected value.</summary>
		public Result SetCellValueList(string rowId, string columnId, ListDictionary items, string selected)
		{
			GridRow r = FindRow(rowId);
			GridColumn c = FindColumn(columnId, false);
			if (r == null || c == null) return Result.NoDataFound;
			r.Lists[c.Key] = items;
			r.Values[c.Key] = selected ?? "";
			return Result.Success;
		}

		/// <summary>Writes a cell; the row EditorRecord is the row being edited.</summary>
		public Result SetCellValue(string rowId, WebGridColumn column, object value) => column == null ? Result.NoDataFound : SetCellData(rowId, column.Key, value);

		/// <summary>Finds the in-memory item behind a row by its key.</summary>
		public Result FindSelectedComponent(int key, IEnumerable collection, out IComponent found)
		{
			found = collection?.OfType<IComponent>().FirstOrDefault(c => IDOperativeByCommonID.Same(c.PrimaryKey, key));
			return found == null ? Result.NoDataFound : Result.Success;
		}
		#endregion

		#region editing
		/// <summary>Drops the pending added, updated and deleted rows and empties the editor row.</summary>
		public Result AcceptEdits()
		{
			AddedRows.Clear(); UpdatedRows.Clear(); DeletedKeys.Clear();
			editor = null; editingRow = false; editedRowId = null;
			return Result.Success;
		}

		/// <summary>The type a posted cell text is converted to: the bound property's, else the column's current values', else the Format's.</summary>
		Type ColumnType(GridColumn c)
		{
			Type t = null;
			object source = ResolveBind(out _);
			if (source != null && c.Bind != "")
			{
				// Walk the Bind on a fresh item, so a held component's property is looked up on the class it really holds.
				object cur = !(source is ComponentCollection) ? source : ItemType(source.GetType()) is Type it ? Activator.CreateInstance(it) : null;
				string[] parts = c.Bind.Split('.');
				for (int i = 0; i < parts.Length && cur != null; i++)
				{
					PropertyInfo p = Property(cur, parts[i]);
					if (p == null) { if (i > 0 || cur.GetType().Name != parts[i]) cur = null; continue; }
					if (i == parts.Length - 1) t = p.PropertyType;
					else cur = p.GetValue(cur);
				}
				if (t != null && typeof(IComponent).IsAssignableFrom(t)) t = null;
			}
			if (t == null)
				t = rows.Concat(dataRows).Select(r => r.Get(c)).FirstOrDefault(v => !(v is string s && s == ""))?.GetType();
			if (t == null)
				t = c.Format == EditBox.TextFormats.Integer ? typeof(int) : c.Format == EditBox.TextFormats.DateTime ? typeof(DateTime) : c.Format == EditBox.TextFormats.Decimal ? typeof(decimal) : typeof(string);
			return Nullable.GetUnderlyingType(t) ?? t;
		}

		internal static Type ItemType(Type collection)
		{
			for (Type t = collection; t != null; t = t.BaseType)
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ComponentCollection<>)) return t.GetGenericArguments()[0];
			return null;
		}

		/// <summary>Empty text stays ""; other text becomes the column's type where it converts.</summary>
		internal object ConvertText(GridColumn c, string text)
		{
			if (text.Trim() == "") return "";
			Type t = ColumnType(c);
			if (t == typeof(string)) return text;
			try { return ComponentRegistry.ConvertTo(t, text.Trim()); }
			catch (Exception) { return text; }
		}

		/// <summary>Reads the editor row's inputs from a post.</summary>
		internal void ApplyPosted(NameValueCollection form, string prefix)
		{
			int i = 0;
			foreach (GridColumn c in Columns)
			{
				string text = form[prefix + i++];
				if (text != null && c.Shown && !c.ReadOnly) Editor.Values[c.Key] = ConvertText(c, text);
			}
		}

		/// <summary>Runs a grid action posted from the page: select, dblclick, edit, cancel, save or delete of a row.</summary>
		internal Result Perform(AppletHost host, AppletWindow w, string action, string rowId)
		{
			AddedRows.Clear(); UpdatedRows.Clear(); DeletedKeys.Clear();
			GridRow row = rows.FirstOrDefault(r => r.RowId == rowId);
			Result r;
			switch (action)
			{
				case "select":
				case "dblclick":
					if (row == null) return Result.NoDataFound;
					Select(row);
					string rule = action == "dblclick" && !string.IsNullOrEmpty(OnDoubleClickRuleId) ? OnDoubleClickRuleId : SelectRule;
					return string.IsNullOrEmpty(rule) ? Result.Success : host.Invoke(w, rule, row.Key);
				case "edit":
					if (row == null) return Result.NoDataFound;
					editor = row.Copy(EditorRecord); editingRow = true; editedRowId = row.RowId;
					return Result.Success;
				case "cancel":
					return AcceptEdits();
				case "save":
					bool update = editingRow;
					(update ? UpdatedRows : AddedRows).Add(Editor.Copy(update ? editedRowId : "new"));
					bool cont = true;
					rule = update ? UpdateRule : AddRule;
					r = string.IsNullOrEmpty(rule) ? host.RunRule(w, () => Guard(host, () => w.Applet.SaveGridRows(this, update, out cont))) : host.Invoke(w, rule);
					if (cont && r.IsSuccess && w.ValidationMessages.Count == 0) { AcceptEdits(); Refresh(true); }
					return r;
				case "delete":
					if (row == null) return Result.NoDataFound;
					DeletedKeys.Add(row.Key);
					DeletedItem = row.Item;
					rows.Remove(row); dataRows.Remove(row);
					return string.IsNullOrEmpty(DeleteRule) ? host.RunRule(w, () => Guard(host, () => w.Applet.DeleteGridRows(this))) : host.Invoke(w, DeleteRule);
			}
			return Result.NoDataFound;
		}

		static Result Guard(AppletHost host, Func<Result> body)
		{
			try { return body(); }
			catch (Exception e) { host.ShowMessage(e.Message, null, null); return new Result(100, ResultSeverity.Exception, e.Message, e); }
		}
		#endregion

		/// <summary>The grid state among control values: the id itself or a decorated id ending with it.</summary>
		internal static GridState Find(IDictionary values, string id)
		{
			if (values[id] is GridState g) return g;
			return values.Keys.Cast<object>().Select(k => k.ToString()).Where(k => k.EndsWith("_" + id) || k.EndsWith("$" + id))
				.OrderBy(k => k.Length).Select(k => values[k] as GridState).FirstOrDefault(x => x != null);
		}
	}

	/// <summary>A grid web control. Columns are child GridColumn controls (or added in code); everything it shows lives in its GridState.</summary>
	[ParseChildren(false), PersistChildren(true)]
	public class Grid : System.Web.UI.WebControls.WebControl
	{
		GridState state = new GridState();
		bool attached;
		public string Bind { set => state.Bind = value; }
		public string KeyColumn { set => state.KeyColumn = value; }
		public bool UseBindForId { set => state.UseBindForId = value; }
		public bool SendSelectedRow { set => state.SendSelectedRow = value; }
		public string OnDoubleClickRuleId { set => state.OnDoubleClickRuleId = value; }
		public string SortColumn { set { state.SortColumn = value; if (attached) state.Refresh(true); } }
		public bool SortAscending { set { state.SortAscending = value; if (attached) state.Refresh(true); } }
		public string SelectRule { set => state.SelectRule = value; }
		public string AddRule { set => state.AddRule = value; }
		public string UpdateRule { set => state.UpdateRule = value; }
		public string DeleteRule { set => state.DeleteRule = value; }
		public bool AllowAdd { set => state.AllowAdd = value; }
		public bool AllowEdit { set => state.AllowEdit = value; }
		public bool AllowDelete { set => state.AllowDelete = value; }
		public string SearchFamily { set => state.SearchFamily = value; }
		public GridState.ColumnCollection Columns => state.Columns;
		public Result AddData(DataTablePager data) => state.AddData(data);
		public string AddRow() => state.AddRow();
		public Result SetCellData(string rowId, string columnId, object value) => state.SetCellData(rowId, columnId, value);
		public Result SetCellValueList(string rowId, string columnId, ListDictionary items, string selected) => state.SetCellValueList(rowId, columnId, items, selected);

		/// <summary>Joins the grid to its window's state (the first time, the markup's state becomes it) and reads a posted editor row.</summary>
		internal void Attach(AppletWindow w, string key, NameValueCollection posted)
		{
			if (attached) return;
			attached = true;
			foreach (GridColumn c in Controls.OfType<GridColumn>())
				if (state.FindColumn(c.ID, false) == null) state.Columns.Add(c);
			w.DecoratedNames[ID] = key;
			if (w.ControlValues[key] is GridState old) state = old;
			else { state.ID = key; w.ControlValues[key] = state; }
			state.Owner = w.Applet;
			if (posted != null && posted[ClientID + "_wx"] != null) state.ApplyPosted(posted, ClientID + "_ed");
			if (!state.Read) state.ReadRows();
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Page.ClientScript.RegisterClientScriptBlock(typeof(Grid), "wxg",
				"function wxgc(s,a){clearTimeout(window.wxgt);window.wxgt=setTimeout(function(){wx('__grid',s,'','select',a);},300);return false;}" +
				"function wxgd(s,a){clearTimeout(window.wxgt);return wx('__grid',s,'','dblclick',a);}", true);
		}

		static string Enc(object v) => HttpUtility.HtmlEncode(Text(v));
		static string Text(object v) => v is DateTime d ? (d == DateTime.MinValue ? "" : d.ToString("MM/dd/yyyy")) : Convert.ToString(v);

		static string CellText(GridState.GridRow r, GridState.GridColumn c)
		{
			object v = r.Get(c);
			if (r.Lists.TryGetValue(c.Key, out var list) && list != null)
				foreach (DictionaryEntry e in list) if (Convert.ToString(e.Value) == Convert.ToString(v)) return Convert.ToString(e.Key);
			return Text(v);
		}

		protected override void Render(HtmlTextWriter w)
		{
			var page = (Page)Page;
			AppletWindow win = page.Window;
			if (win == null) return;
			state.Owner = win.Applet;
			state.ReadRows();
			string key = state.ID, js = HttpUtility.JavaScriptStringEncode(key);
			var cols = state.Columns.Cast<GridState.GridColumn>().ToList();
			var shown = cols.Where(c => c.Shown).ToList();
			w.Write("<div class=\"grid\" id=\"{0}\"><input type=\"hidden\" name=\"{0}_wx\" value=\"1\" /><table><tr>", ClientID);
			foreach (var c in shown) w.Write("<th>{0}</th>", HttpUtility.HtmlEncode(c.Caption ?? c.ID));
			w.Write("<th></th></tr>");
			object selected = state.SelectedKey;
			foreach (GridState.GridRow r in state.Rows)
			{
				string rid = HttpUtility.JavaScriptStringEncode(r.RowId);
				bool sel = selected != null && IDOperativeByCommonID.Same(r.Key, selected);
				w.Write("<tr class=\"{0}\" onclick=\"return wxgc('{1}','{2}');\" ondblclick=\"return wxgd('{1}','{2}');\">", sel ? "sel" : "", js, rid);
				foreach (var c in shown) w.Write("<td>{0}</td>", HttpUtility.HtmlEncode(CellText(r, c)));
				w.Write("<td>");
				if (state.AllowEdit) w.Write("<a href=\"#\" onclick=\"event.stopPropagation();return wx('__grid','{0}','','edit','{1}');\">[Edit]</a> ", js, rid);
				if (state.AllowDelete) w.Write("<a href=\"#\" onclick=\"event.stopPropagation();return wx('__grid','{0}','','delete','{1}');\">[Delete]</a>", js, rid);
				w.Write("</td></tr>");
			}
			if (state.AllowAdd || state.EditingExisting) RenderEditor(w, page, win, cols, js);
			w.Write("</table>");
			WriteMessages(w, page, win.ValidationMessages.Where(m => m.Key == key || m.Key == ID));
			w.Write("</div>");
		}

		/// <summary>Writes validation messages beside the grid or a cell (the page does not repeat them at the top).</summary>
		static void WriteMessages(HtmlTextWriter w, Page page, IEnumerable<KeyValuePair<string, string>> messages)
		{
			foreach (var m in messages)
			{
				page.ShownMessages.Add(m);
				w.Write("<div class=\"wxval\">{0}</div>", HttpUtility.HtmlEncode(m.Value));
			}
		}

		void RenderEditor(HtmlTextWriter w, Page page, AppletWindow win, List<GridState.GridColumn> cols, string js)
		{
			GridState.GridRow ed = state.Editor;
			w.Write("<tr class=\"editor\">");
			for (int i = 0; i < cols.Count; i++)
			{
				var c = cols[i];
				if (!c.Shown) continue;
				string name = ClientID + "_ed" + i;
				w.Write("<td>");
				if (c.ReadOnly) w.Write(Enc(CellText(ed, c)));
				else if (ed.Lists.TryGetValue(c.Key, out var list) && list != null)
				{
					w.Write("<select name=\"{0}\">", name);
					foreach (DictionaryEntry e in list)
						w.Write("<option value=\"{0}\"{1}>{2}</option>", Enc(e.Value), Convert.ToString(e.Value) == Convert.ToString(ed.Get(c)) ? " selected=\"selected\"" : "", Enc(e.Key));
					w.Write("</select>");
				}
				else w.Write("<input type=\"text\" name=\"{0}\" value=\"{1}\"{2} />", name, HttpUtility.HtmlAttributeEncode(Text(ed.Get(c))), c.MaxSize > 0 ? " maxlength=\"" + c.MaxSize + "\"" : "");
				if (!string.IsNullOrEmpty(c.LookupRule))
					w.Write(" <input type=\"button\" value=\"...\" onclick=\"return wx('{0}','{1}');\" />", HttpUtility.JavaScriptStringEncode(c.LookupRule), HttpUtility.JavaScriptStringEncode(state.ID + "!" + c.ID));
				WriteMessages(w, page, win.ValidationMessages.Where(m => m.Key == state.ID + "!" + c.ID || m.Key == ID + "!" + c.ID));
				w.Write("</td>");
			}
			w.Write("<td><input type=\"button\" value=\"{0}\" onclick=\"return wx('__grid','{1}','','save','');\" /> <input type=\"button\" value=\"Cancel\" onclick=\"return wx('__grid','{1}','','cancel','');\" /></td></tr>",
				state.EditingExisting ? "Update" : "Add", js);
		}
	}

	/// <summary>Replaces or extends a grid's rows with a table whose columns are named by the grid's column IDs (or captioned so, with UseCaption).</summary>
	public class CmdModifyGrid : Command
	{
		readonly string gridId;
		readonly List<DataTable> tables = new List<DataTable>();
		public CmdModifyGrid(string gridId) { this.gridId = gridId; }
		public bool UseCaption { get; set; }
		public bool ClearFirst { get; set; }
		public Result AppendRows(DataTable rows) { tables.Add(rows); return Result.Success; }
		public override void Apply(AppletWindow w)
		{
			GridState g = GridState.Find(w.ControlValues, gridId);
			if (g == null) w.ControlValues[gridId] = g = new GridState(gridId) { Owner = w.Applet };
			if (ClearFirst) g.ClearData();
			foreach (DataTable t in tables) g.AddRows(t, UseCaption);
		}
	}
}
