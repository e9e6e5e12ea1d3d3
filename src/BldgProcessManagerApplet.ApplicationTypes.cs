/*
 * Handles the process manager's setup actions for building application types and their review
 * types. It saves edited rows of the review type grid, picks formulas through a popup child
 * applet, and opens, clones, recategorises, saves and deletes application types selected in the
 * process manager tree. Saves run inside a component transaction: the access group step must
 * succeed before Update and commit, and a failure in either step rolls the transaction back. The
 * popup handlers share one session slot: the opening method stores the source control id, and the
 * matching closed handler reads and removes it to learn which control and grid to fill. Tree
 * actions parse the numeric key out of a node id ending in "@AT", keep the loaded application type
 * in the component list under m_AppTypeCompId, and save state values before opening a modal page.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

using Welririx.Core.AccessControl;
using Welririx.Core.WorkFlow;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.UI;
using Welririx.UI.Web.Events;
using Welririx.Foundation;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.WebGrid;
using Welririx.UI.Web.Controls.Tab;
using Welririx.UI.Web.Controls.Toolbar;
using Welririx.UI.Web.Controls.Rendering;
using Welririx.UI.Web.Utilities;
using Welririx.UI.Web.Data;
using Welririx.CSC.Licensing;
using Welririx.CSC.ValidationEngine;
using Tree = Welririx.UI.Web.Controls.Tree;
using Welririx.WorkFlowGraph;
using Welririx.Security;
using Branislav;

using CDRCommonApplet;
using MoreSoftwareTechniques;
using CommonApplet;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Contains server side methods for the BldgProcessManagerApplet.aspx.
	/// </summary>
	public partial class BldgProcessManagerApplet : CDRCommonApplet.CDRProcessManagerAppletBase
	{	
        #region Setup Pages

        /// <summary>
        /// Update ReviewType Access Group 
        /// </summary>
        /// <returns></returns>
        private Welririx.Core.Result UpdateReviewTypeAccessGroup(ref IReviewType ReviewType)
        {
            // Compares the edited review type with its stored copy and keeps its access group in
            // line with its code. When the code changes, the old group is deleted or renamed, or a
            // new group is created. When the code is unchanged and the review type has no group
            // yet, a group is created. The combined result is returned so OnEditReviewType can
            // roll back its transaction on failure.
            Result result = Result.Success;
            // Receives the error state of each GetAccessId lookup by ref. It only decides the
            // new-review-type branch below and is never added into the returned result.
            Result result1 = Result.Success;

            try
            {
                if (ReviewType != null)
                {
                    // Stays zero when a lookup finds no group, and the branches below treat any
                    // value above zero as an existing group.
                    int nAccessGroup = 0;
                    int nAccessGroup2 = 0;

                    IAccessItem accessItem;
                    // Counts the stored review types in the same application type that carry the
                    // old code, including this one. The old group is deleted or renamed only when
                    // the count is exactly one, so a group still shared by other review types is
                    // kept.
                    int ReviewTypeCount = 0;

                    // A fresh component loaded by key gives the code and application type as they
                    // are still stored, because OnEditReviewType calls this method before
                    // ReviewType.Update writes the grid edits.
                    IReviewType oldReviewType = (IReviewType)NewComponent("Welririx.CDR.Building.ReviewType");
                    if (oldReviewType != null)
                    {
                        oldReviewType.ReviewTypeKey = ReviewType.ReviewTypeKey;
                        oldReviewType.LoadByKey();
                        // Access ids are looked up by path. For application type "Residential" and
                        // code "PLM" the path is "CDR/Building/Application
                        // Types/Residential/Review/PLM/PLM", with the code appearing twice.
                        // nAccessGroup uses the stored values and nAccessGroup2 uses the edited
                        // ones.
                        nAccessGroup = CurrentUser.GetAccessId(@"CDR/Building/Application Types/" + oldReviewType.ApplicationType.ApplicationType + @"/Review/" + oldReviewType.Code + @"/"
                                             + oldReviewType.Code, ref result1);
                        nAccessGroup2 = CurrentUser.GetAccessId(@"CDR/Building/Application Types/" + ReviewType.ApplicationType.ApplicationType + @"/Review/" + ReviewType.Code + @"/"
                                             + ReviewType.Code, ref result1);

                        // CompareTo is culture-sensitive and returns nonzero for codes that differ
                        // only in case, so such codes are counted as different.
                        foreach (IReviewType reviewTypeItem in oldReviewType.ApplicationType.ReviewTypes)
                        {
                            if (reviewTypeItem.Code.CompareTo(oldReviewType.Code) == 0)
                            {
                                ReviewTypeCount++;
                            }

                        }
                        // Check if the code of the ReviewType has changed
                        if (oldReviewType.Code.CompareTo(ReviewType.Code) != 0)
                        {
                            // Example: renaming "PLM" to "PLB" when a group for "PLB" already
                            // exists keeps that group. The "PLM" group is deleted only if no other
                            // review type still uses "PLM"; otherwise nothing changes.
                            if (nAccessGroup2 > 0)   // There is already an Access Group for the new Code, delete the old one
                            {
                                if(ReviewTypeCount == 1)
                                {
                                    result = result + DeleteTypeAccessGroup(nAccessGroup);
                                }
                            }
                            else if (nAccessGroup > 0 && ReviewTypeCount == 1)   // Check if there is an old access group, update it
                            { 
                                // The old group is renamed to the new code only when it exists and
                                // no other review type shares it.
                                result = result + UpdateTypeAccessGroup(nAccessGroup, ReviewType.Code);
                            }
                            else  // Create a new Access Group based on the Source Access Group
                            {
                                // Reached when no group exists for the new code and the old group
                                // is either missing or shared, so a new group is made instead of a
                                // rename. The parent is found through the access id of the
                                // application type's "Review/Review" path.
                                int nKey = CurrentUser.GetAccessId(@"CDR/Building/Application Types/" + ReviewType.ApplicationType.ApplicationType + @"/Review/" + "Review", ref result1);
                                accessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");
                                if (accessItem != null)
                                {
                                    accessItem.AccessId = nKey;
                                    accessItem.LoadByKey();
                                    // The item is loaded first, then its AccessGroup, whose
                                    // AccessGroupKey becomes the first argument below.
                                    accessItem.AccessGroup.LoadByKey();
                                    // Passes the Review node's group key, the source group key
                                    // held in m_ReviewTypeSourceAccessGroupKey, and the new code.
                                    // Its result is added to the running result so a failure
                                    // reaches the caller.
                                    result = result + AddTypeAccessGroup(accessItem.AccessGroup.AccessGroupKey, m_ReviewTypeSourceAccessGroupKey, ReviewType.Code);
                                }
                            }
                        }
                        else if (result1.Code == 2934002 && nAccessGroup == 0)     // This is a new review type, create access group for it
                        {
                            // Reached when the code is unchanged, the stored review type had no
                            // group, and the lookups left result code 2934002 in result1. The
                            // group is created the same way as in the else branch above. A review
                            // type whose code is unchanged and already has a group gets no access
                            // change.
                            int nKey = CurrentUser.GetAccessId(@"CDR/Building/Application Types/" + ReviewType.ApplicationType.ApplicationType + @"/Review/" + "Review", ref result1);
                            accessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");
                            if (accessItem != null)
                            {
                                accessItem.AccessId = nKey;
                                accessItem.LoadByKey();
                                accessItem.AccessGroup.LoadByKey();
                                result = result + AddTypeAccessGroup(accessItem.AccessGroup.AccessGroupKey, m_ReviewTypeSourceAccessGroupKey, ReviewType.Code);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are shown to the user and returned as a failure, so the caller
                // rolls back its transaction.
                OpenErrorBox(exception);
                // Keeps both the message and the exception object in the failed result returned to
                // the caller.
                result = new Result(100L, ResultSeverity.Error, exception.Message, exception);
            }
            return result;
        }

        /// <summary>
        /// Updates (inserts or updates) Application Review Type 
        /// </summary>
        /// <returns></returns>
        public Welririx.Core.Result OnEditReviewType()
        {
            // Saves each updated row of the review type grid. Each row is checked for a duplicate
            // code, loaded by its key, overwritten from its cells, and updated together with its
            // access group inside its own transaction. After the loop the collection is reloaded
            // and the grid refreshed, so the grid shows what was stored.
            Result result = Result.Success;
            try
            {
                // The collection registered under m_ReviewTypeCollCompId supplies the application
                // type key for every row and is reloaded after the loop.
                IReviewTypeCollection ReviewTypes = (IReviewTypeCollection)CompList.GetByID(m_ReviewTypeCollCompId);

                if (ReviewTypes == null)
                {
                    return new Result(100L, ResultSeverity.Critical, "Could not load Review Type Collection from component list.");
                }

                int appTypeKey = ReviewTypes.ApplicationType;

                // Only the creation of this component is checked here. Each row below gets its own
                // new component, so values from one row never carry into the next.
                IReviewType reviewType = (IReviewType)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType", null, CurrentUser);

                if (reviewType != null)
                {
                    GridState grid = (GridState)GetControlValueContaining("gridReviewTypes");
                    
                    // A missing grid, or a grid with no updated rows, ends the call with a
                    // Critical result before anything is written.
                    if (grid == null || grid.UpdatedRows.Count == 0)
                    {
                        return new Result(100L, ResultSeverity.Critical, "Could not find grid or updated rows in control list");
                    }
                    else
                    {
                        try
                        {
                            foreach (GridState.GridRow row in grid.UpdatedRows)
                            {
								// These flags belong to this row: a cleared formula or a duplicate
								// code affects this row only.
								bool resetConditionFormula = false;
								bool resetAssignmentFormula = false;
                                bool canUpdateOrSave = true;

								// Once a row leaves result failed, every remaining row is skipped,
								// though the collection reload after the loop still runs.
								if (result.IsSuccess)
								{
                                    reviewType = (IReviewType)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType", null, CurrentUser);

									if (result.IsSuccess)
									{
                                        // Get the review type key from the grid because we need to use it later (gcKey)
                                        int existingReviewKey = int.Parse(row.Cells["gcKey"].Value.ToString());

										// Code, description, process state and application type
										// are set before LoadByID so that lookup runs against
										// these values. The key read from gcKey above is kept
										// apart for the comparison that follows.
										reviewType.Code = row.Cells["gcType"].Value.ToString();
										reviewType.Description = row.Cells["gcDescription"].Value.ToString();
										reviewType.AddOnProcessState.ProcessStateKey = int.Parse(row.Cells["gcProcessStateKey"].Value.ToString());
										reviewType.ApplicationType.ApplicationTypeKey = appTypeKey;
										reviewType.ApplicationType.LoadByKey();

										result = reviewType.LoadByID();
                                        // Example: if the row with key 12 is edited to code "ELEC"
                                        // and LoadByID finds the record with key 15, then 15
                                        // differs from 12, the message is shown and this row is
                                        // not saved. Finding the row's own record, or no record,
                                        // lets the row through.
                                        if (!result.IsNoDataFound && existingReviewKey != reviewType.ReviewTypeKey)
                                        {
                                            OpenMessageBox("Review Type already exists");
                                            canUpdateOrSave = false;
                                        }

                                        if (canUpdateOrSave)
                                        {
                                            // Reloading by the row's own key replaces whatever
                                            // LoadByID put into the component, so the cell values
                                            // below are applied on top of the stored record.
                                            reviewType.ReviewTypeKey = existingReviewKey;
                                            result = reviewType.LoadByKey();
										
											if (result.IsSuccess)
											{
												// Each cell is routed by its column Bind. Formula
												// display names, formula keys and the process state
												// are handled by hand, and any other bind goes to
												// SetProperty.
												foreach (GridState.GridCell cell in row.Cells)
												{
													string sBind = cell.Column.Bind;

													if (sBind.EndsWith("AddOnConditionFormula.HandlerDisplayName"))
													{
														// A blank display name marks the formula for
														// clearing after the loop instead of assigning an
														// empty name. The key cell is parsed only when it is
														// not empty, so a blank key leaves the stored key.
														if (cell.Value.ToString().Trim() != "")
														{
															reviewType.AddOnConditionFormula.HandlerDisplayName = (string)cell.Value;
														}
														else
														{
															resetConditionFormula = true;
														}
													}
													else if (sBind.EndsWith("AddOnConditionFormula.HandlerKey"))
													{
														if (cell.Value.ToString().Length > 0)
														{
															reviewType.AddOnConditionFormula.HandlerKey = int.Parse(cell.Value.ToString());
														}
													}
                                                    else if(sBind == "AddOnProcessState.Code")
                                                    {
                                                        // An empty process state code sets key 1. The
                                                        // ProcessStateKey branch below applies its cell only
                                                        // while the key is not 1, so it ignores that cell
                                                        // when this column is processed earlier in the row.
                                                        if ((string)cell.Value == "")
                                                        {
                                                            reviewType.AddOnProcessState.ProcessStateKey = 1;
                                                        }
                                                        else
                                                        {
                                                            reviewType.AddOnProcessState.Code = (string)cell.Value;
                                                        }
                                                    }
													else if (sBind.EndsWith("AssignmentGroupFormula.HandlerDisplayName"))
													{
														if (cell.Value.ToString().Trim() != "")
														{
															reviewType.AssignmentGroupFormula.HandlerDisplayName = (string)cell.Value;
														}
														else
														{
															resetAssignmentFormula = true;
														}
													}
													else if (sBind.EndsWith("AssignmentGroupFormula.HandlerKey"))
													{
														if (cell.Value.ToString().Length > 0)
														{
															reviewType.AssignmentGroupFormula.HandlerKey = int.Parse(cell.Value.ToString());
														}
													}
                                                    else if (sBind.EndsWith("AddOnProcessState.ProcessStateKey"))
                                                    {											
                                                        if (reviewType.AddOnProcessState.ProcessStateKey != 1)
                                                        {
                                                            if (cell.Value.ToString().Length > 0)
                                                            {
                                                                reviewType.AddOnProcessState.ProcessStateKey = int.Parse(cell.Value.ToString());
                                                            }
                                                        }
                                                    }
													else
													{
														// Any bind not matched above is passed as it stands
														// to SetProperty, with the cell value unconverted.
														reviewType.SetProperty(sBind, cell.Value);
													}
												}

												// Clearing happens after all cells are applied, so a
												// key cell processed after a blank display name
												// cannot bring the formula back.
												if (resetConditionFormula)
												{
													reviewType.AddOnConditionFormula.Clear();
												}

												if (resetAssignmentFormula)
												{
													reviewType.AssignmentGroupFormula.Clear();
												}

												// The process state is resolved by code within the
												// same application type. When no state matches, key
												// -1 is stored; with an empty code the state is
												// cleared.
												if (reviewType.AddOnProcessState.Code.Length > 0)
												{
													reviewType.AddOnProcessState.ApplicationType.ApplicationTypeKey = appTypeKey;
													reviewType.AddOnProcessState.ApplicationType.LoadByKey();
													result = reviewType.AddOnProcessState.Load();

													if (result == Result.NoDataFound)
													{
														reviewType.AddOnProcessState.ProcessStateKey = -1;
													}
												}
												else
												{
													reviewType.AddOnProcessState.Clear();
												}

                                                // Begin, access group, Update and commit run in this
                                                // order, so a failed access group change or a failed
                                                // update rolls back both. The access group step goes
                                                // first because it compares against the stored
                                                // record, which Update would overwrite.
                                                result = reviewType.BeginTransaction("OnEditReviewType");
                                                if (result.IsSuccess)
                                                {
                                                    result = UpdateReviewTypeAccessGroup(ref reviewType);
                                                    if (result.IsSuccess)
                                                    {
                                                        result = reviewType.Update();
                                                        if (result.IsSuccess)
                                                        {
                                                            this.IsClean = true;
                                                            result = reviewType.CommitTransaction("OnEditReviewType");
                                                        }
                                                        else 
                                                        {
                                                            // The rollback result is added to the failed update
                                                            // result so both are reported.
                                                            result = result + reviewType.RollBackTransaction("OnEditReviewType");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        result = result + reviewType.RollBackTransaction("OnEditReviewType");
                                                    }
                                                }
											}
                                        }
									}													
								}
							}

							// Reloads and refreshes after all rows, including rows skipped as
							// duplicates or failures. The reload result is added to the last row's
							// result.
							result = result + ReviewTypes.Load();
							grid.Refresh(true);
						}
						catch (Exception e)
						{
							// An exception here stops the remaining rows and skips the reload and
							// refresh. It is shown, but result keeps the value from the last
							// completed step.
							OpenErrorBox(e);
						}
					}
				}
			}
			catch (Exception e)
			{
				OpenErrorBox(e);
			}
			
			return result;
		}

		/// <summary>
		/// Popup closed event handler for Assignment Group Formula
		/// </summary>
		/// <param name="val">Grid State</param>
		/// <returns>Returns Result.Success always</returns>
		public Welririx.Core.Result AssignmentGroupFormulaPopupClosed(params object[] val)
		{
			// Runs when the popup opened by OnAssignmentGroupFormulaPopup closes, with the popup's
			// grid state as the first argument. It writes the chosen formula's name into the
			// source control and its key into the gcAssignGroupFormulaKey column of the grid being
			// edited. Success is returned in every case.
			Result result = Result.Success;

			string popupSource = "";

			// The source id is removed as soon as it is read, so a later popup close cannot reuse
			// a stale id. If no id was stored, popupSource stays empty and nothing is written.
			if (VContext.Session[SessionPopupSource] != null)
			{
				popupSource = (string)VContext.Session[SessionPopupSource];
				VContext.Session.Remove(SessionPopupSource);
			}

			if (val != null
				&& val.Length > 0
				&& val[0] is GridState
				&& popupSource != null
				&& popupSource != "")
			{
				// Inspection types are checked first, so a source id containing both grid ids
				// resolves to gridInspectionTypes; one containing neither leaves this empty.
				string targetSource = "";

				// Get the target grid based on the popup source id
				if (popupSource.IndexOf("gridInspectionTypes") > -1)
				{
					targetSource = "gridInspectionTypes";
				}
				else if (popupSource.IndexOf("gridReviewTypes") > -1)
				{
					targetSource = "gridReviewTypes";
				}

				GridState popupGridState = (GridState)val[0];
				
				// Set the selected grid value
				if (popupGridState != null &&
					popupGridState.SelectedKey != null)
				{
					// Example: a selected key of 7 passes the check below, while keys of 1 and
					// lower write nothing.
					int selectedKey = int.Parse(popupGridState.SelectedKey.ToString());

					// Required to prevent errors in context
					// checking of the XML.
					if (selectedKey > 1)
					{
						// The display name comes from the first selected row's FormulaName cell
						// and goes into the control the popup was opened from. The key goes
						// separately into the editor record of the target grid.
						SetControlValue(popupSource, popupGridState.SelectedRows[0].Cells.GetByInternalColumnID("FormulaName").Value);
                        GridState targetGridState = FindGridState(targetSource);
						if (targetGridState != null)
						{
                            targetGridState.SetCellValue(GridState.EditorRecord, 
                                targetGridState.Columns["gcAssignGroupFormulaKey"], 
                                selectedKey);
						}
					}
				}
			}
			
			return Result.Success;
		}

		/// <summary>
		/// Open the Formula dialog box to populate the Assignment Group Formula
		/// </summary>
		/// <returns></returns>
		public Result OnAssignmentGroupFormulaPopup()
		{
			Result result = Result.Success;

			// Stores the id of the control that raised the event. The closed handler reads it back
			// and removes it to know which cell to fill.
			VContext.Session[SessionPopupSource] = VContext.SourceID;


			// These keep their empty and zero defaults when the source id names neither grid, and
			// the child applet is still opened with them.
			string sEntityType = "";
			int EntityID = 0;
			int AccessForFormulaID = 0;
			int RunAtFormulaID = 0;

            if (VContext.SourceID.IndexOf("gridInspectionTypes") > -1)
            {
                sEntityType = "InspectionAssignmentGroup";
                EntityID = 3199;       		//IDS_CDR_INSPECTION_ENTITY
                AccessForFormulaID = 3201; 	//IDS_CDR_INSPECTION_FORMULA_USED_AS
                RunAtFormulaID = 3203;
            }
            else if (VContext.SourceID.IndexOf("gridReviewTypes") > -1)
            {
                sEntityType = "ReviewAssignmentGroup";
                EntityID = 3207; 			//IDS_CDR_REVIEW_ENTITY
                AccessForFormulaID = 3208; 	//IDS_CDR_REVIEW_FORMULA_USED_AS
                RunAtFormulaID = 3209; 	//IDS_CDR_REVIEW_FORMULA_RUNAT
            }

			// The child applet receives the moniker, entity type, title and the three ids in this
			// order. AssignmentGroupFormulaPopupClosed is called back when it closes, and the
			// call's result is returned as is.
			result = CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet"
				, new EventDelegate(AssignmentGroupFormulaPopupClosed)
				, new object[]{"Welririx.CDR.Building.BuildingApplication", sEntityType, 
                                  "Formula Popup", EntityID, AccessForFormulaID, RunAtFormulaID});

			return result;
		}

		/// <summary>
		/// Popup closed event handler for Schedule Condition Formula
		/// </summary>
		/// <param name="val">Grid State</param>
		/// <returns>Returns Result.Success always</returns>
		public Welririx.Core.Result ScheduleConditionFormulaPopupClosed(params object[] val)
		{
			// Follows the same flow as AssignmentGroupFormulaPopupClosed, but the key always goes
			// to gridInspectionTypes, into the column bound to
			// ScheduleConditionFormula.HandlerKey. Success is returned in every case.
			Result result = Result.Success;

			string popupSource = "";

			if (VContext.Session[SessionPopupSource] != null)
			{
				popupSource = (string)VContext.Session[SessionPopupSource];
				VContext.Session.Remove(SessionPopupSource);
			}

			if (val != null
				&& val.Length > 0
				&& val[0] is GridState
				&& popupSource != null
				&& popupSource != "")
			{
				string targetSource = "gridInspectionTypes";    // These fields can only be on Inspection Types

				GridState popupGridState = (GridState)val[0];
				
				// Set the selected grid value
				if (popupGridState != null &&
					popupGridState.SelectedKey != null)
				{
					int selectedKey = int.Parse(popupGridState.SelectedKey.ToString());

                    if (selectedKey > 1)
                    {
                        SetControlValue(popupSource, popupGridState.SelectedRows[0].Cells.GetByInternalColumnID("FormulaName").Value);
                        GridState targetGridState = FindGridState(targetSource);
                        if (targetGridState != null)
                        {
                            // The column is found by its Bind rather than a fixed column id, and
                            // break stops at the first match. If no column matches, only the
                            // display name is set.
                            foreach (GridColumn col in targetGridState.Columns)
                            {
                                if (col.Bind.IndexOf("ScheduleConditionFormula.HandlerKey") != -1)
                                {
                                    targetGridState.SetCellValue(GridState.EditorRecord, targetGridState.Columns[col.ID], selectedKey);
                                    break;
                                }
                            }
                        }
                    }
				}
			}
			
			return Result.Success;
		}

		/// <summary>
		/// Open the Formula dialog box to populate the Schedule Condition Formula
		/// </summary>
		/// <returns></returns>
		public Result OnScheduleConditionFormulaPopup()
		{
			Result result = Result.Success;

			// The source id is saved for ScheduleConditionFormulaPopupClosed, which reads and
			// removes it.
			VContext.Session[SessionPopupSource] = VContext.SourceID;

			// Unlike the assignment group popup, the argument list starts with true, places -1
			// before the title, and fixes the entity type to InspectionScheduleCondition. The
			// numbers are passed as they stand.
			result = CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet"
				, new EventDelegate(ScheduleConditionFormulaPopupClosed)
				, new object[]{true, "Welririx.CDR.Building.BuildingApplication", "InspectionScheduleCondition", 
                                  -1, "Formula Popup", 10023, 10024, 10025});

			return result;
		}
        #endregion

        #region Application Types Tab

        /// <summary>
        /// Updates (inserts or updates) Application Type 
        /// </summary>
        /// <returns></returns>
        public Welririx.Core.Result UpdateApplicationType(params object[] obj)
        {
            // Saves the application type held in the component list, then rebuilds the tree branch
            // that shows it. An optional bool first argument forces the whole application types
            // branch to be rebuilt.
            Result result = Result.Success;
            bool bOpenMessage = false;

            try
            {
                // With no arguments, or with a first argument that is not a bool, bOpenMessage
                // stays false.
                if (obj.Length > 0 && obj[0] is bool)
                {
                    bOpenMessage = (bool)obj[0];
                }
                IApplicationType appType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);

                // A missing component skips the save without a message, but the current page is
                // still recorded below.
                if (appType != null)
                {
                    // If the transaction cannot begin, the message is shown and no rollback is
                    // attempted.
                    result += appType.BeginTransaction("UpdateApplicationType");

                    if (result.IsSuccess)
                    {
                        // The access group step must succeed before Update. Either failure gets
                        // the same rollback and message.
                        result = UpdateApplicationTypeAccessGroup(ref appType);
                        if (result.IsSuccess)
                        {
                            result += appType.Update();
                            if (result.IsSuccess)
                            {
                                // A failed commit is returned without refreshing the tree.
                                result = appType.CommitTransaction("UpdateApplicationType");
                                if (result.HasFailed)
                                    return result;
                                // Example: category key 1, or a call with true, rebuilds from
                                // m_APPLICATIONTYPES_ID, while category key 4 rebuilds node
                                // "4@AT". The tree result replaces the commit result.
                                int appCategory = appType.ApplicationTypeCategory.ApplicationTypeCategoryKey;

                                if(appCategory == 1 || bOpenMessage)
                                {
                                    result = PopulateApplicationTypesChildNodes(m_APPLICATIONTYPES_ID);
                                }
                                else
                                {                                    
                                    result = PopulateApplicationTypesChildNodes(appCategory.ToString() + "@AT");
                                }
                            }
                            else
                            {
                                appType.RollBackTransaction("UpdateApplicationType");
                                OpenMessageBox("Failed to update the specified application type.");
                            }
                        }
                        else
                        {
                            appType.RollBackTransaction("UpdateApplicationType");
                            OpenMessageBox("Failed to update the specified application type.");
                        }
                    }
                    else
                    {
                        OpenMessageBox("Failed to update the specified application type.");
                    }
                }
                // The current page is saved as ApplicationType on every path except a failed
                // commit or an exception.
                SaveStateValue(CurrentPageKey, ApplicationCurrentPage.ApplicationType);
            }
            catch (Exception exception)
            {
                OpenErrorBox(exception);
            }

            return result;
        }

        /// <summary>
        /// Open details for selected Application Type.
        /// </summary>
        /// <returns></returns>
        public Welririx.Core.Result OnOpenApplicationType()
        {
            // Loads the application type selected in the tree into the shared component and opens
            // BldgApplicationTypeData.aspx in update mode as a modal window.
            Result result = Result.Success;

            try
            {
                TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

                // No tree state means there is no selection to act on, so Success is returned
                // without a message.
                if (treeState == null)
                {
                    return result;
                }

                string treeNodeKey = treeState.ActionNodeId;
                // Node ids have five characters before the number and end in "@AT". For
                // "ABCDE42@AT", LastIndexOf gives 7, so Substring(5, 2) yields "42". An id without
                // "@AT" gives a negative length, which throws and is shown by the catch.
                int nTreeNodeKey = Int32.Parse(treeNodeKey.Substring(5, treeNodeKey.LastIndexOf("@AT") - 5));

                IApplicationType appType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                // An existing component is cleared and reused. Otherwise a new one is created and
                // registered under m_AppTypeCompId, so later handlers such as
                // UpdateApplicationType find it.
                if (appType != null)
                {
                    appType.Clear();
                }
                else
                {
                    appType = (IApplicationType)ServerApplication.NewComponent(ApplicationTypeMoniker, null, CurrentUser);
                    CompList.Add(appType, m_AppTypeCompId);
                }

                if (appType != null)
                {
                    appType.ApplicationTypeKey = nTreeNodeKey;
                    result = appType.Load();
                    // Both checks are needed: the load must succeed and the record must exist.
                    // Otherwise a message is shown instead of an empty form.
                    if (result.IsSuccess && result != Result.NoDataFound)
                    {
                        // Saves the page, Update mode and a null Action, which differs from
                        // OnCloneApplicationType, where the Action saved is "Clone".
                        SaveStateValue(CurrentPageKey, ApplicationCurrentPage.ApplicationType);
                        SaveStateValue("CurrentMode", ApplicationPageMode.Update);
                        SaveStateValue("Action", null);
                        result = OpenModalWindow(PagePath + "/BldgApplicationTypeData.aspx" + "?Mode=Update", 655, 746, "Application Type");

                    }
                    else
                    {
                        OpenMessageBox("Failed to open the selected application type.");
                    }

                }
            }
            catch (Exception exception)
            {
                OpenErrorBox(exception);
            }

            return result;
        }

        /// <summary>
        /// Clone Application Type.
        /// </summary>
        /// <returns></returns>
        public Welririx.Core.Result OnCloneApplicationType()
        {
            // Loads the selected application type into the shared component, blanks its name and
            // description, and opens the same data page with Action set to "Clone". Unlike
            // OnOpenApplicationType, a missing component or tree state returns a Critical result
            // instead of creating a component or returning Success.
            Result result = Result.Success;

            try
            {
                TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

                if (treeState != null)
                {
                    string treeNodeKey = treeState.ActionNodeId;
                    int nTreeNodeKey = Int32.Parse(treeNodeKey.Substring(5, treeNodeKey.LastIndexOf("@AT") - 5));

                    IApplicationType appType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                    if (appType != null)
                    {
                        // Clearing first drops the values of any previously opened type before the
                        // selected key is loaded.
                        result += appType.Clear();
                        if (result.IsSuccess)
                        {
                            appType.ApplicationTypeKey = nTreeNodeKey;
                            result += appType.LoadByKey();
                            if (result.IsSuccess && result != Result.NoDataFound)
                            {
                                // Name and description are set to the string default while every
                                // other loaded value stays. The key is written again after the
                                // blanking.
                                appType.ApplicationType = NullDefault.StringDefault;
                                appType.Description = NullDefault.StringDefault;
                                appType.ApplicationTypeKey = nTreeNodeKey;
                                // The category key is saved in state alongside the page, the mode
                                // and the "Clone" action.
                                SaveStateValue("CategoryKey", appType.ApplicationTypeCategory.ApplicationTypeCategoryKey);
                                SaveStateValue(CurrentPageKey, ApplicationCurrentPage.ApplicationType);
                                SaveStateValue("CurrentMode", ApplicationPageMode.Update);
                                SaveStateValue("Action", "Clone");
                                result = OpenModalWindow(PagePath + "/BldgApplicationTypeData.aspx" + "?Mode=Update", 655, 746, "Application Type");
                            }
                            else
                            {
                                OpenMessageBox("Failed to open the selected application type.");
                            }
                        }
                    }
                    else
                    {
                        result += new Result(AppletResultCodes.NULLComplist, ResultSeverity.Critical, "Failed to retrive ApplicationType object from Complist in OnCloneApplicationType()");
                    }
                }
                else
                {
                    result += new Result(AppletResultCodes.NOTFOUNDTreeState, ResultSeverity.Critical, "Failed to get Tree State in OnCloneApplicationType()");
                }
            }
            catch (Exception exception)
            {
                OpenErrorBox(exception);
            }

            return result;
        }

        /// <summary>
        /// Change Application Type Category
        /// </summary>
        /// <returns></returns>
        public Welririx.Core.Result OnChangeApplicationTypeCategory()
        {
            // Loads the selected application type into the shared component and opens
            // BldgChangeApplicationTypeCategory.aspx as a modal window. The current page key is
            // saved as that page name rather than as an ApplicationCurrentPage value.
            Result result = Result.Success;

            try
            {
                TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

                if (treeState != null)
                {
                    string treeNodeKey = treeState.ActionNodeId;
                    int nTreeNodeKey = Int32.Parse(treeNodeKey.Substring(5, treeNodeKey.LastIndexOf("@AT") - 5));

                    IApplicationType appType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);

                    // Unlike OnOpenApplicationType, the component is neither cleared nor created
                    // here. If it is not already in the component list, a Critical result is
                    // returned.
                    if (appType != null)
                    {
                        appType.ApplicationTypeKey = nTreeNodeKey;
                        result += appType.LoadByKey();
                        if (result.IsSuccess && result != Result.NoDataFound)
                        {
                            SaveStateValue(CurrentPageKey, "BldgChangeApplicationTypeCategory.aspx");
                            result += OpenModalWindow(PagePath + "/BldgChangeApplicationTypeCategory.aspx" + "?Mode=Update",
                                400, 236, "Application Type Category");
                        }
                        else
                        {
                            OpenMessageBox("Failed to open the selected Category type.");
                        }
                    }
                    else
                    {
                        result += new Result(AppletResultCodes.NULLComplist, ResultSeverity.Critical, "Failed to retrive ApplicationType object from Complist in OnChangeApplicationTypeCategory()");
                    }
                }
                else
                {
                    result += new Result(AppletResultCodes.NOTFOUNDTreeState, ResultSeverity.Critical, "Failed to get Tree State in OnChangeApplicationTypeCategory()");
                }
            }
            catch (Exception exception)
            {
                OpenErrorBox(exception);
            }

            return result;
        }

        /// <summary>
        /// User click save or cancel on the ChangeApplicationTypeCategory.aspx page
        /// </summary>
        /// <returns></returns>
        public Welririx.Core.Result OnSaveChangeApplicationTypeCategory()
        {
            // Closes the category modal and names UpdateApplicationType with true. When true
            // reaches that method as its first argument, the whole application types branch is
            // rebuilt instead of a single category node.
            return CloseModalView("UpdateApplicationType", true);
        }

        /// <summary>
        /// Checks if there is a building application that uses the
        /// specified AppCode Key
        /// </summary>
        /// <param name="appKey"></param>
        /// <returns></returns>
        private bool AppTypeHasApplicationNodes(int appKey)
        {
            // Returns true when at least one building application uses this application type key.
            // The collection is loaded with the key set as its filter. A component that cannot be
            // created throws, and the exception reaches the catch in OnDeleteApplicationType.
            IBuildingApplicationCollection AppNodes = (IBuildingApplicationCollection)ServerApplication.NewComponent("Welririx.CDR.Building.BuildingApplicationCollection", null, CurrentUser);
            if (AppNodes == null)
            {
                throw new Exception("Failed to create Building Application collection component for validation.");
            }
            AppNodes.ApplicationType = appKey;
            Result result = AppNodes.Load();
            {
                // A failed load returns false, the same as finding no applications.
                if (result.IsSuccess && result != Result.NoDataFound)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if the application type has child nodes
        /// </summary>
        /// <param name="nodeKey"></param>
        /// <returns></returns>
        private bool AppTypeHasChildNodes(int nodeKey)
        {
            // Checks inspection, review and condition types for the key in that order and stops at
            // the first kind that has rows. Each collection is created only when the previous
            // check found none, and a failed load counts as no rows.
            bool retVal = false;

            // Inspection Type
            IInspectionTypeCollection inspTypeColl = (IInspectionTypeCollection)NewComponent("Welririx.CDR.Building.InspectionTypeCollection", CurrentUser);
            if (inspTypeColl == null)
            {
                throw new Exception("Failed to create InspectionTypeCollection component.");
            }
            inspTypeColl.ApplicationType = nodeKey;
            Result result = inspTypeColl.Load();
            if (result.IsSuccess && result != Result.NoDataFound)
            {
                retVal = true;
            }
            else
            {
                // Review Type
                IReviewTypeCollection reviewTypeColl = (IReviewTypeCollection)NewComponent("Welririx.CDR.Building.ReviewTypeCollection", CurrentUser);
                if (reviewTypeColl == null)
                {
                    throw new Exception("Failed to create ReviewTypeCollection component.");
                }
                reviewTypeColl.ApplicationType = nodeKey;
                result = reviewTypeColl.Load();
                if (result.IsSuccess && result != Result.NoDataFound)
                {
                    retVal = true;
                }
                else
                { // Condition Type
                    IConditionTypeCollection condTypeColl = (IConditionTypeCollection)NewComponent("Welririx.CDR.Building.ConditionTypeCollection", CurrentUser);
                    if (condTypeColl == null)
                    {
                        throw new Exception("Failed to create ConditionTypeCollection component.");
                    }
                    condTypeColl.ApplicationType = nodeKey;
                    result = condTypeColl.Load();
                    if (result.IsSuccess && result != Result.NoDataFound)
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;

        }

        /// <summary>
        /// Delete Application Type
        /// </summary>
        /// <returns></returns>
        public Welririx.Core.Result OnDeleteApplicationType()
        {
            // Starts deletion of the selected application type. It refuses while child types or
            // building applications use the type; otherwise it asks for confirmation and leaves
            // the delete to OnConfirmDeleteApplicationType.
            Result result = Result.Success;

            try
            {
                TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
                if (treeState == null)
                {
                    return result;
                }

                string treeNodeKey = treeState.ActionNodeId;
                int nTreeNodeKey = Int32.Parse(treeNodeKey.Substring(5, treeNodeKey.LastIndexOf("@AT") - 5));

                // The key is saved in state before the checks and before the Yes/No box, so it is
                // available when the confirmation handler runs.
                SaveStateValue("Key", nTreeNodeKey);

                // Child types are checked before building applications, so when both exist only
                // the child nodes message is shown.
                if (AppTypeHasChildNodes(nTreeNodeKey))
                {
                    OpenMessageBox("Remove child nodes before deleting this application type.");
                }
                else if (AppTypeHasApplicationNodes(nTreeNodeKey))
                {
                    OpenMessageBox("Unable to delete the record.  Building Applications are currently using this type.");
                }
                else
                {

                    // The confirmation text is loaded by its local string name. If loading fails,
                    // no box is shown and the failed result is returned.
                    string sMessage = NullDefault.StringDefault;

                    // This message is based on  IDS_CDR_DELETE_APPTYPE
                    result += LoadLocalString(ref sMessage, "DeleteApplicationType");

                    if (result.IsSuccess)
                    {
                        // This method returns right after showing the box. Nothing is deleted
                        // here; a Yes answer is handled by OnConfirmDeleteApplicationType.
                        result += OpenMessageBox(sMessage, CmdShowMessageBox.MessageBoxType.YesNo, new EventDelegate(OnConfirmDeleteApplicationType), new CmdShowMessageBox.MessageBoxButton[] { CmdShowMessageBox.MessageBoxButton.No });
                    }
                }
            }
            catch (Exception exception)
            {
                OpenErrorBox(exception);
            }

            return result;
        }
        #endregion
    }
}
