/*
 * Maintains building process configuration from a tree control: the selected node's ID decides
 * which grid view is shown, which child nodes are filled in, and which record keys the create
 * handlers use. DisplayNodeGrid and PopulateChildNodes route on ID prefixes and suffixes to loader
 * methods. The create and edit handlers put a three-item ArrayList (cached collection, item, "Add"
 * or "Update") in CompList and open a child applet; its close callback refreshes the matching
 * grid. State is shared through CompList (components cached by ID), the session key
 * SessionPopupSource (the control a popup writes back to), and applet state values "CurrentMode",
 * "DtlTypeNode" and "FeeTypeNode".
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Collections;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;
using Welririx.Security.Authentication;
using Welririx.Workflow.Business;
using CoreSession = Welririx.Core.ServerSession;
using Welririx.Core;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Building Application Maintenance
	/// </summary>
	public partial class BldgProcessManagerApplet : CDRCommonApplet.CDRProcessManagerAppletBase
	{
		#region "Event Handlers"

		/// <summary>
		/// Opens the process state popup applet with parms[0] = true and parms[1] = the cached
		/// application type's key. If no application type is cached under m_AppTypeCompId, parms[1]
		/// stays null. The calling control's ID is stored in the session first, so
		/// FeeInitialMileStonePopupClose can write the chosen key back to it.
		/// </summary>
		public Result OnProcessStateInitialFeePopup()
		{
			Result	result	= Result.Success;

			object[] parms	= new Object[2];
			parms[0]		= true;

			if(CompList.GetByID(m_AppTypeCompId) != null)
			{
				IApplicationType currentApplicationType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
				
				if(currentApplicationType != null)
				{
					// The component is loaded first so that ApplicationTypeKey holds a stored
					// value before it is copied.
					if(!currentApplicationType.IsLoaded)
						currentApplicationType.LoadByKey();

					parms[1]= currentApplicationType.ApplicationTypeKey;	
				}
			}

			VContext.Session[SessionPopupSource]=VContext.SourceID;

			result	=CallChildApplet("Welririx.CDR.Building.BldgProcessStatePopupApplet",
								new EventDelegate(FeeInitialMileStonePopupClose),
								parms );

			return result;
		}

		public Result FeeInitialMileStonePopupClose(params object[] info)
		{
			// Acts only when the popup returned a GridState and a source control is recorded;
			// otherwise the call just returns Success.
			if(info!=null&& info.Length>0&&info[0] is GridState && VContext.Session[SessionPopupSource]!=null)
			{
				string sourceID=(string)VContext.Session[SessionPopupSource];
				// The session entry is removed before any other work, so a second close callback
				// finds no source and does nothing.
				VContext.Session.Remove(SessionPopupSource);

				GridState gs=(GridState)info[0];
				if(gs!=null&&gs.SelectedRows.Count>0)
				{
					foreach(GridState.GridRow row in gs.SelectedRows)
					{
						foreach(GridState.GridCell cell in row.Cells)
						{
							if(cell.Column.ID!=null&&cell.Column.Bind.CompareTo("ApplicationProcessState.ProcessStateKey")==0)
							{
								// int.Parse throws if the bound cell holds anything other than an
								// integer string.
								int index=int.Parse(cell.Value.ToString());
								if(index>1)
								{
									IFeeType oFeeType = (IFeeType)CompList.GetByID(m_FeeType);
									break;
								}
							}
						}
					}
				}
				// With no selected key nothing is written back, even though the session entry has
				// already been removed.
				if(gs.SelectedKey!=null)
					return SetControlValue(sourceID,Converter.CastToString(gs.SelectedKey));
			}
			return Result.Success;
		}

		/// <summary>
		/// Close callback for OnCaseStatusCodePopup. val[0] is cast directly, so a non-GridState
		/// argument throws an InvalidCastException. Unlike the fee popup handler, this one leaves
		/// the session entry in place.
		/// </summary>
		public Result CaseStatusCodePopupClosed(params object[] val)
		{
			Result result = Result.Success;

			if(val.Length >0)
			{
				GridState gridState = (GridState)val[0];

				// An empty or missing selected key leaves the source control unchanged.
				if(gridState != null && Converter.CastToString(gridState.SelectedKey).Length >0)
				{	
					SetControlValue((string)VContext.Session[SessionPopupSource],gridState.SelectedKey);
				}
			}
			return result;
		}

		/// <summary>
		/// Records the calling control in the session and opens a system search over status codes.
		/// The "StatusCode.Code" value of the chosen row comes back through
		/// CaseStatusCodePopupClosed.
		/// </summary>
		public Result OnCaseStatusCodePopup()
		{
			Result result = Result.Success;
			VContext.Session[SessionPopupSource]=VContext.SourceID;
			result = SystemPopupSearch("Welririx.CDR.CodeEnforcement.StatusCode","StatusCode.Code",new EventDelegate(this.CaseStatusCodePopupClosed));
			return result;
		}

		/// <summary>
		/// Sets bMatch only when the action node starts with sPrefix and column sColID of grid
		/// sGridName has visibility consistent with the node kind. A visible column matches a node
		/// without m_ProcessStateNodeSuffix, and a hidden column matches a node with it. A null
		/// tree state or grid name, or a grid that cannot be found, returns error 21. A prefix
		/// mismatch returns Success with bMatch false.
		/// </summary>
		public Result NodeTypeMatch(TreeSelectionState tss, string sGridName, string sColID, string sPrefix, out bool bMatch)
		{
			Result result = Result.Success;
			bMatch = false;
			if(tss != null && sGridName != null)
			{
				string nodeId = tss.ActionNodeId;
				if(nodeId.StartsWith(sPrefix))
				{
					GridState gs = (GridState)GetControlValueContaining(sGridName);
					if(gs != null)
					{
						for(int i = 0; i < gs.Columns.Count; i++)
						{
							if(gs.Columns[i].ID == sColID)
							{
								// Example: with gridColumn5 hidden, a prefixed node ending in the
								// process state suffix matches, and the same node with the column
								// visible does not.
								if((gs.Columns[i].Visible == true && !(nodeId.EndsWith(m_ProcessStateNodeSuffix)))
									|| (gs.Columns[i].Visible == false && nodeId.EndsWith(m_ProcessStateNodeSuffix)))
								{
									bMatch = true;
								}
								// Only the first column with the given ID is checked; any later
								// column with the same ID is ignored.
								break;
							}
						}

					}
					else
					{
						result = new Result(21, ResultSeverity.Error, "Node selection failed");
					}
				}
			}
			else
			{
				result = new Result(21, ResultSeverity.Error, "Node selection failed");
			}

			return result;
		}


		/// <summary>
		/// Chooses the view in "uccTypes" for the tree's action node. Each branch's loader reports
		/// through bProcessed whether it handled the node. A node no branch claims, or one whose
		/// loader reports false, falls back to BldgApplicationTypesGrid. Exceptions are shown in an
		/// error box rather than passed to the caller.
		/// </summary>
		public void DisplayNodeGrid()
		{
			Result result = Result.Success;
			bool bProcessed = false;

			try
			{
				TreeSelectionState tss = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

				if (tss == null)
					return;

				string nodeID = tss.ActionNodeId;

				if(nodeID != null)
				{
					// Application Types
					if (nodeID.EndsWith("@AT"))
					{
						// This test stands apart from the else-if chain below, so an "@AT" node is
						// also checked by the chain. bProcessed is changed again only if one of
						// those branches matches.
						bProcessed = LoadApplicationTypes(nodeID);
					}

					// Application Types Leaf Nodes
					if (nodeID.StartsWith("PSAPTYPE_"))
					{
						LoadApplicationTypesForProcessState(nodeID, out bProcessed);
					}
					else if (nodeID.StartsWith("PSSTACHK_"))
					{
						LoadStatusChecksForProcessState(nodeID, out bProcessed);
					}
					else if(nodeID.EndsWith("@PS") == true)
					{
						// Process state group nodes and the process state root both show the empty
						// check type grid, and both count as handled.
						SwapView("uccTypes", PagePath + "/" + "BldgProcessManagerCheckTypeGridEmpty.ascx");
						bProcessed = true;
					}
					else if (nodeID.CompareTo(m_ProcessState_ID) == 0)
					{
						SwapView("uccTypes", PagePath + "/" + "BldgProcessManagerCheckTypeGridEmpty.ascx");
						bProcessed = true;
					}
					else if(nodeID.StartsWith("PSL_"))
					{
						LoadContractorLicensesGrid(nodeID, true, out bProcessed);						
					}
					else if(nodeID.StartsWith("PSI_"))
					{
						LoadInspectionsGrid(nodeID, out bProcessed);						
					}
					else if(nodeID.StartsWith("PSR_"))
					{
						LoadReviewsGrid(nodeID, out bProcessed);						
					}
					else if(nodeID.StartsWith("PSC_"))
					{
						LoadConditionsGrid(nodeID, out bProcessed);						
					}
					else if(nodeID.StartsWith(m_REGULARPREFIX))
					{
						// The selected fee node is kept in applet state before the grid loads, so
						// later handlers can find it after the tree selection changes.
						SaveStateValue("FeeTypeNode", nodeID);
						LoadRegularFeeGrid(nodeID, out bProcessed);
					}
					else if(nodeID.StartsWith(m_ATCOSTPREFIX))
					{
						SaveStateValue("FeeTypeNode", nodeID);
						LoadAtCostFeeGrid(nodeID, out bProcessed);
					}					
					else if(nodeID.StartsWith(m_ADDITIONALDEPOSITPREFIX))
					{
						SaveStateValue("FeeTypeNode", nodeID);
						LoadAdditionalDepositFeeGrid(nodeID, out bProcessed);
					}
					else if(nodeID.StartsWith(m_INITIALDEPOSITPREFIX))
					{
						SaveStateValue("FeeTypeNode", nodeID);	
						LoadInitialDepositFeeGrid(nodeID, out bProcessed);
					}
					else if(nodeID.StartsWith(m_ApplicationDetailsNodePrefix))
					{
						// "DtlTypeNode" is the fallback the OnCreate*DetailType handlers read when
						// NodeTypeMatch does not accept the current action node.
						SaveStateValue("DtlTypeNode", nodeID);
						LoadApplicationDetailsGrid(nodeID, out bProcessed);
					}
					else if(nodeID.StartsWith(m_ReviewDetailsNodePrefix))
					{
						SaveStateValue("DtlTypeNode", nodeID);
						LoadReviewDetailsGrid(nodeID, out bProcessed);
					}
					else if(nodeID.StartsWith(m_InspectionDetailsNodePrefix))
					{
						SaveStateValue("DtlTypeNode", nodeID);
						LoadInspectionDetailsGrid(nodeID, out bProcessed);
					}
					else if(nodeID.StartsWith("PSCS_"))
					{
						LoadConstraintsGrid(nodeID, true, out bProcessed);						
					}

					// The fallback runs only for a non-null node ID; a null ID leaves the current
					// view as it is.
					if (!bProcessed)
						SwapView("uccTypes", PagePath + "/" + "BldgApplicationTypesGrid.ascx");
				}
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}
		}


		/// <summary>
		/// Process Child Nodes
		/// </summary>
		public Result LoadChildNodes()
		{

			// A tree with no selection state returns Success without populating anything. An
			// exception is shown in an error box and also returns Success.
			Result result = Result.Success;

			try
			{
				TreeSelectionState tss = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

				if (tss != null)
				{
					string nodeID = tss.ActionNodeId;

					result = PopulateChildNodes(nodeID);
				}
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
		}


		
		/// <summary>
		/// Clearing CompList drops every cached component, including the collections that the edit
		/// and delete handlers read, before the view closes.
		/// </summary>
		public Result OnValidate()
		{
			CompList.Clear();
			
			return CloseView();
		}


		/// <summary>
		/// Starts adding an application detail type. The target node is the action node if
		/// NodeTypeMatch accepts it, otherwise the saved "DtlTypeNode". Any cached detail type is
		/// replaced by a new component. The key is the text between the first "_" and the first
		/// "@": for an ID such as "AD_42@PS", Substring(3, 2) gives "42".
		/// </summary>
		public Result OnCreateApplicationDetailType()
		{
			Result result = Result.Success;
			SaveStateValue("CurrentMode", "Add");

			TreeSelectionState tss = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
			if (tss != null)
			{
				string strDetailTypeNode = "";
				bool bMatch = false;
				result = NodeTypeMatch(tss, "gridApplicationDetails", "gridColumn5", m_ApplicationDetailsNodePrefix, out bMatch);
				// A failed NodeTypeMatch is returned as it is, without opening the child applet.
				if(result.IsSuccess)
				{
					if (bMatch)
					{
						strDetailTypeNode = tss.ActionNodeId;					
					}
					else if (GetStateValue("DtlTypeNode") != null)
					{
						strDetailTypeNode = GetStateValue("DtlTypeNode").ToString();
					}

					// With neither a matching node nor a saved one, error 21 is appended and no
					// applet opens.
					if (strDetailTypeNode.Length == 0)
					{
						result += new Result(21, ResultSeverity.Error, "Invalid Node Selection");
						return result;
					}
					IApplicationDetailTypeCollection inappdettypes = 
						(IApplicationDetailTypeCollection)CompList.GetByID(m_APPLICATIONDETAILTYPECOLLECTION_ID);
					if (CompList.GetByID(m_APPLICATIONDETAILTYPE_ID) != null)
						CompList.RemoveByID(m_APPLICATIONDETAILTYPE_ID);

					IApplicationDetailType appdettype = 
						(IApplicationDetailType)NewComponent(ApplDetailTypeMoniker);

					if (appdettype != null)
						CompList.Add(appdettype, m_APPLICATIONDETAILTYPE_ID);

					ArrayList MyArrList = new ArrayList();
					MyArrList.Add(inappdettypes);
					MyArrList.Add(appdettype);
					MyArrList.Add("Add");

					// For a process state node, the parsed number is a process state key. That
					// state is loaded so its application type key can be copied, and the applet is
					// called with true. Otherwise the number is the application type key itself,
					// and the applet is called with false.
					if (strDetailTypeNode.EndsWith(m_ProcessStateNodeSuffix))
					{
						appdettype.AddOnProcessState.ProcessStateKey = int.Parse(
							strDetailTypeNode.Substring( strDetailTypeNode.IndexOf("_") + 1, strDetailTypeNode.IndexOf("@") - strDetailTypeNode.IndexOf("_") - 1));
						appdettype.AddOnProcessState.LoadByKey();
						appdettype.ApplicationType.ApplicationTypeKey = appdettype.AddOnProcessState.ApplicationType.ApplicationTypeKey;
						CallChildApplet(
							ApplicationDetailAppletMoniker,
							new EventDelegate(this.UpdateApplicationDetailsGrid),
							MyArrList, true);
					}
					else
					{
						appdettype.ApplicationType.ApplicationTypeKey = int.Parse(
							strDetailTypeNode.Substring( strDetailTypeNode.IndexOf("_") + 1, strDetailTypeNode.IndexOf("@") - strDetailTypeNode.IndexOf("_") - 1));
						CallChildApplet(
							ApplicationDetailAppletMoniker,
							new EventDelegate(this.UpdateApplicationDetailsGrid),
							MyArrList, false);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same flow as OnCreateApplicationDetailType, but the key is found by cutting off the
		/// known prefix and suffix lengths. Example: a 9-character ID with a 4-character prefix and
		/// a 3-character suffix gives Substring(4, 2). LoadByKey results are added into result, but
		/// the applet opens either way.
		/// </summary>
		public Result OnCreateReviewDetailType()
		{
			Result result = Result.Success;
			SaveStateValue("CurrentMode", "Add");

			TreeSelectionState tss = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
			if (tss != null)
			{
				string strDetailTypeNode = "";
				bool bMatch = false;
				result = NodeTypeMatch(tss, "gridReviewDetails", "gridColumn5", m_ReviewDetailsNodePrefix, out bMatch);
				if(result.IsSuccess)
				{
					if (bMatch)
					{
						strDetailTypeNode = tss.ActionNodeId;					
					}
					else if (GetStateValue("DtlTypeNode") != null)
					{
						strDetailTypeNode = GetStateValue("DtlTypeNode").ToString();
					}

					if (strDetailTypeNode.Length == 0)
					{
						result += new Result(21, ResultSeverity.Error, "Invalid Node Selection");
						return result;
					}
					IReviewDetailTypeCollection inReviewDetailTypes = 
						(IReviewDetailTypeCollection)CompList.GetByID(m_REVIEWDETAILTYPECOLLECTION_ID);
					if (CompList.GetByID(m_REVIEWDETAILTYPE_ID) != null)
						CompList.RemoveByID(m_REVIEWDETAILTYPE_ID);

					IReviewDetailType inReviewDetailType = 
						(IReviewDetailType)NewComponent(ReviewDetailTypeMoniker);

					if (inReviewDetailType != null)
						CompList.Add(inReviewDetailType, m_REVIEWDETAILTYPE_ID);

					ArrayList MyArrList = new ArrayList();
					MyArrList.Add(inReviewDetailTypes);
					MyArrList.Add(inReviewDetailType);
					MyArrList.Add("Add");

					if (strDetailTypeNode.EndsWith(m_ProcessStateNodeSuffix))
					{
						int psKey = int.Parse( strDetailTypeNode.Substring(
							m_ReviewDetailsNodePrefix.Length, strDetailTypeNode.Length - 
							m_ReviewDetailsNodePrefix.Length - m_ProcessStateNodeSuffix.Length));

						inReviewDetailType.ReviewType.AddOnProcessState.ProcessStateKey = psKey;
						result += inReviewDetailType.ReviewType.AddOnProcessState.LoadByKey();
						CallChildApplet(
							ReviewDetailAppletMoniker,
							new EventDelegate(this.UpdateReviewDetailsGrid),
							MyArrList);
					}
					else
					{
						// This branch expects the node to end with m_ApplicationTypeNodeSuffix;
						// its length is what is cut from the end.
						int atKey = int.Parse( strDetailTypeNode.Substring(
							m_ReviewDetailsNodePrefix.Length, strDetailTypeNode.Length - 
							m_ReviewDetailsNodePrefix.Length - m_ApplicationTypeNodeSuffix.Length));

						inReviewDetailType.ReviewType.ApplicationType.ApplicationTypeKey = atKey;
						result += inReviewDetailType.ReviewType.ApplicationType.LoadByKey();
						CallChildApplet(
							ReviewDetailAppletMoniker,
							new EventDelegate(this.UpdateReviewDetailsGrid),
							MyArrList);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Inspection version of the same create flow. The parsed key is set on InspectionType's
		/// process state or application type, which is then loaded before the child applet opens.
		/// </summary>
		public Result OnCreateInspectionDetailType()
		{
			Result result = Result.Success;
			SaveStateValue("CurrentMode", "Add");

			TreeSelectionState tss = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
			if (tss != null)
			{
				string strDetailTypeNode = "";
				bool bMatch = false;
				result = NodeTypeMatch(tss, "gridInspectionDetails", "gridColumn5", m_InspectionDetailsNodePrefix, out bMatch);
				if(result.IsSuccess)
				{
					if (bMatch)
					{
						strDetailTypeNode = tss.ActionNodeId;					
					}
					else if (GetStateValue("DtlTypeNode") != null)
					{
						strDetailTypeNode = GetStateValue("DtlTypeNode").ToString();
					}

					if (strDetailTypeNode.Length == 0)
					{
						result += new Result(21, ResultSeverity.Error, "Invalid Node Selection");
						return result;
					}
					IInspectionDetailTypeCollection inInspectionDetailTypes = 
						(IInspectionDetailTypeCollection)CompList.GetByID(m_INSPECTIONDETAILTYPECOLLECTION_ID);
					if (CompList.GetByID(m_INSPECTIONDETAILTYPE_ID) != null)
						CompList.RemoveByID(m_INSPECTIONDETAILTYPE_ID);

					IInspectionDetailType inInspectionDetailType = 
						(IInspectionDetailType)NewComponent(InspectionDetailTypeMoniker);

					if (inInspectionDetailType != null)
						CompList.Add(inInspectionDetailType, m_INSPECTIONDETAILTYPE_ID);

					ArrayList MyArrList = new ArrayList();
					MyArrList.Add(inInspectionDetailTypes);
					MyArrList.Add(inInspectionDetailType);
					MyArrList.Add("Add");

					if (strDetailTypeNode.EndsWith(m_ProcessStateNodeSuffix))
					{
						int psKey = int.Parse( strDetailTypeNode.Substring(
							m_InspectionDetailsNodePrefix.Length, strDetailTypeNode.Length - 
							m_InspectionDetailsNodePrefix.Length - m_ProcessStateNodeSuffix.Length));

						inInspectionDetailType.InspectionType.AddOnProcessState.ProcessStateKey = psKey;
						result += inInspectionDetailType.InspectionType.AddOnProcessState.LoadByKey();
						CallChildApplet(
							InspectionDetailAppletMoniker,
							new EventDelegate(this.UpdateInspectionDetailsGrid),
							MyArrList);
					}
					else
					{
						int atKey = int.Parse( strDetailTypeNode.Substring(
							m_InspectionDetailsNodePrefix.Length, strDetailTypeNode.Length - 
							m_InspectionDetailsNodePrefix.Length - m_ApplicationTypeNodeSuffix.Length));

						inInspectionDetailType.InspectionType.ApplicationType.ApplicationTypeKey = atKey;
						result += inInspectionDetailType.InspectionType.ApplicationType.LoadByKey();
						CallChildApplet(
							InspectionDetailAppletMoniker,
							new EventDelegate(this.UpdateInspectionDetailsGrid),
							MyArrList);
					}
				}
			}
			return result;
		}


		/// <summary>
		/// Looks up the detail type by key in the cached collection; the collection must already be
		/// in CompList, or the foreach throws. If the key is not found, the method returns Success
		/// and opens nothing. The applet's last argument is true when the current action node ends
		/// with the process state suffix.
		/// </summary>
		public Result OnEditApplicationDetailType(int applicationDetailTypeKey)
		{
			Result result = Result.Success;
			bool bProcessed = false;
			SaveStateValue("CurrentMode", "Update");

			IApplicationDetailTypeCollection inappdettypes = 
				(IApplicationDetailTypeCollection)CompList.GetByID(m_APPLICATIONDETAILTYPECOLLECTION_ID);
			IApplicationDetailType inappdettype = null;

			foreach(IApplicationDetailType idtype in inappdettypes)
			{
				if (idtype.ApplicationDetailTypeKey == applicationDetailTypeKey)
				{
					inappdettype = idtype;
					bProcessed = true;
					break;
				}
			}

			if (bProcessed)
			{
				ArrayList MyArrList = new ArrayList();
				bool bProcessStateDetails = false;

				MyArrList.Add(inappdettypes);
				MyArrList.Add(inappdettype);
				MyArrList.Add("Update");

				TreeSelectionState tss 
					= GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

				// Without a tree selection state the method returns before opening the applet,
				// though "CurrentMode" is already "Update".
				if (tss == null)
					return result;

				string strNodeKey = tss.ActionNodeId;

				bProcessStateDetails = (strNodeKey.EndsWith(m_ProcessStateNodeSuffix)) ? true : false;

				CallChildApplet(
					ApplicationDetailAppletMoniker,
					new EventDelegate(this.UpdateApplicationDetailsGrid),
					MyArrList,
					bProcessStateDetails);
			}
			return result;
		}

		/// <summary>
		/// Finds the inspection detail type by key in the cached collection and opens the applet in
		/// update mode. Unlike the application detail version, it passes no process state flag.
		/// </summary>
		public Result OnEditInspectionDetailType(int inspectionDetailTypeKey)
		{
			Result result = Result.Success;
			bool bProcessed = false;
			SaveStateValue("CurrentMode", "Update");

			IInspectionDetailTypeCollection inInspectionDetailTypes = 
				(IInspectionDetailTypeCollection)CompList.GetByID(m_INSPECTIONDETAILTYPECOLLECTION_ID);
			IInspectionDetailType inInspectionDetailType = null;

			foreach(IInspectionDetailType idtype in inInspectionDetailTypes)
			{
				if (idtype.InspectionDetailTypeKey == inspectionDetailTypeKey)
				{
					inInspectionDetailType = idtype;
					bProcessed = true;
					break;
				}
			}

			if (bProcessed)
			{
				ArrayList MyArrList = new ArrayList();

				MyArrList.Add(inInspectionDetailTypes);
				MyArrList.Add(inInspectionDetailType);
				MyArrList.Add("Update");

				CallChildApplet(
					InspectionDetailAppletMoniker,
					new EventDelegate(this.UpdateInspectionDetailsGrid),
					MyArrList);

			}
			return result;
		}

		/// <summary>
		/// Review detail counterpart of OnEditInspectionDetailType, with the same lookup and the
		/// same silent Success when the key is absent.
		/// </summary>
		public Result OnEditReviewDetailType(int reviewDetailTypeKey)
		{
			Result result = Result.Success;
			bool bProcessed = false;
			SaveStateValue("CurrentMode", "Update");

			IReviewDetailTypeCollection inReviewDetailTypes = 
				(IReviewDetailTypeCollection)CompList.GetByID(m_REVIEWDETAILTYPECOLLECTION_ID);
			IReviewDetailType inReviewDetailType = null;

			foreach(IReviewDetailType idtype in inReviewDetailTypes)
			{
				if (idtype.ReviewDetailTypeKey == reviewDetailTypeKey)
				{
					inReviewDetailType = idtype;
					bProcessed = true;
					break;
				}
			}

			if (bProcessed)
			{
				ArrayList MyArrList = new ArrayList();

				MyArrList.Add(inReviewDetailTypes);
				MyArrList.Add(inReviewDetailType);
				MyArrList.Add("Update");

				CallChildApplet(
					ReviewDetailAppletMoniker,
					new EventDelegate(this.UpdateReviewDetailsGrid),
					MyArrList);
			}
			return result;
		}

		/// <summary>
		/// Close callback for the application detail applet. It ignores its arguments and refreshes
		/// the grid when the grid is found.
		/// </summary>
		public Result UpdateApplicationDetailsGrid(params object[] val)
		{
			Result result = Result.Success;

			GridState updateGridState = FindGridState("gridApplicationDetails");
			if (updateGridState != null)
				updateGridState.Refresh(true);

			return result;
		}

		/// <summary>
		/// Close callback for the review detail applet; it refreshes "gridReviewDetails" the same
		/// way.
		/// </summary>
		public Result UpdateReviewDetailsGrid(params object[] val)
		{
			Result result = Result.Success;

			GridState updateGridState = FindGridState("gridReviewDetails");
			if (updateGridState != null)
				updateGridState.Refresh(true);

			return result;

		}		      	  

		public Result UpdateInspectionDetailsGrid(params object[] val)
		{
			Result result = Result.Success;

			GridState updateGridState = FindGridState("gridInspectionDetails");
			if (updateGridState != null)
				updateGridState.Refresh(true);

			return result;
		}

		/// <summary>
		/// Deletes the rows marked for deletion in the inspection details grid, then their access
		/// groups. One component is reused: each deleted key is loaded in turn to read its access
		/// group key. If either component cannot be created, nothing is deleted and Success is
		/// returned.
		/// </summary>
		public Result OnDeleteInspectionDetailType(params object[] obj)
		{
			Result result = Result.Success;
			GridState gs = (GridState)GetControlValueContaining("gridInspectionDetails");

			if (gs != null) 
			{
				IInspectionDetailType inInspectionDetailType = (IInspectionDetailType) NewComponent(InspectionDetailTypeMoniker);
				IAccessGroup inAccessGroup = (IAccessGroup) NewComponent("Welririx.Core.AccessControl.AccessGroup");
				if (inInspectionDetailType != null && inAccessGroup != null) 
				{
					// Each deleted row's access group key is read from the stored record before
					// the rows are deleted.
					int[] nAccessGroupKeys = new int[gs.DeletedKeys.Count];
					for (int i = 0; i < gs.DeletedKeys.Count; i++)
					{
						inInspectionDetailType.PrimaryKey = gs.DeletedKeys[i];
						inInspectionDetailType.LoadByKey();
						nAccessGroupKeys[i] = inInspectionDetailType.AccessItem.AccessGroup.AccessGroupKey;
					}
					result = DeleteGridRows(gs);
					if (result.IsSuccess) 
					{
						// The access groups are deleted only after the rows are deleted without
						// error, so a failed row delete leaves the groups in place.
						foreach (int nAccessGroupKey in nAccessGroupKeys)
							result += inAccessGroup.DeleteAccessGrp( nAccessGroupKey);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Review detail version of the same two-stage delete: group keys are collected, the rows
		/// are deleted, and then the groups are deleted if that succeeded.
		/// </summary>
		public Result OnDeleteReviewDetailType(params object[] obj)
		{
			Result result = Result.Success;
			GridState gs = (GridState)GetControlValueContaining("gridReviewDetails");

			if (gs != null) 
			{
				IReviewDetailType inReviewDetailType = (IReviewDetailType) NewComponent(ReviewDetailTypeMoniker);
				IAccessGroup AccessGroup = (IAccessGroup) NewComponent("Welririx.Core.AccessControl.AccessGroup");
				if (inReviewDetailType != null && AccessGroup != null) 
				{
					int[] nAccessGroupkeys = new int[gs.DeletedKeys.Count];
					for (int i = 0; i < gs.DeletedKeys.Count; i++)
					{
						inReviewDetailType.PrimaryKey = gs.DeletedKeys[i];
						inReviewDetailType.LoadByKey();
						nAccessGroupkeys[i] = inReviewDetailType.AccessItem.AccessGroup.AccessGroupKey;
					}
					result = DeleteGridRows(gs);
					if (result.IsSuccess) 
					{
						// Each group deletion's result is added into result, so one failure shows
						// in the returned result while the remaining groups are still attempted.
						foreach (int nAccessGroupkey in nAccessGroupkeys)
							result += AccessGroup.DeleteAccessGrp( nAccessGroupkey);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Application detail version of the two-stage delete. Group keys are read before
		/// DeleteGridRows, and the groups are removed only after the rows are gone.
		/// </summary>
		public Result OnDeleteApplicationDetailType(params object[] obj)
		{
			Result result = Result.Success;
			GridState gs = (GridState)GetControlValueContaining("gridApplicationDetails");

			if (gs != null) 
			{
				IApplicationDetailType inApplicationDetailType = (IApplicationDetailType) NewComponent(ApplDetailTypeMoniker);
				IAccessGroup inAccessGroup = (IAccessGroup) NewComponent("Welririx.Core.AccessControl.AccessGroup");
				if (inApplicationDetailType != null && inAccessGroup != null) 
				{
					int[] nAccessGroupKeys = new int[gs.DeletedKeys.Count];
					for (int i = 0; i < gs.DeletedKeys.Count; i++)
					{
						inApplicationDetailType.PrimaryKey = gs.DeletedKeys[i];
						inApplicationDetailType.LoadByKey();
						nAccessGroupKeys[i] = inApplicationDetailType.AccessItem.AccessGroup.AccessGroupKey;
					}
					result = DeleteGridRows(gs);
					if (result.IsSuccess) 
					{
						foreach (int nAccessGroupKey in nAccessGroupKeys)
							result += inAccessGroup.DeleteAccessGrp( nAccessGroupKey);
					}
				}
			}
			return result;
		}
		#endregion

		#region "Private Methods"
		/// <summary>
		/// Populates Child Nodes
		/// </summary>
		/// <param name="strNodeId">Node ID of the record to expand</param>
		private Result PopulateChildNodes(string strNodeId)
		{
			// The tests run in order and the first match wins. So an ID that starts with "PS@" and
			// also ends with "@PS" is handled by PopulateProcessStates, and an "AF_" ID ending in
			// "@FS" goes to the first GetFeeScheduleChildNodes branch. IDs no test matches return
			// Success unchanged. Exceptions are shown in an error box, and the result is whatever
			// was set before the throw.
			Result result = Result.Success;

			try
			{
				// Populate content nodes.
				if(strNodeId == m_ProcessState_ID || strNodeId.EndsWith("@PS") )
				{
					result = PopulateProcessStates(strNodeId);
				}
				else if (strNodeId.StartsWith("AF_"))
				{
					result = GetFeeScheduleChildNodes(strNodeId);
				}
				else if (strNodeId.StartsWith("GRP_"))
				{
					result = PopulateCodeViolationGroup(strNodeId);
				}
				else if (strNodeId == m_FEESCHEDULES_ID)
				{
					result = LoadFeeSchedules(strNodeId);
				}
				else if (strNodeId.EndsWith("@FS"))
				{
					result = GetFeeScheduleChildNodes(strNodeId);
				}
				else if (strNodeId == m_APPLICATIONTYPES_ID || strNodeId.EndsWith("@AT") )
				{
					result = GetApplicationTypesChildNodes(strNodeId);
				}
				else if (strNodeId.StartsWith("PS@"))
				{

					// The view switches to the application types grid only when the process state
					// node populated without error.
					result = PopulateProcessStateNode(strNodeId);
					if (result.IsSuccess)
					{
						SwapView("uccTypes", PagePath + "/" + "BldgApplicationTypesGrid.ascx");
					}
				}
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
		}


		/// <summary>
		/// Creates a new instance of MenuCommand and adds to MenuCommandCollection.
		/// </summary>
		/// <param name="commands">A reference to MenuCommandCollection</param>
		/// <param name="sDisplayText">DisplayText</param>
		/// <param name="sRule">Rule</param>
		private void AddPopupMenuCommand(ref MenuCommandCollection commands, string sDisplayText, string sRule, int nViewAccessId)
		{
			// Adds one menu command with its view access ID; any exception is shown in an error
			// box instead of reaching the caller.
			try
			{        
				MenuCommand comm = new MenuCommand(sDisplayText, sRule);
				comm.ViewAccessId = nViewAccessId;
				commands.Add(comm);
			}
			catch(Exception ex)
			{
				OpenErrorBox(ex);
			}
		}


		/// <summary>
		/// Checks oReviewType's code against review types of oApType. A failed or empty search sets
		/// a validation message only when bDisplayMessage is true, leaves oReviewType as it was,
		/// and returns that result. On success, the caller's reference is replaced by a loaded
		/// record.
		/// </summary>
		private Result ValidateReviewType(ref IReviewType oReviewType, IApplicationType oApType, bool bDisplayMessage, string sMsgID)
		{
			Result result = Result.Success;

			// We only care if a populated object is passed to us
			// So, if user deleted text field value then we simply return
			if (oReviewType != null && oReviewType.Code.Length > 0)
			{
				IReviewType oReviewTypeSearch = 
					(IReviewType)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType", null, base.CurrentUser);
				if (oReviewTypeSearch != null)
				{
					oReviewTypeSearch.Code = oReviewType.Code;
					oReviewTypeSearch.ApplicationType = oApType;
					result = oReviewTypeSearch.ValidateReviewType();
					if (result.HasFailed || result.IsNoDataFound)
					{       
						if( bDisplayMessage)
						{
							SetValidationMessage(sMsgID, "Invalid value for Review Type");
						}
					}
					else if (oReviewType.ReviewTypeKey > 1)
					{
						IReviewType oReviewTypeById = 
							(IReviewType)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType",null, base.CurrentUser);
						if (oReviewTypeById != null)
						{
							oReviewTypeById.ReviewTypeKey = oReviewType.ReviewTypeKey;
							oReviewTypeById.LoadByKey();

							if (oReviewType.Code.ToUpper().Equals(oReviewTypeById.Code.ToUpper())
								&& oReviewType.Description.ToUpper().Equals(oReviewTypeById.Description.ToUpper()))
								oReviewType = oReviewTypeById;
							else
							{
								oReviewTypeSearch.LoadByKey();
								oReviewType = oReviewTypeSearch;
							}
						}
					}
					else
					{
						// A key of 1 or less means the passed object has no usable stored key, so
						// the record found by code is loaded and returned.
						oReviewTypeSearch.LoadByKey();
						oReviewType = oReviewTypeSearch;
					}
				}
			}
			return result;
		}
		#endregion

	}
}
