using System.Linq;
using Welririx.UI.Web;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>The process manager shown from its views: its tree opened, its nodes clicked and their menus used as the user does.</summary>
	public abstract class ProcessManagerTest : ViewTest
	{
		protected const string Tree = "trProcessManagerTree", Root = "treeNodeApplicationTypes";

		/// <summary>Starts the process manager and expands the application types and the nodes given.</summary>
		protected AppletWindow OpenPM(params string[] expand)
		{
			var w = OpenView("Welririx.CDR.Building.BldgProcessManagerApplet");
			foreach (string node in new[] { Root }.Concat(expand)) Host.ExpandNode(w, Tree, node);
			return w;
		}

		protected AppletWindow Click(AppletWindow w, string node) => Click(w, Tree, node);
		protected AppletWindow Menu(AppletWindow w, string node, string rule) => Menu(w, Tree, node, rule);
		protected static string Text(AppletWindow w, string node) => Text(w, Tree, node);
		protected static string[] Texts(AppletWindow w, string node) => Texts(w, Tree, node);
	}
}
