// Stand-in for the Welririx platform (not the real platform): the page base. It joins a request to its
// applet window, runs the posted rule, applies commands, shows messages and follows modal windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Ties each request to an applet window kept by the session's host, chosen by the wxw query
	/// value; a wxm value instead starts that moniker and redirects to the host's target, and a
	/// missing or unknown window redirects to Default.aspx. During init it loads swapped user
	/// controls and joins grids to their states. On load it collects control values, writes bound
	/// ones on postback, then either runs the rule posted in the hidden __wx fields or shows the
	/// window, and redirects if the host's target changed. Pre-render copies window values back
	/// into the controls and registers the wx() script that fills and posts those fields, and
	/// render puts host messages and validation messages not already shown by a grid right after
	/// the opening form tag.
	/// </summary>
	public class ScriptManager
	{
		public List<string> Includes { get; } = new List<string>();
	}

	public class Page : System.Web.UI.Page
	{
		public const string HostKey = "__wxhost";
		public AppletWindow Window { get; internal set; }
		public string HeaderTitle { get; set; }
		public ScriptManager ScriptMgr { get; } = new ScriptManager();
		/// <summary>Validation messages a grid showed beside its cells (not repeated at the top).</summary>
		internal readonly HashSet<KeyValuePair<string, string>> ShownMessages = new HashSet<KeyValuePair<string, string>>();
		int firstCommand;
		bool inRequest;

		/// <summary>The host of the user's session.</summary>
		public static AppletHost HostOf(HttpContext context)
		{
			var host = context.Session[HostKey] as AppletHost;
			if (host == null) context.Session[HostKey] = host = new AppletHost();
			return host;
		}

		public Result AddCommand(object cmd)
		{
			if (cmd is Command c && Window != null) c.Apply(Window);
			if (cmd is CmdSetInternalButtonDisabled d && Window != null) { if (d.Disabled) Window.DisabledButtons.Add(d.ButtonId); else Window.DisabledButtons.Remove(d.ButtonId); }
			Window?.Commands.Add(cmd);
			return Result.Success;
		}

		internal bool IsButtonDisabled(string id) => Window != null && Window.DisabledButtons.Contains(id);

		public Control FindControlDeep(string id) => FindDeep(this, id);
		static Control FindDeep(Control parent, string id)
		{
			foreach (Control c in parent.Controls)
			{
				if (c.ID == id || c.ClientID == id || c.UniqueID == id) return c;
				var f = FindDeep(c, id);
				if (f != null) return f;
			}
			return null;
		}

		public static string UrlOf(AppletWindow w)
		{
			if (w == null) return VirtualPathUtility.ToAbsolute("~/Default.aspx");
			string url = w.Url.StartsWith("~") ? VirtualPathUtility.ToAbsolute(w.Url.Split('?')[0]) + (w.Url.Contains("?") ? "?" + w.Url.Split('?')[1] : "") : w.Url;
			return url + (url.Contains("?") ? "&" : "?") + "wxw=" + w.Id;
		}

		AppletHost host;
		bool redirected;

		void Go(AppletWindow target)
		{
			redirected = true;
			Response.Redirect(UrlOf(target), false);
			Context.ApplicationInstance.CompleteRequest();
		}

		protected override void OnInit(EventArgs e)
		{
			host = HostOf(Context);
			string moniker = Request.QueryString["wxm"];
			if (moniker != null)
			{
				host.Start(moniker);
				Go(host.Target);
				base.OnInit(e);
				return;
			}
			int id;
			Window = int.TryParse(Request.QueryString["wxw"], out id) ? host.Window(id) : null;
			if (Window == null) { Go(null); base.OnInit(e); return; }
			Window.Page = this;
			inRequest = true;
			firstCommand = Window.Commands.Count;
			foreach (var t in Controls.Cast<Control>().SelectMany(All).OfType<Tree>()) t.Declare(Window.Tree(t.ID));
			LoadSwaps();
			JoinControls(IsPostBack ? Request.Form : null);
			base.OnInit(e);
		}

		static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));
		internal IEnumerable<Control> AllControls() => All(this);
		/// <summary>The key of a control's value: its ID on the page itself, its client id inside a user control.</summary>
		internal static string KeyOf(Control c) => c.NamingContainer is System.Web.UI.Page ? c.ID : c.ClientID;

		/// <summary>Joins the grids to their states (reading a posted editor row) and lists the view's search fields.</summary>
		void JoinControls(System.Collections.Specialized.NameValueCollection posted)
		{
			foreach (var g in All(this).OfType<Grid>().Where(g => g.ID != null).ToList())
			{
				g.Attach(Window, KeyOf(g), posted);
				Control c = g.Parent;
				while (c != null && !(c is UserControlContainer)) c = c.Parent;
				if (c != null) Window.GridContainers[KeyOf(g)] = c.ID;
			}
			Window.SearchFields.Clear();
			foreach (var b in All(this).OfType<EditBox>().Where(b => b.ID != null && !string.IsNullOrEmpty(b.SearchId)))
				Window.SearchFields.Add(new KeyValuePair<string, string>(KeyOf(b), b.SearchId));
		}

		/// <summary>Loads a view swapped in during the current request at once, so that the rule finds its controls.</summary>
		internal void ApplySwaps(string containerId)
		{
			if (!inRequest || Window == null) return;
			foreach (var ucc in All(this).OfType<UserControlContainer>().Where(u => u.ID == containerId)) ucc.Loaded = "\0";
			LoadSwaps();
			JoinControls(null);
			foreach (var c in All(this).Where(c => c is IValueControl && c.ID != null)) Window.DecoratedNames[c.ID] = KeyOf(c);
		}

		protected override void OnUnload(EventArgs e)
		{
			inRequest = false;
			base.OnUnload(e);
		}

		void LoadSwaps()
		{
			foreach (var ucc in All(this).OfType<UserControlContainer>().ToList())
			{
				Window.Swaps.TryGetValue(ucc.ID, out var path);
				if (ucc.Loaded == path) continue;
				ucc.Controls.Clear();
				ucc.Loaded = path;
				if (path != null) { var uc = LoadControl(path); uc.ID = ucc.ID + "_uc"; ucc.Controls.Add(uc); }
			}
		}

		readonly HashSet<Control> collected = new HashSet<Control>();

		/// <summary>Reads the controls' values into the window (posted values win over remembered ones).</summary>
		void CollectValues(bool posted)
		{
			foreach (var c in All(this).Where(c => c is IValueControl && c.ID != null))
			{
				collected.Add(c);
				string key = KeyOf(c);
				Window.DecoratedNames[c.ID] = key;
				var v = (IValueControl)c;
				if (!posted && Window.ControlValues.ContainsKey(key)) v.Value = Window.ControlValues[key];
				else Window.ControlValues[key] = v.Value;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (redirected || Window == null) return;
			if (!IsPostBack && Window.Loaded)
				foreach (var c in All(this).OfType<System.Web.UI.WebControls.WebControl>().Where(c => c.ID != null && Window.ControlStates.ContainsKey(KeyOf(c))))
				{ c.Enabled = Window.ControlStates[KeyOf(c)][0]; c.Visible = Window.ControlStates[KeyOf(c)][1]; }
			CollectValues(IsPostBack);
			if (IsPostBack) WriteBound();
			if (IsPostBack) Window.ChangedValues.Clear();
			host.Target = Window;
			string rule = Request.Form["__wxrule"];
			if (IsPostBack && !string.IsNullOrEmpty(rule)) RunPosted(rule);
			else host.Show(Window);
			// A value the applet wrote into a control directly is kept like one it set by id.
			foreach (var c in All(this).Where(c => c is IValueControl && c.ID != null && collected.Contains(c)))
			{
				object now = ((IValueControl)c).Value;
				string key = KeyOf(c);
				if (Window.ControlValues.ContainsKey(key) && !Window.ChangedValues.ContainsKey(key) && !Equals(now, Window.ControlValues[key])) Window.SetValue(key, now);
			}
			if (!Window.Closed) host.LoadExpandedNodes(Window);
			if (host.Target != Window) Go(host.Target);
		}

		void RunPosted(string rule)
		{
			string tree = Request.Form["__wxtree"], node = Request.Form["__wxnode"], arg = Request.Form["__wxarg"];
			Window.SourceID = Request.Form["__wxsrc"] ?? "";
			if (!Window.Loaded) host.Show(Window);
			foreach (var t in Window.Trees.Values) Window.ControlValues[t.Id] = t.State(t.Selected);
			switch (rule)
			{
				case "__expand": host.ExpandNode(Window, tree, node); break;
				case "__collapse": Window.Tree(tree).Node(node).Expanded = false; break;
				case "__click": host.Messages.RemoveAll(x => x.OnAnswer == null); host.ClickNode(Window, tree, node); break;
				case "__menu": host.Messages.RemoveAll(x => x.OnAnswer == null); host.ClickNode(Window, tree, node, arg); break;
				case "__answer":
					int i;
					var m = int.TryParse(Request.Form["__wxnode"], out i) && i < host.Messages.Count ? host.Messages[i] : null;
					if (m != null) host.Answer(m, arg);
					break;
				case "__dismiss": host.Messages.RemoveAll(x => x.OnAnswer == null); break;
				case "__grid":
					host.Messages.RemoveAll(x => x.OnAnswer == null);
					host.GridAction(Window, Window.SourceID, node, arg);
					break;
				default:
					host.Messages.RemoveAll(x => x.OnAnswer == null);
					Window.ValidationMessages.Clear();
					bool valid = true;
					if (Validates(rule)) host.Run(Window, () => { valid = Window.Applet.ValidatePageControls(); return Result.Success; });
					if (!valid) break;
					host.Invoke(Window, rule, string.IsNullOrEmpty(arg) ? new object[0] : new object[] { arg });
					break;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (redirected || Window == null) return;
			LoadSwaps();
			JoinControls(null);
			foreach (var d in Window.Commands.OfType<CmdRemoveDropDownSelection>())
				if (FindControlDeep(d.DropDownId) is DropDownBox box)
					foreach (var item in box.Items.Cast<System.Web.UI.WebControls.ListItem>().Where(i => i.Text == d.DisplayText).ToList()) box.Items.Remove(item);
			var focus = Window.Commands.Skip(firstCommand).OfType<CmdSetFocus>().LastOrDefault();
			if (focus != null)
				ClientScript.RegisterStartupScript(typeof(Page), "wxfocus", "var e=document.getElementById('" + HttpUtility.JavaScriptStringEncode(focus.ClientId) + "');if(e)e.focus();", true);
			foreach (var c in All(this).Where(c => c is IValueControl && c.ID != null))
			{
				string key = KeyOf(c);
				Window.DecoratedNames[c.ID] = key;
				var v = (IValueControl)c;
				if (!string.IsNullOrEmpty(v.Bind) && !Window.ChangedValues.ContainsKey(key) && ReadBound(v.Bind, out object bound)) Window.ControlValues[key] = bound;
				if (Window.ControlValues.ContainsKey(key)) v.Value = Window.ControlValues[key];
			}
			foreach (var c in All(this).OfType<System.Web.UI.WebControls.WebControl>().Where(c => c.ID != null))
				Window.ControlStates[KeyOf(c)] = new[] { c.Enabled, c.Visible };
			foreach (string f in new[] { "__wxrule", "__wxsrc", "__wxtree", "__wxnode", "__wxarg" }) ClientScript.RegisterHiddenField(f, "");
			ClientScript.RegisterClientScriptBlock(typeof(Page), "wx",
				"function wx(r,s,t,n,a){var f=document.forms[0];f.__wxrule.value=r;f.__wxsrc.value=s||'';f.__wxtree.value=t||'';f.__wxnode.value=n||'';f.__wxarg.value=a||'';f.submit();return false;}", true);
		}

		/// <summary>Whether the posting navigation-bar item validates the page, where the applet's validation mode asks for it.</summary>
		bool Validates(string rule)
		{
			var a = Window.Applet;
			if (a.PageValidationMode == PageValidationMode.None || a.PageValidationMode == PageValidationMode.CurrentModeIsNotNone && a.GetStateValue("CurrentMode") == null) return false;
			return FindControlDeep(Window.SourceID) is NavigationBar bar && bar.Items.Any(i => i.Rule == rule && i.Validates);
		}

		/// <summary>Writes the posted values of bound controls into their components.</summary>
		void WriteBound()
		{
			foreach (var c in All(this).OfType<IValueControl>().Where(v => !string.IsNullOrEmpty(v.Bind) && ((Control)v).Visible))
			{
				int dot = c.Bind.IndexOf('.');
				var comp = Window.Applet.CompList.GetByID(c.Bind.Substring(0, dot));
				if (comp == null) continue;
				try { comp.SetProperty(c.Bind.Substring(dot + 1), c.Value); }
				catch (Exception) { Window.ValidationMessages.Add(new KeyValuePair<string, string>(((Control)c).ID, "Invalid value")); }
			}
		}

		/// <summary>Reads a bound property ("ApplType.Description") from the applet's component list.</summary>
		bool ReadBound(string bind, out object value)
		{
			int dot = bind.IndexOf('.');
			var comp = dot < 0 ? null : Window.Applet.CompList.GetByID(bind.Substring(0, dot));
			value = GridState.ReadPath(comp, comp == null ? null : bind.Substring(dot + 1));
			return comp != null;
		}

		static string Js(string s) => HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(s ?? ""));
		public string PostRule(string rule, string source) => string.Format("return wx('{0}','{1}');", Js(rule), Js(source));
		public string PostTree(string action, string tree, string node, string arg) => string.Format("return wx('{0}','{1}','{1}','{2}','{3}');", Js(action), Js(tree), Js(node), Js(arg));

		protected override void Render(HtmlTextWriter w)
		{
			if (redirected) return;
			string html;
			using (var sw = new System.IO.StringWriter())
			{
				base.Render(new HtmlTextWriter(sw));
				html = sw.ToString();
			}
			var sb = new StringBuilder();
			if (host != null && Window != null)
			{
				for (int i = 0; i < host.Messages.Count; i++)
				{
					var m = host.Messages[i];
					sb.Append("<div class=\"wxmsg\">").Append(HttpUtility.HtmlEncode(m.Text));
					if (m.OnAnswer != null)
						foreach (string a in new[] { "Yes", "No" })
							sb.AppendFormat(" <input type=\"button\" value=\"{0}\" onclick=\"return wx('__answer','','','{1}','{0}');\" />", a, i);
					else sb.Append(" <input type=\"button\" value=\"OK\" onclick=\"return wx('__dismiss');\" />");
					sb.Append("</div>");
				}
				foreach (var v in Window.ValidationMessages.Where(m => !ShownMessages.Contains(m)))
					sb.AppendFormat("<div class=\"wxval\">{0}: {1}</div>", HttpUtility.HtmlEncode(v.Key), HttpUtility.HtmlEncode(v.Value));
			}
			int form = html.IndexOf("<form", StringComparison.OrdinalIgnoreCase);
			int at = form < 0 ? 0 : html.IndexOf('>', form) + 1;
			w.Write(html.Substring(0, at) + sb + html.Substring(at));
		}
	}

	/// <summary>A platform page with no markup (served through Web.config): it builds its controls in code for its window.</summary>
	public abstract class CodePage : Page, System.Web.SessionState.IRequiresSessionState
	{
		protected CodePage(string url) { AppRelativeVirtualPath = url; }

		/// <summary>Adds the page's controls to its form.</summary>
		protected abstract void Build(System.Web.UI.HtmlControls.HtmlForm form, AppletWindow w);

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			int id;
			AppletWindow w = int.TryParse(Request.QueryString["wxw"], out id) ? HostOf(Context).Window(id) : null;
			Controls.Add(new LiteralControl("<!DOCTYPE html>\n<html><head><title>" + HttpUtility.HtmlEncode(w?.Title) + "</title><link rel=\"stylesheet\" href=\"" +
				ResolveUrl("~/Welririx.css") + "\" /></head><body>"));
			var form = new System.Web.UI.HtmlControls.HtmlForm { ID = "frm" + GetType().Name };
			Controls.Add(form);
			Build(form, w);
			Controls.Add(new LiteralControl("</body></html>"));
		}
	}

	/// <summary>A page that shows a content item.</summary>
	public class InfoViewerPage : Page { }
}
