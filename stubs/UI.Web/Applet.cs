// Stand-in for the Welririx platform (not the real platform): the applet classes. An applet lives in
// the user's session, keeps its own state bag and component list, and its rules are called by name.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	public enum PageValidationMode { None, CurrentModeIsNotNone }

	/// <summary>The view context of the request an applet rule runs in.</summary>
	public class ViewContext
	{
		readonly Applet applet;
		internal ViewContext(Applet applet) { this.applet = applet; }
		public string InstanceId => applet.InstanceId;
		public SessionBag Session => applet.Host.Session;
		public string SourceID => applet.CurrentWindow?.SourceID ?? "";
		public IDictionary ControlValues => applet.CurrentWindow?.ControlValues ?? new Hashtable();
		public Welririx.UI.Web.Controls.Page Page => applet.Page;
	}

	/// <summary>The session storage shared by the applets of one user.</summary>
	public class SessionBag
	{
		readonly Hashtable values = new Hashtable();
		public object this[string key] { get => values[key]; set => values[key] = value; }
		public void Remove(string key) => values.Remove(key);
	}

	/// <summary>The applet's own list of components, by id.</summary>
	public class ComponentList
	{
		readonly Hashtable items = new Hashtable();
		public IComponent GetByID(string id) => id == null ? null : items[id] as IComponent;
		public Result Add(IComponent comp, string id) { items[id] = comp; return Result.Success; }
		public Result Add(string moniker, string id)
		{
			IComponent c = ComponentRegistry.Create(moniker);
			if (c == null) return new Result(100, ResultSeverity.Error, "No component " + moniker);
			items[id] = c;
			return Result.Success;
		}
		public Result Remove(IComponent comp, string id) { items.Remove(id); return Result.Success; }
		public Result RemoveByID(string id) { items.Remove(id); return Result.Success; }
		public Result Clear() { items.Clear(); return Result.Success; }
	}

	public abstract partial class Applet
	{
		readonly Hashtable state = new Hashtable();
		public string InstanceId { get; internal set; }
		public AppletHost Host { get; internal set; }
		/// <summary>The window the current rule runs on.</summary>
		public AppletWindow CurrentWindow { get; internal set; }
		/// <summary>The callback of the applet that called this one as a child.</summary>
		internal EventDelegate ParentCallback;
		internal AppletWindow OpenerWindow;

		public ViewContext VContext { get; }
		public ComponentList CompList { get; } = new ComponentList();
		public WelririxUser CurrentUser => WelririxUser.Current;
		public string DefaultTitle { get; set; }
		public bool IsClean { get; set; }
		public bool PerformToWindow { get; set; }
		public PageValidationMode PageValidationMode { get; set; }

		protected Applet() { VContext = new ViewContext(this); }

		/// <summary>The page the applet's current window shows.</summary>
		public Welririx.UI.Web.Controls.Page Page => CurrentWindow?.Page ?? (scratchPage ?? (scratchPage = new Welririx.UI.Web.Controls.Page()));
		Welririx.UI.Web.Controls.Page scratchPage;

		/// <summary>The module's page folder (the web root).</summary>
		protected string PagePath => "~";
		protected virtual string PageUrl => null;

		#region entry points the host calls
		public virtual Result InitView() => Result.Success;
		protected virtual Result InitialLoad() => Result.Success;
		protected virtual Result SetDefaultValues() => Result.Success;
		protected virtual void CleanUpStateSettings() { state.Clear(); }
		protected virtual Result RetrieveStateSettings() => Result.Success;
		protected virtual void SaveStateSettings(bool final) { }

		internal Result CallInitialLoad() => InitialLoad();
		internal Result CallSetDefaultValues() => SetDefaultValues();
		internal void CallCleanUp() => CleanUpStateSettings();
		#endregion

		#region state
		public void SaveStateValue(string key, object value) => state[key] = value;
		public object GetStateValue(string key) => state[key];
		public T GetStateValue<T>(string key)
		{
			object v = state[key];
			return v == null ? default(T) : (T)v;
		}
		public void ClearStateValue(string key) => state.Remove(key);
		#endregion

		#region components
		public IComponent NewComponent(string moniker) => ComponentRegistry.Create(moniker);
		public IComponent NewComponent(string moniker, object user) => ComponentRegistry.Create(moniker);
		public T NewComponent<T>() where T : class
		{
			Type cls = ComponentRegistry.ClassFor(typeof(T));
			return cls == null ? null : (T)Activator.CreateInstance(cls);
		}
		#endregion

		#region control values
		/// <summary>The key of a control value: the id itself, or a decorated id that ends with it.</summary>
		string FindKey(string id)
		{
			if (id == null || CurrentWindow == null) return null;
			var cv = CurrentWindow.ControlValues;
			if (cv.ContainsKey(id)) return id;
			foreach (string k in cv.Keys.Cast<string>().OrderBy(k => k.Length))
				if (k.EndsWith("_" + id) || k.EndsWith("$" + id) || k.EndsWith(":" + id)) return k;
			return CurrentWindow.DecoratedNames.TryGetValue(id, out var full) ? full : null;
		}

		public object GetControlValue(string id)
		{
			string k = FindKey(id);
			if (k == null && GridCell(id, out var grid, out var col)) return Converter.CastToString(grid.Editor.Cells.GetByInternalColumnID(col)?.Value);
			return k == null ? null : CurrentWindow.ControlValues[k];
		}

		/// <summary>A grid cell id "&lt;grid key&gt;!&lt;column id&gt;": its grid's state and column.</summary>
		bool GridCell(string id, out GridState grid, out string column)
		{
			grid = null; column = null;
			int bang = id == null ? -1 : id.LastIndexOf('!');
			if (bang <= 0 || CurrentWindow == null) return false;
			grid = GridState.Find(CurrentWindow.ControlValues, id.Substring(0, bang));
			column = id.Substring(bang + 1);
			return grid != null;
		}

		public object GetControlValueContaining(string part)
		{
			if (CurrentWindow == null) return null;
			string k = CurrentWindow.ControlValues.Keys.Cast<string>().OrderBy(x => x.Length).FirstOrDefault(x => x.Contains(part));
			return k == null ? null : CurrentWindow.ControlValues[k];
		}
		public object GetControlValContaining(string part) => GetControlValueContaining(part);

		public Result SetControlValue(string id, object value)
		{
			if (CurrentWindow == null) return Result.NoDataFound;
			string k = FindKey(id);
			if (k == null && GridCell(id, out var grid, out var col)) return grid.SetCellValue(GridState.EditorRecord, grid.Columns[col], value);
			CurrentWindow.SetValue(k ?? id, value);
			return Result.Success;
		}

		public Result SetControlValueContaining(string part, object value)
		{
			if (CurrentWindow == null) return Result.NoDataFound;
			string k = CurrentWindow.ControlValues.Keys.Cast<string>().FirstOrDefault(x => x.Contains(part)) ?? part;
			CurrentWindow.SetValue(k, value);
			return Result.Success;
		}

		/// <summary>The full id of a control on the current view, or null when it is not there.</summary>
		public string GetDecoratedName(string shortId)
		{
			if (CurrentWindow == null) return null;
			if (CurrentWindow.DecoratedNames.TryGetValue(shortId, out var full)) return full;
			return FindKey(shortId);
		}

		public Control FindControl(string id) => CurrentWindow?.Page?.FindControlDeep(id);

		public Result SetValidationMessage(string controlId, string text)
		{
			CurrentWindow?.ValidationMessages.Add(new System.Collections.Generic.KeyValuePair<string, string>(controlId, text));
			return Result.Success;
		}
		#endregion

		#region views and windows
		public Result SetViewPage(string url) => Host.ShowPage(this, url, false);
		public Result OpenModalWindow(string url, int width, int height, string title) => Host.ShowPage(this, url, true, title);

		public Result CloseModalView() => Host.CloseWindow(this, null);
		public Result CloseModalView(params object[] values) => Host.CloseWindow(this, values);
		public Result CloseModalView(string ruleName, params object[] args) => Host.CloseWindow(this, new object[] { ruleName }.Concat(args ?? new object[0]).ToArray());
		public Result CloseModalView(bool result, params object[] values) { Host.LastFlag = result; return Host.CloseWindow(this, values); }
		/// <summary>Ends the current view: a modal window closes, the main window ends the applet.</summary>
		public Result CloseView() => Host.CloseWindow(this, null, CurrentWindow == null || !CurrentWindow.Modal);

		public Result SwapView(string containerId, string ascxPath)
		{
			CurrentWindow?.DropGrids(containerId);
			CurrentWindow?.Swap(containerId, ascxPath);
			CurrentWindow?.Page?.ApplySwaps(containerId);
			return Result.Success;
		}
		public Result SwapView(string containerId, string ascxPath, out CmdSwapView cmd)
		{
			cmd = new CmdSwapView();
			return SwapView(containerId, ascxPath);
		}

		public Result CallChildApplet(string moniker, EventDelegate onClose, params object[] args) => Host.CallChild(this, moniker, onClose, args);

		public Result OpenMessageBox(string text) { Host.ShowMessage(text, null, null); return Result.Success; }
		public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type, EventDelegate onAnswer, params CmdShowMessageBox.MessageBoxButton[] buttons)
		{
			Host.ShowMessage(text, onAnswer, CurrentWindow);
			return Result.Success;
		}
		public Result OpenErrorBox(Exception e) { Host.ShowMessage(e.Message, null, null); return Result.Success; }
		#endregion
	}

	public abstract partial class VisualApplet : Applet
	{
	}

	public abstract partial class ChildVisualApplet : VisualApplet
	{
		public virtual Result InitView(object key) => InitView();
	}
}
