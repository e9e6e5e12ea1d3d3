/*
 * Builds the process manager tree for building application types, one level at a time, and shows
 * the matching editing grid when certain leaf nodes are chosen. GetApplicationTypesChildNodes
 * takes the node being expanded from the tree state, and PopulateApplicationTypesChildNodes routes
 * it by its id: the root and category nodes get subcategory folders and then type pages, and a
 * type node gets an Activities and Fees branch and a Milestones branch. Tree changes are queued on
 * Page as commands rather than built in place. Node ids carry the keys that later code parses back
 * out, so the prefixes and @ suffixes built here must match that parsing. Most methods catch
 * exceptions, show them in an error box and return a Result instead of rethrowing.
 */
using System;
using System.Collections.Specialized;
using Welririx.CDR.Building;
using Welririx.CDR.Common;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building
{
	public partial class BldgProcessManagerApplet : CDRCommonApplet.CDRProcessManagerAppletBase
	{
		private Result AddAppTypeNodes(int key, string nodeID)

		{
			Result result = Result.Success;
			try
			{
				IApplicationTypeCollection types = (IApplicationTypeCollection)NewComponent("Welririx.CDR.Building.ApplicationTypeCollection", CurrentUser);

				// If the component can't be created, a message box is shown and the caller still
				// receives Success.
				if (types == null)
				{
					OpenMessageBox("Failed to create ApplicationTypeCollection component."); 
					return result;
				}
				
				// The category key is set before Load so that the collection is limited to that
				// category.
				types.ApplicationTypeCategory = key;
				result = types.Load();

				// Nodes are added only when the load succeeded with data; a NoDataFound result is
				// passed back as it is.
				if (result.IsSuccess && result != Result.NoDataFound)
				{
					foreach (IApplicationType appType in types)
					{
						// result is reassigned for each type, so a type that fails to load is
						// skipped and the loop goes on. The value returned reflects the last type
						// handled, combined with the result of its queued command.
						result = appType.Load();
						if (result.IsSuccess)
						{

							string typeDesc = appType.ApplicationType;
							int	typeKey = appType.ApplicationTypeKey;
							string treeKey = "TYPE_" + typeKey.ToString()+ "@AT";


							TreeNodeWeb childNode = new TreeNodeWeb(treeKey, typeDesc + " - " + appType.Description);

							MenuCommand command = null;

							command = new MenuCommand(EditApplicationTypeDisplayText, EditApplicationTypeHandler);
							command.ViewAccessId = EditApplicationTypeAccessID;
							childNode.ContextMenu.Add(command);

							// The clone command's text includes the type name, so the menu shows
							// which type it copies.
							command = new MenuCommand(CloneApplicationTypeDisplayText + appType.ApplicationType, CloneApplicationTypeHandler); 
							command.ViewAccessId = CreateApplicationTypeAccessID;
							childNode.ContextMenu.Add(command);

							command = new MenuCommand(ChangeCategoryDisplayText, ChangeApplicationTypeCategoryHandler);
							command.ViewAccessId = EditApplicationTypeAccessID;
							childNode.ContextMenu.Add(command);
							
							command = new MenuCommand(DeleteApplicationTypeDisplayText, DeleteApplicationTypeHandler);
							command.ViewAccessId = DeleteApplicationTypeAccessID;
							childNode.ContextMenu.Add(command);

							childNode.IconUrl = "page";

							// += merges the result of queuing the node into that type's load
							// result.
							result += Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, childNode));
						}
					}
                }
			
			return result;
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
				return result;
			}
		}

		
		private Result AddAppCategoryNodes(int key, string nodeID)
		{
			Result result = Result.Success;
			try
			{
				IApplicationTypeCategoryCollection categories = (IApplicationTypeCategoryCollection)NewComponent("Welririx.CDR.Building.ApplicationTypeCategoryCollection", CurrentUser);

				// On a failed create, Success is still returned, so PopulateApplicationCategory
				// goes on to add the type nodes.
				if (categories == null)
				{
					OpenMessageBox("Failed to create ApplicationTypeCategoryCollection component."); 
					return result;
				}
				
				categories.ParentCategory = key;
				result = categories.Load();

				if (result.IsSuccess && result != Result.NoDataFound)
				{
					foreach (IApplicationTypeCategory category in categories)
					{
						result = category.Load();
						if (result.IsSuccess)
						{
							int	categoryKey = category.ApplicationTypeCategoryKey;
							string categoryDesc = category.CategoryName;
							string treeKey = categoryKey.ToString() + "@AT";

							TreeNodeWeb childNode = new TreeNodeWeb(treeKey, categoryDesc);

							MenuCommand command = null;

							command = new MenuCommand(CreateApplicationTypeDisplayText, CreateApplicationTypeHandler); 
							command.ViewAccessId = CreateApplicationTypeAccessID;
							childNode.ContextMenu.Add(command);

							command = new MenuCommand(CreateCategoryDisplayText, CreateCategoryHandler);
							command.ViewAccessId = CreateApplicationTypeAccessID;
							childNode.ContextMenu.Add(command);


							command = new MenuCommand(UpdateCategoryDisplayText, UpdateCategoryHandler);
							command.ViewAccessId = UpdateCategoryAccessID;
							childNode.ContextMenu.Add(command);


							command = new MenuCommand(DeleteCategoryDisplayText, DeleteCategoryHandler);
							command.ViewAccessId = DeleteApplicationTypeAccessID;
							childNode.ContextMenu.Add(command);

							childNode.IconUrl = "folder";
							childNode.IsSortedByText = true;

							result += Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, childNode));

							// Categories without children are marked as having no more nodes right
							// away, so they can't be expanded. The result of that command is not
							// merged into result.
							if (!CategoryHasChildNodes(categoryKey))
							{
								Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, treeKey));
							}
						}
						else
						{
							return result;
						}
					}
				}
			
				return result;
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
				return result;
			}
		}


		/// <summary>
		/// Fills a category, or the root as category 1, with subcategory folders first and then
		/// application type pages. The type pages are added only if the category step succeeded;
		/// otherwise the category result is returned.
		/// </summary>
		private Result PopulateApplicationCategory(int key, string nodeID)
		{
			Result result = Result.Success;	
			try
			{
				result = AddAppCategoryNodes(key, nodeID);

				if (result.IsSuccess)
				{
					return AddAppTypeNodes(key, nodeID);
				}
				else
				{
					return result;
				}
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return result;
			}
		}


		private Result AddConditionCategoryNode(int dApTypeKey, int dProcStateKey, string nodeID)
		{
			Result result = Result.Success;
			try
			{
				if (CurrentUser.HasAccess(1323))
				{
					if (dProcStateKey == 1)
					{
						TreeNodeWeb conditionNode = new TreeNodeWeb("CCAT_" + nodeID.Substring(4), "Conditions");
						conditionNode.IconUrl = "none";
						Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, conditionNode, true));
						Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, "CCAT_" + nodeID.Substring(4)));
					}
					else
					{
						string nodeKey = "PSC_" + dApTypeKey.ToString() + "@PS" + dProcStateKey.ToString();
						TreeNodeWeb nConditionNode = new TreeNodeWeb(nodeKey, "Conditions");
						nConditionNode.IconUrl = "none";
						Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, nConditionNode, true));
						Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, nodeKey));
	
					}
				}
				return result;
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return result;
			}
		}

		/// <summary>
		/// Follows the same pattern as the conditions node, with access id 1322, but the milestone
		/// form has no PS marker: type 42 and state 3 give PSR_42@3. This is why LoadReviewsGrid
		/// reads the state one character after the last @ instead of three.
		/// </summary>
		private Result AddPlanReviewCategoryNode(int dApTypeKey, int dProcStateKey, string nodeID)
		{
			Result result = Result.Success;
			try
			{
				if (CurrentUser.HasAccess(1322))
				{
					if (dProcStateKey == 1)
					{
						TreeNodeWeb PlanReviewNode = new TreeNodeWeb("PCAT_" + nodeID.Substring(4), "Reviews");
						PlanReviewNode.IconUrl = "none";
						Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, PlanReviewNode, true));
						Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, "PCAT_" + nodeID.Substring(4)));
					}
					else
					{
						string nodeKey = "PSR_" + dApTypeKey.ToString() + "@" + dProcStateKey.ToString();
						TreeNodeWeb nPlanReviewNode = new TreeNodeWeb(nodeKey, "Reviews");
						nPlanReviewNode.IconUrl = "none";
						Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, nPlanReviewNode, true));
						Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, nodeKey));
				
					}
				}
				return result;
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return result;
			}

		}

		private Result AddInspectionCategoryNode(int dApTypeKey, int dProcStateKey, string nodeID)
		{
			Result result = Result.Success;
			try
			{
				if (CurrentUser.HasAccess(1321))
				{
					if (dProcStateKey == 1)
					{
						TreeNodeWeb inspectionNode = new TreeNodeWeb("ICAT_" + nodeID.Substring(4), "Inspections");
						inspectionNode.IconUrl = "none";
						Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, inspectionNode, true));
						Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, "ICAT_" + nodeID.Substring(4)));
					}
					else
					{
						string nodeKey = "PSI_" + dApTypeKey.ToString() + "@PS" + dProcStateKey.ToString();
						TreeNodeWeb nInspectionNode = new TreeNodeWeb(nodeKey, "Inspections");
						nInspectionNode.IconUrl = "none";
						Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, nInspectionNode, true));
						Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, nodeKey));
				
					}
				}
				return result;
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return result;
			}
		}
		
		/// <summary>
		/// Builds the Activities and Fees branch for a type node. Substring(5) drops TYPE_, so
		/// TYPE_42@AT gives CAF_42@AT. The children are added in a fixed order, each only while
		/// every earlier step succeeded, so the first failure leaves the rest out. State 1 passed
		/// to the category helpers selects their type-level id forms.
		/// </summary>
		private Result AddActivitiesFeesNode(int key, string nodeID)
		{		
			Result result = Result.Success;
			try
			{
				string strNodeKey = "CAF_" + nodeID.Substring(5);
				TreeNodeWeb newNode = new TreeNodeWeb(strNodeKey, "Activities and Fees");
				newNode.IconUrl = "none";
				Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, newNode, true));

				// result is still Success here, so the contractor license node is always
				// attempted.
				if (result.IsSuccess)
				{
					result = AddContractorLicenseNode(key, 1, strNodeKey);
				}

				if (result.IsSuccess)
				{
					result = AddInspectionCategoryNode(key, 1, strNodeKey);
				}
				
				if (result.IsSuccess)
				{
					result = AddPlanReviewCategoryNode(key, 1, strNodeKey);
				}
				
				if (result.IsSuccess)
				{
					result = AddConditionCategoryNode(key, 1, strNodeKey);
				}

				if (result.IsSuccess)
				{
					result = AddFeesNode(key, strNodeKey, DetailsParentNodeType.ApplicationTypeNode);
				}
				
				if (result.IsSuccess)
				{
					result = AddConstraintsNode(key, 1, strNodeKey);
				}				

				if (result.IsSuccess)
				{
					result = AddStatusCodeNode(key, strNodeKey);
				}				

				if (result.IsSuccess)
				{
					result = AddDetailsGroupNode(key, DetailsParentNodeType.ApplicationTypeNode, strNodeKey);
				}				
				if (result.IsSuccess)
    				{
    				    result = AddCodeViolationNode(key, 1, strNodeKey);
				}
				return result;
			}
			catch (Exception ex)
			{
				// After an exception, the catch falls through to the final return, so the result
				// reached so far is returned.
				OpenErrorBox(ex);
			}		
			return result;
		}

		private Result AddProcessStatesNode(int key, string nodeID)
		{
			Result result = Result.Success;
			try
			{
				if (CurrentUser.HasAccess(EditProcessStateAccessID))
				{
					TreeNodeWeb newNode = new TreeNodeWeb("IPS_" + nodeID.Substring(5,nodeID.IndexOf("@")-5) + "@PS", "Milestones");
					newNode.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, newNode, true));

					//hide if theres no data
					IApplicationProcessStateCollection processStates = (IApplicationProcessStateCollection)NewComponent("Welririx.CDR.Building.ApplicationProcessStateCollection");
					processStates.ApplicationType = key;
					// The load result becomes the method's result, so an application type with no
					// milestones returns NoDataFound to PopulateApplicationType.
					result = processStates.Load();
					if (result.IsNoDataFound)
					{
						Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, "IPS_" + nodeID.Substring(5,nodeID.IndexOf("@")-5) + "@PS"));
					}

					// The Create a Milestone command is attached through a separate tree command
					// that targets the node id, naming OnCreateProcessState as its handler.
					MenuCommandCollection itemCommands = new MenuCommandCollection();
					itemCommands.Add(new MenuCommand("Create a Milestone", "OnCreateProcessState"));
					CmdAddTreeContextMenuCommands contextMenuCommand = new CmdAddTreeContextMenuCommands(m_PROCESSMANAGER_TREE_ID, "IPS_" + nodeID.Substring(5,nodeID.IndexOf("@")-5) + "@PS", true, itemCommands);
					Page.AddCommand(contextMenuCommand);

				}
				return result;
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return result;
			}
		}

		private Result AddFeesNode(int key, string nodeID, DetailsParentNodeType FeeNodeType)
		{
			Result result = Result.Success;
			string strNodeKey = "";

			try
			{
				if (CurrentUser.HasAccess(EditFeeTypeAccessID))
				{
					if (nodeID.StartsWith("CAF"))
					{
						strNodeKey = "AF_" + nodeID.Substring(4);
					}
					else
					{
						strNodeKey = "PF_" + nodeID.Substring(3) + "*" + key.ToString() + "@AT";
					}

					TreeNodeWeb newNode = new TreeNodeWeb(strNodeKey, "Fees");
					newNode.IconUrl = "none";
					// OnAddFeeType reads the application type (and milestone) from this node's id.
					MenuCommand command = new MenuCommand(CreateFeeTypeDisplayText, CreateFeeTypeHandler);
					command.ViewAccessId = CreateFeeTypeAccessID;
					newNode.ContextMenu.Add(command);
					Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, newNode, true));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, strNodeKey));

					// The four sub-results are combined with +=, so each entry is attempted even
					// when an earlier one failed.
					result += AddInitialDepositNode(key, FeeNodeType, strNodeKey);
					result += AddAdditionalDepositNode(key, FeeNodeType, strNodeKey);
					result += AddAtCostNode(key, FeeNodeType, strNodeKey);
					result += AddRegularNode(key, FeeNodeType, strNodeKey);

				}
				return result;
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return result;
			}
		}

		//application types - populate the node after clicking on the + sign
		private Result PopulateApplicationType(string nodeID)
		{
			Result result = Result.Success;
			try 
			{	
				int key = -1;
				// For TYPE_42@AT, LastIndexOf("@AT") is 7, so Substring(5, 2) gives "42". A key
				// that isn't a number makes int.Parse throw, and the method then returns Success
				// after showing the error box.
				string strAppTypeKey = nodeID.Substring(5,nodeID.LastIndexOf("@AT") - 5);
				key = int.Parse(strAppTypeKey); 
	
				IApplicationType type = (IApplicationType)NewComponent(ApplicationTypeMoniker, CurrentUser);
				if (type == null) 
				{
					throw new Exception("Failed to create ApplicationType component.");
				}
				type.ApplicationTypeKey = key;

				// load the application type
				result = type.Load();
				// The type must load with data before any children are added. A failed or empty
				// load throws, and the catch returns that load result after showing the error.
				if (!result.IsSuccess || result == Result.NoDataFound)
				{ 
						throw new ResultException("Unable to load application type for node", result);
				}


				// Both branches are always added, but the Activities and Fees result is
				// overwritten, so only the Milestones step decides what is returned.
				result = AddActivitiesFeesNode(key, nodeID);

				result = AddProcessStatesNode(key, nodeID);

				return result;
			} 

			catch (Exception ex) 
			{
				OpenErrorBox(ex);
				return result;
			}
		}		

		private Result PopulateApplicationTypesChildNodes(string nodeID)
		{
			Result result = Result.Success;
			try 
			{	
				// The reset is queued before any child commands, so it applies before the new
				// children are added.
				Page.AddCommand(new CmdResetNode(m_PROCESSMANAGER_TREE_ID, nodeID)); 
			
			
				if (nodeID.StartsWith("TYPE_"))  //it is an applicationtype
				{
					return PopulateApplicationType(nodeID);
				}
				
				int key;

				// The root node maps to category 1. Any other id is taken as a category node such
				// as 7@AT, and the number before its last @AT is parsed.
				if (nodeID == m_APPLICATIONTYPES_ID)  //it is the start for ApplicationTypes
				{
					key = 1;
				}
				else  //it is an applicationtype category
				{
					key = int.Parse(nodeID.Substring(0,nodeID.LastIndexOf("@AT")));
				}

				return PopulateApplicationCategory(key, nodeID);

				
			} 
			catch (Exception ex) 
			{
				OpenErrorBox(ex);
			}
			return result;
		}

		/// <summary>
		/// Entry point for expanding a node. The id of the node being expanded is taken from the
		/// tree state's ActionNodeId. When there is no tree state, nothing is added and Success is
		/// returned.
		/// </summary>
		public Result GetApplicationTypesChildNodes(string NodeId)
		{   
			Result result = Result.Success;
			try 
			{
				TreeSelectionState tree = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
				if (tree != null)
				{
					string nodeKey = tree.ActionNodeId; // get the node that is being selected

					result = PopulateApplicationTypesChildNodes(nodeKey);
				}
			} 
			catch (Exception ex) 
			{
				OpenErrorBox(ex);
			}
			return result;
		}

		/// <summary>
		/// Shows the inspection types grid for a PSI_ node and the application types grid for any
		/// other id; bHandled is set true in every case. The collection is kept in CompList under
		/// m_InspTypeCollCompId, so it is cleared and reused when present, or created and
		/// registered when absent.
		/// </summary>
		public void LoadInspectionsGrid(string nodeID, out bool bHandled)
		{
			bHandled = true;
			try 
			{			
				if (nodeID.StartsWith("PSI_"))
				{
					IApplicationType type = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
					IInspectionTypeCollection inspTypeColl = (IInspectionTypeCollection) CompList.GetByID(m_InspTypeCollCompId);

                    if (inspTypeColl != null) 
                        inspTypeColl.Clear();

                    else
                    {
                        inspTypeColl =
                            (IInspectionTypeCollection)
                                ServerApplication.NewComponent("Welririx.CDR.Building.InspectionTypeCollection", null,
                                    CurrentUser);
                        CompList.Add(inspTypeColl, m_InspTypeCollCompId);
                    }
					
					// Covers NewComponent returning null, in which case only a message box is
					// shown.
					if (inspTypeColl != null) 
					{
						this.SaveStateValue("PROCESSSTATE", "Inspections");
						
						// For PSI_42@PS3 the last @ is at index 6, so Substring(4, 2) gives type
						// 42.
						inspTypeColl.ApplicationType = int.Parse(nodeID.Substring(4,nodeID.LastIndexOf("@")-4));



						// The state follows the three characters @PS. For PSI_42@PS3, 6 is less
						// than length 10 minus 3, so Substring(9) gives 3. For PSI_42@PS the test
						// fails and state 1 is used.
						if (nodeID.LastIndexOf("@") < nodeID.Length - 3)
						{
							inspTypeColl.AddOnProcessState = int.Parse(nodeID.Substring(nodeID.LastIndexOf("@") + 3));
						}
						else
						{
							// process state = 1
							inspTypeColl.AddOnProcessState = 1;
						}
						// The shared application type component in CompList is set to the same
						// type key before the collection loads.
						type.ApplicationTypeKey = inspTypeColl.ApplicationType;
						inspTypeColl.Load();


						CmdSwapView csv;
						// The grid is swapped into the uccTypes area only after the collection has
						// been loaded.
						SwapView("uccTypes", PagePath + "/BldgInspectionTypesGrid.ascx", out csv);				
				
					} 
					else 
					{
						OpenMessageBox("Failed to create InspectionTypeCollection component.");
					}
				}
				else 
				{
					CmdSwapView csv;
					SwapView("uccTypes", PagePath + "/BldgApplicationTypesGrid.ascx", out csv);		
				}		
			} 
			catch (Exception ex) 
			{
				OpenErrorBox(ex);
		}
		}				
		
		/// <summary>
		/// Same flow as LoadInspectionsGrid, for PSR_ nodes, keeping the review collection under
		/// m_ReviewTypeCollCompId.
		/// </summary>
		public void LoadReviewsGrid(string nodeID, out bool bHandled)
		{
			bHandled = true;
			try 
			{			
				if (nodeID.StartsWith("PSR_"))
				{
					IApplicationType type = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
					IReviewTypeCollection reviewTypeColl = (IReviewTypeCollection) CompList.GetByID(m_ReviewTypeCollCompId);

                    if (reviewTypeColl != null) 
                        reviewTypeColl.Clear();

                    else
                    {
                        reviewTypeColl =
                            (IReviewTypeCollection)
                                ServerApplication.NewComponent("Welririx.CDR.Building.ReviewTypeCollection", null,
                                    CurrentUser);
                        CompList.Add(reviewTypeColl, m_ReviewTypeCollCompId);
                    }
					
					if (reviewTypeColl != null) 
					{
						this.SaveStateValue("PROCESSSTATE", "Reviews");
						
						reviewTypeColl.ApplicationType = int.Parse(nodeID.Substring(4,nodeID.LastIndexOf("@")-4));

                        
						// Review ids have no PS marker, so the state starts one character after
						// the last @: PSR_42@3 gives 3, and PSR_42@ falls back to 1.
						if (nodeID.LastIndexOf("@") < nodeID.Length - 1)
						{
							reviewTypeColl.AddOnProcessState = int.Parse(nodeID.Substring(nodeID.LastIndexOf("@") + 1));
						}
						else
						{
							// process state = 1
							reviewTypeColl.AddOnProcessState = 1;
						}
						type.ApplicationTypeKey = reviewTypeColl.ApplicationType;
						reviewTypeColl.Load();


						CmdSwapView csv;
						SwapView("uccTypes", PagePath + "/BldgReviewTypesGrid.ascx", out csv);				
				
					} 
					else 
					{
						OpenMessageBox("Failed to create ReviewTypeCollection component.");
					}
				}
				else 
				{
					CmdSwapView csv;
					SwapView("uccTypes", PagePath + "/BldgApplicationTypesGrid.ascx", out csv);		
				}		
			} 
			catch (Exception ex) 
			{
				OpenErrorBox(ex);
		}
		}				

		/// <summary>
		/// Same flow as LoadInspectionsGrid, for PSC_ nodes, keeping the condition collection under
		/// m_ConditionTypeCollCompId.
		/// </summary>
		public void LoadConditionsGrid(string nodeID, out bool bHandled)
		{			
			bHandled = true;
			try 
			{			
				if (nodeID.StartsWith("PSC_"))
				{
					IApplicationType type = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
					IConditionTypeCollection conditionTypeColl = (IConditionTypeCollection) CompList.GetByID(m_ConditionTypeCollCompId);

                    if (conditionTypeColl != null) 
                        conditionTypeColl.Clear();

                    else
                    {
                        conditionTypeColl =
                            (IConditionTypeCollection)
                                ServerApplication.NewComponent("Welririx.CDR.Building.ConditionTypeCollection", null,
                                    CurrentUser);
                        CompList.Add(conditionTypeColl, m_ConditionTypeCollCompId);
                    }
					
					if (conditionTypeColl != null) 
					{
						this.SaveStateValue("PROCESSSTATE", "Conditions");
						
						conditionTypeColl.ApplicationType = int.Parse(nodeID.Substring(4,nodeID.LastIndexOf("@")-4));

						// Uses the same @PS rule as inspections: PSC_42@PS3 gives state 3.
						if (nodeID.LastIndexOf("@") < nodeID.Length - 3)
						{
							conditionTypeColl.AddOnProcessState = int.Parse(nodeID.Substring(nodeID.LastIndexOf("@") + 3));
						}
						else
						{
							// process state = 1
							conditionTypeColl.AddOnProcessState = 1;
						}
						type.ApplicationTypeKey = conditionTypeColl.ApplicationType;
						conditionTypeColl.Load();


						CmdSwapView csv;
						SwapView("uccTypes", PagePath + "/BldgConditionTypesGrid.ascx", out csv);				
				
					} 
					else 
					{
						OpenMessageBox("Failed to create ConditionTypeCollection component.");
					}
				}
				else 
				{
					CmdSwapView csv;
					SwapView("uccTypes", PagePath + "/BldgApplicationTypesGrid.ascx", out csv);		
				}		
			} 
			catch (Exception ex) 
			{
				OpenErrorBox(ex);
		}
		}				
                          

		/// <summary>
		/// Appends one row per constraint to a grid control, storing the name, constraint key, type
		/// key and milestone key. The setting column offers the choices from SetEditOptions with
		/// the current Setting selected. If either argument is null, nothing is added.
		/// </summary>
		private void LoadConstraintsGridData(Grid gConstraints, IConstraintCollection constraintsToLoad)
		{
			if (constraintsToLoad != null && gConstraints != null)
			{
				foreach(IConstraint constraint in constraintsToLoad)
				{ 	

					// A new lookup is made for each row because SetEditOptions fills it for that
					// constraint.
					ListDictionary lkup = new ListDictionary();

					// add a new row
					string rowId = gConstraints.AddRow();
					gConstraints.SetCellData(rowId, "gcConstraint", constraint.ConstraintName);
					gConstraints.SetCellData(rowId, "gcConstraintKey", constraint.ConstraintKey);
					gConstraints.SetCellData(rowId, "gcApplTypeKey", constraint.ApplicationTypeKey.ApplicationTypeKey);
					gConstraints.SetCellData(rowId, "gcMilestoneKey", constraint.Milestone.ProcessStateKey);
					SetEditOptions(ref lkup, constraint, false);
					gConstraints.SetCellValueList(rowId, "gcSetting", lkup, constraint.Setting.ToString());
				}
			}
		}
		


		/// <summary>
		/// Writes the same rows as the Grid overload, but to a GridState.
		/// </summary>
		private void LoadConstraintsGridData(GridState gsConstraints, IConstraintCollection constraintsToLoad)
		{
			if (constraintsToLoad != null && gsConstraints != null)
			{
				foreach(IConstraint constraint in constraintsToLoad)
				{ 	
					ListDictionary lkup = new ListDictionary();

					// add a new row
					string rowId = gsConstraints.AddRow();
					gsConstraints.SetCellData(rowId, "gcConstraint", constraint.ConstraintName);
					gsConstraints.SetCellData(rowId, "gcConstraintKey", constraint.ConstraintKey);
					gsConstraints.SetCellData(rowId, "gcApplTypeKey", constraint.ApplicationTypeKey.ApplicationTypeKey);
					gsConstraints.SetCellData(rowId, "gcMilestoneKey", constraint.Milestone.ProcessStateKey);
					SetEditOptions(ref lkup, constraint, false);
					gsConstraints.SetCellValueList(rowId, "gcSetting", lkup, constraint.Setting.ToString());
				}
			}
		}
	}
}
