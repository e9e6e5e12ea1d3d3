// Stand-in for the Welririx platform (not the real platform): the applet members for grids (binding
// grid rows into the bound collection), page validation, local strings and the generic search.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	/// <summary>The applet's context: the signed-in user.</summary>
	public class AppletContext
	{
		public WelririxUser CurrentUser => WelririxUser.Current;
	}

	public partial class AppletWindow
	{
		/// <summary>The search fields of the view shown: (control key, common id), in page order.</summary>
		public List<KeyValuePair<string, string>> SearchFields { get; } = new List<KeyValuePair<string, string>>();
		/// <summary>The container each grid of a swapped view sits in (grid key → container id).</summary>
		internal Dictionary<string, string> GridContainers { get; } = new Dictionary<string, string>();

		/// <summary>A view swapped into a container starts afresh: the states of the grids of its old view go.</summary>
		internal void DropGrids(string containerId)
		{
			foreach (var g in GridContainers.Where(x => x.Value == containerId).ToList())
			{
				ControlValues.Remove(g.Key);
				GridContainers.Remove(g.Key);
			}
		}
	}

	public abstract partial class Applet
	{
		public AppletContext Context { get; } = new AppletContext();

		#region grids
		/// <summary>
		/// Saves a grid's added rows (the platform calls it for a grid's Add when the grid names no
		/// AddRule). The base hands them to AddGridRows; bContinue true lets the platform accept the
		/// edits and refresh the grid after a success without validation messages.
		/// </summary>
		protected virtual Result BindAddedGridRows(GridState grid, out bool bContinue)
		{
			bContinue = true;
			return AddGridRows(grid);
		}

		protected virtual Result BindUpdatedGridRows(GridState grid, out bool bContinue)
		{
			bContinue = true;
			return UpdateGridRows(grid);
		}

		/// <summary>Binds the added rows into the collection the grid's Bind names (each cell by its column's Bind) and saves them.</summary>
		protected virtual Result AddGridRows(GridState grid) => BindRows(grid, grid.AddedRows, false);

		protected virtual Result UpdateGridRows(GridState grid) => BindRows(grid, grid.UpdatedRows, true);

		internal Result SaveGridRows(GridState grid, bool update, out bool bContinue) =>
			update ? BindUpdatedGridRows(grid, out bContinue) : BindAddedGridRows(grid, out bContinue);

		/// <summary>
		/// The bound collection, and whether its items are written to the store now: always for a
		/// CompList collection, for a child collection only when its parent is loaded (otherwise the
		/// items wait in memory to be saved with the parent).
		/// </summary>
		ComponentCollection BoundCollection(GridState grid, out Component parent, out bool save)
		{
			grid.Owner = this;
			var coll = grid.ResolveBind(out object owner) as ComponentCollection;
			parent = owner as Component;
			save = owner == null || parent != null && parent.IsLoaded;
			return coll;
		}

		Result BindRows(GridState grid, GridState.GridRowCollection rows, bool update)
		{
			ComponentCollection coll = BoundCollection(grid, out Component parent, out bool save);
			Type itemType = coll == null ? null : GridState.ItemType(coll.GetType());
			if (itemType == null) return new Result(100, ResultSeverity.Error, "The grid " + grid.ID + " is not bound to a component collection.");
			Result r = Result.Success;
			foreach (GridState.GridRow row in rows)
			{
				IComponent item = update && !save ? row.Item : null;
				if (update && item == null && coll.FindByKey(row.Key, ref item).IsSuccess && item == null && save)
				{
					item = (IComponent)Activator.CreateInstance(itemType);
					item.PrimaryKey = row.Key;
					if (item.LoadByKey() != Result.Success) item = null;
				}
				if (update && item == null) { r += Result.NoDataFound; continue; }
				if (!update) item = (IComponent)Activator.CreateInstance(itemType);
				foreach (GridState.GridCell cell in row.Cells)
					if (cell.Column.Bind != "" && r.IsSuccess) r += item.SetProperty(cell.Column.Bind, cell.Value);
				if (!r.IsSuccess) break;
				if (coll.ParentField != null && parent != null && Component.HasValue(parent.PrimaryKey)) r += item.SetProperty(coll.ParentField, parent.PrimaryKey);
				if (save) r += update ? item.Update() : item.Add();
				if (!update && r.IsSuccess) r += coll.Add(item);
			}
			return r;
		}

		/// <summary>Deletes the grid's deleted keys from its bound collection (and from the store where it is saved), then refreshes the grid.</summary>
		public Result DeleteGridRows(GridState grid)
		{
			ComponentCollection coll = BoundCollection(grid, out Component parent, out bool save);
			Type itemType = coll == null ? null : GridState.ItemType(coll.GetType());
			if (itemType == null) return new Result(100, ResultSeverity.Error, "The grid " + grid.ID + " is not bound to a component collection.");
			Result r = Result.Success;
			foreach (object key in grid.DeletedKeys)
			{
				IComponent item = save ? null : grid.DeletedItem;
				if (item == null) coll.FindByKey(key, ref item);
				if (item == null && save)
				{
					item = (IComponent)Activator.CreateInstance(itemType);
					item.PrimaryKey = key;
				}
				if (item == null) continue;
				if (save) { r += item.Delete(); coll.RemoveByKey(key); }
				else coll.Remove(item);
			}
			grid.Refresh(true);
			return r;
		}

		/// <summary>Binds every grid's pending added, updated and deleted rows of the current window into its bound collection, saving where the parent is loaded.</summary>
		public Result SaveGridData()
		{
			Result r = Result.Success;
			if (CurrentWindow == null) return r;
			foreach (GridState grid in CurrentWindow.ControlValues.Values.OfType<GridState>().ToList())
			{
				if (grid.AddedRows.Count + grid.UpdatedRows.Count + grid.DeletedKeys.Count == 0) continue;
				if (grid.AddedRows.Count > 0) r += BindRows(grid, grid.AddedRows, false);
				if (grid.UpdatedRows.Count > 0) r += BindRows(grid, grid.UpdatedRows, true);
				if (grid.DeletedKeys.Count > 0) r += DeleteGridRows(grid);
				if (r.IsSuccess) { grid.AcceptEdits(); grid.Refresh(true); }
			}
			return r;
		}
		#endregion

		/// <summary>Checks the shown edit boxes of the current page: required ones not empty, the rest in their format. Sets a validation message on each failure.</summary>
		public bool ValidatePageControls()
		{
			bool valid = true;
			var page = CurrentWindow?.Page;
			if (page == null) return true;
			foreach (EditBox box in page.AllControls().OfType<EditBox>().Where(b => b.ID != null && b.Visible && b.Enabled).ToList())
			{
				string key = Welririx.UI.Web.Controls.Page.KeyOf(box);
				string text = Converter.CastToString(CurrentWindow.ControlValues.ContainsKey(key) ? CurrentWindow.ControlValues[key] : box.Text).Trim();
				string message = null;
				if (text == "") message = box.Required ? "A value is required." : null;
				else if (box.Format == EditBox.TextFormats.Integer && !int.TryParse(text, out _)) message = "Enter a whole number.";
				else if (box.Format == EditBox.TextFormats.Decimal && !decimal.TryParse(text, out _)) message = "Enter a number.";
				else if (box.Format == EditBox.TextFormats.DateTime && !DateTime.TryParse(text, out _)) message = "Enter a date (MM/dd/yyyy).";
				if (message == null) continue;
				SetValidationMessage(key, message);
				valid = false;
			}
			return valid;
		}

		#region local strings
		/// <summary>A string of the resources named after a class (its .resx, e.g. BldgProcessManagerApplet.resx); null when there is none.</summary>
		static string LocalString(Type owner, string key)
		{
			try { return new ResourceManager(owner.FullName, owner.Assembly).GetString(key); }
			catch (MissingManifestResourceException) { return null; }
		}

		/// <summary>Sets <paramref name="text"/> to the applet's string; a missing string leaves it as it was and gives NoDataFound.</summary>
		public Result LoadLocalString(ref string text, string key)
		{
			string s = LocalString(GetType(), key);
			if (s == null) return Result.NoDataFound;
			text = s;
			return Result.Success;
		}

		/// <summary>The applet's string; "" when missing.</summary>
		public string LoadLocalString(string key) => LocalString(GetType(), key) ?? "";

		/// <summary>The applet's string with {0}.. filled from the arguments; "" when missing.</summary>
		public string LoadLocalString(string key, string[] formatArgs)
		{
			string s = LocalString(GetType(), key);
			return s == null ? "" : string.Format(s, formatArgs ?? new string[0]);
		}

		/// <summary>A string of the resources of <paramref name="resourceOwner"/>; "" when missing.</summary>
		public string LoadLocalString(string key, Type resourceOwner) => LocalString(resourceOwner, key) ?? "";
		#endregion

		#region generic search
		/// <summary>A search popup over any component class; the callback gets the GridState of the pick, whose SelectedKey is the commonId value.</summary>
		public Result SystemPopupSearch(string componentMoniker, string commonId, EventDelegate onClose) =>
			OpenGenericSearchWindow(onClose, true, true, componentMoniker, commonId);

		/// <summary>The generic search window: modal or not, searching at once or on demand.</summary>
		public Result OpenGenericSearchWindow(EventDelegate onClose, bool modal, bool searchOnLoad, string componentMoniker, string commonId) =>
			CallChildApplet(typeof(Welririx.Search.GenericSearchApplet).FullName, onClose, componentMoniker, commonId, modal, searchOnLoad);
		#endregion
	}
}

namespace Welririx.UI.Web
{
	public partial class AppletHost
	{
		/// <summary>The user acts on a grid (select, dblclick, edit, cancel, save, delete a row) as the page posts it.</summary>
		public Result GridAction(AppletWindow w, string gridId, string action, string rowId = null)
		{
			GridState grid = GridState.Find(w.ControlValues, gridId);
			if (grid == null) return Result.NoDataFound;
			grid.Owner = w.Applet;
			if (!grid.Read) grid.ReadRows();
			w.ValidationMessages.Clear();
			return grid.Perform(this, w, action, rowId);
		}
	}
}
