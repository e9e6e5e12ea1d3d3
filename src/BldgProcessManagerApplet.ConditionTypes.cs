/*
 * Handles grid events of the building process-setup applet for condition types and inspection
 * types. It saves edited and new condition-type rows, deletes an inspection type, and opens
 * formula and fee popups whose selections are written back into the inspection-type grid. The edit
 * and create handlers fetch the condition-type collection from the component list, build a fresh
 * component for each grid row, fill it from the row's cells by each column's binding path, and
 * save it in its own transaction, doing no more work after the first failing row. The delete
 * handler loads one inspection type, checks its dependencies, deletes it and possibly its access
 * group in one named transaction, then removes it from the cached collection. Each popup opener
 * stores the calling control's ID in session before calling a child applet, and the matching
 * closed handler writes the chosen key, name or fee fields into the inspection-type grid's editor
 * record.
 */
using System;
using System.Security.Cryptography;
using System.Web;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using Welririx.Core.Database;
using Welririx.Core.Messaging;
using Welririx.CDR.ProcessManagerApplet;
using Welririx.CDR.CDRProcessSetup;
using Welririx.CDR.CDRApplicationSetup;
using Welririx.CDR.CDRCommon;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Web.UI.WebControls;
using CDRCommonApplet;

namespace Welririx.CDR.Building
{
    /// <summary>
    /// BldgProcessManagerApplet is inherited from CDRProcessManagerAppletBase
    /// </summary>
    public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
    {
        #region Event Handlers

        /// <summary>
        ///  Edit/Update processing for the ConditionType grid
        ///  called when 'Update' button is clicked in the ConditionType section
        /// </summary>
        /// <returns></returns>
        public Result OnEditConditionType()
        {
            // Result starts as success and is carried through the row loop. Once a row fails, the
            // remaining rows are skipped and that failure is returned. If an exception is caught,
            // the error box is shown and whatever result held at that moment is returned.
            Result result = Result.Success;

            try
            {
                IConditionTypeCollection conditionTypes;
                // The collection is looked up by the applet's stored component ID. It supplies the
                // application type key for every row and is reloaded once all rows have been
                // saved.
                conditionTypes = (IConditionTypeCollection)
                    this.CompList.GetByID(m_ConditionTypeCollCompId);

                if (conditionTypes == null)
                {
                    // A missing collection ends the handler at once with an error result; no row
                    // is touched and the grid is not refreshed.
                    return new Result(100L,
                              ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
                }

                // On the collection, ApplicationType is an int key. Each condition type's
                // ApplicationType is an object that receives this key and is then loaded.
                int applTypeKey = conditionTypes.ApplicationType;

                // Work continues only if the component factory can build a condition type. Each
                // row then builds its own fresh instance, so values from one row never carry into
                // the next.
                IConditionType conditionType = ((IConditionType)
                           ServerApplication.NewComponent("Welririx.CDR.Building.ConditionType",
                                                           null, CurrentUser));

                if (conditionType != null)
                {
                    GridState gs;
                    // The grid state is found by a control ID containing this text. Only rows the
                    // user changed are saved, and an empty set of updated rows is returned as an
                    // error rather than as success.
                    gs = (GridState)GetControlValueContaining("gridConditionTypes");

                    if (gs == null || gs.UpdatedRows.Count == 0)
                    {
                        return new Result(100L,
                                                  ResultSeverity.Error, "Could not find grid or updated rows in control list");
                    }

                    try
                    {
                        foreach (GridState.GridRow row in gs.UpdatedRows)
                        {
                            // A blank formula name clears the formula of this row only.
                            bool removeAddOnCondFormula = false;
                            // After a failed row (load, update or commit), the loop keeps
                            // iterating over the remaining rows but does nothing for them.
                            if (result.IsSuccess)
                            {
                                conditionType = ((IConditionType)
                                        ServerApplication.NewComponent("Welririx.CDR.Building.ConditionType",
                                                                            null, CurrentUser));

                                if (result.IsSuccess)
                                {
                                    // The key column must hold an integer. A blank or non-numeric
                                    // value throws into the inner catch, which shows the error box
                                    // and also skips the later rows, the collection reload and the
                                    // grid refresh.
                                    int ConditionTypeKey = int.Parse(row.Cells["gcKey"].Value.ToString());

                                    conditionType.Code = row.Cells["gcType"].Value.ToString();
                                    // The row's process-state key is set before loading and may be
                                    // reset or overwritten by the cell loop below.
                                    conditionType.AddOnProcessState.ProcessStateKey = int.Parse(row.Cells["gcProcessStateKey"].Value.ToString());
                                    conditionType.ApplicationType.ApplicationTypeKey = applTypeKey;

                                    conditionType.ApplicationType.LoadByKey();

                                    // LoadByID runs with code, process state and application type
                                    // in place, but its result is replaced by that of LoadByKey.
                                    // Only the load by the grid key decides whether the row is
                                    // edited.
                                    result = conditionType.LoadByID();

                                    conditionType.ConditionTypeKey = ConditionTypeKey;

                                    result = conditionType.LoadByKey();

                                    if (result.IsSuccess)
                                    {
                                        conditionType.Description = row.Cells["gcDescription"].Value.ToString();
                                        // Each cell is dispatched on its column's binding path.
                                        // The specific formula and process-state bindings are
                                        // tested first; any other path is written generically
                                        // through SetProperty.
                                        foreach (GridState.GridCell cell in row.Cells)
                                        {
                                            string bindingStr = cell.Column.Bind;

                                            // A blank display name does not clear the formula
                                            // immediately; it only raises the flag. The clear then
                                            // runs after every cell, including any HandlerKey
                                            // cell, whatever order the grid columns come in.
                                            if (bindingStr.EndsWith("HandlerDisplayName"))
                                            {
                                                if (cell.Value.ToString().Trim() != "")
                                                    conditionType.AddOnConditionFormula.HandlerDisplayName = (string)cell.Value;
                                                else
                                                    removeAddOnCondFormula = true;
                                            }
                                            else if (bindingStr.EndsWith("HandlerKey"))
                                            {
                                                // An empty handler-key cell leaves the formula's key
                                                // unchanged, while a non-numeric one throws into the
                                                // inner catch.
                                                if (cell.Value.ToString().Length > 0)
                                                    conditionType.AddOnConditionFormula.HandlerKey = int.Parse(cell.Value.ToString());
                                            }
                                            else if (bindingStr == "AddOnProcessState.Code")
                                            {
                                                // A blank process-state code forces key 1, and the
                                                // key branch ignores its cell while the key is 1. So
                                                // a blank code ends with key 1 whichever of the two
                                                // columns the loop meets first.
                                                if ((string)cell.Value == "")
                                                {
                                                    conditionType.AddOnProcessState.ProcessStateKey = 1;
                                                }
                                                else
                                                {
                                                    // A non-blank code is stored as typed and is
                                                    // resolved to a record after the cell loop.
                                                    conditionType.AddOnProcessState.Code = (string)cell.Value;
                                                }
                                            }
                                            else if (bindingStr.EndsWith("AddOnProcessState.ProcessStateKey"))
                                            {
                                                // The key cell is applied only when the key is not
                                                // the reset value 1 and the cell is not empty.
                                                // Example: with key 3 and cell "7", the key becomes
                                                // 7.
                                                if (conditionType.AddOnProcessState.ProcessStateKey != 1 && cell.Value.ToString().Length > 0)
                                                    conditionType.AddOnProcessState.ProcessStateKey = int.Parse(cell.Value.ToString());
                                            }
                                            else
                                            {
                                                conditionType.SetProperty(bindingStr, cell.Value);
                                            }
                                        }

                                        // Clearing after the loop means a blank display name wins
                                        // over any handler key set from the same row.
                                        if (removeAddOnCondFormula)
                                        {
                                            conditionType.AddOnConditionFormula.Clear();
                                        }

                                        // A process state with a code is resolved within this
                                        // condition type's application type. Without a code, the
                                        // process state is cleared entirely.
                                        if (conditionType.AddOnProcessState.Code.Length > 0)
                                        {
                                            conditionType.AddOnProcessState.ApplicationType.ApplicationTypeKey = applTypeKey;
                                            result = conditionType.AddOnProcessState.ApplicationType.LoadByKey();
                                            result += conditionType.AddOnProcessState.Load();

                                            // When the combined load result equals NoDataFound,
                                            // the key is set to -1 before the update, so an
                                            // unknown code is still saved rather than keeping the
                                            // row's old key.
                                            if (result == Result.NoDataFound)
                                            {
                                                conditionType.AddOnProcessState.ProcessStateKey = -1;
                                            }
                                        }
                                        else
                                        {
                                            conditionType.AddOnProcessState.Clear();
                                        }

                                        // Each row is saved in its own transaction: update and
                                        // then commit, or roll back on a failed update.
                                        result = conditionType.BeginTransaction();

                                        if (result.IsSuccess)
                                        {
                                            result = conditionType.Update();
                                            if (result.IsSuccess)
                                            {
                                                // The page is marked clean only after the commit.
                                                // A failed commit leaves result failed, which
                                                // stops later rows.
                                                result = conditionType.CommitTransaction();
                                                if (result.IsSuccess)
                                                    IsClean = true;
                                            }
                                            else
                                            {
                                                // The rollback's own result is not kept, so result
                                                // still holds the update failure and stops the later
                                                // rows.
                                                conditionType.RollBackTransaction();
                                            }
                                        }
                                    } // load ok
                                }
                            }
                        } // foreach row
                        // The collection reload and grid refresh run after the loop even when a
                        // row failed, so the grid shows what was actually stored. The reload's
                        // result is combined into the returned result.
                        result += conditionTypes.Load();
                        gs.Refresh(true);
                    }
                    catch (Exception err)
                    {
                        // Exceptions during saving are shown to the user and not rethrown.
                        OpenErrorBox(err);
                    }

                } // new ConditionType not null
            }
            catch (Exception err)
            {
                OpenErrorBox(err);
            }

            return result;
        }  // end OnEditConditionType

        /// <summary>
        ///  Create processing for the ConditionType grid
        ///  called when 'New' button is clicked in the ConditionType section
        /// </summary>
        /// <returns></returns>
        public Result OnCreateConditionType()
        {
            // Follows the edit handler's pattern, but on AddedRows. It calls Add instead of
            // Update, and it appends each committed condition type to the cached collection
            // instead of reloading it.
            Result result = Result.Success;

            try
            {
                IConditionTypeCollection conditionTypes;
                conditionTypes = (IConditionTypeCollection)
                    this.CompList.GetByID(m_ConditionTypeCollCompId);

                if (conditionTypes == null)
                {
                    return new Result(100L,
                              ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
                }

                int applTypeKey = conditionTypes.ApplicationType;

                IConditionType conditionType = ((IConditionType)
                           ServerApplication.NewComponent("Welririx.CDR.Building.ConditionType",
                                                           null, CurrentUser));

                if (conditionType != null)
                {
                    GridState gs;
                    gs = (GridState)GetControlValueContaining("gridConditionTypes");

                    // Only newly added grid rows are handled; if there are none, an error is
                    // returned.
                    if (gs == null || gs.AddedRows.Count == 0)
                    {
                        return new Result(100L,
                                                  ResultSeverity.Error, "Could not find grid or grids added rows in control list");
                    }

                    try
                    {
                        foreach (GridState.GridRow row in gs.AddedRows)
                        {
                            if (result.IsSuccess)
                            {
                                conditionType = ((IConditionType)
                                        ServerApplication.NewComponent("Welririx.CDR.Building.ConditionType",
                                                                            null, CurrentUser));


                                if (result.IsSuccess)
                                {
                                    // Cells are applied by binding path as in the edit handler.
                                    // Here a blank display name is stored as given and never
                                    // triggers a formula clear.
                                    foreach (GridState.GridCell cell in row.Cells)
                                    {
                                        string bindingStr = cell.Column.Bind;

                                        if (bindingStr.EndsWith("HandlerDisplayName"))
                                            conditionType.AddOnConditionFormula.HandlerDisplayName = (string)cell.Value;
                                        else if (bindingStr.EndsWith("HandlerKey"))
                                        {
                                            if (cell.Value.ToString().Length > 0)
                                                conditionType.AddOnConditionFormula.HandlerKey = int.Parse(cell.Value.ToString());
                                        }
                                        else if (bindingStr == "AddOnProcessState.Code")
                                            conditionType.AddOnProcessState.Code = (string)cell.Value;
                                        else
                                            result = conditionType.SetProperty(bindingStr, cell.Value);
                                    }

                                    // A collection-level process-state key greater than 1
                                    // overrides whatever key the row's cells set. Example: a
                                    // collection value of 4 puts key 4 on every added row, while a
                                    // value of 1 or below leaves the row's own key.
                                    if (conditionTypes.AddOnProcessState > 1)
                                    {
                                        conditionType.AddOnProcessState.ProcessStateKey = conditionTypes.AddOnProcessState;
                                    }

                                    // The application type key comes from the collection, not from
                                    // the row, so every added row belongs to the collection's
                                    // application type.
                                    conditionType.ApplicationType.ApplicationTypeKey = applTypeKey;
                                    conditionType.ApplicationType.LoadByKey();

                                    result = conditionType.LoadByID();

                                    // A coded process state is loaded within this application type
                                    // and an uncoded one is cleared. Here the load results are not
                                    // checked, so an unknown code does not set the key to -1.
                                    if (conditionType.AddOnProcessState.Code.Length > 0)
                                    {
                                        conditionType.AddOnProcessState.ApplicationType.ApplicationTypeKey = applTypeKey;
                                        conditionType.AddOnProcessState.ApplicationType.LoadByKey();
                                        conditionType.AddOnProcessState.Load();
                                    }
                                    else
                                    {
                                        conditionType.AddOnProcessState.Clear();
                                    }

                                    // Add runs inside a transaction. A failed Add is rolled back,
                                    // and its failure in result stops the later rows.
                                    conditionType.BeginTransaction();
                                    result = conditionType.Add();
                                    if (result.IsSuccess)
                                    {
                                        // Only after a successful commit is the page marked clean
                                        // and the new component appended to the cached collection;
                                        // this is why no reload is needed afterwards.
                                        result = conditionType.CommitTransaction();
                                        if (result.IsSuccess)
                                        {
                                            IsClean = true;
                                            conditionTypes.Add(conditionType);
                                        }
                                    }
                                    else
                                    {
                                        conditionType.RollBackTransaction();
                                    }
                                }
                            }
                        } // foreach row
                        // The grid refresh runs after all added rows have been processed, whether
                        // or not any of them failed.
                        gs.Refresh(true);
                    }
                    catch (Exception err)
                    {
                        OpenErrorBox(err);
                    }

                } // new ConditionType not null
            }
            catch (Exception err)
            {
                OpenErrorBox(err);
            }

            return result;
        } // end OnCreateConditionType

        /// <summary>
        ///  Delete processing for inspection type grid
        ///  called when 'Delete' button is clicked in the Inspection type section
        /// </summary>
        /// <returns></returns>
        public Result OnDeleteInspectionType()
        {
            Result result = Result.Success;

            try
            {
                GridState gs;
                // Deletion is driven by the keys the inspection-type grid reports as deleted; an
                // empty set is returned as an error.
                gs = (GridState)GetControlValueContaining("gridInspectionTypes");

                if (gs == null || gs.DeletedKeys.Count == 0)
                {
                    return new Result(100L,
                               ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
                }
                // Only the first deleted key is handled. The cast requires that key to be a boxed
                // int; otherwise the outer catch shows the error.
                int key = (int)gs.DeletedKeys[0];
                IInspectionType inspType;
                inspType = ((IInspectionType)ServerApplication.NewComponent(
                                                "Welririx.CDR.Building.InspectionType", null, CurrentUser));

                if (inspType != null)
                {
                    //------------------------------------
                    // Load it
                    //------------------------------------
                    inspType.InspectionTypeKey = key;
                    // The extra NoDataFound test below sends a load that found no record to the
                    // "couldn't find" message, even if that result counts as success.
                    result = inspType.LoadByKey();

                    //---------------------------------------
                    // Check child items
                    //---------------------------------------
                    if (result.IsSuccess && result != Result.NoDataFound)
                    {
                        //------------------------------
                        // Check dependencies
                        //------------------------------
                        string constraint = inspType.CheckCollectionConstraints();
                        // A dependency message that is not null, empty or a single space blocks
                        // the deletion. The message is shown, the grid is refreshed and nothing is
                        // deleted.
                        if (constraint != null && constraint.Length > 0 && constraint != " ")
                        {
                            OpenMessageBox(constraint);
                            gs.Refresh(true);
                        }
                        else
                        {
                            //----------------------------------------
                            // Start transaction
                            //----------------------------------------
                            result = inspType.BeginTransaction("OnDeleteInspectionType");

                            // The named transaction covers both the record delete and the possible
                            // access-group delete. If it cannot start, nothing is deleted and its
                            // failure is returned.
                            if (result.IsSuccess)
                            {
                                try
                                {
                                    // The application type name and code are captured before
                                    // Delete and used afterwards to find the access group.
                                    string appType = inspType.ApplicationType.ApplicationType;
                                    string inspTypeCode = inspType.Code;

                                    //-------------------------
                                    // Delete it
                                    //-------------------------
                                    result = inspType.Delete();

                                    if (result.IsSuccess)
                                    {
                                        // Delete the creator group record if we have deleted all inspection types of the same code.
                                        bool deleteGroupFlag = true;

                                        // The group is kept if any other inspection type of this
                                        // application type has the same code. Example: keys 5 and
                                        // 9 are both coded "FND"; deleting 5 finds 9, so the group
                                        // stays. The key test keeps the just-deleted record from
                                        // counting if the list still holds it.
                                        foreach (IInspectionType inspType1 in inspType.ApplicationType.InspectionTypes)
                                        {
                                            if (inspType1.Code.CompareTo(inspTypeCode) == 0 && inspType1.InspectionTypeKey != key)
                                                deleteGroupFlag = false;
                                        }

                                        if (deleteGroupFlag)
                                        {
                                            // The path is built from application type and code.
                                            // For example, "Residential" and "FND" give
                                            // CDR/Building/Application
                                            // Types/Residential/Inspection/FND.
                                            string path = "CDR/Building/Application Types/" + appType + "/Inspection/" + inspTypeCode;
                                            // GetGroupId reports through the ref result. If the
                                            // lookup fails, no group is deleted, and the failed
                                            // result leads to the rollback, which also undoes the
                                            // inspection-type delete.
                                            int groupId = CurrentUser.GetGroupId(path, ref result);

                                            if (result.IsSuccess)
                                            {
                                                IAccessGroup group;
                                                group = (IAccessGroup)NewComponent(
                                                                    "Welririx.Core.AccessControl.AccessGroup");
                                                // The access group is deleted by ID in the same
                                                // flow; its failure also sends the handler to the
                                                // rollback branch.
                                                result = group.DeleteAccessGrp(groupId);
                                            }
                                        }

                                        // Commit
                                        if (result.IsSuccess)
                                        {
                                            // Removal from the cached collection follows a
                                            // successful commit; a failed commit is returned.
                                            result = inspType.CommitTransaction("OnDeleteInspectionType");

                                            //-------------------------------------
                                            // Remove from collection
                                            //-------------------------------------
                                            IInspectionTypeCollection inspTypes;
                                            // The cached collection changes only if it exists and
                                            // the commit succeeded. The page is then marked clean
                                            // and the result of RemoveByKey becomes the return
                                            // value.
                                            inspTypes = (IInspectionTypeCollection)
                                                this.CompList.GetByID(m_InspTypeCollCompId);

                                            if (inspTypes != null && result.IsSuccess)
                                            {
                                                IsClean = true;
                                                result = inspTypes.RemoveByKey(key);
                                            }

                                        }
                                        else
                                        {
                                            // Any failure after Delete, such as the group lookup
                                            // or the group delete, rolls back the whole
                                            // transaction before the message is shown.
                                            inspType.RollBackTransaction("OnDeleteInspectionType");
                                            OpenMessageBox("Failed to delete the selected Inspection type.");
                                        }
                                    }
                                    else
                                    {
                                        inspType.RollBackTransaction("OnDeleteInspectionType");
                                        OpenMessageBox("Failed to delete the selected Inspection type.");
                                    }
                                }
                                catch (Exception err)
                                {
                                    // An exception inside the transaction is rolled back before it
                                    // is shown, so the named transaction is not left open.
                                    inspType.RollBackTransaction("OnDeleteInspectionType");
                                    OpenErrorBox(err);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the load failed or found no record.
                        OpenMessageBox("Couldn't find the selected inspection type in the system.");
                    }

                }  // not null
            }
            catch (Exception err)
            {
                OpenErrorBox(err);
            }

            return result;
        }  // end OnDeleteInspectionType


        /// <summary>
        ///  handles the processing after user closes the popup window and selects an condition formula
        ///  by using OnInspectionConditionRule
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result InspectionConditionFormulaPopupClosed(params object[] val)
        {
            string sourceVal = "";
            IInspectionTypeCollection inspTypes;
            inspTypes = (IInspectionTypeCollection)
               this.CompList.GetByID(m_InspTypeCollCompId);
            // The control ID stored by OnInspectionConditionRule is read and then removed from
            // session, so a later popup close cannot reuse it.
            if (VContext.Session[SessionPopupSource] != null)
            {
                sourceVal = (string)VContext.Session[SessionPopupSource];
                VContext.Session.Remove(SessionPopupSource);
            }

            // The child applet returns its grid state as the first argument. Anything else, or no
            // selected key, leaves the page unchanged.
            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState gsControl = val[0] as GridState;

                if (gsControl != null)
                {
                    if (gsControl.SelectedKey != null)
                    {
                        // The selected key must parse as an integer, and only a key greater than 1
                        // is applied.
                        int selectedKey = int.Parse(gsControl.SelectedKey.ToString());
                        if (sourceVal != null && selectedKey > 1)
                        {

                            // The formula name from the first selected row goes into the control
                            // that opened the popup. The key goes into the gcConditionKey column
                            // of the inspection grid's editor record, so name and key stay paired.
                            SetControlValue(sourceVal,
                                gsControl.SelectedRows[0].Cells.GetByInternalColumnID("FormulaName").Value);
                            GridState localGridState = FindGridState("gridInspectionTypes");

                            if (localGridState != null)
                            {
                                localGridState.SetCellValue("_EDITOR_RECORD_", localGridState.Columns["gcConditionKey"], selectedKey);
                            }
                        }
                    }
                }
            }

            // Always returns success, even when nothing was selected or the grid was not found.
            return Result.Success;
        }

        public Result OnInspectionConditionRule()
        {
            Result result = Result.Success;

            // The source control's ID is saved in session before the child applet opens.
            // InspectionConditionFormulaPopupClosed uses it to know where to put the chosen
            // formula name.
            VContext.Session[SessionPopupSource] = VContext.SourceID;
            // The argument array is passed to the popup as is. This call differs from
            // OnMaxInspConditionPopup only in the third string, the last three values and the
            // close handler.
            result = CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet",
                  new EventDelegate(InspectionConditionFormulaPopupClosed), new object[] { true, "Welririx.CDR.Building.BuildingApplication", "AddOnCondition", 
                                                                            -1, "Formula Popup", 1867, 1868, 1869});

            return result;
        }
        
        /// <summary>
        ///  handles the processing after user closes the popup window and selects an condition formula
        ///  by using OnMaxInspConditionPopup
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public Result MaxInspectionConditionFormulaPopupClosed(params object[] val)
        {
            string sourceVal = "";
            IInspectionTypeCollection inspTypes;
            inspTypes = (IInspectionTypeCollection)
               this.CompList.GetByID(m_InspTypeCollCompId);

            // Same session read-and-remove as the other formula close handler, so each popup's
            // source ID is used once.
            if (VContext.Session[SessionPopupSource] != null)
            {
                sourceVal = (string)VContext.Session[SessionPopupSource];
                VContext.Session.Remove(SessionPopupSource);
            }

            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState gsControl = val[0] as GridState;

                if (gsControl != null)
                {
                    if (gsControl.SelectedKey != null)
                    {
                        // As in the other formula handler, the selected key must parse as an
                        // integer, and keys of 1 or below are ignored.
                        int selectedKey = int.Parse(gsControl.SelectedKey.ToString());

                        if (sourceVal != null && selectedKey > 1)
                         {
                            // The name goes to the calling control, and the key is written to the
                            // gcMaxInspFormulaKey column rather than gcConditionKey.
                            SetControlValue(sourceVal,
                                gsControl.SelectedRows[0].Cells.GetByInternalColumnID("FormulaName").Value);

                            GridState localGridState = FindGridState("gridInspectionTypes");

                            if (localGridState != null)
                            {
                                localGridState.SetCellValue("_EDITOR_RECORD_", localGridState.Columns["gcMaxInspFormulaKey"], selectedKey);
                            }
                        }
                    }
                }
            }

            return Result.Success;
        }

        public Result OnMaxInspConditionPopup()
        {
            Result result = Result.Success;

            // Stores the source control ID for MaxInspectionConditionFormulaPopupClosed, which
            // removes it after reading.
            VContext.Session[SessionPopupSource] = VContext.SourceID;
            result = CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet",
                  new EventDelegate(MaxInspectionConditionFormulaPopupClosed), new object[] { true, "Welririx.CDR.Building.BuildingApplication", "MaxInspectionCondition", 
                                                                            -1, "Formula Popup", 0, 0, 0 });

            return result;
        }

        /// <summary>
        /// The function calls the FeeSetup description popup.
        /// </summary>
        /// <returns></returns>
        public Result OnMaxInspFeePopup()
        {
            Result result = Result.Success;

            // Without a fee type component, no popup opens and success is returned.
            IFeeType feeSetup = ((IFeeType)ServerApplication.NewComponent("Welririx.CDR.Building.FeeType",
                                                                                 null, CurrentUser));
            if (feeSetup != null)
            {
                IInspectionTypeCollection inspTypes = (IInspectionTypeCollection)
                            this.CompList.GetByID(m_InspTypeCollCompId);

                if (inspTypes != null)
                {
                    // When the inspection collection is loaded, its application type key is given
                    // to the fee type handed to the popup; otherwise the fee type keeps its
                    // default key.
                    feeSetup.ApplicationType.ApplicationTypeKey = inspTypes.ApplicationType;
                }
               
                VContext.Session[SessionPopupSource] = VContext.SourceID;
                result = CallChildApplet("Welririx.CDR.Building.BldgFeeDescPopupApplet",
                    new EventDelegate(MaxInspFeePopupClosed), new object[] {feeSetup});
            }

            return result;
        }

        public Result MaxInspFeePopupClosed(params object[] val)
        {
            // For every selected row, cells are matched on their binding path and copied into the
            // inspection grid's editor record. The fee type key goes to gcFeeTypeKey, the
            // description to gcMaxInspFee and the code to gcFeeCode.
            GridState localGridState = FindGridState("gridInspectionTypes");
            IInspectionTypeCollection inspTypes = (IInspectionTypeCollection)
            this.CompList.GetByID(m_InspTypeCollCompId);

            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState gsControl = val[0] as GridState;

                if (gsControl != null && gsControl.SelectedRows.Count > 0)
                {
                    // When several rows are selected, each later row overwrites the values written
                    // from the earlier ones.
                    foreach (GridState.GridRow row in gsControl.SelectedRows)
                    {
                        foreach (GridState.GridCell cell in row.Cells)
                        {
                            // Cells whose column has no ID are skipped entirely.
                            if (cell.Column.ID != null)
                                if (cell.Column.Bind.CompareTo("FeeType.FeeTypeKey") == 0)
                                {

                                    // The fee type key must parse as an integer. It is written
                                    // only when greater than 1 and when the inspection grid
                                    // exists.
                                    int key = int.Parse(cell.Value.ToString());

                                    if (key > 1 && localGridState != null)
                                    {
                                        localGridState.SetCellValue("_EDITOR_RECORD_", localGridState.Columns["gcFeeTypeKey"], key);

                                    }
                                }
                                else if (cell.Column.Bind.CompareTo("FeeType.FeeLibraryType.FeeDescription") == 0)
                                {
                                    string feeDesc = cell.Value.ToString();

                                    if (feeDesc != null && localGridState != null)
                                    {
                                        localGridState.SetCellValue("_EDITOR_RECORD_", localGridState.Columns["gcMaxInspFee"], feeDesc);
                                    }
                                }
                                else if (cell.Column.Bind.CompareTo("FeeType.FeeLibraryType.FeeCode") == 0)
                                {
                                    string feeCode = cell.Value.ToString();

                                    if (feeCode != null && localGridState != null)
                                    {
                                        localGridState.SetCellValue("_EDITOR_RECORD_", localGridState.Columns["gcFeeCode"], feeCode);
                                    }
                                }
                        }
                    }
                }
            }
            // Always returns success; a missing grid or an empty selection simply leaves the page
            // as it was.
            return Result.Success;
        }
        #endregion Event Handlers

    } // end class BldgProcessManagerApplet
} // end namespace
