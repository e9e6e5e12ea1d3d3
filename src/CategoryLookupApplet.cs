/*
 * Drives a modal popup whose tree lets the user pick an application type category, loading the
 * tree one level at a time. InitView opens the popup page and InitialLoad resets the root node.
 * Each expansion request passes through LoadChildNodes, PopulateChildNodes,
 * GetApplicationTypesChildNodes, PopulateApplicationTypesChildNodes and
 * PopulateApplicationCategory to AddAppCategoryNodes, which loads the children of one category and
 * queues tree commands on the page. Category nodes carry IDs of the form key plus "@AT" and the
 * root is "Root"; OnSelect turns the chosen node ID back into a key and closes the popup with it.
 */
using System;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core.Business;
using Welririx.CDR;

namespace Welririx.CDR.Building
{
	public class CategoryLookupApplet : Welririx.UI.Web.ChildVisualApplet
	{
		#region Properties
		private const string m_CATEGORYTYPES_ID = "Root";
		private const string m_Root_ID = "Root" ;
		//key for root node
		private const int m_RootKey = 1;
		//Tree control id
		private const string m_Category_Tree_ID = "trCategoryTree";


		//page path
		protected override string PageUrl 
		{
			get {return PagePath + "/CategoryLookup.aspx";}
		}
		#endregion

		/// <summary>
		/// Result codes this applet raises: a missing tree selection state, and a category
		/// collection that could not be created.
		/// </summary>
		public struct AppletResultCodes
		{
			public static long NOTFOUNDTreeState = 1;
			public static long NULLMemoryReference = 2;
		}
		#region Constructors
		public CategoryLookupApplet()
		{
		}
		#endregion

		#region Clean up State Setting
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings ();
		}
		#endregion

		#region Public Interface methods for initializing the view

		public override Welririx.Core.Result InitView() 
		{
			Result resultReturn = Result.Success;
			resultReturn += OpenModalWindow( PageUrl, 400, 536, "Category Popup" );

			return resultReturn;
		}
		#endregion

		protected override Result InitialLoad()
		{
			Result resultReturn = Result.Success;
			resultReturn = base.InitialLoad();
			
			if(resultReturn.IsSuccess)
				resultReturn += ResetTree();

			return resultReturn;
		}

		#region Public interface methods for populating a node with new category information

		public Result ResetTree()
		{
			Result resultReturn = Result.Success;

			// Queues a reset of the Root node; children are added only through LoadChildNodes.
			resultReturn = Page.AddCommand(new CmdResetNode(m_Category_Tree_ID, m_Root_ID));
			return resultReturn;
		}


		public Result OnSelect()
		{
			Result resultReturn = Result.Success;

			// Does nothing and returns success when the tree state cannot be read.
			TreeSelectionState trTreeState = GetControlValue(m_Category_Tree_ID) as TreeSelectionState;

			if(trTreeState != null)
			{
				string nodeID = trTreeState.ActionNodeId;

				if(nodeID != NullDefault.StringDefault)
				{
					string nodeKey = NullDefault.StringDefault;
					// Root is returned as is; a category ID such as "42@AT" loses its suffix and
					// returns "42", still as a string.
					if(nodeID.Equals(m_Root_ID))
						nodeKey = nodeID;
					else
						nodeKey = nodeID.Substring(0,nodeID.LastIndexOf("@AT"));
					
					resultReturn += CloseModalView(true,nodeKey);
				}
				else
				{
					// An empty action node ID means nothing is selected, so the popup stays open
					// and shows a prompt.
					resultReturn += OpenMessageBox("Select a Category from the tree.");
				}
			}
			return resultReturn;
		}

		public Result OnCloseChildWin()
		{
			Result resultReturn = Result.Success;
			
			resultReturn += CloseModalView(true);		

			return resultReturn;
		}		

		#endregion
		
		#region Application Type

		public Result LoadChildNodes()
		{
			Result resultReturn = Result.Success;
			try 
			{
				TreeSelectionState trTreeState = GetControlValue(m_Category_Tree_ID) as TreeSelectionState;

				if(trTreeState != null)
				{
					string nodeID = trTreeState.ActionNodeId;
					resultReturn = PopulateChildNodes(nodeID);
				}
				else
				{
					resultReturn += new Result(AppletResultCodes.NOTFOUNDTreeState,ResultSeverity.Error,"Failed to get TreeState in LoadChildNodes().");
				}
			}
			catch(Exception e)
			{
				// The exception is shown in an error box, and the method still returns the result
				// gathered so far.
				OpenErrorBox( e );
			}
			return resultReturn;
		}

		private Result PopulateChildNodes(string strNodeId)
		{
			Result resultReturn = Result.Success;

			try
			{
				// Only the root and category nodes, whose IDs end in @AT, are expanded; other IDs
				// add nothing and return success.
				if(strNodeId == m_Root_ID || strNodeId.EndsWith("@AT"))
				{
					resultReturn += GetApplicationTypesChildNodes(strNodeId);
				}
			}
			catch(Exception e)
			{
				OpenErrorBox( e );
			}

			return resultReturn;
		}

