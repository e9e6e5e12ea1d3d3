/*
 * Runs the building process manager's actions for fee types, fee groups, fee-library lookups and
 * inspection-type/code-violation-group links. Each action reads the selected tree node id or grid
 * state, parses keys out of the node id and stages components in CompList under fixed ids such as
 * m_AppTypeCompId, m_FeeType and m_FeeGroup. It then records CurrentPage/CurrentMode state and
 * opens a modal page. The matching save or update method later takes the same staged components
 * from CompList, persists them inside a transaction and refreshes the tree or grid, so
 * OnAddFeeType must run before SaveFeeType, OnAddFeeGroup before SaveFeeGroup, and
 * OnUpdateFeeGroup before UpdateFeeGroup. Popup-closed callbacks take a GridState and write the
 * selection back into controls and components; a session entry set by CVInspTypePopup records
 * which control the inspection-type popup was opened from.
 */
using System;

using Welririx.Core;
using Welririx.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

using Welririx.CDR;
using Welririx.CDR.Building;
using CDRCommonApplet;
using Welririx.Core.Business;
using Welririx.Core.Query;

namespace Welririx.CDR.Building
{
    public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
    {

        //
        // event/method declaration starts here
        //

        /* HELP-FUNCTION:
		   this is a help fuction to aviod replicate of code.
		*/
		private void ReplaceNodeFeeTypeTreeCommands(string sNodeId, 
													string strGroup, 
													string strFeeTypeDesc,
			                                        int nFeeTypeKey)
		{
			// replaceNode means to replace a certain node with same id 
			TreeNodeWeb newNode = new TreeNodeWeb(sNodeId, strFeeTypeDesc);
			// The replacement node carries only the fee type description as its text, plus two
			// context-menu commands, and it keeps the id of the node it replaces.
			newNode.IconUrl = "none";
						
			// Each menu command has its own ViewAccessId, so whether a user sees the edit or
			// delete entry is decided per command.
			MenuCommand menu = new MenuCommand(EditFeeTypeDisplayText, EditFeeTypeHandler);			
			menu.ViewAccessId = EditFeeTypeAccessID;
			newNode.ContextMenu.Add(menu);

			menu = new MenuCommand(DeleteFeeTypeDisplayText, DeleteFeeTypeHandler);			
			menu.ViewAccessId = DeleteFeeTypeAccessID;
			newNode.ContextMenu.Add(menu);

			// The tree changes are queued as page commands rather than applied here, so they take
			// effect in the order they are added.
			Page.AddCommand(new CmdTreeReplaceNode(m_PROCESSMANAGER_TREE_ID, 
				                                   sNodeId, 
												   newNode));

			/* below line is very important. If we forget to mark the parent node 
			 * as loaded, after new childNode added, the parent node will be called
			 * again to load the children. That will rewrite all the "loaded" children
			 * again.
			 */
            string nodeKey = nFeeTypeKey.ToString();
            // Note that this command is keyed by the numeric fee type key, not by sNodeId.
            Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, 					                                       
				                                        nodeKey));

		}


        //
        // encounter function starts here
        //


        public Result OnAddFeeType()
        {
            // If there is no tree selection, this Success value is returned and no popup opens.
            Result rc = Result.Success;


            try
            {
                TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

                if (treeState != null)
                {

                    // An application type already staged under m_AppTypeCompId is reused;
                    // otherwise a new one is created and registered so that SaveFeeType can find
                    // it later.
                    IApplicationType thisAppType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                    if (thisAppType == null)
                    {
                        // new one	
                        thisAppType = (IApplicationType)NewComponent(ApplicationTypeMoniker);

                        CompList.Add(thisAppType, m_AppTypeCompId);
                    }

                    // For an id such as "AF_1234@FS", IndexOf("@") is 7, so Substring(3, 4) gives
                    // "1234" as the application type key. If there is no "@", IndexOf returns -1,
                    // Substring throws, and the catch below shows the error.
                    if (treeState.ActionNodeId.StartsWith("AF_"))
                    {
                        //
                        // user clicked on the Application Process level, add only standard type
                        // please note that the ActionNodeId returned here is in the following format:
                        // AF_XXXX@FS
						thisAppType.ApplicationTypeKey = int.Parse(
						                                           treeState.ActionNodeId.Substring(3,
						                                                                            treeState.ActionNodeId
						                                                                                     .IndexOf(
						                                                                                              "@") - 3));

                        // Any fee type left from an earlier add is removed before the new one is
                        // registered under the same id, so SaveFeeType always sees the component
                        // built here.
                        IFeeType thisFeeType = (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
                        CompList.RemoveByID(m_FeeType);
                        CompList.Add(thisFeeType, m_FeeType);

                        // The same key is parsed a second time and set on the fee type's own
                        // application type.
                        thisFeeType.ApplicationType.ApplicationTypeKey = int.Parse(
                                                                                   treeState.ActionNodeId.Substring(3,
                                                                                                                    treeState.ActionNodeId
                                                                                                                             .IndexOf
                                                                                                                             (
                                                                                                                              "@") - 3));

                        //
                        // go to the popup child page                 
                        SaveStateValue("PROCESSSTATE", "Fees");
                        // IsMileStone false tells SaveFeeType to reload the fee types by
                        // application type only, without a process-state filter.
                        IsMileStone = false;
                        // CurrentPage is what GetFeeTypeClass reads later; this page maps to the
                        // Standard fee class.
                        SaveStateValue("CurrentPage", "BldgFeeStandard.aspx");
                        SaveStateValue("CurrentMode", "Add");

                        // The modal window's result becomes this handler's return value.
                        rc = OpenModalWindow(PagePath + "/BldgFeeStandard.aspx", 590, 406, "Standard Fee Type");
                    }
					else
					{
						//
						// user clicked on the process state, need to load all fee types under the process state
						// please note that the ActionNodeId returned here is also in the following format: "MSxxx*YYY@FS"
						int processStateKey = int.Parse(treeState.ActionNodeId.Substring(3, treeState.ActionNodeId.IndexOf("*") - 3));
						// Example: for "MS_12*34@FS", "*" is at 5, so processStateKey is
						// Substring(3, 2) = "12". The app type key then starts at 6 and, with "@"
						// at 8, is Substring(6, 2) = "34". A missing "*" or "@" makes Substring
						// throw.
						int iAppTypeKeyStart = treeState.ActionNodeId.IndexOf("*") + 1;
						int appTypeKey = int.Parse(treeState.ActionNodeId.Substring(iAppTypeKeyStart, treeState.ActionNodeId.IndexOf("@") - iAppTypeKeyStart));

						thisAppType.ApplicationTypeKey = appTypeKey;

                        // The collection is filtered by both keys before Load. Its result is
                        // overwritten by the later LoadByKey result, so a failed collection load
                        // does not by itself stop the popup.
                        thisAppType.FeeTypes.ApplicationType = appTypeKey;
                        thisAppType.FeeTypes.AddOnProcessState = processStateKey;
                        rc = thisAppType.FeeTypes.Load();

						//
						// construct a new FeeType object with the ProcessState Key
						// this will be used by the "Add New Fee Type" popup childcomp.
						IFeeType thisFeeType = (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
						CompList.RemoveByID(m_FeeType);
						CompList.Add(thisFeeType, m_FeeType);
						// Clear runs before the keys are assigned, so the values set below are not
						// wiped.
						thisFeeType.Clear();
						thisFeeType.AddOnProcessState.ProcessStateKey = processStateKey;
                        thisFeeType.ApplicationType.ApplicationTypeKey = appTypeKey;
                        thisFeeType.FeeTypeKey = 1;
                        thisFeeType.FeeLibraryType.CDRProductFamily = CDRProductFamily.Building;

						// The process state is loaded so the popup can show it; the popup opens
						// only if this load succeeds.
						rc = thisFeeType.AddOnProcessState.LoadByKey();

						if (rc.IsSuccess)
						{						
							// IsMileStone true makes SaveFeeType reload the fee types filtered by
							// this process state.
							IsMileStone = true;
							//
							// go to the popup child page                 
							SaveStateValue("PROCESSSTATE", "Fees");
							SaveStateValue("CurrentPage", "BldgFeeStandard.aspx");
							SaveStateValue("CurrentMode", "Add");

							rc = OpenModalWindow(PagePath + "/BldgFeeStandard.aspx", 590, 406, "Fee Type");
						}
				    }
				}

                // When LoadByKey fails, no popup opens and its failing result is returned.
                return rc;

            }
            catch (System.Exception E)
            {
                // Exceptions, including parse failures on a malformed node id, are shown in an
                // error box, and rc keeps the last value assigned before the throw.
                OpenErrorBox(E);
                return rc;
            }


        }

        public Result SaveFeeType()
        {
            Result rc = Result.Success;
            // Declared outside the try so the catch can roll back a transaction the fee type has
            // begun.
            IFeeType thisFeeType = null;

            try
            {
                // Both the application type and the fee type must already be staged by
                // OnAddFeeType; if either is missing, nothing is saved and Success is returned.
                IApplicationType thisAppType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                if (thisAppType != null)
                {
                    thisFeeType = (IFeeType)CompList.GetByID(m_FeeType);

                    if (thisFeeType != null)
                    {
                        // for add only
                        thisFeeType.ApplicationType.ApplicationTypeKey = thisAppType.ApplicationTypeKey;
						
						// An empty or single-space code means no add-on process state was chosen,
						// so the link is cleared. Otherwise it is bound to this application type
						// and reloaded.
						if ((thisFeeType.AddOnProcessState.Code.Length == 0) || (thisFeeType.AddOnProcessState.Code.CompareTo(" ") == 0))
						{
							thisFeeType.AddOnProcessState.Clear();
						}
						else
						{
							thisFeeType.AddOnProcessState.ApplicationType.ApplicationTypeKey = thisAppType.ApplicationTypeKey;
							thisFeeType.AddOnProcessState.ApplicationType.LoadByKey();
							thisFeeType.AddOnProcessState.Load();
						}

						// Recursive collection processing is turned on only when a state value is
						// stored under the m_FeeType key.
						if (GetStateValue(m_FeeType) != null)
						{
							thisFeeType.ProcessCollectionsRecursively = true;
						}

						// Same blank-or-space rule as above: a condition formula without a handler
						// name is cleared rather than saved.
						if (thisFeeType.AddOnConditionFormula.HandlerDisplayName.Length == 0 || thisFeeType.AddOnConditionFormula.HandlerDisplayName.CompareTo(" ") == 0)
						{
							thisFeeType.AddOnConditionFormula.Clear();
						}

						// The transaction name "SaveFeeType" is reused for every commit and
						// rollback in this method, including the one in the catch.
						thisFeeType.BeginTransaction("SaveFeeType");

                        // The fee type is added first; the access group is created inside the same
                        // transaction, so a failure in either step rolls both back.
                        rc = thisFeeType.Add();
						if (rc.IsSuccess)
						{				
							// The result is combined with +=, so rc reports success only while
							// every step so far has succeeded. The fee type is passed by ref, so
							// the method may replace it.
							rc += CreateFeeTypeAccessGroup(ref thisFeeType);
							if (rc.IsSuccess)
							{  
							    // The commit happens only after both the add and the access group
							    // have succeeded.
							    rc += thisFeeType.CommitTransaction("SaveFeeType");

								if (rc.IsSuccess)
								{
									// The collection is cleared and refiltered before reloading.
									// The process-state filter is added only for milestone adds,
									// matching how OnAddFeeType loaded it.
									thisAppType.FeeTypes.Clear();
									thisAppType.FeeTypes.ApplicationType = thisFeeType.ApplicationType.ApplicationTypeKey;
									if (IsMileStone)
									{
										thisAppType.FeeTypes.AddOnProcessState = thisFeeType.AddOnProcessState.ProcessStateKey;
									}
                                    rc += thisAppType.FeeTypes.Load();

									// The grid refresh runs only when a control containing
									// "gridFeeTypes" exists on the current page.
									GridState feeTypes = (GridState)GetControlValueContaining("gridFeeTypes");
									if ( feeTypes != null )
									{
										feeTypes.Refresh(true);
									}

									// The applet is marked clean only when the commit and reload
									// path has been reached.
									IsClean = true;
								}
							}
							else
							{
							    thisFeeType.RollBackTransaction("SaveFeeType");
							}
						}
						else
						{
							thisFeeType.RollBackTransaction("SaveFeeType");
						}
                    }
                }
                return rc;
            }
            catch (System.Exception E)
            {
                // An Add that throws leaves its transaction open: it is rolled back.
                if (thisFeeType != null)
                    thisFeeType.RollBackTransaction("SaveFeeType");
                // The rc returned holds whatever result was accumulated before the exception.
                OpenErrorBox(E);
                return rc;
            }

        }

        public Result OnAddFeeGroup()
        {

            Result result = Result.Success;
            try
            {
                // Any fee group still staged from an earlier action is removed, so the popup
                // always starts with a fresh component.
                IFeeGroup thisFeeGroup = (IFeeGroup)CompList.GetByID(m_FeeGroup);
                if (thisFeeGroup != null)
                    CompList.Remove(thisFeeGroup, m_FeeGroup);

	            // The new group is registered only if creation returned a component, but the popup
	            // opens either way.
	            thisFeeGroup = (IFeeGroup)ServerApplication.NewComponent("Welririx.CDR.Building.FeeGroup", null, CurrentUser);
                if (thisFeeGroup != null)
                    CompList.Add(thisFeeGroup, m_FeeGroup);

                SaveStateValue("CurrentPage", "BldgFeeGroup.aspx");
                SaveStateValue("CurrentMode", "Add");
                // SaveFeeGroup later reads the group that the popup edits from CompList under
                // m_FeeGroup.
                result = OpenModalWindow(PagePath + "/BldgFeeGroup.aspx", 800, 636, "Fee Group");
            }
            catch (System.Exception E)
            {

                OpenErrorBox(E);
            }
            // After an exception the error box is shown and result stays at its last assigned
            // value.
            return result;
        }


        public Result SaveFeeGroup()
        {
            Result result = Result.Success;

            try
            {
                //
                // start adding the treeNode, this includes
                // 1. add fee group
                // 2. update the tree

                TreeSelectionState rootState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
                // Without a tree selection, Success is returned and nothing is saved, and
                // CurrentPage is left unchanged.
                if (rootState == null)  
                {
                    return result;
                }

                // After the add, the children of the fee schedules root are repopulated so the new
                // group appears under it.
                string rootId = m_FEESCHEDULES_ID;

                IFeeGroup thisFeeGroup = (IFeeGroup)CompList.GetByID(m_FeeGroup);
                if (thisFeeGroup != null)
                {
                    // The add runs in a transaction that is either committed on success or rolled
                    // back with a message.
                    thisFeeGroup.BeginTransaction();

                    result = thisFeeGroup.Add();

                    if (result.IsSuccess)
                    {
                        thisFeeGroup.CommitTransaction();

                        // Once the add is committed, the returned result is the tree repopulation
                        // result, not the add result.
                        result = PopulateChildNodes(rootId);
                        IsClean = true;
                    }
                    else
                    {
                        thisFeeGroup.RollBackTransaction();
                        OpenMessageBox("Failed to add a new fee group.");
                    }
                }

                // CurrentPage is switched back to the tree page whether or not the add succeeded,
                // unless an exception skipped this line.
                SaveStateValue("CurrentPage", "BldgFeeScheduleTree.aspx");
            }
            catch (System.Exception E)
            {
                OpenErrorBox(E);
            }

            return result;
        }


        public Result OnDeleteFeeGroup()
        {
            Result result = Result.Success;

            try
            {
                TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
                if (treeState == null)
                {
                    return result;
                }

                String fsCode = treeState.ActionNodeId;

                // A fee group that still has child fee nodes cannot be deleted; the method returns
                // Success after the message.
                if (CheckFeeNodes(fsCode))
                {
                    OpenMessageBox("Remove the child nodes before deleting this fee group.");
                    return result;
                }

                IFeeGroup  thisFeeGroup = (IFeeGroup)NewComponent("Welririx.CDR.Building.FeeGroup");
                if (thisFeeGroup != null)
                {
                    // The group code is the node id without its trailing "@FS", for example
                    // "GRP1@FS" becomes "GRP1". An id without "@FS" gives -1, and Substring throws
                    // into the catch.
                    thisFeeGroup.Code = fsCode.Substring(0, fsCode.LastIndexOf("@FS"));

                    result = thisFeeGroup.LoadByID();
                    // LoadByID can report NoDataFound while still counting as success, so both
                    // conditions are checked before deleting.
                    if (result.IsSuccess && (result != Result.NoDataFound))
                    {       
                        // good, find the Fee Group!   
                        thisFeeGroup.BeginTransaction();

                        result = thisFeeGroup.Delete();

                        if (result.IsSuccess) 
                        {
                            // The node is removed from the tree only after the delete has been
                            // committed.
                            thisFeeGroup.CommitTransaction();

                            // deleted, OK, now update the UI
                            Page.AddCommand(new CmdTreeDeleteNode(m_PROCESSMANAGER_TREE_ID, fsCode));
                        }
                        else
                        {
                            thisFeeGroup.RollBackTransaction();

                            OpenMessageBox("Failed to delete the selected fee group.");
                        }
                    }
                    else
                    {
                        // This message covers both a failed load and a code that was not found.
                        OpenMessageBox("Couldn't find the selected fee group in the system.");
                    }
                }
            }
            catch (System.Exception E)
            {
                OpenErrorBox(E);
            }

            return result;
        }


        public Result OnUpdateFeeGroup()
        {
            Result result = Result.Success;

            try
            {
                TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
                if (treeState == null)
                {
                    return result;
                }

                String fsCode = treeState.ActionNodeId;
                // return result if this fee group has child nodes
                if (CheckFeeNodes(fsCode))
                {
                    // Updating is refused while the group has fees, using the same child-node
                    // check as delete.
                    OpenMessageBox("The selected fee group has fee(s)");
                    return result;
                }

                // The component staged under m_FeeGroup is reused and reloaded by code; if none is
                // staged, nothing happens and Success is returned.
                IFeeGroup thisFeeGroup = (IFeeGroup)CompList.GetByID(m_FeeGroup);
                if (thisFeeGroup != null)
                {
                    // The code is derived by stripping the trailing "@FS", as in OnDeleteFeeGroup.
                    thisFeeGroup.Code = fsCode.Substring(0, fsCode.LastIndexOf("@FS"));
                    result = thisFeeGroup.LoadByID();
                    if (result.IsSuccess && (result != Result.NoDataFound))
                    {
                        // load the selected tree node into popup childcomp state
                        SaveStateValue("CurrentPage", "BldgFeeGroup.aspx");
                        // The popup is opened in Update mode so that its save calls UpdateFeeGroup
                        // and not SaveFeeGroup.
                        SaveStateValue("CurrentMode", "Update");

                        result = OpenModalWindow(PagePath + "/BldgFeeGroup.aspx",
                                                 800,
                                                 636,
                                                 "Fee Group");
                    }
                    else
                    {
                        OpenMessageBox("Failed to load the selected fee group");
                    }
                }
            }
            catch (System.Exception E)
            {
                OpenErrorBox(E);
            }

            return result;
        }


        public Result UpdateFeeGroup()
        {
            Result result = Result.Success;

            try
            {
                TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
                if (treeState == null)
                {
                    return result;
                }

                // The selected node id is kept so that the old node can be deleted before the
                // updated one is added.
                String fsCode = treeState.ActionNodeId;

                // call the component to update the selected nodes
                IFeeGroup thisFeeGroup = (IFeeGroup)CompList.GetByID(m_FeeGroup);
                if (thisFeeGroup != null)
                {
                    thisFeeGroup.BeginTransaction();

                    // The update uses the group the popup edited, which is held in CompList under
                    // m_FeeGroup.
                    result = thisFeeGroup.Update();
                    if (result.IsSuccess)
                    {
                        thisFeeGroup.CommitTransaction();

                        // refresh the selected node.
                        Page.AddCommand(new CmdTreeDeleteNode(m_PROCESSMANAGER_TREE_ID, fsCode));

                        // For example, code "G1" with description "Permits" gives the label "G1 -
                        // Permits"; an empty description gives just "G1".
                        string strTreeNodeString = "";
                        if (thisFeeGroup.Description.Length > 0)
                        {
                            strTreeNodeString = thisFeeGroup.Code + " - " + thisFeeGroup.Description;
                        }
                        else
                        {
                            strTreeNodeString = thisFeeGroup.Code;
                        }

                        AddFeeGroupTreeCommands(strTreeNodeString, thisFeeGroup.Code);

                        IsClean = true;
                    }
                    else
                    {
                        thisFeeGroup.RollBackTransaction();

                        OpenMessageBox("Failed to update the fee group");
                    }

                }

                // The page state returns to the tree page after the update attempt.
                SaveStateValue("CurrentPage", "BldgFeeScheduleTree.aspx");
            }
            catch (System.Exception E)
            {
                OpenErrorBox(E);
            }

            return result;
        }


        /// <summary>
        /// Return the ApplicationFeeType to be used depending on what Fee Type Page the user is on.
        /// </summary>
        private ApplicationFeeType GetFeeTypeClass()
        {
            // If CurrentPage matches none of the four pages, the enum's zero value is returned.
            ApplicationFeeType lFeeTypeClass = default(ApplicationFeeType);
            // CurrentPage must have been saved before this runs; a null value would make the first
            // CompareTo throw, and this method has no catch.
            string lCurrentPage = (string)GetStateValue("CurrentPage");

            if ( lCurrentPage.CompareTo("BldgFeeStandard.aspx") == 0 )
            {
                lFeeTypeClass = ApplicationFeeType.Standard;
            }
            else if ( lCurrentPage.CompareTo("BldgFeeAtCost.aspx") == 0 )
            {
                lFeeTypeClass = ApplicationFeeType.AtCost;
            }
            else if ( lCurrentPage.CompareTo("BldgFeeInitialDeposit.aspx") == 0 )
            {
                // The enum member name is used exactly as it is declared.
                lFeeTypeClass = ApplicationFeeType.IntialDeposit;
            }
            else if ( lCurrentPage.CompareTo("BldgFeeAdditionalDeposit.aspx") == 0 )
            {
                lFeeTypeClass = ApplicationFeeType.AdditionalDeposit;
            }
           
            return lFeeTypeClass;

        }
		public Result OnFeeLibraryPopup()
		{
			// open the Fee Library Component popup						
			Result rc = Result.Success;

			string strFeeCode ="";
			string strFeeDesc = "";
            // The fee class passed to the popup depends on which fee type page is current.
            ApplicationFeeType  feeTypeClass = GetFeeTypeClass();    

			// load the fee library for editing here and pass as reference, need write it back to thisFeeType.FeeLibaryType later
			strFeeCode = (string)GetControlValContaining( "ebFeeCode" );
			// The code and description typed into the edit boxes are passed to the popup as its
			// starting values.
			strFeeDesc = (string)GetControlValContaining( "ebFeeDescription" );

            // When the child applet closes, OnFeeLibraryPopupClosed runs with the popup's result
            // values.
            rc = CallChildApplet("Welririx.CDR.Building.FeeLibraryPopupApplet", new EventDelegate(OnFeeLibraryPopupClosed), 
								CDRProductFamily.Building,
                                feeTypeClass,
								strFeeCode,
								strFeeDesc);						
            
			return rc;
		}

		public Result OnFeeLibraryPopupClosed( params Object[] val )
		{
			Result rc = Result.Success;

			// The handler expects a library component under m_FeeTypeLib and a fee type under
			// m_FeeType to be staged already.
			Welririx.CDR.IFeeType thisFeeLib = (Welririx.CDR.IFeeType)CompList.GetByID(m_FeeTypeLib);
			IFeeType thisFeeType = (IFeeType)CompList.GetByID(m_FeeType);
            // store the selected Fee Code/Description in local field

			if (VContext.Session[SessionPopupSource] != null)
			{
				// The popup source entry is removed here so that a later CVInspTypePopupClosed
				// does not act on a stale source.
				string sourceID = (string)VContext.Session[SessionPopupSource];

				// done clean up;
				VContext.Session.Remove(SessionPopupSource);
			}

			// Only a GridState in the first argument is handled; any other value leaves the
			// controls and the fee type unchanged.
			if ( val != null && val.Length > 0 && val[0] is GridState )
			{			    
				GridState state = val[0] as GridState;
                if (state != null && state.SelectedKey != null)
                {
                    // The selected key is parsed as an int fee type key, and the library record is
                    // loaded by it.
                    thisFeeLib.FeeTypeKey = int.Parse(state.SelectedKey.ToString());
                    thisFeeLib.LoadByKey();                

                    // set the chosen key back to the highlevel component
                    rc += SetControlValue("ebFeeCode", thisFeeLib.FeeCode);
                    // The description is written only if writing the code succeeded.
                    if (rc.IsSuccess) 
                        rc += SetControlValue("ebFeeDescription", thisFeeLib.FeeDescription);

                    // The fee type now refers to the loaded library component.
                    thisFeeType.FeeLibraryType = thisFeeLib;
                    // For an at-cost fee type, the at-cost setup is swapped after a library fee is
                    // chosen.
                    if (thisFeeType.FeeClass == ApplicationFeeType.AtCost)
                        rc += SwapAtCostSetup();
                }
			}

			return rc;
            
		}

        

        public Result CVInspTypePopup()
        {
            Result rc = Result.Success;

            IApplicationType thisAppType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);

            if (thisAppType != null)
            {
                int appTypeKey = thisAppType.ApplicationTypeKey;
                // The id of the control that raised this event is stored in the session, so the
                // closed handler knows where to write the selection.
                VContext.Session[SessionPopupSource] = VContext.SourceID;

                // The application type key limits the popup to that type's inspection types.
                rc = CallChildApplet("Welririx.CDR.Building.BldgInspectionTypePopupApplet", new EventDelegate(CVInspTypePopupClosed),
                                     true, appTypeKey);
            }
            else
            {
                // Without a staged application type, no popup opens and Success is still returned.
                OpenMessageBox("Unable to load ApplicationType component.");
            }

            return rc;
        }


        public Result CVInspTypePopupClosed(params Object[] info)
        {
            // Both a GridState and the stored popup source are required; otherwise nothing changes
            // and Success is returned.
            if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[SessionPopupSource] != null)
            {            
                string sourceID = (string) VContext.Session[SessionPopupSource];
                // The session entry is removed as soon as it is read, so each popup's source is
                // used only once.
                VContext.Session.Remove(SessionPopupSource);

                GridState gState = info[0] as GridState;

                if (gState != null)
                {
                    // With selected rows, the code and key are copied from the cells; with only a
                    // SelectedKey, that key is written to the source control as text.
                    if (gState.SelectedRows.Count > 0)
                    {
                        // load InspectionTypeCodeViolationGroup comp, SaveuFunction need to save Codes and Descriptions
                        IInspectionTypeCodeViolationGroup inspTypeCVGroup = (IInspectionTypeCodeViolationGroup)CompList.GetByID(m_InspTypeCVGroupId);
                        if (inspTypeCVGroup == null)
                        {
                            // A component created here is registered in CompList only when a
                            // column bound to a name ending in "TypeKey" is found.
                            inspTypeCVGroup = (IInspectionTypeCodeViolationGroup) NewComponent("Welririx.CDR.Building.InspectionTypeCodeViolationGroup", CurrentUser);
                        }

                        if (inspTypeCVGroup != null)
                        {
                            // Clear resets the component before the selected values are copied in.
                            inspTypeCVGroup.Clear();

                            // All selected rows write into the same component, so with several
                            // rows the last row's key is the one kept.
                            foreach (GridState.GridRow row in gState.SelectedRows)
                            {
                                foreach (GridState.GridCell cell in row.Cells)
                                {
                                    if (cell.Column.ID != null)
                                    {
                                        if (cell.Column.Bind.CompareTo("InspectionType.Code") == 0)
                                        {
                                            if (sourceID.EndsWith("gcInspType"))
                                            {
                                                SetControlValue(sourceID, cell.Value.ToString()); 
                                            }                                       
                                        }
                                        else if (cell.Column.Bind.EndsWith("TypeKey"))
                                        {
                                            inspTypeCVGroup.InspectionType.InspectionTypeKey = int.Parse(cell.Value.ToString());
                                            CompList.Add(inspTypeCVGroup, m_InspTypeCVGroupId);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            OpenMessageBox("Could not load InspectionTypeCodeViolationGroup component.");
                        }
                    }
                    else if (gState.SelectedKey != null)
                    {
                        // load description only into grid
                        return SetControlValue(sourceID, Converter.CastToString(gState.SelectedKey));	
                    }
                }
            }

            // Success is returned on every path that does not return early, including when the
            // component could not be created.
            return Result.Success;
        }


        public Result InspCVGrpAdd()
        {
            Result rc = Result.Success;
            // This uses the group staged by CVInspTypePopupClosed when there is one; otherwise a
            // new, empty one is created.
            IInspectionTypeCodeViolationGroup inspTypeCVGroup = (IInspectionTypeCodeViolationGroup)CompList.GetByID(m_InspTypeCVGroupId);
            if (inspTypeCVGroup == null)
            {
                inspTypeCVGroup = (IInspectionTypeCodeViolationGroup)NewComponent("Welririx.CDR.Building.InspectionTypeCodeViolationGroup", CurrentUser);
            }

            // comp to load collection and add to
            IInspectionTypeCodeViolationGroupCollection inspTypeCVGroupColl = (IInspectionTypeCodeViolationGroupCollection)CompList.GetByID(m_InspTypeCVGroupCollId);
            // This code violation group component is used only to look up the code entered in the
            // added row.
            ICodeViolationGroup CVGroup = (ICodeViolationGroup) NewComponent("Welririx.CDR.Building.CodeViolationGroup", CurrentUser);

            // All three components must exist; otherwise a message is shown and Success is
            // returned.
            if (inspTypeCVGroup != null && inspTypeCVGroupColl != null && CVGroup != null)
            {
                // The AppTypeKey state value must be present here, because unboxing null to int
                // throws before any try block is entered.
                int appTypeKey = (int)GetStateValue("AppTypeKey");
                int inspectionTypeKey = inspTypeCVGroup.InspectionType.InspectionTypeKey;

                try
                {
                    // Only exactly one added row is accepted; an absent grid or any other count
                    // shows a message and nothing is saved.
                    GridState grInspCVGrp = (GridState)GetControlValueContaining("grInspTypeCVGrps");

                    // NOTE multiple row add is not supported

                    if (grInspCVGrp != null && grInspCVGrp.AddedRows.Count == 1)
                    {
                        // Every step for the row runs inside one transaction that is committed or
                        // rolled back after the loop.
                        inspTypeCVGroup.BeginTransaction();
                        try
                        {
                            String fieldName;
                            foreach (GridState.GridRow row in grInspCVGrp.AddedRows)
                            {
                                // Each date is set through the property path named in the cell's
                                // column Bind.
                                fieldName = row.Cells["gcEffDate"].Column.Bind;
                                rc = inspTypeCVGroup.SetProperty(fieldName, row.Cells["gcEffDate"].Value);
                                fieldName = row.Cells["gcExpDate"].Column.Bind;
                                rc += inspTypeCVGroup.SetProperty(fieldName, row.Cells["gcExpDate"].Value);
                                // A date that cannot be set fails the add, which is rolled back
                                // below.
                                if (rc.HasFailed)
                                    break;

                                // load the IT
                                inspTypeCVGroup.InspectionType.Code = (string)row.Cells["gcInspType"].Value;
                                inspTypeCVGroup.InspectionType.ApplicationType.ApplicationTypeKey = appTypeKey;
                                // When creation succeeds, the variable is pointed at the group's
                                // own InspectionType, which ValidateInspectionType receives by ref
                                // along with the application type.
                                IInspectionType newInspType = (IInspectionType) ServerApplication.NewComponent("Welririx.CDR.Building.InspectionType", null, CurrentUser);
                                if (newInspType != null)
                                    newInspType = inspTypeCVGroup.InspectionType;

                                rc = ValidateInspectionType(ref newInspType, inspTypeCVGroup.InspectionType.ApplicationType, false, "");

		                        // NoDataFound means the code is not valid for this application
		                        // type or has expired. Otherwise the validated object is assigned
		                        // back to the group.
		                        if (rc.IsNoDataFound)	
		                        {
                                    OpenMessageBox("Unable to find " + (string)row.Cells["gcInspType"].Value + " Inspection type in this Application type. Or Inspection Type is expired.");
		                        }
                                else
                                {
		                            inspTypeCVGroup.InspectionType = newInspType;
		                        }

                                // The code violation group is looked up only when the inspection
                                // type validated and returned data.
                                if (rc.IsSuccess && !rc.IsNoDataFound)
                                {
                                    CVGroup.Code = (string)row.Cells["gcCVGrp"].Value;
                                    rc = CVGroup.Load();

		                            // Load can succeed with NoDataFound, so both flags are tested
		                            // to tell "not found" apart from a real match.
		                            if (rc.IsSuccess && rc.IsNoDataFound)	
		                            {
                                        OpenMessageBox("Unable to find Code Violation Group " + (string)row.Cells["gcCVGrp"].Value + ".");
		                            }
                                    else if (rc.IsSuccess)
                                    {
            			                inspTypeCVGroup.CodeViolationGroup.Code = (string)row.Cells["gcCVGrp"].Value;
            			
			                            // check if the it and cvg combination already exists
			                            int linkExist = doesInspLinkExist(inspTypeCVGroup.InspectionType.InspectionTypeKey, inspTypeCVGroup.CodeViolationGroup.Code);
			                            // A non-zero count means this inspection type and group
			                            // pair is already linked. Then rc stays the successful
			                            // load result, so the transaction is committed with
			                            // nothing added.
			                            if (linkExist == 0)
			                            {
				                            rc = inspTypeCVGroup.Add();
			                            }
									    else
										{
            			                    OpenMessageBox("Unable to add Inspsection Type. The Inspection Type " + (string)row.Cells["gcInspType"].Value + 
                                                           " already exist in Code Violation Group " + (string)row.Cells["gcCVGrp"].Value + ".");
									    }		
                                    }
                                }
                            }
                            // Any failure or NoDataFound at the end of the loop rolls the
                            // transaction back.
                            if (rc.IsSuccess && !rc.IsNoDataFound)
                            {
								inspTypeCVGroup.CommitTransaction();
                            }
                            else
                            {
								inspTypeCVGroup.RollBackTransaction();
                            }

                            // The collection is reloaded by application type and the grid
                            // refreshed whether the transaction was committed or rolled back.
                            inspTypeCVGroupColl.Clear();
                            inspTypeCVGroupColl.LoadByAppType(appTypeKey);
                            grInspCVGrp.Refresh(true);	
                        }
                        catch (System.Exception E)
                        {
                            // An exception within the transaction rolls it back before the error
                            // is shown.
                            inspTypeCVGroup.RollBackTransaction();
                            OpenErrorBox(E);					
                        }
                    }
                    else
                    {
                        OpenMessageBox("Unable to find grid or rows to add to grid.");									
                    }
                }
                catch (System.Exception E)
                {
                    OpenErrorBox(E);
                }

                // The staged group is cleared after every attempt, including ones that ended in a
                // caught exception, so the next add starts empty.
                inspTypeCVGroup.Clear();
            }
            else
            {
                OpenMessageBox("Unable to load all components.");
            }
                            
            // The returned rc is the last result assigned, which may come from validation, lookup
            // or Add.
            return rc;
        }
    }
}
