// Stand-in for the Welririx platform (not the real platform): the tree, its nodes, menus and the
// commands that change it. The nodes live in the applet window's TreeModel on the server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
	public class MenuCommand
	{
		public string DisplayText { get; set; }
		public string RuleName { get; set; }
		public int ViewAccessId { get; set; }
		public MenuCommand(string displayText, string ruleName) { DisplayText = displayText; RuleName = ruleName; }
	}

	public class MenuCommandCollection : List<MenuCommand> { }

	public class TreeNodeWeb
	{
		public string NodeId { get; set; }
		public string Text { get; set; }
		public string IconUrl { get; set; }
		public bool IsInitiallyExpanded { get; set; }
		public bool IsSortedByText { get; set; }
		public MenuCommandCollection ContextMenu { get; } = new MenuCommandCollection();
		public TreeNodeWeb(string nodeId, string text) { NodeId = nodeId; Text = text; }
	}

	/// <summary>The posted state of a tree: the node acted on and the selected nodes.</summary>
	public class TreeSelectionState
	{
		public string ActionNodeId { get; set; } = "";
		public List<string> SelectedNodeIds { get; } = new List<string>();
	}

	public class TreeNodeState
	{
		public TreeNodeWeb Node;
		public string ParentId;
		public List<string> Children = new List<string>();
		public bool Loaded, Leaf, Expanded;
	}

	/// <summary>A tree's nodes on the server, changed by the tree commands.</summary>
	public class TreeModel
	{
		public string Id { get; }
		public string ExpandRule { get; set; }
		public string ClickRule { get; set; }
		public string Selected { get; set; }
		public List<string> Roots { get; } = new List<string>();
		public Dictionary<string, TreeNodeState> Nodes { get; } = new Dictionary<string, TreeNodeState>();
		public TreeModel(string id) { Id = id; }

		public TreeNodeState Node(string id)
		{
			if (!Nodes.TryGetValue(id, out var n))
			{
				Nodes[id] = n = new TreeNodeState { Node = new TreeNodeWeb(id, id) };
				Roots.Add(id);
			}
			return n;
		}

		public TreeNodeState Find(string id) => id != null && Nodes.TryGetValue(id, out var n) ? n : null;

		public void AddRoot(TreeNodeWeb node)
		{
			var n = Node(node.NodeId);
			n.Node = node;
			n.Expanded |= node.IsInitiallyExpanded;
		}

		public void Add(string parentId, TreeNodeWeb node, bool expandable = true)
		{
			TreeNodeState parent = Node(parentId);
			parent.Loaded = true;
			parent.Leaf = false;
			Remove(node.NodeId);
			// A node added as not expandable is a leaf: loaded, with no children to ask for.
			var n = new TreeNodeState { Node = node, ParentId = parentId, Expanded = node.IsInitiallyExpanded, Leaf = !expandable, Loaded = !expandable };
			Nodes[node.NodeId] = n;
			parent.Children.Add(node.NodeId);
			if (parent.Node.IsSortedByText)
				parent.Children.Sort((a, b) => string.Compare(Nodes[a].Node.Text, Nodes[b].Node.Text, StringComparison.OrdinalIgnoreCase));
		}

		public void Reset(string id)
		{
			TreeNodeState n = Node(id);
			foreach (string c in n.Children.ToList()) Remove(c);
			n.Children.Clear();
			n.Loaded = false;
			n.Leaf = false;
		}

		public void Remove(string id)
		{
			if (!Nodes.TryGetValue(id, out var n)) return;
			foreach (string c in n.Children.ToList()) Remove(c);
			Nodes.Remove(id);
			Roots.Remove(id);
			if (n.ParentId != null && Nodes.TryGetValue(n.ParentId, out var p)) p.Children.Remove(id);
			if (Selected == id) Selected = null;
		}

		public void Replace(string id, TreeNodeWeb node)
		{
			if (!Nodes.TryGetValue(id, out var n)) { Node(id).Node = node; return; }
			n.Node = node;
			if (id != node.NodeId)
			{
				Nodes.Remove(id); Nodes[node.NodeId] = n;
				if (n.ParentId != null && Nodes.TryGetValue(n.ParentId, out var p)) p.Children[p.Children.IndexOf(id)] = node.NodeId;
				int r = Roots.IndexOf(id); if (r >= 0) Roots[r] = node.NodeId;
				if (Selected == id) Selected = node.NodeId;
			}
		}

		/// <summary>The posted value of the tree with <paramref name="actionNodeId"/> as the node acted on.</summary>
		public TreeSelectionState State(string actionNodeId)
		{
			var s = new TreeSelectionState { ActionNodeId = actionNodeId ?? "" };
			if (Selected != null) s.SelectedNodeIds.Add(Selected);
			return s;
		}
	}

	/// <summary>A command an applet adds to its page; it changes the window when it is added.</summary>
	public abstract class Command
	{
		public virtual void Apply(AppletWindow w) { }
	}

	public class CmdAddRootTreeNode : Command
	{
		readonly string tree; readonly TreeNodeWeb node;
		public CmdAddRootTreeNode(string treeId, TreeNodeWeb node) { tree = treeId; this.node = node; }
		public override void Apply(AppletWindow w) => w.Tree(tree).AddRoot(node);
	}

	public class CmdAddTreeNode : Command
	{
		readonly string tree, parent; readonly TreeNodeWeb node; readonly bool expandable;
		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node) : this(treeId, parentNodeId, node, true) { }
		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node, bool expandable)
		{ tree = treeId; parent = parentNodeId; this.node = node; this.expandable = expandable; }
		public override void Apply(AppletWindow w) => w.Tree(tree).Add(parent, node, expandable);
	}

	/// <summary>Empties a node, so that expanding it asks its load rule again.</summary>
	public class CmdResetNode : Command
	{
		readonly string tree, node;
		public CmdResetNode(string treeId, string nodeId) { tree = treeId; node = nodeId; }
		public override void Apply(AppletWindow w) => w.Tree(tree).Reset(node);
	}

	/// <summary>Marks a node as a leaf: loaded, with no children.</summary>
	public class CmdNoMoreTreeNodes : Command
	{
		readonly string tree, node;
		public CmdNoMoreTreeNodes(string treeId, string nodeId) { tree = treeId; node = nodeId; }
		public override void Apply(AppletWindow w) { var n = w.Tree(tree).Node(node); n.Leaf = true; n.Loaded = true; }
	}

	public class CmdTreeDeleteNode : Command
	{
		readonly string tree, node;
		public CmdTreeDeleteNode(string treeId, string nodeId) { tree = treeId; node = nodeId; }
		public override void Apply(AppletWindow w) => w.Tree(tree).Remove(node);
	}

	public class CmdTreeReplaceNode : Command
	{
		readonly string tree, node; readonly TreeNodeWeb newNode;
		public CmdTreeReplaceNode(string treeId, string nodeId, TreeNodeWeb newNode) { tree = treeId; node = nodeId; this.newNode = newNode; }
		public override void Apply(AppletWindow w) => w.Tree(tree).Replace(node, newNode);
	}

	public class CmdAddTreeContextMenuCommands : Command
	{
		readonly string tree, node; readonly MenuCommandCollection commands;
		public CmdAddTreeContextMenuCommands(string treeId, string nodeId, bool replace, MenuCommandCollection commands)
		{ tree = treeId; node = nodeId; this.commands = commands; }
		public override void Apply(AppletWindow w) => w.Tree(tree).Node(node).Node.ContextMenu.AddRange(commands);
	}

	public class CmdSetFocus : Command
	{
		public string ClientId { get; }
		public CmdSetFocus(string clientId) { ClientId = clientId; }
	}

	public class CmdSetInternalButtonDisabled : Command
	{
		public string ButtonId { get; }
		public bool Disabled { get; }
		public CmdSetInternalButtonDisabled(string buttonId, bool disabled) { ButtonId = buttonId; Disabled = disabled; }
	}

	public class CmdRemoveDropDownSelection : Command
	{
		public string DropDownId { get; }
		public string DisplayText { get; }
		public CmdRemoveDropDownSelection(string dropDownId, string displayText) { DropDownId = dropDownId; DisplayText = displayText; }
	}

	public class CmdSwapView : Command
	{
	}

	public class CmdShowMessageBox : Command
	{
		public enum MessageBoxType { YesNo, Prompt }
		public enum MessageBoxButton { Yes, No }
	}
}
