/*
 * Backs the contractor license group screens of the building process manager: handlers read the
 * selected tree node, parse application type and process state keys out of its ActionNodeId, and
 * keep one application type and one license group in CompList under m_AppTypeCompId and
 * m_LicGroup. The add and change handlers fill those components, store CurrentMode ("Add" or
 * "Update") and CurrentPage in applet state, and open a modal data page. OnSaveLicenseGroup later
 * reads CurrentMode, runs CheckBeforeAddOrUpdate, and adds or updates the group inside a
 * transaction before closing with "ReloadLicenseGrid". The formula popups save the calling
 * control's ID in the session before opening a child applet, and their closed callbacks take that
 * ID back to show the chosen value.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Resources;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Criteria;
using Welririx.Core.DB;
using Welririx.Core.Provider;
using Welririx.UI.Generic;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Reporting;
using Welririx.UI.Provider;
using Welririx.Portal.Base;

using CDRCommonApplet;

namespace Welririx.CDR.Building
{
    public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
    {
        #region Property Batch
        /// <summary>
        /// Handles deletions in the license group types grid: a loaded license group deletes the
        /// grid rows directly, while one not yet loaded goes through SaveGridData instead. A
        /// missing grid or an empty DeletedKeys list returns an error result with code 100 and does
        /// nothing else.
        /// </summary>
        public Result OnContractorLicenseTypeDelete()
        {
            Result res = Result.Success;
            try
            {
                GridState grid = (GridState)GetControlValueContaining("gLicenseGroupTypes");
                if (grid == null || grid.DeletedKeys.Count == 0)
                    return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");

                // The first deleted key is cast to int and discarded; a key that is not a boxed
                // int throws here and ends in the error box.
                _ = (int)grid.DeletedKeys[0];
                ILicenseGroup licenseGroup = (ILicenseGroup)CompList.GetByID(m_LicGroup);
                if (licenseGroup != null)
                {
                    if (licenseGroup.IsLoaded)
                        res = DeleteGridRows(grid);
                    else
                        res = SaveGridData();

                }

            }
            catch (Exception ex)
            {
                // Exceptions are only shown; the method still returns the Success it started with.
                OpenErrorBox(ex);
            }
            return res;
        }

        /// <summary>
        /// Prepares a new license group and opens its entry page, choosing the page by the selected
        /// node's ID: IDs starting with "LCAT_" open the add-on page, and any other ID opens the
        /// plain group page.
        /// </summary>
        public Result OnContractorLicensesAdd()
        {
            Result res = Result.Success;

            try
            {
                TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
                if (treeState == null)
                    return res;

                // The application type component is created once and reused through CompList, so
                // later handlers and popups can find it under m_AppTypeCompId.
                IApplicationType appType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                if (appType == null)
                {
                    appType = (IApplicationType)this.NewComponent(ApplicationTypeMoniker);
                    this.CompList.Add(appType, m_AppTypeCompId);
                }
                if (treeState.ActionNodeId.StartsWith("LCAT_"))
                {
                    // Takes the digits between the 5-character "LCAT_" prefix and the last "@AT",
                    // e.g. "LCAT_42@AT7" has "@AT" at index 7, so Substring(5, 2) gives 42; an ID
                    // without "@AT" makes the length negative and throws.
                    appType.ApplicationTypeKey = int.Parse(treeState.ActionNodeId.Substring(5, treeState.ActionNodeId.LastIndexOf("@AT") - 5));

                    ILicenseGroup licGroup = (ILicenseGroup)CompList.GetByID(m_LicGroup);
                    if (licGroup == null)
                    {
                        licGroup = (ILicenseGroup)NewComponent("Welririx.CDR.Building.LicenseGroup");
                        CompList.Add(licGroup, m_LicGroup);
                    }
                    // Clear wipes any group left over from an earlier add or change, so the page
                    // starts empty apart from the application type key.
                    licGroup.Clear();
                    licGroup.ApplicationType.ApplicationTypeKey = appType.ApplicationTypeKey;

                    //initialize some states
                    SaveStateValue("PROCESSSTATE", "Licenses");
                    SaveStateValue("CurrentPage", "BldgContractorLicenseGroupAddOn.aspx");
                    SaveStateValue("CurrentMode", "Add");

                    //open modalview of data collection page
                    res = OpenModalWindow(this.PagePath + "/BldgContractorLicenseGroupAddOn.aspx", 636, 636, "Required Licenses");
                }
                else
                {
                    // The key after the last "@" is the add-on process state, e.g. "abcd12@34"
                    // gives 34.
                    int keyToUse = int.Parse(treeState.ActionNodeId.Substring(treeState.ActionNodeId.LastIndexOf("@") + 1));
                    // Skips a 4-character prefix and reads up to the last "@", so "abcd12@34"
                    // gives 12 (Substring(4, 2)).
                    int keyAppTypeUse = int.Parse(treeState.ActionNodeId.Substring(4, treeState.ActionNodeId.LastIndexOf("@") - 4));

                    appType.ApplicationTypeKey = keyAppTypeUse;
                    appType.LicenseGroups.ApplicationType = keyAppTypeUse;
                    appType.LicenseGroups.AddOnProcessState = keyToUse;
                    // This load result is overwritten at the LoadByKey below, so only the process
                    // state load decides whether the page opens.
                    res =  appType.LicenseGroups.Load();
                    ILicenseGroup licGroup = (ILicenseGroup)CompList.GetByID(m_LicGroup);
                    if (licGroup == null)
                    {
                        licGroup = (ILicenseGroup)NewComponent("Welririx.CDR.Building.LicenseGroup");
                        CompList.Add(licGroup, m_LicGroup);
                    }
                    licGroup.Clear();
                    licGroup.AddOnProcessState.ProcessStateKey = keyToUse;
                    licGroup.ApplicationType.ApplicationTypeKey = keyAppTypeUse;
                    // The add-on process state must load by its key before the page opens; on
                    // failure no state is saved and the failing result is returned.
                    res = licGroup.AddOnProcessState.LoadByKey();

                    if (res.IsSuccess)
                    {
                        //initialize some states
                        SaveStateValue("PROCESSSTATE", "Licenses");
                        SaveStateValue("CurrentPage", "BldgContractorLicenseGroup.aspx");
                        SaveStateValue("CurrentMode", "Add");

                        //open modalview of data collection page
                        res = OpenModalWindow(this.PagePath + "/BldgContractorLicenseGroup.aspx", 636, 636, "Required Licenses");
                    }
                }

            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Loads the license group with the given key into the shared component and opens it in
        /// "Update" mode. The page it opens follows the same "LCAT_" prefix rule as the add
        /// handler.
        /// </summary>
        public Result OnContractorLicensesChange(int LicenseGrpKey)
        {
            Result res = Result.Success;
            // The tree state is read before the try block, so an exception from GetControlValue is
            // not turned into an error box here.
            TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
            if (treeState == null)
                return res;

            string keyToUse = treeState.ActionNodeId;

            try
            {
                ILicenseGroup licGroup = (ILicenseGroup)CompList.GetByID(m_LicGroup);
                // With no license group component yet in CompList, nothing opens and Success is
                // returned.
                if (licGroup != null)
                {
                    licGroup.LicenseGroupKey = LicenseGrpKey;
                    res = licGroup.LoadByKey();
                    // A load that finds no row is treated as a failure here, even when the result
                    // counts as success.
                    if (res.IsSuccess && res != Result.NoDataFound)
                    {
                        if (keyToUse.StartsWith("LCAT_"))
                        {
                            IApplicationType appType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                            if (appType == null)
                            {
                                appType = (IApplicationType)this.NewComponent(ApplicationTypeMoniker);
                                this.CompList.Add(appType, m_AppTypeCompId);
                            }
                            // Same "LCAT_<key>@AT" parsing as in OnContractorLicensesAdd, so the
                            // add-on page sees the right application type.
                            appType.ApplicationTypeKey = int.Parse(treeState.ActionNodeId.Substring(5, treeState.ActionNodeId.LastIndexOf("@AT") - 5));

                            //initialize some states
                            SaveStateValue("CurrentPage", "BldgContractorLicenseGroupAddOn.aspx");
                            SaveStateValue("CurrentMode", "Update");

                            //open modalview of data collection page
                            res = OpenModalWindow(this.PagePath + "/BldgContractorLicenseGroupAddOn.aspx", 636, 636, "Required Licenses");
                        }
                        else
                        {
                            //initialize some states
                            SaveStateValue("CurrentPage", "BldgContractorLicenseGroup.aspx");
                            SaveStateValue("CurrentMode", "Update");

                            //open modalview of data collection page
                            res = OpenModalWindow(this.PagePath + "/BldgContractorLicenseGroup.aspx", 636, 636, "Required Licenses");
                        }
                    }
                    else
                        OpenMessageBox("Failed to load the selected required licenses");
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Saves the license group edited in the modal page. It first turns the typed add-on
        /// process state code into a key, then validates the page, checks for duplicates, and adds
        /// or updates according to the stored CurrentMode. On success it commits, marks the applet
        /// clean and closes the modal view; on a failed Add or Update it rolls back and returns the
        /// failing result.
        /// </summary>
        public Result OnSaveLicenseGroup()
        {
            Result res = Result.Success;
            bool checkRes = true;
            ILicenseGroup licGroup = null;
            try
            {
                licGroup = (ILicenseGroup)CompList.GetByID(m_LicGroup);
                if (licGroup != null)
                {
                    // An empty code or a single space counts as no add-on state, and the state is
                    // cleared.
                    if (licGroup.AddOnProcessState.Code.Length > 0 && licGroup.AddOnProcessState.Code != " ")
                    {
                        IApplicationProcessState appProcess = (IApplicationProcessState)ServerApplication.NewComponent(ProcessStateMoniker, null, CurrentUser);
                        if (appProcess != null)
                        {
                            appProcess.ApplicationType = licGroup.ApplicationType;
                            appProcess.Code = licGroup.AddOnProcessState.Code;
                            res = appProcess.LoadByID();
                            // An unknown code leaves the previous ProcessStateKey unchanged.
                            if (res.IsSuccess && !res.IsNoDataFound)
                            {
                                licGroup.AddOnProcessState.ProcessStateKey = appProcess.ProcessStateKey;
                            }
                        }
                    }
                    else
                        licGroup.AddOnProcessState.Clear();

                    if (ValidatePageControls())
                    {
                        string curMode = (string)((Applet)this).GetStateValue("CurrentMode");

                        // Without a CurrentMode in state, nothing is saved and Success is
                        // returned.
                        if (curMode != null)
                        {
                            // Empty formula fields on the page clear the matching references, so a
                            // value the user removed is not saved again.
                            if (GetFormulaString("EBAddOnConditionFormula") == "")
                                licGroup.AddOnConditionFormula.Clear();
                            if (GetFormulaString("EBAddOnProcessState") == "")
                                licGroup.AddOnProcessState.Clear();

                            // CheckBeforeAddOrUpdate repeats the code lookup and blocks an Add
                            // whose description already exists for the same application type.
                            checkRes = CheckBeforeAddOrUpdate(curMode);
                            if (checkRes)
                            {
                                licGroup.BeginTransaction();
                                //perform update or add
                                if (curMode.Equals("Add"))
                                    res += licGroup.Add();
                                else
                                    res += licGroup.Update();

                                //commit transaction
                                if (res.IsSuccess)
                                {
                                    licGroup.CommitTransaction();

                                    IsClean = true;
                                    // The modal view closes with "ReloadLicenseGrid", the name of
                                    // the handler below that refreshes the grid.
                                    return CloseModalView("ReloadLicenseGrid");
                                }
                                else
                                    licGroup.RollBackTransaction();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An Add or Update that throws leaves its transaction open: it is rolled back.
                if (licGroup != null)
                    licGroup.RollBackTransaction();
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Rebuilds the contractor license grid for the currently selected tree node; the
        /// hasContractors output is not used here.
        /// </summary>
        public Result ReloadLicenseGrid()
        {
            Result res = Result.Success;
            bool hasContractors = false;
            TreeSelectionState treeState = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
            if (treeState == null)
                return res;

            LoadContractorLicensesGrid(treeState.ActionNodeId, false, out hasContractors);
            return res;
        }

        /// <summary>
        /// Closes the modal license group page without saving and passes "ReloadLicenseGrid" as in
        /// a successful save.
        /// </summary>
        public Result OnLicenseGroupClose()
        {
            return CloseModalView("ReloadLicenseGrid");

        }

        /// <summary>
        /// Callback for the condition formula popup. It takes and removes the calling control's ID
        /// from the session, so a later popup cannot reuse a stale one. It then stores the selected
        /// key as the group's add-on condition formula handler and shows the selected row's
        /// "dispName" in the calling control.
        /// </summary>
        public Result CLConditionFormulaPopupClosed(params object[] val)
        {
            string searchResponseControlId = "";
            ILicenseGroup licGroup = (ILicenseGroup)CompList.GetByID(m_LicGroup);

            if (VContext.Session[this.SessionPopupSource] != null)
            {
                searchResponseControlId = (string)VContext.Session[this.SessionPopupSource];
                VContext.Session.Remove(this.SessionPopupSource);
            }
            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState grid = val[0] as GridState;
                if (grid != null && grid.SelectedKey != null)
                {
                    // SelectedKey is parsed from its string form; a key that is not an integer
                    // throws out of this callback.
                    int sKey = int.Parse(grid.SelectedKey.ToString());
                    if (sKey > 1)  //this prevents the NoDataFound result, which causes transaction issue
                    {
                        if (licGroup != null)
                            licGroup.AddOnConditionFormula.HandlerKey = sKey;
                    }
                    if (searchResponseControlId != null)
                        return SetControlValue(searchResponseControlId, grid.SelectedRows[0].Cells["dispName"].Value.ToString());

                }

            }
            return Result.Success;
        }

        /// <summary>
        /// Saves the triggering control's ID under SessionPopupSource and opens the formula popup
        /// applet, with CLConditionFormulaPopupClosed as its callback; the trailing numbers are
        /// passed through as given.
        /// </summary>
        public Result OnContractorLicenseConditionFormulaPopup()
        {
            Result res = Result.Success;

            VContext.Session[this.SessionPopupSource] = VContext.SourceID;
            res = this.CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet", new EventDelegate(this.CLConditionFormulaPopupClosed),
                                            true, "Welririx.CDR.Building.BuildingApplication", "AddOnCondition", -1, "Formula Popup", 2766, 2767, 2768);


            return res;
        }

        /// <summary>
        /// Callback for the add-on process state popup. It searches the selected rows for a cell
        /// bound to "ApplicationProcessState.ProcessStateKey" and copies a key above 1 onto the
        /// group's add-on process state. It then writes the grid's SelectedKey into the control
        /// that opened the popup. Without a GridState argument or a stored popup source, nothing
        /// happens and the session entry is kept.
        /// </summary>
        public Result ContractorLicenseAddOnPopupClosed(params object[] info)
        {
            if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[this.SessionPopupSource] != null)
            {
                string searchResponseControlId = (string)VContext.Session[this.SessionPopupSource];
                VContext.Session.Remove(this.SessionPopupSource);

                GridState grid = info[0] as GridState;
                if (grid != null && grid.SelectedRows.Count > 0)
                {
                    foreach (GridState.GridRow row in grid.SelectedRows)
                    {
                        foreach (GridState.GridCell cell in row.Cells)
                        {
                            if (cell.Column.ID != null && cell.Column.Bind.CompareTo("ApplicationProcessState.ProcessStateKey") == 0)
                            {
                                int sKey = int.Parse(cell.Value.ToString());
                                if (sKey > 1)
                                {
                                    ILicenseGroup licGroup = (ILicenseGroup)CompList.GetByID(m_LicGroup);
                                    if (licGroup == null)
                                        break;

                                    licGroup.AddOnProcessState.ProcessStateKey = sKey;

                                    break;
                                }
                            }
                        }
                    }
                }
                // This runs after the row scan and is reached even when no row was selected.
                if (grid.SelectedKey != null)
                    return SetControlValue(searchResponseControlId, Converter.CastToString(grid.SelectedKey));
            }

            return Result.Success;
        }

        /// <summary>
        /// Deletes the first license group marked for deletion in the contractor license grid. The
        /// group is loaded into a new component rather than the shared one, so the group open for
        /// editing is left alone. Keys of 1 or below are skipped, and a failed load or
        /// BeginTransaction result is returned unchanged.
        /// </summary>
        public Result OnContractorLicensesDelete()
        {
            Result res = Result.Success;
            GridState grid = (GridState)GetControlValueContaining("gContractorLicenseGrid");
            if (grid == null || grid.DeletedKeys.Count == 0)
                return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");

            int keyToDel = (int)grid.DeletedKeys[0];
            if (keyToDel > 1)
            {
                ILicenseGroup licGroup = (ILicenseGroup)ServerApplication.NewComponent("Welririx.CDR.Building.LicenseGroup", null, CurrentUser);
                if (licGroup != null)
                {
                    licGroup.LicenseGroupKey = keyToDel;
                    res = licGroup.LoadByKey();
                    if (res.IsSuccess)
                    {
                        //start transaction
                        res = licGroup.BeginTransaction();
                        if (res.IsSuccess)
                        {
                            try
                            {
                                //do deletion
                                res = licGroup.Delete();

                                //commit transaction
                                if (res.IsSuccess)
                                {
                                    res = licGroup.CommitTransaction();
                                    // The groups are reloaded, or the grid still lists the deleted one.
                                    ReloadLicenseGrid();
                                    return res;
                                }
                                else
                                    res += licGroup.RollBackTransaction();
                            }
                            catch (Exception ex)
                            {
                                // Here the rollback result replaces the result, so the returned
                                // value reports the rollback, not the exception.
                                res = licGroup.RollBackTransaction();
                                OpenErrorBox(ex);
                            }
                        }
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Returns false only when an Add would duplicate an existing group's description for the
        /// same application type; Update mode and empty descriptions always pass. It also sets the
        /// add-on process state key from a known code, as OnSaveLicenseGroup does.
        /// </summary>
        private bool CheckBeforeAddOrUpdate(string sCurMode)
        {
            bool res = true;
            Result result = Result.Success;
            ILicenseGroup licGroup = (ILicenseGroup)CompList.GetByID(m_LicGroup);

            if (licGroup != null)
            {
                if (licGroup.AddOnProcessState.Code.Length > 0 && licGroup.AddOnProcessState.Code.CompareTo(" ") != 0)
                {
                    IApplicationProcessState appProcess = (IApplicationProcessState)ServerApplication.NewComponent(ProcessStateMoniker, null, CurrentUser);
                    if (appProcess != null)
                    {
                        appProcess.Code = licGroup.AddOnProcessState.Code;
                        appProcess.ApplicationType = licGroup.ApplicationType;

                        result = appProcess.LoadByID();

                        // An unknown code leaves the add-on state key as it was.
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            licGroup.AddOnProcessState.ProcessStateKey = appProcess.ProcessStateKey;
                        }
                    }
                }
                // A failed code lookup leaves result unsuccessful, which skips the duplicate check
                // and lets the save go ahead.
                if (result.IsSuccess && sCurMode.CompareTo("Add") == 0 && licGroup.Description.Length > 0)
                {
                    //check for duplication
                    ILicenseGroup licGroupDup = (ILicenseGroup)ServerApplication.NewComponent("Welririx.CDR.Building.LicenseGroup", null, CurrentUser);
                    if (licGroupDup != null)
                    {
                        licGroupDup.Description = licGroup.Description;
                        licGroupDup.ApplicationType = licGroup.ApplicationType;

                        // LoadByID on a component holding only the description and application
                        // type works as the lookup; finding a row means the name is taken.
                        result = licGroupDup.LoadByID();

                        if (result.IsSuccess && result != Result.NoDataFound)
                        {
                            OpenMessageBox("License Group "
                                                + licGroup.Description
                                                + " with Application type "
                                                + licGroup.ApplicationType.ApplicationType + " already exists.");
                            res = false;
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Opens the same formula popup applet for the application type's expiration date formula,
        /// storing the calling control's ID in the session first; OnExpireDateFormulaPopupClosed
        /// receives the selection.
        /// </summary>
        public Result OnExpireDateFormulaPopup()
        {
            Result res = Result.Success;
            string sEBexpireDateFormulaField = "ExpirationDateFormula";
            VContext.Session[this.SessionPopupSource] = VContext.SourceID;
            res = this.CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet", new EventDelegate(this.OnExpireDateFormulaPopupClosed), "Welririx.CDR.Building.BuildingApplication", sEBexpireDateFormulaField, "Formula Popup",
 1859, 1860, 1861);
            return res;
        }

        /// <summary>
        /// Takes the calling control's ID from the session and removes it, stores a selected key
        /// above 1 as the application type's expiration date formula handler, and shows the first
        /// selected row's "dispName" in that control.
        /// </summary>
        public Result OnExpireDateFormulaPopupClosed(params object[] val)
        {
            string searchResponseControlId = "";
            IApplicationType appTypeObj;
            appTypeObj = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
            if (VContext.Session[SessionPopupSource] != null)
            {
                searchResponseControlId = (string)VContext.Session[SessionPopupSource];
                VContext.Session.Remove(SessionPopupSource);
            }

            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState grid = val[0] as GridState;
                if (grid != null && grid.SelectedKey != null)
                {
                    int sKey = int.Parse(grid.SelectedKey.ToString());
                    if (sKey > 1)  //this prevents the NoDataFound result, which causes transaction issue
                    {
                        // appTypeObj comes from CompList without a null check, so this step needs
                        // the application type component, which the add and change handlers
                        // create.
                        appTypeObj.ExpirationDateFormula.HandlerKey = sKey;
                    }
                    if (searchResponseControlId != null)
                        return SetControlValue(searchResponseControlId, grid.SelectedRows[0].Cells["dispName"].Value.ToString());
                }
            }
            return Result.Success;
        }
    }
        #endregion
}
