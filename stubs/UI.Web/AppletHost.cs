// Stand-in for the Welririx platform (not the real platform): the applet host. It starts applets,
// keeps their windows (page, swapped views, trees, control values), calls rules by name, opens and
// closes modal windows and child applets, and holds the messages to show.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	/// <summary>A browser window of an applet: its page and what it shows.</summary>
	public partial class AppletWindow
	{
		public int Id { get; internal set; }
		public Applet Applet { get; internal set; }
		public string Url { get; internal set; }
		public string Title { get; internal set; }
		public bool Modal { get; internal set; }
		/// <summary>The window that opened this modal window (null: the start page).</summary>
		public AppletWindow Opener { get; internal set; }
		public bool Loaded { get; set; }
		public bool Closed { get; internal set; }
		public string SourceID { get; set; }
		public Hashtable ControlValues { get; } = new Hashtable();
		/// <summary>Values the applet set, pushed into the page's controls when it is rendered.</summary>
		public Hashtable ChangedValues { get; } = new Hashtable();
		/// <summary>Enabled and Visible of the page's controls as last shown, restored when the page is shown again.</summary>
		public Dictionary<string, bool[]> ControlStates { get; } = new Dictionary<string, bool[]>();
		public Dictionary<string, string> DecoratedNames { get; } = new Dictionary<string, string>();
		public Dictionary<string, string> Swaps { get; } = new Dictionary<string, string>();
		public Dictionary<string, TreeModel> Trees { get; } = new Dictionary<string, TreeModel>();
		public List<KeyValuePair<string, string>> ValidationMessages { get; } = new List<KeyValuePair<string, string>>();
		public List<object> Commands { get; } = new List<object>();
		/// <summary>The internal button ids the applet disabled (CmdSetInternalButtonDisabled), kept across requests.</summary>
		internal HashSet<string> DisabledButtons { get; } = new HashSet<string>();
		Welririx.UI.Web.Controls.Page page;
		public Welririx.UI.Web.Controls.Page Page
		{
			get { if (page == null) { page = new Welririx.UI.Web.Controls.Page(); page.Window = this; } return page; }
			set { page = value; if (value != null) value.Window = this; }
		}

		public TreeModel Tree(string id)
		{
			if (!Trees.TryGetValue(id, out var t)) Trees[id] = t = new TreeModel(id);
			return t;
		}

		public void SetValue(string key, object value) { ControlValues[key] = value; ChangedValues[key] = value; }

		public void Swap(string containerId, string ascx)
		{
			if (ascx == null) Swaps.Remove(containerId); else Swaps[containerId] = ascx;
		}
	}

	/// <summary>A message for the user; with a callback it asks Yes or No.</summary>
	public class HostMessage
	{
		public string Text;
		public EventDelegate OnAnswer;
		public AppletWindow Window;
	}

	public partial class AppletHost
	{
		readonly Dictionary<int, AppletWindow> windows = new Dictionary<int, AppletWindow>();
		int nextWindow = 1, nextInstance = 1;
		public SessionBag Session { get; } = new SessionBag();
		/// <summary>Messages to show on the next page rendered.</summary>
		public List<HostMessage> Messages { get; } = new List<HostMessage>();
		/// <summary>The window the browser is to show after the current request; null means the start page.</summary>
		public AppletWindow Target { get; set; }
		/// <summary>What the last applet started from the start page handed back when it closed.</summary>
		public object[] LastReturn { get; set; }
		/// <summary>The flag a dialog closed with, where it closed with one.</summary>
		public bool? LastFlag { get; set; }

		public AppletWindow Window(int id) => windows.TryGetValue(id, out var w) && !w.Closed ? w : null;

		public static Applet CreateApplet(string moniker)
		{
			foreach (Assembly a in Welririx.Core.Business.ComponentRegistry.Assemblies())
			{
				Type t = a.GetType(moniker, false);
				if (t != null && typeof(Applet).IsAssignableFrom(t) && !t.IsAbstract) return (Applet)Activator.CreateInstance(t);
			}
			return null;
		}

		/// <summary>Starts an applet from the start page: SetDefaultValues, then the InitView that fits the arguments.</summary>
		public Applet Start(string moniker, params object[] args)
		{
			Target = null;
			Applet a = Create(moniker, values => { LastReturn = values; return Result.Success; }, null);
			if (a == null) return null;
			Result r = Enter(a, args);
			if (!r.IsSuccess && r.Description.Length > 0) ShowMessage(r.Description, null, null);
			return a;
		}

		Applet Create(string moniker, EventDelegate onClose, AppletWindow opener)
		{
			Applet a = CreateApplet(moniker);
			if (a == null) return null;
			a.Host = this;
			a.InstanceId = "A" + nextInstance++;
			a.ParentCallback = onClose;
			a.OpenerWindow = opener;
			a.CurrentWindow = null;
			return a;
		}

		Result Enter(Applet a, object[] args)
		{
			Result r = a.CallSetDefaultValues();
			r += CallInitView(a, args ?? new object[0]);
			return r;
		}

		/// <summary>Calls the InitView overload whose parameters take the arguments; with none that fits, InitView().</summary>
		static Result CallInitView(Applet a, object[] args)
		{
			var methods = a.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(m => m.Name == "InitView" && m.ReturnType == typeof(Result)).ToList();
			foreach (var m in methods.OrderByDescending(m => m.DeclaringType == a.GetType()))
			{
				var ps = m.GetParameters();
				if (ps.Length != args.Length) continue;
				bool fits = true;
				for (int i = 0; i < ps.Length && fits; i++)
					fits = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
				if (fits && !(ps.Length == 1 && ps[0].ParameterType == typeof(object) && m.DeclaringType == typeof(ChildVisualApplet)))
					return (Result)m.Invoke(a, args);
			}
			return a.InitView();
		}

		public Result CallChild(Applet parent, string moniker, EventDelegate onClose, object[] args)
		{
			Applet child = Create(moniker, onClose, parent.CurrentWindow);
			if (child == null) return new Result(100, ResultSeverity.Error, "No applet " + moniker);
			return Enter(child, args);
		}

		/// <summary>Shows a page of the applet: its main page, or a modal window over the current one.</summary>
		public Result ShowPage(Applet a, string url, bool modal, string title = null)
		{
			AppletWindow w = null;
			if (!modal)
			{
				w = windows.Values.FirstOrDefault(x => x.Applet == a && !x.Modal && !x.Closed);
				if (w != null && w.Url != url) { w.ControlValues.Clear(); w.ControlStates.Clear(); w.Swaps.Clear(); w.Trees.Clear(); w.Loaded = false; }
			}
			if (w == null)
			{
				w = new AppletWindow { Id = nextWindow++, Applet = a, Modal = modal, Title = title };
				w.Opener = a.CurrentWindow ?? a.OpenerWindow;
				windows[w.Id] = w;
			}
			w.Url = url;
			if (a.CurrentWindow == null) a.CurrentWindow = w;
			Target = w;
			return Result.Success;
		}

		/// <summary>Closes the applet's current window and hands the values to whoever opened it.</summary>
		public Result CloseWindow(Applet a, object[] values, bool wholeView = false)
		{
			AppletWindow w = a.CurrentWindow;
			if (w == null) return Result.NoDataFound;
			w.Closed = true;
			AppletWindow opener = wholeView ? null : w.Opener;
			Result r = Result.Success;
			if (opener != null && opener.Applet == a)
			{
				Target = opener;
				a.CurrentWindow = opener;
				if (values != null && values.Length > 0 && values[0] is string rule && FindRule(a, rule) != null)
					r += Invoke(opener, rule, values.Skip(1).ToArray());
				return r;
			}
			// The applet's last window: it ends, and its opener's callback gets the values.
			foreach (var other in windows.Values.Where(x => x.Applet == a)) other.Closed = true;
			a.CallCleanUp();
			Target = opener;
			if (a.ParentCallback != null)
			{
				if (opener != null) return Run(opener, () => a.ParentCallback(values ?? new object[0]));
				return a.ParentCallback(values ?? new object[0]);
			}
			return r;
		}

		public void ShowMessage(string text, EventDelegate onAnswer, AppletWindow window) =>
			Messages.Add(new HostMessage { Text = text, OnAnswer = onAnswer, Window = window });

		/// <summary>Answers a Yes/No message: its callback gets the answer text.</summary>
		public Result Answer(HostMessage m, string answer)
		{
			Messages.Remove(m);
			return m.Window == null ? m.OnAnswer(answer) : Run(m.Window, () => m.OnAnswer(answer));
		}

		public static MethodInfo FindRule(Applet a, string rule) =>
			a.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
				.FirstOrDefault(m => m.Name == rule);

		/// <summary>Runs code of the window's applet with that window as its current one.</summary>
		public Result Run(AppletWindow w, Func<Result> body)
		{
			Applet a = w.Applet;
			AppletWindow before = a.CurrentWindow;
			a.CurrentWindow = w;
			foreach (var g in w.ControlValues.Values.OfType<GridState>()) g.Owner = a;
			try { return body() ?? Result.Success; }
			finally { if (a.CurrentWindow == w && before != null && !before.Closed) a.CurrentWindow = before; }
		}

		/// <summary>Calls a rule of the window's applet by name, binding the arguments to its parameters.</summary>
		public Result Invoke(AppletWindow w, string rule, params object[] args)
		{
			MethodInfo m = FindRule(w.Applet, rule);
			if (m == null) return new Result(100, ResultSeverity.Error, "No rule " + rule);
			var ps = m.GetParameters();
			object[] call = new object[ps.Length];
			args = args ?? new object[0];
			for (int i = 0; i < ps.Length; i++)
			{
				if (ps[i].GetCustomAttribute<ParamArrayAttribute>() != null) { call[i] = args.Skip(i).ToArray(); break; }
				object v = i < args.Length ? args[i] : (ps[i].HasDefaultValue ? ps[i].DefaultValue : null);
				call[i] = v == null || ps[i].ParameterType.IsInstanceOfType(v) ? v : Welririx.Core.Business.ComponentRegistry.ConvertTo(ps[i].ParameterType, v);
				if (call[i] == null && ps[i].ParameterType.IsValueType) call[i] = Activator.CreateInstance(ps[i].ParameterType);
			}
			return RunRule(w, () =>
			{
				try { return m.Invoke(w.Applet, call) as Result ?? Result.Success; }
				catch (TargetInvocationException e) { ShowMessage(e.InnerException.Message, null, null); return new Result(100, ResultSeverity.Exception, e.InnerException.Message, e.InnerException); }
			});
		}

		/// <summary>Runs a rule of the window's applet; a refusal it returns without telling the user itself is shown as an error box.</summary>
		internal Result RunRule(AppletWindow w, Func<Result> rule)
		{
			int shown = Messages.Count, marked = w.ValidationMessages.Count;
			Result r = Run(w, rule);
			if (r.HasFailed && r.Description.Length > 0 && Messages.Count == shown && w.ValidationMessages.Count == marked) ShowMessage(r.Description, null, null);
			return r;
		}

		/// <summary>Runs InitialLoad the first time a window is shown, and loads the trees' expanded nodes.</summary>
		public Result Show(AppletWindow w)
		{
			Result r = Result.Success;
			if (!w.Loaded)
			{
				w.Loaded = true;
				r += Run(w, () => w.Applet.CallInitialLoad());
			}
			r += LoadExpandedNodes(w);
			return r;
		}

		/// <summary>An expanded node whose children are not loaded asks its tree's load rule for them.</summary>
		public Result LoadExpandedNodes(AppletWindow w)
		{
			Result r = Result.Success;
			for (int guard = 0; guard < 50 && !w.Closed; guard++)
			{
				var pending = w.Trees.Values.Where(t => t.ExpandRule != null)
					.SelectMany(t => t.Nodes.Values.Where(n => n.Expanded && !n.Loaded && !n.Leaf).Select(n => new { t, n })).FirstOrDefault();
				if (pending == null) break;
				r += ExpandNode(w, pending.t.Id, pending.n.Node.NodeId);
			}
			return r;
		}

		/// <summary>The user expands a tree node: the first time, the tree's load rule runs for it.</summary>
		public Result ExpandNode(AppletWindow w, string treeId, string nodeId)
		{
			TreeModel t = w.Tree(treeId);
			TreeNodeState n = t.Node(nodeId);
			n.Expanded = true;
			if (n.Loaded || n.Leaf || t.ExpandRule == null) return Result.Success;
			n.Loaded = true;
			w.ControlValues[treeId] = t.State(nodeId);
			return Invoke(w, t.ExpandRule);
		}

		/// <summary>The user clicks a tree node: it is selected and the tree's click rule runs.</summary>
		public Result ClickNode(AppletWindow w, string treeId, string nodeId, string rule = null)
		{
			TreeModel t = w.Tree(treeId);
			t.Selected = nodeId;
			w.ControlValues[treeId] = t.State(nodeId);
			rule = rule ?? t.ClickRule;
			return rule == null ? Result.Success : Invoke(w, rule);
		}
	}
}
