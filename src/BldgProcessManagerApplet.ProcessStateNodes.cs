/*
 * Builds the process manager tree nodes for process states and handles adding, deleting and
 * looking up status codes, plus the initial setup of the application type page. Tree changes are
 * never made directly: each helper queues a command (add node, reset node, no more children) on
 * Page, and node ids carry a prefix plus keys that later handlers parse back out, such as "PS@25"
 * or "PSSTACHK_25". PopulateProcessStates lists the states of an application type in display
 * order, and PopulateProcessStateNode expands one state into child category nodes, each shown only
 * to users with a matching access id. Components shared between requests live in CompList under
 * ids such as m_AppTypeCompId and m_BldgProcessState. The session slot SessionPopupSource is set
 * by popup openers and read by their close callbacks to know which control receives the chosen
 * key.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Builders;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Applets;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Enums;
using Welririx.UI.Web.Events;
using Welririx.Security;
using Welririx.Core.Data.MonCol;
using Welririx.CDR.Building;
using Welririx.Billing;
using CDRCommonApplet;

namespace Welririx.CDR.Building 
{
	/// <summary>
	/// Process Manager code behind file.
	/// </summary>
	public partial class BldgProcessManagerApplet : CDRCommonApplet.CDRProcessManagerAppletBase	
	{
		/// <summary>
		/// gets the application details from the content manager and populates the data in page object.
		/// </summary>
		/// <returns></returns>
		private Result InitialLoadApplicationTypeData()
		{
			// Exceptions are shown through OpenErrorBox and not rethrown, so the returned status
			// changes only through the account holder dropdown setup in the billing branch.
			Result resultStatus = Result.Success;
			string actionType = string.Empty;
			try
			{
				// CurrentMode is read back from page state, and the cast to the enum throws if
				// nothing was stored; the catch below then reports it.
				ApplicationPageMode currentMode = (ApplicationPageMode)GetStateValue("CurrentMode");
				if(currentMode == ApplicationPageMode.Update)
				{
					NavigationBar navApplType = (NavigationBar)FindControl("nbCreateBldgApplType");
					if(navApplType != null)
					{
						navApplType.Items[0].ViewAccessId = 1071; // Access Constant for Update Application Type.
					}
					if(GetStateValue("Action")!= null)
					{
						actionType = Converter.CastToString(GetStateValue("Action"));
						// The category box is shown in update mode only when the Action state
						// value is exactly "Clone", compared case-sensitively.
						if(actionType.Equals("Clone"))
						{
							EditBox ebCategory = (EditBox)FindControl("ebCategory");
							if(ebCategory != null)
							{
								ebCategory.Visible = true;
							}
						}
					}	

				}
				else
				{
					// In any mode other than Update, the stored application type component gets
					// AutoFill and UseEstimation turned on.
					IApplicationType applicationType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
					if (applicationType != null)
					{
						applicationType.AutoFill		= true;
						applicationType.UseEstimation	= true;
					}
				}
				// The bill type and account type controls are changed only for users holding this
				// server license; otherwise they keep the visibility the page gave them.
				if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
				{
					IApplicationType applicationType	= (IApplicationType)CompList.GetByID(m_AppTypeCompId);
					IBillType billType					= (IBillType)CompList.GetByID(m_BillTypeCompId);
					EditBox ebBillType					= (EditBox)FindControl("ebBillType");
					if (ebBillType != null)
					{
						ebBillType.Visible		= true;
						ebBillType.Required		= true;
						if (currentMode == ApplicationPageMode.Update)
						{
							// In update mode the bill type can be edited only while cloning; in
							// other modes Enabled is left as the page set it.
							ebBillType.Enabled		= IsCloningApplication;
						}
						// A stored BillTypeKey above 1 is copied into the shared bill type
						// component and loaded from it. A key of 1 or less leaves that component
						// as it was.
						if (applicationType != null && applicationType.BillTypeKey > 1)
						{
							billType.BillTypeKey	= applicationType.BillTypeKey;
							billType.LoadByKey();
						}
					}
					DropDownBox  ddbAccountType = (DropDownBox)FindControl("ddbAccountType");
					if(ddbAccountType != null)
					{
						ddbAccountType.Visible= true;
					}
					// The dropdown setup result is combined into the returned status with +=, so a
					// failure there reaches the caller.
					resultStatus += SetRespAccountHolderDropDownProperties(RespAccountHolderDDBCtrlId);
				}
			}
					
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}
			return resultStatus;
		}

		/// <summary>
		/// Event handler loads the available bill types
		/// </summary>
		/// <returns></returns>
		private Result LoadCDRBillTypes()
		{
			// Fills the dropdown from a query on the user's default provider, selecting the key
			// and name of bill types whose BillingFamily equals 1. If the dropdown is absent, no
			// query runs and Success is returned.
			Result resultStatus			= Result.Success;

			DropDownBox ddlBillType		= (DropDownBox) FindControl("ddlBillType");
			if (ddlBillType != null)
			{
				SqlBuilder sqlBuilder		= new SqlBuilder(CurrentUser.UserInfo.UsersDefaultProvider);
				sqlBuilder.InitializeQuery();
				DBOperativeCollection dbOperativeCollection	= new DBOperativeCollection();
				dbOperativeCollection.Add(new IDOperativeByCommonID(
					"Billing",
					"BillType.BillingFamily",
					ComparisonOperator.EqualsTo,
					1)
					);
				if (dbOperativeCollection.Count > 0)
				{
					sqlBuilder.SetAllWhereOperatives(dbOperativeCollection);
				}
				sqlBuilder.AddTableToQuery("Billing", m_BillTypeCompId);
				sqlBuilder.AddSelectColumn("Billing", "BillType.BillTypeKey");
				sqlBuilder.AddSelectColumn("Billing", "BillType.BillType");
				
				DataSetPager dsBillTypes;
				// The query status is returned as is. Rows are added only when a dataset comes
				// back, and only its first table is read.
				resultStatus						= sqlBuilder.ExecuteSql(out dsBillTypes);
				if (dsBillTypes	!= null)
				{
					DataTablePager table			= dsBillTypes.Tables[0];
					DropDownItem dropdownItem		= null;
					foreach (DataRow row in table.Rows)
					{
						dropdownItem				= new DropDownItem();
						if (dropdownItem != null)
						{
							// Column 0 is the key and column 1 the name only because of the
							// AddSelectColumn order above. Swapping those calls would swap
							// ID/Value with Text.
							dropdownItem.ID				= row[0].ToString();
							dropdownItem.Text			= row[1].ToString();
							dropdownItem.Value			= row[0].ToString();
						}
						ddlBillType.AddItem(dropdownItem);
					}
				}		
			}
			return resultStatus;
		}

		/// <summary>
		/// Validate the StatusCode. Checks the status code to be added does not exist in the collection.
		/// </summary>
		/// <param name="grid">StatusCode Grid Control</param>
		/// <param name="oStatus">Newly Added StatusCode object</param>
		/// <param name="statusCodes">StatusCode Collection</param>
		/// <returns>True or False depending on the success of the validation</returns>
		private bool ValidateStatusCode(GridState grid, out IStatusCode oStatus, IStatusCodeLinkCollection statusCodes)
		{
			// Passes only when the code typed into the grid loads from storage and is not already
			// linked in statusCodes. Each failure puts a message on the control named grid.ID +
			// "!gcCode".
			Result result			= Result.Success;
			bool bValidated			= false;
			string sName			= grid.ID + "!gcCode";
			// The out parameter is always assigned here, so callers get a fresh component even
			// when validation fails.
			oStatus					= (IStatusCode)NewComponent("Welririx.CDR.Building.StatusCode");

			if (oStatus != null)
			{
				// Only the first added row is checked, and an empty AddedRows throws.
				oStatus.Code= (string)grid.AddedRows[0].Cells["gcCode"].Value;
				result		= oStatus.Load();

				// A failed load or a no-data result marks the code invalid. A found code starts as
				// valid and stays so unless an existing link has the same code.
				if(result.IsSuccess && !result.IsNoDataFound)
				{
					bValidated	= true;
					if(statusCodes != null && statusCodes.Count > 0)
					{
						foreach(IStatusCodeLink loopcode in statusCodes)
						{
							// The comparison is exact string equality, so codes that differ only
							// by case count as different.
							if(loopcode.StatusCode.Code == oStatus.Code)
							{
								bValidated	= false;
								SetValidationMessage(sName, STATUSCODEEXISTS);
								break;
							}
						}
					}
				}
				else
				{
					SetValidationMessage(sName, INVALIDSTATUSCODE);
				}
			}
			return bValidated;
		}
		#region Status Code Control Events

		/// <summary>
		/// Event to Add a StatusCode
		/// </summary>
		/// <returns>Success or Failure</returns>
		public Result OnAddStatusCode()
		{
			// Saves a new link between the current application type and the typed status code. It
			// runs only after ValidateStatusCode succeeds, and a failed validation returns Success
			// with the message already set on the grid.
			Result resultStatus			= Result.Success;
			IApplicationType appType	= (IApplicationType)CompList.GetByID(m_AppTypeCompId);
			IStatusCode statusCode		= (IStatusCode)NewComponent("Welririx.CDR.Building.StatusCode");
			GridState gridStatus		= (GridState)GetControlValue(GetDecoratedName("gStatusCodes"));

			// ValidateStatusCode replaces statusCode through its out parameter, so the code used
			// below is the one it loaded.
			if(gridStatus != null && appType != null && statusCode != null && ValidateStatusCode(gridStatus, out statusCode, appType.StatusCodes))
			{
				IStatusCodeLink newCode	= (IStatusCodeLink)NewComponent("Welririx.CDR.Building.StatusCodeLink");
				if(statusCode != null && newCode != null)
				{
					statusCode.Code					= (string)gridStatus.AddedRows[0].Cells["gcCode"].Value;
					// The link's building type is loaded by the application type key, and its
					// status code by ID, before the link is saved.
					newCode.BuildingTypeKey.ApplicationTypeKey= appType.ApplicationTypeKey;
					newCode.BuildingTypeKey.LoadByKey();
					newCode.StatusCode.Code			= statusCode.Code;
					newCode.StatusCode.LoadByID();
					// The link is saved before the in-memory collection changes. If saving fails,
					// the collection and the grid are left untouched.
					resultStatus	+= newCode.AddStatusLink();
					if(resultStatus.IsSuccess)
					{
						resultStatus		+= appType.StatusCodes.Add(newCode);
						if(resultStatus.IsSuccess)
						{
							// The grid is refreshed only when both the save and the collection add
							// succeed.
							gridStatus.Refresh(true);
						}
					}
				}
			}
			return resultStatus;
		}

		/// <summary>
		/// Event Delegate for Deleting a Status Code
		/// </summary>
		/// <returns>Success or Failure</returns>
		public Result OnDeleteStatusCode()
		{
			// Takes the first deleted key of the grid as a status code string and removes the
			// first link in appType.StatusCodes whose code matches it.
			Result resultStatus			= Result.Success;
			IApplicationType appType	= (IApplicationType)CompList.GetByID(m_AppTypeCompId);
			GridState gridStatus		= (GridState)GetControlValue(GetDecoratedName("gStatusCodes"));
			IStatusCodeLink rmvCode		= null;
			if(gridStatus != null && appType != null)
			{
				foreach(IStatusCodeLink code in appType.StatusCodes)
				{
					// An empty DeletedKeys throws here. A key that matches no link leaves rmvCode
					// null, and the method returns Success.
					if(code.StatusCode.Code == (string)gridStatus.DeletedKeys[0])
					{
						rmvCode		= code;
						break;
					}
				}
				if(rmvCode!= null)
				{
					// The stored link is deleted first and is removed from the collection only if
					// that succeeds.
					resultStatus	= rmvCode.DeleteStatusLink();
					if(resultStatus.IsSuccess)
					{
						resultStatus= appType.StatusCodes.Remove(rmvCode);
					}
				}
				// The grid is refreshed whether or not a link was found or deleted.
				gridStatus.Refresh(true);
			}
			return resultStatus;
		}

		/// <summary>
		/// Delegate for StatusCode Popup Event
		/// </summary>
		/// <param name="val">Optional input parameter</param>
		/// <returns>Success or Failure</returns>
		public Result StatusCodePopupClosed(params object[] val)
		{
			// Close callback for the status code search. When the first argument is a GridState
			// with a selected key and a source control id is in session, the key's text goes into
			// that control. The session entry is left in place.
			Result resultStatus = Result.Success;
			if (val != null && VContext.Session[this.SessionPopupSource] != null && val.Length > 0 && val[0] is GridState)
			{
				GridState r = val[0] as GridState;
				if(r.SelectedKey != null)
				{
					SetControlValue((String)VContext.Session[this.SessionPopupSource], r.SelectedKey.ToString());
				}
			}
			return resultStatus;
		}

		/// <summary>
		/// Sets up the information required for Status Code Popup
		/// </summary>
		/// <returns>Success or Failure</returns>
		public Result OnStatusCodePopup()
		{
			Result resultStatus			= Result.Success;
			// Records the control that opened the popup, so StatusCodePopupClosed knows which
			// control to fill.
			VContext.Session[this.SessionPopupSource]= VContext.SourceID;
			// One StatusCode component is kept in CompList under "StatusCode". It is created and
			// registered on first use and cleared on later uses, and the search opens only if
			// clearing succeeded.
			IStatusCode statusCode= (IStatusCode)CompList.GetByID("StatusCode");
			if(statusCode == null)
			{
				statusCode	= (IStatusCode)NewComponent("Welririx.CDR.Building.StatusCode");
				CompList.Add(statusCode, "StatusCode");
			}
			else
			{
				resultStatus		= statusCode.Clear();
			}
			if(statusCode != null && resultStatus.IsSuccess)
			{
				// Searches StatusCode components on their Code column, with StatusCodePopupClosed
				// as the close callback.
				resultStatus = SystemPopupSearch("Welririx.CDR.Building.StatusCode", "StatusCode.Code", new EventDelegate(StatusCodePopupClosed));
			}
			return resultStatus;
		}

		/// <summary>
		/// Event handler for Rule Status Code Popup.
		/// </summary>
		/// <returns></returns>
		public Result OnRuleStatusSearch()
		{
			Result resultStatus = Result.Success;
			// The child applet gets two arguments: the value true, then the application type key
			// of the shared process state.
			object[] parameters = new object[2];
			parameters[0] = true ;
			IApplicationProcessState processState  = (IApplicationProcessState)CompList.GetByID(m_BldgProcessState);
			
			if(processState != null) 
			{
				// The state is loaded on demand because its ApplicationType is read next.
				if(!processState.IsLoaded)
				{
					processState.LoadByKey();
				}

				parameters[1] = processState.ApplicationType.ApplicationTypeKey;

				// The session source is set only when the popup is actually opened. With no
				// process state in CompList, nothing opens and Success is returned.
				VContext.Session[this.SessionPopupSource]= VContext.SourceID;
				resultStatus = CallChildApplet("Welririx.CDR.Building.BldgStatusCodePopupApplet",new EventDelegate(OnRuleStatusSearchClose), parameters);
			}
			
			return resultStatus;
		}

		/// <summary>
		/// Close callback for the rule status popup. It returns SetControlValue's result when a key
		/// was selected, and Success in every other case.
		/// </summary>
		public Result OnRuleStatusSearchClose(params object[] info)
		{
			if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[this.SessionPopupSource]!= null) 
			{
				GridState grid = info[0] as GridState;
				string controlID = (string)VContext.Session[this.SessionPopupSource];
				// The session entry is removed before the selection is checked, so closing without
				// a selection also clears it.
				VContext.Session.Remove(this.SessionPopupSource);

				if (grid.SelectedKey != null) 
				{
					return SetControlValue(controlID,Converter.CastToString(grid.SelectedKey));
				}
			}
			return Result.Success;
		}
		
		#endregion Status Code Control Events

		#region Process State private helper functions
		/// <summary>
		/// Add Process State commands to the treeview
		/// </summary>
		/// <param name="oPS"></param>
		/// <param name="sNodeId"></param>
		/// <returns>string</returns>
		private string AddProcessStateCommands(IApplicationProcessState oPS, string sNodeId)
		{
			Result resultStatus = Result.Success;
			// The node id is "PS@" plus the process state key, so key 25 gives "PS@25".
			// PopulateProcessStateNode reads it back by skipping those three characters.
			string sProcessState  = "PS@" + oPS.ProcessStateKey.ToString();
			TreeNodeWeb node = new TreeNodeWeb(sProcessState, oPS.Code);
			MenuCommand command = null;

			// The edit and delete commands each get their own ViewAccessId before being attached
			// to the node's context menu.
			command = new MenuCommand(EditProcessStateDisplayText, EditProcessStateHandler);
			command.ViewAccessId = EditProcessStateAccessID;
			node.ContextMenu.Add(command);

			command = new MenuCommand(DeleteProcessStateDisplayText, DeleteProcessStateHandler);
			command.ViewAccessId = DeleteProcessStateAccessID;
			node.ContextMenu.Add(command);

			node.IconUrl = "page";
			
			// The node is queued under sNodeId, and the generated id is returned so callers can
			// refer to the node.
			resultStatus += Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, sNodeId, node));
			return sProcessState;
		}

		/// <summary>
		/// helper function
		/// </summary>
		/// <param name="strNodeId"></param>
		/// <returns>Result</returns>
		private Result PopulateProcessStateNode(string strNodeId)
		{
			Result resultStatus = Result.Success;

			// An empty id queues nothing and returns Success.
			if(strNodeId.Length > 0)
			{
				// Drops the three-character prefix, so "PS@25" gives key 25. A non-numeric
				// remainder throws, and nothing here catches it.
				int processStateKey = int.Parse(strNodeId.Substring(3, strNodeId.Length - 3));
				IApplicationProcessState oPS = (IApplicationProcessState)NewComponent(ProcessStateMoniker);
				if(oPS != null)
				{
					oPS.ProcessStateKey = processStateKey;
					// Child nodes are added only after the state loads, and they are queued in the
					// order of the calls below.
					resultStatus = oPS.LoadByKey();
					if(resultStatus.IsSuccess)
					{
						AddContractorLicenseNode(oPS.ApplicationType.ApplicationTypeKey, oPS.ProcessStateKey, strNodeId);
						AddInspectionCategoryNode(oPS.ApplicationType.ApplicationTypeKey, oPS.ProcessStateKey, strNodeId);
						AddPlanReviewCategoryNode(oPS.ApplicationType.ApplicationTypeKey, oPS.ProcessStateKey, strNodeId);
						AddConditionCategoryNode(oPS.ApplicationType.ApplicationTypeKey, oPS.ProcessStateKey, strNodeId);
						// The fees node gets only the application type key, while most of the
						// other children also get the process state key.
						AddFeesNode(oPS.ApplicationType.ApplicationTypeKey, strNodeId, DetailsParentNodeType.ProcessStateNode);
						AddConstraintsNode(oPS.ApplicationType.ApplicationTypeKey, oPS.ProcessStateKey, strNodeId);
						AddDetailsGroupNode(oPS.ProcessStateKey, DetailsParentNodeType.ProcessStateNode, strNodeId);
						AddStatusChecksNode(oPS.ProcessStateKey, strNodeId);
						AddApplicationTypesNode(strNodeId);
					}
				}
			}
			return resultStatus;
		}

		/// <summary>
		/// helper function
		/// </summary>
		/// <param name="strNodeId"></param>
		/// <returns></returns>
		private Result PopulateProcessStates(string strNodeId)
		{
			Result resultStatus = Result.Success;
			try
			{
				//Clear all child nodes of the selected node
				Page.AddCommand(new CmdResetNode(m_PROCESSMANAGER_TREE_ID, strNodeId));

				// The reset command is queued before any child node, so children from an earlier
				// expansion are cleared first. If the collection cannot be created, a message is
				// shown and Success is returned.
				IApplicationProcessStateCollection processStates = (IApplicationProcessStateCollection)NewComponent("Welririx.CDR.Building.ApplicationProcessStateCollection", CurrentUser);
				if(processStates == null)
				{
					OpenMessageBox("Failed to create ApplicationProcessStateCollection component.");
				}
				else
				{
					// The application type key is the text from index 4 up to the first '@', so an
					// id like "abcd12@x" gives 12. An id without '@' gives Substring a negative
					// length, which throws and is reported by the catch.
					processStates.ApplicationType = int.Parse(strNodeId.Substring(4, strNodeId.IndexOf("@") - 4));
					processStates.SetOrderBy("DisplayOrder", OrderByDirection.Ascending);
					// States are loaded in ascending DisplayOrder, which becomes the order their
					// nodes are added.
					resultStatus = processStates.Load();
					if(resultStatus.IsSuccess && resultStatus != Result.NoDataFound)
					{
						foreach(IApplicationProcessState ps in processStates)
						{
							// resultStatus is overwritten by each state's load, so the method
							// returns the last state's result. A state that fails to load is
							// skipped.
							resultStatus = ps.Load();
							if(resultStatus.IsSuccess)
							{
								AddProcessStateCommands(ps, strNodeId);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}
			return resultStatus;
		}

		/// <summary>
		/// helper function
		/// </summary>
		/// <param name="sNodeId"></param>
		/// <returns></returns>
		private Result AddApplicationTypesNode(string sNodeId)
		{
			Result resultStatus = Result.Success;
			try
			{
				// The child id is "PSAPTYPE_" followed by the parent id, such as "PSAPTYPE_PS@25".
				// CmdNoMoreTreeNodes keeps the node from offering further expansion.
				TreeNodeWeb newNode = new TreeNodeWeb("PSAPTYPE_" + sNodeId,"Application Types");
				newNode.IconUrl = "page";
				Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, sNodeId, newNode));
				Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID,"PSAPTYPE_" + sNodeId));
				return resultStatus;
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return resultStatus;
			}
		}

		/// <summary>
		/// Loads the Application Types for Process State.
		/// </summary>
		/// <param name="sProcessState"></param>
		/// <param name="bHandled"></param>
		/// <returns>Result status of the call.</returns>
		private Result LoadApplicationTypesForProcessState(string sProcessState, out bool bHandled)
		{
			Result resultStatus = Result.Success;
			// bHandled is always set true, even when no view is swapped.
			bHandled = true;
			//Populate starting places for the grid loads of the other tabs.
			IApplicationProcessState oPS = (IApplicationProcessState)CompList.GetByID(m_BldgProcessState);
			// The shared process state is cleared and reused, or created and registered under
			// m_BldgProcessState. Either way, other handlers such as OnRuleStatusSearch see the
			// state loaded here.
			if(oPS != null)
			{
				oPS.Clear();
			}
			else
			{
				oPS = (IApplicationProcessState)ServerApplication.NewComponent(ProcessStateMoniker, null, CurrentUser);
				CompList.Add(oPS, m_BldgProcessState);
			}

			if(oPS != null)
			{
				//only Process State Node is handled here
					int AppTypeKey = 1;

				if(sProcessState.StartsWith("PSAPTYPE_"))
				{
					// AddApplicationTypesNode puts "PSAPTYPE_" before the milestone node's id, so
					// "PSAPTYPE_PS@25" yields 25. The parsed value is used as a process state key
					// below. A non-numeric remainder throws, and nothing here catches it.
					AppTypeKey = int.Parse(sProcessState.Substring(sProcessState.IndexOf("@") + 1));
				}
				
				if(AppTypeKey != 1)//If process state is selected, first make sure that it's not the default 'Building' process state
				{
					// The grid control is swapped into "uccTypes" only when the state with that
					// key loads. Ids without the prefix keep 1, change nothing and return Success.
					oPS.ProcessStateKey = AppTypeKey;
					resultStatus = oPS.LoadByKey();
					if(resultStatus.IsSuccess)
					{
						CmdSwapView oCmd;
						SwapView("uccTypes", PagePath + "/BldgProcessManagerAppTypeGrid.ascx" , out oCmd);
					}
				}
			}
			return resultStatus;
		}
	
		/// <summary>
		/// helper function
		/// </summary>
		/// <param name="ProcStateKey"></param>
		/// <param name="sNodeId"></param>
		/// <returns></returns>
		private Result AddStatusChecksNode(int ProcStateKey, string sNodeId)
		{
			Result resultStatus = Result.Success;
			try
			{
				// Queued only for users with access id 1897. The id is "PSSTACHK_" plus the key,
				// so key 25 gives "PSSTACHK_25", which LoadStatusChecksForProcessState reads back
				// from index 9.
				if(CurrentUser.HasAccess(1897))
				{
					TreeNodeWeb newNode = new TreeNodeWeb("PSSTACHK_"+ProcStateKey.ToString(),"Status Checks");
					newNode.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, sNodeId, newNode));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID,"PSSTACHK_"+ProcStateKey.ToString()));
				}				
				return resultStatus;
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return resultStatus;
			}
		}
		
		/// <summary>
		/// helper function to add the details group node to the Tree
		/// </summary>
		/// <param name="parentNodeKey"></param>
		/// <param name="parentNodeType"></param>
		/// <param name="parentNodeID"></param>
		/// <returns></returns>
		private Result AddDetailsGroupNode(int parentNodeKey, DetailsParentNodeType parentNodeType, string parentNodeID)
		{
			Result resultStatus = Result.Success;
			try
			{
				string groupNodeID = null;
    			// The group node appears when the user has any of the three access ids that the
    			// child methods each check again. A group can therefore hold one, two or all three
    			// children.
    			if(CurrentUser.HasAccess(3166) || 
				   CurrentUser.HasAccess(3174) ||
				   CurrentUser.HasAccess(3170))
				{

                    // The id is a prefix, the key and a suffix chosen by parent type. Any other
                    // parent type leaves groupNodeID null.
                    if (parentNodeType == DetailsParentNodeType.ProcessStateNode)
                    {
                        groupNodeID = m_DetailsGroupNodePrefix + parentNodeKey.ToString() + m_ProcessStateNodeSuffix;
                    }
                    else if (parentNodeType == DetailsParentNodeType.ApplicationTypeNode)
                    {
                        groupNodeID = m_DetailsGroupNodePrefix + parentNodeKey.ToString() + m_ApplicationTypeNodeSuffix;
                    }
                    
					TreeNodeWeb groupNode = new TreeNodeWeb(groupNodeID, m_DetailsGroupNodeDisplayText);
					groupNode.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, parentNodeID, groupNode));
					
					//add all the child nodes under this parent.
					resultStatus += AddApplicationDetailsNode(parentNodeKey, parentNodeType, groupNodeID);
					// The children are attached to groupNodeID, whose add command is queued before
					// them. Their results are combined into the returned status.
					resultStatus += AddInspectionDetailsNode(parentNodeKey, parentNodeType, groupNodeID);
					resultStatus += AddReviewDetailsNode(parentNodeKey, parentNodeType, groupNodeID);
				}
				
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}
			return resultStatus;
		}
		
		/// <summary>
		/// helper function to add child node under the details group node in the Process Manager tree.
		/// </summary>
		/// <param name="parentNodeKey"></param>
		/// <param name="parentNodeType"></param>
		/// <param name="parentNodeID"></param>
		/// <returns>Result of the Call</returns>
		private Result AddApplicationDetailsNode(int parentNodeKey, DetailsParentNodeType parentNodeType, string parentNodeID)
		{
			Result resultStatus = Result.Success;
			try
			{
				// Queued only with access 3166. It is added with false as the fourth
				// CmdAddTreeNode argument, where the constraint and status code nodes pass true.
				if(CurrentUser.HasAccess(3166))
				{
					string applDetailsNodeID = null;
					
                    if (parentNodeType == DetailsParentNodeType.ProcessStateNode)
                    {
                        applDetailsNodeID = m_ApplicationDetailsNodePrefix + parentNodeKey.ToString() + m_ProcessStateNodeSuffix;
                    }
                    else if (parentNodeType == DetailsParentNodeType.ApplicationTypeNode)
                    {
                        applDetailsNodeID = m_ApplicationDetailsNodePrefix + parentNodeKey.ToString() + m_ApplicationTypeNodeSuffix;
                    }

					TreeNodeWeb applDetailsNode = new TreeNodeWeb(applDetailsNodeID, m_ApplicationDetailsNodeDisplayText);
					applDetailsNode.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, parentNodeID, applDetailsNode, false));
					//Disable the expand button
					Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, applDetailsNodeID));

				}
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}
			return resultStatus;
		}
		
		/// <summary>
		/// helper function
		/// </summary>
		/// <param name="parentNodeKey"></param>
		/// <param name="parentNodeType"></param>
		/// <param name="parentNodeID"></param>
		/// <returns></returns>
		private Result AddReviewDetailsNode(int parentNodeKey, DetailsParentNodeType parentNodeType, string parentNodeID)
		{
			Result resultStatus = Result.Success;
			try
			{
				if(CurrentUser.HasAccess(3174))
				{
					string reviewDetailsNodeID = null;
					// Uses the same id scheme and leaf setup as the application details node,
					// gated by access 3174. An unhandled parent type leaves the id null.
					if (parentNodeType == DetailsParentNodeType.ProcessStateNode)
					{
						reviewDetailsNodeID = m_ReviewDetailsNodePrefix + parentNodeKey.ToString() + m_ProcessStateNodeSuffix;
					}
					else if (parentNodeType == DetailsParentNodeType.ApplicationTypeNode)
					{
						reviewDetailsNodeID = m_ReviewDetailsNodePrefix + parentNodeKey.ToString() + m_ApplicationTypeNodeSuffix;
					}

					TreeNodeWeb reviewDetailsNode = new TreeNodeWeb(reviewDetailsNodeID, m_ReviewDetailsNodeDisplayText);
					reviewDetailsNode.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, parentNodeID, reviewDetailsNode, false));
					//Disable the expand button
					Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, reviewDetailsNodeID));
				}
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}
			return resultStatus;
		}
		
		/// <summary>
		/// helper function
		/// </summary>
		/// <param name="parentNodeKey"></param>
		/// <param name="parentNodeType"></param>
		/// <param name="parentNodeID"></param>
		/// <returns></returns>
		private Result AddInspectionDetailsNode(int parentNodeKey, DetailsParentNodeType parentNodeType, string parentNodeID)
		{
			Result resultStatus = Result.Success;
			try
			{
				if(CurrentUser.HasAccess(3170))
				{
					string inspectionDetailsNodeID = null;
					// Uses the same id scheme and leaf setup as the other detail nodes, gated by
					// access 3170.
					if (parentNodeType == DetailsParentNodeType.ProcessStateNode)
					{
						inspectionDetailsNodeID = m_InspectionDetailsNodePrefix + parentNodeKey.ToString() + m_ProcessStateNodeSuffix;
					}
					else if (parentNodeType == DetailsParentNodeType.ApplicationTypeNode)
					{
						inspectionDetailsNodeID = m_InspectionDetailsNodePrefix + parentNodeKey.ToString() + m_ApplicationTypeNodeSuffix;
					}

					TreeNodeWeb inspectionDetailsNode = new TreeNodeWeb(inspectionDetailsNodeID, m_InspectionDetailsNodeDisplayText);
					inspectionDetailsNode.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, parentNodeID, inspectionDetailsNode, false));
					//Disable the expand button
					Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, inspectionDetailsNodeID));
				}
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}
			return resultStatus;
		}

		/// <summary>
		/// Adds the constraint Tree node.
		/// </summary>
		/// <param name="dApTypeKey">Application type key.</param>
		/// <param name="dProcStateKey">Process state key.</param>
		/// <param name="nodeID">tree node Id.</param>
		/// <returns>Result of the call</returns>
		private Result AddConstraintsNode(int dApTypeKey, int dProcStateKey, string nodeID)
		{
			Result resultStatus = Result.Success;
			try
			{
				if(CurrentUser.HasAccess(29547))
				{
					// If the Process State node is the Root node (i.e. ProcessStateKey = 1), then the Constraint collection has to be filtered by Category so that it opens up the catgeory page 
					if (dProcStateKey == 1)
					{
						// For the root state, the id is "CSCAT_" plus the parent id minus its
						// first four characters. The node text is m_ConstraintsCollCompId.
						TreeNodeWeb node	= new TreeNodeWeb("CSCAT_" + nodeID.Substring(4), m_ConstraintsCollCompId);
						node.IconUrl		= "none";
						Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, node, true));
						Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID,"CSCAT_" + nodeID.Substring(4)));
					}
					else
					{
						// Other states get "PSCS_" plus the application type key, "@" and the
						// state key, so type 7 with state 25 gives "PSCS_7@25".
						string nodeString	= "PSCS_" + dApTypeKey.ToString() + "@" + dProcStateKey.ToString();
						TreeNodeWeb node	= new TreeNodeWeb(nodeString, m_ConstraintsCollCompId);
						node.IconUrl		= "none";
						Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, node, true));
						Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, nodeString));
					}
				}

				
				return resultStatus;
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return resultStatus;
			}
		}

		/// <summary>
		/// helper function
		/// </summary>
		/// <param name="dApTypeKey"></param>
		/// <param name="nodeID"></param>
		/// <returns></returns>
		private Result AddStatusCodeNode(int dApTypeKey, string nodeID)
		{
			Result resultStatus = Result.Success;
			try
			{
				if(CurrentUser.HasAccess(16858))
				{
					// Queued only with access 16858. The id is "SCAT_" plus the parent id after
					// its first four characters, and the node gets no further children.
					TreeNodeWeb node	= new TreeNodeWeb("SCAT_" + nodeID.Substring(4), "Status Codes");
					node.IconUrl		= "none";
					Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, node, true));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID,"SCAT_" + nodeID.Substring(4)));
				}
				return resultStatus;
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
				return resultStatus;
			}
		}
		
		/// <summary>
		/// event handler for the Status Checks grid.
		/// </summary>
		/// <param name="sProcessState"></param>
		/// <param name="bHandled"></param>
		/// <returns></returns>
		private Result LoadStatusChecksForProcessState(string sProcessState, out bool bHandled)
		{
			Result resultStatus = Result.Success;
			// Follows the same steps as LoadApplicationTypesForProcessState, sharing the
			// m_BldgProcessState component, but swaps in the status check tab control.
			bHandled = true;
			//Populate starting places for the grid loads of the other tabs.
			IApplicationProcessState oPS = (IApplicationProcessState)CompList.GetByID(m_BldgProcessState);
			if(oPS != null)
			{
				oPS.Clear();
			}
			else
			{
				oPS = (IApplicationProcessState)ServerApplication.NewComponent(ProcessStateMoniker, null, CurrentUser);
				CompList.Add(oPS, m_BldgProcessState);
			}

			if(oPS != null)
			{
				//only Process State Node is handled here
				int AppTypeKey = 1;

				if(sProcessState.StartsWith("PSSTACHK_"))
				{
					// Skips the nine-character "PSSTACHK_" prefix, so "PSSTACHK_25" gives 25. A
					// non-numeric remainder throws, and nothing here catches it.
					AppTypeKey = int.Parse(sProcessState.Substring(9));
				}
				
				// A key of 1, or an id without the prefix, leaves the view unchanged and returns
				// Success.
				if(AppTypeKey != 1)//If process state is selected, first make sure that it's not the default 'Building' process state
				{
					oPS.ProcessStateKey = AppTypeKey;
					resultStatus = oPS.LoadByKey();
					if(resultStatus.IsSuccess)
					{
						CmdSwapView oCmd;
						SwapView("uccTypes", PagePath + "/BldgProcessManagerTabStatusCheck.ascx" , out oCmd);
					}
				}
			}
			return resultStatus;
		}
		#endregion Process State private helper functions
	}
}
