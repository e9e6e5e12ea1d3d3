using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>
	/// Gives a window what its page would when shown, read from the view files in src/: the trees'
	/// rules, the grids (their markup attributes and columns, a swapped view's grids under the
	/// container's prefix), the first values of edit and check boxes and the search boxes.
	/// </summary>
	public abstract class ViewTest : HostTest
	{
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

		/// <summary>Shows the window: its page's controls, then the first showing (InitialLoad), then the views swapped in.</summary>
		protected AppletWindow ShowView(AppletWindow w)
		{
			if (w == null) return null;
			Declare(w);
			Host.Show(w);
			Declare(w);
			return w;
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

		static string Markup(string url) => File.ReadAllText(Path.Combine(SrcDir, url.Split('?')[0].TrimStart('~', '/')));

		static void Apply(AppletWindow w, string url, string prefix)
		{
			if (url == null || url.Contains(".axd")) return;
			string text = Markup(url);
			foreach (Match t in Regex.Matches(text, "<wx:Tree\\b((?:[^>\"]|\"[^\"]*\")*)/>"))
				Set(w.Tree(Attr(t, "id")), t.Groups[1].Value);
			foreach (Match g in Regex.Matches(text, "<wx:Grid\\b((?:[^>\"]|\"[^\"]*\")*)>(.*?)</wx:Grid>", RegexOptions.Singleline))
			{
				string key = prefix + Attr(g, "id");
				if (w.ControlValues[key] is GridState) continue;
				var grid = new GridState();
				Set(grid, g.Groups[1].Value);
				grid.ID = key;
				foreach (Match c in Regex.Matches(g.Groups[2].Value, "<wx:GridColumn\\b((?:[^>\"]|\"[^\"]*\")*)/>"))
				{
					var col = new GridColumn();
					Set(col, c.Groups[1].Value);
					grid.Columns.Add(col);
				}
				w.ControlValues[key] = grid;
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
			return Grid(w, grid).Rows.Cast<GridState.GridRow>().Select(r => Welririx.Core.Converter.CastToString(r.Cells.GetByInternalColumnID(column).Value)).ToArray();
		}
	}
}
