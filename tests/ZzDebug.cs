using System;
using System.Linq;
using Xunit;
namespace Welririx.CDR.Building.Tests
{
	public class ZzDebug : ViewTest
	{
		[Fact]
		public void Dump()
		{
			var w = OpenView("Welririx.CDR.Building.BldgProcessManagerApplet");
			foreach (string node in new[] { "treeNodeApplicationTypes", "2@AT", "4@AT", "TYPE_2@AT" }) Host.ExpandNode(w, "trProcessManagerTree", node);
			var t = w.Tree("trProcessManagerTree");
			string s = string.Join("\n", t.Nodes.Select(n => n.Key + " <- " + n.Value.ParentId + " : " + n.Value.Node.Text + " [" + string.Join(",", n.Value.Children) + "]"));
			s += "\nMSG " + string.Join("|", Host.Messages.Select(m => m.Text));
			foreach (var n in new[]{"Button","GroupBox","EditBox","NavigationBar","DropDownBox","UserControlContainer","CheckBox"}) s += "\n" + n + " " + (typeof(Welririx.UI.Web.Controls.Page).Assembly.GetType("Welririx.UI.Web.Controls." + n) != null);
			throw new Exception(s);
		}
	}
}
