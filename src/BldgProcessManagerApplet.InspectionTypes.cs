/*
 * Handles create, update and delete events for building inspection types, fee types and condition
 * types, and keeps each type's access-control item in step with its database row. Creating reads
 * the rows added to the inspection-type grid. It builds one component per row, rejects duplicates,
 * and stores each row in its own transaction together with an access group copied from a template.
 * The access helpers build slash-separated paths from the application type name and the code, look
 * them up for the current user, and add, rename or delete groups. Deleting a condition type first
 * checks two kinds of usage, and the formula popup pair passes the calling control id through
 * session state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Welririx.CDR.Common;
using Welririx.CDR.Common.BusinessLayer;
using Welririx.CDR.Common.ProcessManager;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.CDR.Building;
using Welririx.Core.Business;
using Welririx.CDR.Common.Search;
using CDRCommonApplet;

namespace Welririx.CDR.Building
{
    public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
    {
        #region Create
        /// <summary>
        /// Turns each row added to the inspection-type grid into a stored inspection type. Cells
        /// are mapped onto a new component, and blank formulas and fees are normalised. A row whose
        /// identifying values already exist is reported and skipped. Every other row is added and
        /// given an access group inside one transaction, and is appended to the cached collection
        /// only after a commit.
        /// </summary>
        public Result OnCreateInspectionType()
        {
            // result gates the row loop: once a row ends in failure, every later row is skipped,
            // and the last value is what the caller receives.
            Result result = Result.Success;
            // These hold the fee code and description typed in the grid so the fee can be looked
            // up after all cells are read; the fee is resolved only when both are non-empty.
            string strFeeCode = "";
            string strFeeDescription = "";

            try
            {
                // The collection is the applet's cached list of inspection types: its application
                // type and add-on process state are applied to each new row, and committed rows
                // are appended to it.
                IInspectionTypeCollection inspectionTypeCollection = (IInspectionTypeCollection)CompList.GetByID(m_InspTypeCollCompId);

                if (inspectionTypeCollection == null)
                {
                    return new Result(ResultCodes.BusinessRulesFailure, ResultSeverity.Error, "Could not load Inspection Type Collection from component list.");
                }

                // appType is read once before the loop and assigned to the inspection type, its
                // process state and its fee, so all rows share the collection's application type.
                int appType = inspectionTypeCollection.ApplicationType;


                //create new inspection type
                IInspectionType inspectionType =
                    (IInspectionType)ServerApplication.NewComponent("Welririx.CDR.Building.InspectionType", null, CurrentUser);

                if (inspectionType != null)
                {
                    //find added rows
                    GridState gridAddedInspectionType
                        = (GridState)GetControlValueContaining("gridInspectionTypes");

                    // A missing grid, or a grid with no added rows, returns a business-rule
                    // failure before any row is processed.
                    if (gridAddedInspectionType == null || gridAddedInspectionType.AddedRows.Count == 0)
                    {
                        return new Result(ResultCodes.BusinessRulesFailure, ResultSeverity.Error,
                            "Could not find grid or grids added rows in control list");
                    }

                    try
                    {
                        foreach (GridState.GridRow gridRow in gridAddedInspectionType.AddedRows)
                        {
                            if (result.IsSuccess)
                            {
                                // A fresh component per row keeps values from one row out of the
                                // next.
                                inspectionType = (IInspectionType)ServerApplication.NewComponent("Welririx.CDR.Building.InspectionType", null, CurrentUser);

                                if (result.IsSuccess)
                                {
                                    foreach (GridState.GridCell gridCell in gridRow.Cells)
                                    {
                                        // bind is the column's binding path: columns matched by
                                        // suffix go to nested formula and fee objects, and any
                                        // other binding is passed to SetProperty by name.
                                        string bind = gridCell.Column.Bind;

                                        if (bind.EndsWith("AddOnConditionFormula.HandlerDisplayName"))
                                        {
                                            inspectionType.AddOnConditionFormula.HandlerDisplayName = (string)gridCell.Value;
                                        }
                                        else if (bind.EndsWith("AddOnConditionFormula.HandlerKey"))
                                        {
                                            // Key cells are parsed only when non-empty, so a blank
                                            // cell leaves the handler key unchanged; a non-numeric
                                            // value makes int.Parse throw into the catch below.
                                            if (gridCell.Value.ToString().Length > 0)
                                            {
                                                inspectionType.AddOnConditionFormula.HandlerKey = int.Parse(gridCell.Value.ToString());
                                            }
                                        }
                                        else if (bind == "AddOnProcessState.Code")
                                        {
                                            inspectionType.AddOnProcessState.Code = (string)gridCell.Value;
                                        }
                                        else if (bind.EndsWith("MaximumInspectionFormula.HandlerKey"))
                                        {
                                            if (gridCell.Value.ToString().Length > 0)
                                            {
                                                inspectionType.MaximumInspectionFormula.HandlerKey = int.Parse(gridCell.Value.ToString());
                                            }
                                        }
                                        else if (bind.EndsWith("MaximumInspectionFormula.HandlerDisplayName"))
                                        {
                                            inspectionType.MaximumInspectionFormula.HandlerDisplayName = (string)gridCell.Value;
                                        }
                                        else if (bind.EndsWith("MaximumInspectionFee.FeeTypeKey"))
                                        {
                                            if (gridCell.Value.ToString().Length > 0)
                                            {
                                                inspectionType.MaximumInspectionFee.FeeTypeKey = int.Parse(gridCell.Value.ToString());
                                            }

                                        }
                                        else if (bind.EndsWith("MaximumInspectionFee.FeeDescription"))
                                        {
                                            // The description and code are written to the fee
                                            // library type and also kept in the outer variables
                                            // used for the later fee lookup.
                                            inspectionType.MaximumInspectionFee.FeeLibraryType.FeeDescription = (string)gridCell.Value;
                                            strFeeDescription = (string)gridCell.Value;
                                        }
                                        else if (bind.EndsWith("MaximumInspectionFee.FeeCode"))
                                        {
                                            inspectionType.MaximumInspectionFee.FeeLibraryType.FeeCode = (string)gridCell.Value;
                                            strFeeCode = (string)gridCell.Value;
                                        }
                                        else if (bind.EndsWith("AssignmentGroupFormula.HandlerDisplayName"))
                                        {
                                            inspectionType.AssignmentGroupFormula.HandlerDisplayName = (string)gridCell.Value;
                                        }
                                        else if (bind.EndsWith("AssignmentGroupFormula.HandlerKey"))
                                        {
                                            if (gridCell.Value.ToString().Length > 0)
                                            {
                                                inspectionType.AssignmentGroupFormula.HandlerKey = int.Parse(gridCell.Value.ToString());
                                            }
                                        }
                                        else if (bind.EndsWith("ScheduleConditionFormula.HandlerDisplayName"))
                                        {
                                            inspectionType.ScheduleConditionFormula.HandlerDisplayName = (string)gridCell.Value;
                                        }
                                        else if (bind.EndsWith("ScheduleConditionFormula.HandlerKey"))
                                        {
                                            if (gridCell.Value.ToString().Length > 0)
                                            {
                                                inspectionType.ScheduleConditionFormula.HandlerKey = int.Parse(gridCell.Value.ToString());
                                            }
                                        }
                                        else
                                        {
                                            inspectionType.SetProperty(bind, gridCell.Value);
                                        }
                                    }
                                    // A blank display name means no formula was chosen, so the key
                                    // is set to the GlobalFormula_NoKey value even if a key cell
                                    // was filled; for example, a key of "7" with an empty name
                                    // ends as the no-key value.
                                    if (inspectionType.AssignmentGroupFormula.HandlerDisplayName.Trim() == "")
                                    {
                                        inspectionType.AssignmentGroupFormula.HandlerKey = (int)CommonKeys.GlobalFormula_NoKey;
                                    }

                                    if (inspectionType.ScheduleConditionFormula.HandlerDisplayName.Trim() == "")
                                    {
                                        inspectionType.ScheduleConditionFormula.HandlerKey = (int)CommonKeys.GlobalFormula_NoKey;
                                    }

                                    // When the collection carries a process state above
                                    // ProcessState_NoKey, its key replaces whatever the row
                                    // supplied.
                                    if (inspectionTypeCollection.AddOnProcessState > (int)CommonKeys.ProcessState_NoKey)
                                    {
                                        inspectionType.AddOnProcessState.ProcessStateKey = inspectionTypeCollection.AddOnProcessState;
                                    }

                                    inspectionType.ApplicationType.ApplicationTypeKey = appType;
                                    // LoadByKey fills the application type's name, which the
                                    // duplicate message and the access-group paths use.
                                    inspectionType.ApplicationType.LoadByKey();

                                    // LoadByID looks for an existing type with the same
                                    // identifying values; only a no-data result lets the row be
                                    // created.
                                    result = inspectionType.LoadByID();

                                    if (!result.IsNoDataFound)
                                    {
                                        // A duplicate is reported and not added; result keeps the
                                        // lookup outcome, and that outcome decides whether later
                                        // rows still run.
                                        OpenMessageBox("Inspection type " + inspectionType.Code + " with Application type " + inspectionType.ApplicationType.ApplicationType + " already exists.");
                                    }
                                    else
                                    {
                                        // A process-state code is loaded within the collection's
                                        // application type; without a code the nested state is
                                        // cleared, so no partial state is stored.
                                        if (inspectionType.AddOnProcessState.Code.Length > 0)
                                        {
                                            inspectionType.AddOnProcessState.ApplicationType.ApplicationTypeKey = appType;
                                            inspectionType.AddOnProcessState.ApplicationType.LoadByKey();
                                            inspectionType.AddOnProcessState.Load();
                                        }
                                        else
                                        {
                                            inspectionType.AddOnProcessState.Clear();
                                        }

                                        // The fee is resolved only when both code and description
                                        // were captured; its application type is set to appType
                                        // and loaded before the fee itself.
                                        if (strFeeCode.Length > 0 && strFeeDescription.Length > 0)
                                        {
                                            inspectionType.MaximumInspectionFee.ApplicationType.ApplicationTypeKey = appType;

                                            inspectionType.MaximumInspectionFee.ApplicationType.LoadByKey();

                                            // Both fee loads run after the inspection-fee family,
                                            // code and description are set and the library fee
                                            // type key is reset to 0.
                                            inspectionType.MaximumInspectionFee.FeeLibraryType.CDRProductFamily = (CDRProductFamily)BldgProductsFamilies.InspectionFee;
                                            inspectionType.MaximumInspectionFee.FeeLibraryType.FeeCode = strFeeCode;
                                            inspectionType.MaximumInspectionFee.FeeLibraryType.FeeDescription = strFeeDescription;
                                            inspectionType.MaximumInspectionFee.FeeLibraryType.FeeTypeKey = 0;

                                            inspectionType.MaximumInspectionFee.FeeLibraryType.LoadByID();
                                            inspectionType.MaximumInspectionFee.LoadByID();
                                        }

                                        //clear not provided specific fields
                                        if (inspectionType.AddOnConditionFormula.HandlerDisplayName.Length == 0)
                                        {
                                            inspectionType.AddOnConditionFormula.Clear();
                                        }

                                        if (inspectionType.MaximumInspectionFormula.HandlerDisplayName.Length == 0)
                                        {
                                            inspectionType.MaximumInspectionFormula.Clear();
                                        }

                                        // A fee missing either its code or its description is
                                        // cleared as a whole, which matches the both-values rule
                                        // used for the lookup above.
                                        if (inspectionType.MaximumInspectionFee.FeeCode.Length == 0 ||
                                            inspectionType.MaximumInspectionFee.FeeDescription.Length == 0)
                                        {
                                            inspectionType.MaximumInspectionFee.Clear();
                                        }

                                        //add to DB
                                        result = inspectionType.BeginTransaction("OnCreateInspectionType");

                                        // Adding the type, creating its access group and
                                        // committing share one named transaction; a failure at
                                        // either step before the commit rolls the transaction
                                        // back, so the type is not kept without its group.
                                        if (result.IsSuccess)
                                            result = inspectionType.Add();

                                        if (result.IsSuccess)
                                        {
                                            // The access-group result is combined with the add
                                            // result through Result's + operator, and the combined
                                            // value decides between commit and rollback.
                                            result = result + CreateInspectionTypeAccessGroup(ref inspectionType);

                                            if (result.IsSuccess)
                                            {
                                                result = inspectionType.CommitTransaction("OnCreateInspectionType");
                                                if (result.IsSuccess)
                                                {
                                                    // IsClean and the in-memory collection change only
                                                    // after a successful commit, so this method appends
                                                    // only committed types.
                                                    IsClean = true;
                                                    inspectionTypeCollection.Add(inspectionType);
                                                }
                                            }
                                            else
                                            {
                                                inspectionType.RollBackTransaction("OnCreateInspectionType");
                                            }
                                        }
                                        else
                                        {
                                            inspectionType.RollBackTransaction("OnCreateInspectionType");
                                        }
                                    }

                                }
                            }
                        }

                        // The grid is refreshed after the loop, even when rows were skipped as
                        // duplicates or failures; an exception skips this refresh.
                        gridAddedInspectionType.Refresh(true);
                    }
                    catch (Exception ex)
                    {
                        // A row that throws inside its transaction is rolled back and fails.
                        inspectionType.RollBackTransaction("OnCreateInspectionType");
                        OpenErrorBox(ex);
                        // The rollback above uses the component of the row that threw, because
                        // inspectionType is reassigned on every row.
                        result = new Result(100L, ResultSeverity.Error, ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the row loop, such as a failed cast of the collection, are
                // reported, and the method returns the result held at that moment.
                OpenErrorBox(ex);
            }

            return result;
        }

        /// <summary>
        /// Gives a new inspection type its own access item, copied from the application type's
        /// template item. For code "FRM" under application type "Residential" it looks up
        /// "CDR/Building/Application Types/Residential/Inspection/FRM/FRM". Only when that returns
        /// 0 does it read the template ".../Residential/Inspection/Inspection", load the template's
        /// group, and pass that group key, m_InspTypeSourceAccessGroupKey and the code to
        /// AddTypeAccessGroup. An existing item or a missing template leaves the result as success.
        /// </summary>
        private Result CreateInspectionTypeAccessGroup(ref IInspectionType InspectionType)
        {
            Result result = Result.Success;

            try
            {
                if (InspectionType != null)
                {
                    Result searchResult = Result.Success;
                    int accessid = 0;

                    // Loading by key fills the application type name that both access paths are
                    // built from.
                    InspectionType.ApplicationType.LoadByKey();

                    accessid = CurrentUser.GetAccessId("CDR/Building/Application Types/" + InspectionType.ApplicationType.ApplicationType + "/Inspection/" + InspectionType.Code + "/" + InspectionType.Code, ref searchResult);

                    if (accessid == 0)
                    {
                        int sourceAccessId = CurrentUser.GetAccessId("CDR/Building/Application Types/" + InspectionType.ApplicationType.ApplicationType + "/Inspection/Inspection", ref searchResult);
                        // The template is used only when its lookup succeeded and returned a
                        // positive id.
                        if (searchResult.IsSuccess && sourceAccessId > 0)
                        {
                            IAccessItem iAccessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");

                            if (iAccessItem != null)
                            {
                                iAccessItem.AccessId = sourceAccessId;
                                // The template item is loaded to reach its group, and the group is
                                // loaded so its key can seed the new group.
                                iAccessItem.LoadByKey();
                                iAccessItem.AccessGroup.LoadByKey();
                                result = AddTypeAccessGroup(iAccessItem.AccessGroup.AccessGroupKey, m_InspTypeSourceAccessGroupKey, InspectionType.Code);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception is reported here and returned as a failure, so the caller rolls
                // back the new type.
                OpenErrorBox(exception);
                result = new Result(100L, ResultSeverity.Error, exception.Message, exception);
            }

            return result;
        }
        #endregion

        #region Update
        /// <summary>
        /// Keeps an inspection type's access item in step after an edit. It reloads the stored
        /// version by key to get the code and application type from before the edit, then looks up
        /// the access ids for the old and the new paths. It also counts how many types under the
        /// old application type share the old code. searchResult is passed to both lookups, so
        /// afterwards it reflects the lookup of the new path.
        /// </summary>
        private Result UpdateInspectionTypeAccessGroup(ref IInspectionType InspectionType)
        {
            Result result = Result.Success;
            Result searchResult = Result.Success;

            try
            {
                if (InspectionType != null)
                {
                    int accessid = 0;
                    int aftereditaccessid = 0;
                    int rowcount = 0;

                    // A separate component is loaded so the stored values can be compared with the
                    // edited ones held by the argument.
                    IInspectionType foundInspectionType = (IInspectionType)NewComponent("Welririx.CDR.Building.InspectionType");

                    if (foundInspectionType != null)
                    {
                        foundInspectionType.InspectionTypeKey = InspectionType.InspectionTypeKey;
                        foundInspectionType.LoadByKey();

                        accessid = CurrentUser.GetAccessId("CDR/Building/Application Types/" + foundInspectionType.ApplicationType.ApplicationType + "/Inspection/" + foundInspectionType.Code + "/" + foundInspectionType.Code, ref searchResult);

                        aftereditaccessid = CurrentUser.GetAccessId("CDR/Building/Application Types/" + InspectionType.ApplicationType.ApplicationType + "/Inspection/" + InspectionType.Code + "/" + InspectionType.Code, ref searchResult);

                        // rowcount counts the types under the stored application type that use the
                        // stored code; the old access item is deleted or renamed only when exactly
                        // one type uses it, so a code shared by two types keeps its item.
                        foreach (IInspectionType type in foundInspectionType.ApplicationType.InspectionTypes)
                        {
                            if (type.Code.CompareTo(foundInspectionType.Code) == 0)
                            {
                                rowcount++;
                            }
                        }

                        // When the code changed and the new path already has an item, the old item
                        // is deleted if unshared. Otherwise an unshared old item is renamed, and
                        // in any remaining case a new item is copied from the template. For
                        // example, renaming "FRM" to "FRM2" with no "FRM2" item and one "FRM" type
                        // renames the existing item.
                        if (foundInspectionType.Code.CompareTo(InspectionType.Code) != 0)
                        {
                            if (aftereditaccessid > 0)
                            {
                                if (rowcount == 1)
                                {
                                    result = result + DeleteTypeAccessGroup(accessid);
                                }
                            }
                            else if (accessid > 0 && rowcount == 1)
                            {
                                result = result + UpdateTypeAccessGroup(accessid, InspectionType.Code);
                            }
                            else
                            {
                                int sourceAccessId = CurrentUser.GetAccessId("CDR/Building/Application Types/" + InspectionType.ApplicationType.ApplicationType + "/Inspection/Inspection", ref searchResult);
                                IAccessItem iAccessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");

                                if (iAccessItem != null && sourceAccessId > 0)
                                {
                                    iAccessItem.AccessId = sourceAccessId;
                                    iAccessItem.LoadByKey();
                                    iAccessItem.AccessGroup.LoadByKey();
                                    result = result + AddTypeAccessGroup(iAccessItem.AccessGroup.AccessGroupKey, m_InspTypeSourceAccessGroupKey, InspectionType.Code);
                                }
                            }

                        }
                        else
                        {
                            // With the code unchanged, a missing item on the new path, as reported
                            // by the second lookup, together with an old id of 0 leads to a new
                            // item copied from the template; an existing item is left alone.
                            if (searchResult.Code == StandardSQL.SearchResult_NoItemFound)
                            {
                                if (accessid == 0)
                                {
                                    int sourceAccessId = CurrentUser.GetAccessId("CDR/Building/Application Types/" + InspectionType.ApplicationType.ApplicationType + "/Inspection/Inspection", ref searchResult);
                                    IAccessItem iAccessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");

                                    if (iAccessItem != null && sourceAccessId > 0)
                                    {
                                        iAccessItem.AccessId = sourceAccessId;
                                        iAccessItem.LoadByKey();
                                        iAccessItem.AccessGroup.LoadByKey();
                                        result = result + AddTypeAccessGroup(iAccessItem.AccessGroup.AccessGroupKey, m_InspTypeSourceAccessGroupKey, InspectionType.Code);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are reported here, and the result accumulated before the exception is
                // returned.
                OpenErrorBox(exception);
            }

            return result;
        }

        /// <summary>
        /// Gives a fee type its own access item, named from its code and description. For code "F1"
        /// and description "Plan Review" the name is "F1 - Plan Review", and the path ends in
        /// "/Fee/F1 - Plan Review/F1 - Plan Review". Only when that lookup returns 0 is the group
        /// of the ".../Fee/Fee" template item copied, using m_FeeTypeSourceAccessGroupKey.
        /// </summary>
        private Result CreateFeeTypeAccessGroup(ref IFeeType FeeType)
        {
            Result result = Result.Success;

            try
            {
                if (FeeType != null)
                {
                    Result lookupResult = Result.Success;
                    int accessid = 0;

                    FeeType.ApplicationType.LoadByKey();

                    // The name joins code and description with " - ", so a change to either value
                    // gives a different access item name.
                    string key = string.Format("{0} - {1}", FeeType.FeeLibraryType.FeeCode, FeeType.FeeLibraryType.FeeDescription);

                    accessid = CurrentUser.GetAccessId("CDR/Building/Application Types/" + FeeType.ApplicationType.ApplicationType + "/Fee/" + key + "/" + key, ref lookupResult);

                    if (accessid == 0)
                    {
                        int sourceAccessId = CurrentUser.GetAccessId("CDR/Building/Application Types/" + FeeType.ApplicationType.ApplicationType + "/Fee/Fee", ref lookupResult);
                        if (lookupResult.IsSuccess && sourceAccessId > 0)
                        {
                            IAccessItem iAccessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");

                            if (iAccessItem != null)
                            {
                                iAccessItem.AccessId = sourceAccessId;
                                iAccessItem.LoadByKey();
                                iAccessItem.AccessGroup.LoadByKey();
                                result = AddTypeAccessGroup(iAccessItem.AccessGroup.AccessGroupKey, m_FeeTypeSourceAccessGroupKey, key);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are reported, and the result as it stood before the exception is
                // returned.
                OpenErrorBox(exception);
            }

            return result;
        }

        /// <summary>
        /// Keeps a fee type's access item in step after an edit by comparing the name built from
        /// the stored fee with the name built from the edited one. The two lookups here pass the
        /// path as a list of segments rather than as one slash-separated string.
        /// </summary>
        private Result UpdateFeeTypeAccessGroup(ref IFeeType FeeType)
        {
            Result result = Result.Success;
            Result searchResult = Result.Success;

            try
            {
                if (FeeType != null)
                {
                    int accessid = 0;
                    int aftereditaccessid = 0;

                    IFeeType foundFeeType = (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");

                    if (foundFeeType != null)
                    {
                        foundFeeType.FeeTypeKey = FeeType.FeeTypeKey;
                        foundFeeType.LoadByKey();

                        string key = string.Format("{0} - {1}", foundFeeType.FeeLibraryType.FeeCode, foundFeeType.FeeLibraryType.FeeDescription);
                        string afterKey = string.Format("{0} - {1}", FeeType.FeeLibraryType.FeeCode, FeeType.FeeLibraryType.FeeDescription);

                        accessid = CurrentUser.GetAccessId((IList<string>)new string[] { "CDR", "Building", "Application Types", foundFeeType.ApplicationType.ApplicationType, "Fee", key, key }, ref searchResult);

                        aftereditaccessid = CurrentUser.GetAccessId((IList<string>)new string[] { "CDR", "Building", "Application Types", FeeType.ApplicationType.ApplicationType, "Fee", afterKey, afterKey }, ref searchResult);

                        // When the name changed and the new name already has an item, the old item
                        // is deleted; otherwise an existing old item is renamed to afterKey. No
                        // usage count is taken here, unlike the inspection-type update. For
                        // example, editing "F1 - Plan Review" to "F1 - Plan Check" with no item
                        // for the new name renames the old item.
                        if (key.CompareTo(afterKey) != 0)
                        {
                            if (aftereditaccessid > 0)
                            {
                                result = result + DeleteTypeAccessGroup(accessid);
                            }
                            else
                            {
                                if (accessid > 0)
                                {
                                    result = result + UpdateTypeAccessGroup(accessid, afterKey);
                                }
                            }
                        }
                        else
                        {
                            // With the name unchanged, searchResult holds the outcome of the
                            // second lookup; a no-item-found result there, together with an old id
                            // of 0, copies a new item from the fee template.
                            if (searchResult.Code == StandardSQL.SearchResult_NoItemFound)
                            {
                                if (accessid == 0)
                                {
                                    int sourceAccessId = CurrentUser.GetAccessId("CDR/Building/Application Types/" + FeeType.ApplicationType.ApplicationType + "/Fee/Fee", ref searchResult);
                                    IAccessItem iAccessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");

                                    if (iAccessItem != null && sourceAccessId > 0)
                                    {
                                        iAccessItem.AccessId = sourceAccessId;
                                        iAccessItem.LoadByKey();
                                        iAccessItem.AccessGroup.LoadByKey();
                                        result = result + AddTypeAccessGroup(iAccessItem.AccessGroup.AccessGroupKey, m_FeeTypeSourceAccessGroupKey, afterKey);
                                    }
                                }
                            }
                        }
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

        #region Delete
        /// <summary>
        /// Deletes the condition type picked in the condition-type grid, but only when no condition
        /// and no process-state condition status check refers to it. Only the first deleted key is
        /// handled. The delete runs in its own transaction, and the cached collection drops the key
        /// after the commit.
        /// </summary>
        public Result OnDeleteConditionType()
        {
            Result result = Result.Success;

            try
            {
                GridState gridDeleted = (GridState)GetControlValueContaining("gridConditionTypes");

                if (gridDeleted == null || gridDeleted.DeletedKeys.Count == 0)
                {
                    return new Result(ResultCodes.BusinessRulesFailure, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
                }

                int conditionTypeKey = (int)gridDeleted.DeletedKeys[0];

                IConditionType conditionType = (IConditionType)ServerApplication.NewComponent("Welririx.CDR.Building.ConditionType", null, CurrentUser);
                IConditionCollection conditionCollection = (IConditionCollection)ServerApplication.NewComponent("Welririx.CDR.Building.ConditionCollection", null, CurrentUser);
                IProcessStateConditionStatusCheckCollection processStateConditionStatusCheckCollection = (IProcessStateConditionStatusCheckCollection)ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateConditionStatusCheckCollection", null, CurrentUser);

                bool foundUsage = false;

                if (conditionType != null && conditionCollection != null && processStateConditionStatusCheckCollection != null)
                {
                    conditionType.ConditionTypeKey = conditionTypeKey;

                    result = conditionType.LoadByKey();

                    // A load that succeeds without finding the row goes to the not-found message
                    // instead of the usage checks.
                    if (result.IsSuccess && result != Result.NoDataFound)
                    {
                        conditionCollection.ConditionType = conditionType.ConditionTypeKey;

                        result = conditionCollection.Load();

                        // The status-check collection is queried only when no conditions use the
                        // type, so the first usage found ends the search.
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            foundUsage = true;
                        }
                        else if (result.IsSuccess)
                        {
                            processStateConditionStatusCheckCollection.ConditionType = conditionType.ConditionTypeKey;

                            result = processStateConditionStatusCheckCollection.Load();

                            if (result.IsSuccess && !result.IsNoDataFound)
                            {
                                foundUsage = true;
                            }
                        }

                        // Deleting needs both no usage and a successful last query; a failed query
                        // shows its description in the message box below instead.
                        if (!foundUsage && result.IsSuccess)
                        {
                            result = conditionType.BeginTransaction();

                            if (result.IsSuccess)
                            {
                                try
                                {
                                    result = conditionType.Delete();

                                    if (result.IsSuccess)
                                    {
                                        result = conditionType.CommitTransaction();

                                        // The in-memory collection loses the row only after the
                                        // database delete was committed.
                                        IConditionTypeCollection conditionTypeCollection = (IConditionTypeCollection)CompList.GetByID(m_ConditionTypeCollCompId);

                                        if (conditionTypeCollection != null && result.IsSuccess)
                                        {
                                            IsClean = true;
                                            // RemoveByKey's result replaces the commit result as
                                            // the method's return value.
                                            result = conditionTypeCollection.RemoveByKey(conditionTypeKey);
                                        }
                                    }
                                    else
                                    {
                                        conditionType.RollBackTransaction();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    conditionType.RollBackTransaction();
                                    OpenErrorBox(ex);
                                }
                            }
                        }
                        else
                        {
                            // The grid is refreshed so the row the user removed appears again when
                            // the delete does not go ahead.
                            OpenMessageBox(foundUsage ? conditionType.Code + " is In Use." : result.Description);
                            gridDeleted.Refresh(true);
                        }
                    }
                    else
                    {
                        OpenMessageBox("Couldn't find the selected condition type in the system.");
                    }
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return result;
        }
        #endregion

        #region Other
        /// <summary>
        /// Callback for the formula popup opened by OnConditionFormulaRule. It takes the control id
        /// stored in session, writes the chosen formula name into that control, and puts the chosen
        /// key into the condition-type grid. It returns success on every path.
        /// </summary>
        public Result ConditionFormulaPopupClosed(params object[] val)
        {
            string srcControlID = "";

            IConditionTypeCollection conditionTypeCollection = (IConditionTypeCollection)CompList.GetByID(m_ConditionTypeCollCompId);
            Result result = Result.Success;

            if (VContext.Session[SessionPopupSource] != null)
            {
                srcControlID = (string)VContext.Session[SessionPopupSource];
                // The session entry is removed once read, so a later popup cannot write into a
                // stale control.
                VContext.Session.Remove(SessionPopupSource);
            }

            // The popup passes its grid state as the first argument; any other argument shape is
            // ignored.
            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState gridState = val[0] as GridState;

                if (gridState != null && gridState.SelectedKey != null)
                {
                    int feeSchedKey = int.Parse(gridState.SelectedKey.ToString());

                    // Keys of 1 or lower leave both the control and the grid unchanged: a selected
                    // key of 1 does nothing, while 5 is written.
                    if (srcControlID != null && feeSchedKey > 1)
                    {
                        // The name comes from the FormulaName cell of the first selected row,
                        // while the key comes from SelectedKey.
                        SetControlValue(srcControlID, gridState.SelectedRows[0].Cells.GetByInternalColumnID("FormulaName").Value);


                        GridState actualGrid = FindGridState("gridConditionTypes");

                        if (actualGrid != null)
                        {
                            // The key is written to the gcConditionKey column of the row
                            // identified by "_EDITOR_RECORD_".
                            actualGrid.SetCellValue("_EDITOR_RECORD_", actualGrid.Columns["gcConditionKey"], feeSchedKey);
                        }
                    }
                }
            }

            return Result.Success;
        }
        #endregion

        /// <summary>
        /// Opens the formula selection popup for the condition-type grid. The source control id
        /// must be stored in session before the child applet is called, because
        /// ConditionFormulaPopupClosed reads it to know which control receives the chosen formula
        /// name.
        /// </summary>
        public Result OnConditionFormulaRule()
        {
            Result result = Result.Success;

            VContext.Session[SessionPopupSource] = VContext.SourceID;

            // The popup call's result is returned; the selection itself arrives later through the
            // ConditionFormulaPopupClosed delegate.
            result = CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet", new EventDelegate(ConditionFormulaPopupClosed),
                new object[]
                    {
                       true, "Welririx.CDR.Building.BuildingApplication", "AddOnCondition",
                       -1, "Formula Popup",
                       BldgKeys.SearchPopup_Module_InstallID,
                       BldgKeys.SearchPopup_Module_ModuleID,
                       BldgKeys.SearchPopup_Module_FormName
                    });

            return result;
        }
    }
}