		public Result GetApplicationTypesChildNodes(string NodeId)
		{
			Result resultReturn = Result.Success;

			try 
			{
				TreeSelectionState trTreeState = GetControlValue(m_Category_Tree_ID) as TreeSelectionState;

				if(trTreeState != null)
				{
					string nodeID = trTreeState.ActionNodeId;
					resultReturn += PopulateApplicationTypesChildNodes(nodeID);
				}
				else
				{
					resultReturn += new Result(AppletResultCodes.NOTFOUNDTreeState,ResultSeverity.Error,"Failed to get TreeState in GetApplicationTypes().");
				}
			}
			catch(Exception e)
			{
				OpenErrorBox( e );
			}
			return resultReturn;
		}

		private Result PopulateApplicationTypesChildNodes(string nodeID)
		{
			Result resultReturn = Result.Success;
			try
			{
			
				// Queues a reset of the expanded node before its children are queued, so the reset
				// comes ahead of the adds.
				this.Page.AddCommand(new CmdResetNode(m_Category_Tree_ID, nodeID));

				int nodeKey;
				// The root maps to key 1, and "42@AT" maps to 42 through Int32.Parse, which throws
				// for a non-numeric prefix and lands in the catch below.
				if(nodeID == m_Root_ID)
					nodeKey = m_RootKey;
				else
					nodeKey = Int32.Parse(nodeID.Substring(0,nodeID.LastIndexOf("@AT")));


				return PopulateApplicationCategory(nodeKey, nodeID);
			}
			catch(Exception e)
			{
				OpenErrorBox( e );
			}
			return resultReturn;
		}

		private Result PopulateApplicationCategory(int key, string nodeID)
		{
			Result resultReturn = Result.Success;

			try
			{
				resultReturn += AddAppCategoryNodes(key, nodeID);  
				return resultReturn;
			}
			catch(Exception e)
			{
				OpenErrorBox( e );
				return resultReturn;
			}
		}

		private Result AddAppCategoryNodes(int key, string nodeID) 
		{
		
			Result resultReturn = Result.Success;
			try
			{
				IApplicationTypeCategoryCollection napptypeCategoryNesting = 
					(IApplicationTypeCategoryCollection)NewComponent("Welririx.CDR.Building.ApplicationTypeCategoryCollection", CurrentUser);
	
				if(napptypeCategoryNesting != null) 
				{
					// Loads the direct children of the category with this key.
					napptypeCategoryNesting.ParentCategory = key;
					resultReturn += napptypeCategoryNesting.Load();
	
					if(resultReturn.IsSuccess && resultReturn != Result.NoDataFound) 
					{
						foreach(IApplicationTypeCategory ApplicationTypeCategory in napptypeCategoryNesting) 
						{
							// Results accumulate, so the first failed command or child check stops
							// the remaining siblings from being added.
							if(!resultReturn.IsSuccess) break;
							
							int appTypeNestingKey = ((IApplicationTypeCategoryBase)ApplicationTypeCategory).ApplicationTypeCategoryKey;
							string appTypeNestingName = ((IApplicationTypeCategoryBase)ApplicationTypeCategory).CategoryName;
	
							// Each child ID is its key plus @AT, so key 7 gives "7@AT"; the key
							// parsing above and OnSelect both rely on this form.
							string appTypeNestingID = appTypeNestingKey.ToString()+"@AT";
							TreeNodeWeb tnwtemp =  new TreeNodeWeb(appTypeNestingID, appTypeNestingName);
							tnwtemp.IconUrl = "folder";
	
							resultReturn += this.Page.AddCommand(new CmdAddTreeNode(m_Category_Tree_ID, nodeID,tnwtemp));
	
							bool hasChildNodes = false;
							// Runs a second load for each child to see if it has children of its
							// own, so expanding a node with three children costs four loads.
							resultReturn += CategoryHasChildNodes(appTypeNestingKey,out hasChildNodes);
							// Leaf categories are flagged with CmdNoMoreTreeNodes; a node whose
							// check failed is left unflagged.
							if(resultReturn.IsSuccess && !hasChildNodes)
								this.Page.AddCommand(new CmdNoMoreTreeNodes(m_Category_Tree_ID, appTypeNestingID));
						}
					}
				
				}
				else
				{
					resultReturn += new Result(AppletResultCodes.NULLMemoryReference,ResultSeverity.Error,"Failed to create ApplicationTypeCategoryCollection component in AddAppCategoryNodes().");
				}
				return resultReturn;
			}
			catch(Exception e)
			{
				OpenErrorBox( e );
				return resultReturn;
			}
				
		}

		private Result CategoryHasChildNodes(int nodeKey, out bool bHasChildren)
		{
			Result resultReturn = Result.Success;
			bHasChildren = false;

			IApplicationTypeCategoryCollection napptypeCategoryNesting = 
				(IApplicationTypeCategoryCollection)NewComponent("Welririx.CDR.Building.ApplicationTypeCategoryCollection", CurrentUser);
			
			if(napptypeCategoryNesting != null) 
			{
				napptypeCategoryNesting.ParentCategory = nodeKey;
				// Assigned rather than added, so the caller gets this load's result alone.
				resultReturn = napptypeCategoryNesting.Load();
			
				// Children exist only when the load succeeds with something other than
				// NoDataFound.
				if(resultReturn.IsSuccess && resultReturn != Result.NoDataFound) 
					bHasChildren = true;
			}
			else
			{
				resultReturn += new Result(AppletResultCodes.NULLMemoryReference,ResultSeverity.Error,"Failed to create ApplicationTypeCategoryCollection component in CategoryHasChildNodes().");
			}

			return resultReturn;
		}

		#endregion
	}
}
