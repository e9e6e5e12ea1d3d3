using System.Linq;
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

		/// <summary>The window the browser is sent to after a rule, shown as the browser shows it.</summary>
		protected AppletWindow Follow()
		{
			if (Host.Target != null) Host.Show(Host.Target);
			return Host.Target;
		}

		protected static string[] Children(AppletWindow w, string tree, string node) =>
			w.Tree(tree).Node(node).Children.ToArray();

		protected string LastMessage => Host.Messages.Count == 0 ? null : Host.Messages.Last().Text;
	}
}
