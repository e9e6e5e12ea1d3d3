using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	/// <summary>Runs applets in-process as the web host does, on a fresh store.</summary>
	[Collection("store")]
	public abstract class HostTest
	{
		protected readonly AppletHost Host = new AppletHost();

		protected HostTest() { Store.Reset(); }

		/// <summary>Starts an applet from the start page and shows the window it opened.</summary>
		protected AppletWindow Open(string moniker, params object[] args)
		{
			Host.Start("Welririx.CDR.Building." + moniker, args);
			Assert.NotNull(Host.Target);
			Host.Show(Host.Target);
			return Host.Target;
		}

		protected static string[] Children(AppletWindow w, string tree, string node) =>
			w.Tree(tree).Node(node).Children.ToArray();

		/// <summary>The text of a node, and the texts of its children, as the tree shows them.</summary>
		protected static string Text(AppletWindow w, string tree, string node) => w.Tree(tree).Node(node).Node.Text;

		protected static string[] Texts(AppletWindow w, string tree, string node) => Children(w, tree, node).Select(c => Text(w, tree, c)).ToArray();

		/// <summary>The stored row whose field holds the value (null when there is none).</summary>
		protected static Dictionary<string, object> Stored(string table, string field, object value) =>
			Store.Table(table).FirstOrDefault(r => r.TryGetValue(field, out object v) && Welririx.Core.Data.IDOperativeByCommonID.Same(v, value));

		/// <summary>The access group, and the access item, at a path of the access tree (0 when there is none).</summary>
		protected static int GroupId(string path)
		{
			Result found = Result.Success;
			return WelririxUser.Current.GetGroupId(path, ref found);
		}

		protected static int AccessId(string path)
		{
			Result found = Result.Success;
			return WelririxUser.Current.GetAccessId(path, ref found);
		}

		protected string LastMessage => Host.Messages.Count == 0 ? null : Host.Messages.Last().Text;
	}
}
