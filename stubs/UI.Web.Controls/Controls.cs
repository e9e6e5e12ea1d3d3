// Stand-in for the Welririx platform (not the real platform): web controls. Each derives from the
// ASP.NET control it resembles and renders plain HTML; rules are posted back by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using WC = System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	/// <summary>A control whose value the applet reads and writes.</summary>
	public interface IValueControl
	{
		object Value { get; set; }
		/// <summary>The component property the value is bound to: a CompList id and a property path.</summary>
		string Bind { get; }
	}

	public class EditBox : WC.TextBox, IValueControl
	{
		public string Bind { get; set; }
		public enum TextFormats { AlphaNumeric, DateTime, Integer, Decimal }
		public bool Required { get; set; }
		public TextFormats Format { get; set; }
		/// <summary>In a search view: the common id the box searches (Like), e.g. "FeeType.FeeCode".</summary>
		public string SearchId { get; set; }
		public object Value { get => Text; set => Text = value is DateTime d ? (d == default(DateTime) ? "" : d.ToString("MM/dd/yyyy")) : Convert.ToString(value); }
	}

	public class CheckBox : WC.CheckBox, IValueControl
	{
		public string Bind { get; set; }
		public object Value { get => Checked; set => Checked = value is bool b ? b : string.Equals(Convert.ToString(value), "true", StringComparison.OrdinalIgnoreCase) || Convert.ToString(value) == "Y"; }
	}

	public class DropDownItem
	{
		public string ID { get; set; }
		public string Text { get; set; }
		public string Value { get; set; }
	}

	public class DropDownBox : WC.DropDownList, IValueControl
	{
		public string Bind { get; set; }
		public Welririx.Core.Result AddItem(DropDownItem item) { Items.Add(new WC.ListItem(item.Text, item.Value ?? item.ID)); return Welririx.Core.Result.Success; }
		public object Value
		{
			get => SelectedValue;
			set { string v = Convert.ToString(value); if (Items.FindByValue(v) != null) SelectedValue = v; }
		}
	}

	/// <summary>A button that posts its rule.</summary>
	public class Button : WC.WebControl
	{
		public string Text { get; set; }
		public string Rule { get; set; }
		/// <summary>The control the button acts for (a look-up button posts with its edit box as the source).</summary>
		public string For { get; set; }
		public Button() : base(HtmlTextWriterTag.Input) { }
		protected override void Render(HtmlTextWriter w)
		{
			Control target = For == null ? null : NamingContainer.FindControl(For);
			w.Write("<input type=\"button\" id=\"{0}\" value=\"{1}\" onclick=\"{2}\" />", ClientID, HttpUtility.HtmlAttributeEncode(Text),
				((Page)Page).PostRule(Rule, target == null ? ID : Welririx.UI.Web.Controls.Page.KeyOf(target)));
		}
	}

	public class NavigationBarItem
	{
		public string Text { get; set; }
		public string Rule { get; set; }
		public int ViewAccessId { get; set; }
		/// <summary>The page's controls are validated before the rule runs (where the applet asks for it).</summary>
		public bool Validates { get; set; }
		/// <summary>The internal id the applet enables or disables the button by (CmdSetInternalButtonDisabled).</summary>
		public string ID { get; set; }
	}

	/// <summary>A row of buttons; items are written "Text|Rule|AccessId|v|InternalId;..." in the markup (v: validates the page first).</summary>
	public class NavigationBar : WC.WebControl
	{
		public List<NavigationBarItem> Items { get; } = new List<NavigationBarItem>();
		public string Buttons
		{
			set
			{
				Items.Clear();
				foreach (string b in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] p = b.Split('|');
					Items.Add(new NavigationBarItem { Text = p[0], Rule = p.Length > 1 ? p[1] : p[0], ViewAccessId = p.Length > 2 && p[2].Length > 0 ? int.Parse(p[2]) : 0, Validates = p.Length > 3 && p[3] == "v", ID = p.Length > 4 ? p[4] : null });
				}
			}
		}
		protected override void Render(HtmlTextWriter w)
		{
			w.Write("<div class=\"navbar\" id=\"{0}\">", ClientID);
			for (int i = 0; i < Items.Count; i++)
			{
				var it = Items[i];
				if (it.ViewAccessId > 0 && !Welririx.Core.WelririxUser.Current.HasAccess(it.ViewAccessId)) continue;
				w.Write("<input type=\"button\" id=\"{0}_{1}\" value=\"{2}\" onclick=\"{3}\"{4} /> ", ClientID, i, HttpUtility.HtmlAttributeEncode(it.Text),
					Page.PostRule(it.Rule, ID), it.ID != null && Page.IsButtonDisabled(it.ID) ? " disabled=\"disabled\"" : "");
			}
			w.Write("</div>");
		}
		new Page Page => (Page)base.Page;
	}

	/// <summary>A titled frame around controls.</summary>
	public class GroupBox : WC.Panel
	{
		public string Text { get; set; }
		protected override void Render(HtmlTextWriter w)
		{
			w.Write("<fieldset id=\"{0}\"{1}><legend>{2}</legend>", ClientID, Visible ? "" : " style=\"display:none\"", HttpUtility.HtmlEncode(Text));
			RenderChildren(w);
			w.Write("</fieldset>");
		}
	}

	/// <summary>The place a user control is swapped into.</summary>
	public class UserControlContainer : WC.PlaceHolder
	{
		internal string Loaded;
	}

	public class HTMLComments : WC.Literal { }

	/// <summary>A tree shown from its window's TreeModel. Fixed nodes are declared as "id|text|parent|open|Menu>Rule>AccessId,...;...".</summary>
	public class Tree : WC.WebControl
	{
		public string ExpandRule { get; set; }
		public string ClickRule { get; set; }
		public string FixedNodes { get; set; }

		internal void Declare(TreeModel m)
		{
			m.ExpandRule = ExpandRule; m.ClickRule = ClickRule;
			if (m.Nodes.Count > 0 || string.IsNullOrEmpty(FixedNodes)) return;
			foreach (string spec in FixedNodes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] p = spec.Split('|');
				var node = new TreeNodeWeb(p[0].Trim(), p.Length > 1 ? p[1] : p[0]) { IconUrl = "folder", IsInitiallyExpanded = p.Length > 3 && p[3] == "open" };
				if (p.Length > 4)
					foreach (string menu in p[4].Split(','))
					{
						string[] mp = menu.Split('>');
						node.ContextMenu.Add(new MenuCommand(mp[0], mp[1]) { ViewAccessId = mp.Length > 2 ? int.Parse(mp[2]) : 0 });
					}
				if (p.Length > 2 && p[2].Length > 0) m.Add(p[2], node); else m.AddRoot(node);
			}
		}

		protected override void Render(HtmlTextWriter w)
		{
			var page = (Page)Page;
			TreeModel m = page.Window?.Tree(ID);
			w.Write("<div class=\"tree\" id=\"{0}\">", ClientID);
			if (m != null) RenderNodes(w, page, m, m.Roots);
			w.Write("</div>");
		}

		void RenderNodes(HtmlTextWriter w, Page page, TreeModel m, IEnumerable<string> ids)
		{
			w.Write("<ul>");
			foreach (string id in ids.ToList())
			{
				TreeNodeState n = m.Find(id);
				if (n == null) continue;
				string enc = HttpUtility.HtmlAttributeEncode(id);
				w.Write("<li>");
				if (n.Leaf) w.Write("<span class=\"tog\">&#160;&#160;</span>");
				else w.Write("<a class=\"tog\" href=\"#\" onclick=\"{0}\">{1}</a>", page.PostTree(n.Expanded ? "__collapse" : "__expand", ID, id, null), n.Expanded ? "[-]" : "[+]");
				w.Write(" <a class=\"node{0}\" href=\"#\" data-node=\"{1}\" onclick=\"{2}\">{3}</a>", m.Selected == id ? " sel" : "", enc,
					page.PostTree("__click", ID, id, null), HttpUtility.HtmlEncode(n.Node.Text));
				if (m.Selected == id)
					foreach (MenuCommand c in n.Node.ContextMenu)
						if (c.ViewAccessId <= 0 || Welririx.Core.WelririxUser.Current.HasAccess(c.ViewAccessId))
							w.Write(" <a class=\"menu\" href=\"#\" onclick=\"{0}\">[{1}]</a>", page.PostTree("__menu", ID, id, c.RuleName), HttpUtility.HtmlEncode(c.DisplayText));
				if (n.Expanded && n.Children.Count > 0) RenderNodes(w, page, m, n.Children);
				w.Write("</li>");
			}
			w.Write("</ul>");
		}
	}
}
