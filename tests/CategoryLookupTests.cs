/*
 * Drives the category look-up applet through the host. Clicking or expanding a tree node stores
 * that node's state under the tree id and runs the tree's rules by name. OnSelect either closes
 * the window and hands back a category, or asks for one.
 */
using Xunit;

namespace Welririx.CDR.Building.Tests
{
	public class CategoryLookupTests : HostTest
	{
		const string TreeId = "trCategoryTree";

		[Fact]
		public void ExpandSelectAndCloseHandBackTheCategory()
		{
			var w = Open("CategoryLookupApplet", true);
			// With ExpandRule set, ExpandNode runs LoadChildNodes only for a node that is neither
			// loaded yet nor a leaf, as with 2@AT below.
			w.Tree(TreeId).ExpandRule = "LoadChildNodes";
			Host.ClickNode(w, TreeId, "Root");
			Assert.True(Host.Invoke(w, "LoadChildNodes").IsSuccess);
			Assert.Equal(new[] { "2@AT", "3@AT" }, Children(w, TreeId, "Root"));
			Assert.True(w.Tree(TreeId).Node("3@AT").Leaf);
			Assert.False(w.Tree(TreeId).Node("2@AT").Leaf);

			Host.ExpandNode(w, TreeId, "2@AT");
			Assert.Equal(new[] { "4@AT", "5@AT" }, Children(w, TreeId, "2@AT"));

			Host.ClickNode(w, TreeId, "4@AT");
			Host.Invoke(w, "OnSelect");
			Assert.True(w.Closed);
			Assert.Equal(new object[] { "4" }, Host.LastReturn);
		}

		[Fact]
		public void SelectWithoutANodeAsksForOneAndRootGivesRoot()
		{
			var w = Open("CategoryLookupApplet", true);
			w.ControlValues[TreeId] = w.Tree(TreeId).State(null);
			Host.Invoke(w, "OnSelect");
			Assert.Equal("Select a Category from the tree.", LastMessage);
			Assert.False(w.Closed);

			Host.ClickNode(w, TreeId, "Root");
			Host.Invoke(w, "OnSelect");
			Assert.Equal(new object[] { "Root" }, Host.LastReturn);
		}
	}
}
