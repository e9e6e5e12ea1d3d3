/*
 * Handles the status-check part of the building process manager applet: it shows the grid view for
 * the chosen check type, copies a popup selection back into the page, and saves or deletes
 * status-check rows. Grid add and update events enter through BindAddedGridRows and
 * BindUpdatedGridRows. Those send LicenseGroupTypes grids to the base class and every other grid
 * to AddGridRows or UpdateGridRows. The save and delete paths look up the current status check in
 * CompList under m_BldgProcessStateStatusCheck and dispatch on its CheckType. When that status
 * check IsLoaded, each per-type delete and the condition add/update writes to the database inside
 * a transaction on the row component; otherwise they change only the in-memory collection on the
 * status check.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using CDRCommonApplet;
using Welririx.Core;
using Welririx.Core.Documents;
using Welririx.Core.Parameters;
using Welririx.Core.Search;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;


namespace Welririx.CDR.Building
{
    public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
    {
        #region [ Methods ]

        /// <summary>
        /// Swaps the status check grid view to the one that belongs to the given check type.
        /// </summary>
        /// <param name="nCheckType"></param>
        /// <returns></returns>
        private Result CheckTypeSwap(BuildingProcessStateCheckType nCheckType)
        {
            // Every case below reassigns sr, so this initial value is never returned; the method
            // returns whatever SwapView reports for the chosen view.
            Result sr = Result.Success;

            // Each case loads a different .ascx under PagePath into the same container,
            // uccCheckTypeGridSwap, so only one check-type view is shown at a time. For example,
            // Fee replaces whatever view was there with BldgProcessManagerStatusCheckFee.ascx.
            switch (nCheckType)
            {
                case BuildingProcessStateCheckType.ConditionApproval:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerStatusCheckConditionApproval.ascx"); //ConditionApproval UI
                    break;

                case BuildingProcessStateCheckType.ConditionUnApproved:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerStatusCheckConditionUnapproved.ascx"); //ConditionUnApproved UI
                    break;

                case BuildingProcessStateCheckType.Fee:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerStatusCheckFee.ascx"); //Fee UI
                    break;

                case BuildingProcessStateCheckType.Inspection:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerStatusCheckInspection.ascx"); //Inspection UI
                    break;

                case BuildingProcessStateCheckType.Review:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerStatusCheckReview.ascx"); //Review UI
                    break;

                case BuildingProcessStateCheckType.ContractorLicense:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerStatusCheckContractorLicense.ascx"); //License UI
                    break;

                case BuildingProcessStateCheckType.OpenCase:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerStatusCheckOpenCase.ascx"); //OpenCase UI
                    break;
                case BuildingProcessStateCheckType.Formula:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerStatusCheckFormula.ascx"); //Formula UI
                    break;
                // NoneSelected gets its own message view, which differs from the empty-grid view
                // the default branch uses for any CheckType value not named above.
                case BuildingProcessStateCheckType.NoneSelected:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerStatusCheckNoneMessage.ascx");
                    break;
                default:
                    sr = SwapView("uccCheckTypeGridSwap", base.PagePath + "/BldgProcessManagerCheckTypeGridEmpty.ascx");
                    break;
            }

            // Set after the switch whatever SwapView returned, so a failed swap still sets
            // PerformToWindow.
            base.PerformToWindow = true;

            return sr;
        }

        /// <summary>
        /// Closing the user type window needs to capture the applet view and the appropriate grid
        /// </summary>
        /// <returns></returns>
        public Result AllCheckTypePopupClosed(params object[] val)
        {
			// Only a GridState passed as the first argument is handled. Any other call, including
			// one with no arguments, does nothing and still returns Success.
			if (val != null && val.Length > 0 && val[0] is GridState)
			{
				GridState grid = val[0] as GridState;

				// Nothing happens unless the popup grid has at least one selected row.
				if (grid != null && grid.SelectedRows.Count > 0)
                {
                    // The session entry named by SessionPopupSource holds the name of the control
                    // that receives the value. It is read and then removed at once, so a later
                    // popup close cannot pick up the same target.
                    string sName = (string)base.VContext.Session[this.SessionPopupSource];
                    base.VContext.Session.Remove(this.SessionPopupSource);

                    // The current status check decides which column of the popup grid holds the
                    // code to copy back.
                    IProcessStateStatusCheck isc = (IProcessStateStatusCheck)this.CompList.GetByID(m_BldgProcessStateStatusCheck);
                    if (isc != null)
                    {
                        // Declared outside the loop so that its final value is the column index
                        // found. When no column matches, it ends equal to grid.Columns.Count.
                        int ncheckTypeKey = 0;

                        // This method assumes that the grid, which ever view found will have the specific column for the checktype passed
                        //Need to do this in case the order of the columns changes.
                        for (ncheckTypeKey = 0; ncheckTypeKey < grid.Columns.Count; ncheckTypeKey++)
                        {
                            // For check types other than condition, inspection and review, no
                            // branch can break, so the loop runs through every column. With a
                            // four-column popup and a Fee check, for example, ncheckTypeKey ends
                            // at 4.
                            if ((isc.CheckType == BuildingProcessStateCheckType.ConditionUnApproved) || (isc.CheckType == BuildingProcessStateCheckType.ConditionApproval))
                            {
                                if (grid.Columns[ncheckTypeKey].ID == "ConditionType.Code") break;
                            }
                            else if (isc.CheckType == BuildingProcessStateCheckType.Inspection)
                            {
                                if (grid.Columns[ncheckTypeKey].ID == "InspectionType.Code") break;
                            }
                            else if (isc.CheckType == BuildingProcessStateCheckType.Review)
                            {
                                if (grid.Columns[ncheckTypeKey].ID == "ReviewType.Code") break;
                            }
                        }

                        // Only the first selected row is used. Any other selected rows are
                        // ignored. Nothing is copied when no column matches the check type.
                        if (ncheckTypeKey < grid.Columns.Count)
                            base.SetControlValue(sName, Converter.CastToString(grid.SelectedRows[0].Cells[ncheckTypeKey].Value));

                        // Was the selection made from a non-blank row?
                        if (int.Parse(grid.SelectedKey.ToString()) > 1)
                        {
                            // Reached only when SelectedKey parses to more than 1, for example 5.
                            // A key of 1 skips this block, and a key that is not an integer makes
                            // int.Parse throw.
                            GridState G = null;
                            // The target grid is chosen by check type in the same way as the
                            // column search above. For any other check type G stays null and
                            // nothing is written.
                            if ((isc.CheckType == BuildingProcessStateCheckType.ConditionUnApproved) || (isc.CheckType == BuildingProcessStateCheckType.ConditionApproval))
                            {
                                //Get Conditions Grid
                                G = FindGridState("gCheckTypeCond");
                            }
                            else if (isc.CheckType == BuildingProcessStateCheckType.Inspection)
                            {
                                //Get Inspection Grid
                                G = FindGridState("gCheckTypeInspection");
                            }
                            else if (isc.CheckType == BuildingProcessStateCheckType.Review)
                            {
                                //Get Review Grid
                                G = FindGridState("gCheckTypeReview");
                            }

                            // Copies the popup's selected key into the first column of the
                            // _EDITOR_RECORD_ row of the matching check-type grid.
                            if (G != null)
                            {
                                //_EDITOR_RECORD_ is the gridState variable name for record editor.
                                G.SetCellValue("_EDITOR_RECORD_", G.Columns[0], grid.SelectedKey);
                            }
                        }
                    }
                }
            }

            // Returns Success on every path, including when no row was selected or no column
            // matched.
            return Result.Success;
        }

        /// <summary>
        /// Grids whose Bind ends in LicenseGroupTypes keep the base add behaviour and its bContinue
        /// value. Every other grid gets bContinue true and goes through this class's AddGridRows.
        /// </summary>
        protected override Result BindAddedGridRows(GridState grid, out bool bContinue)
        {
            if (grid.Bind.EndsWith("LicenseGroupTypes"))
            {
                return base.BindAddedGridRows(grid, out bContinue);
            }

            bContinue = true;

            return this.AddGridRows(grid);
        }

        /// <summary>
        /// Mirrors BindAddedGridRows for edited rows: LicenseGroupTypes grids go to the base, and
        /// all others go to UpdateGridRows with bContinue true.
        /// </summary>
        protected override Result BindUpdatedGridRows(GridState grid, out bool bContinue)
        {
            if (grid.Bind.EndsWith("LicenseGroupTypes"))
            {
                return base.BindUpdatedGridRows(grid, out bContinue);
            }

            bContinue = true;

            return this.UpdateGridRows(grid);
        }

        /// <summary>
        /// Runs up to three independent steps. The check-type save runs whenever the status check
        /// exists, whichever grid raised the event. The application-type process-state save runs
        /// when Bind ends in m_ApProcessStateColl. The duplicate-checked license add runs when Bind
        /// ends in LicenseGroupTypes. Each step that runs replaces sr, so the returned result comes
        /// from the last step that ran.
        /// </summary>
        protected override Result AddGridRows(GridState grid)
        {
            Result sr = Result.Success;

            IProcessStateStatusCheck isc = (IProcessStateStatusCheck)this.CompList.GetByID(m_BldgProcessStateStatusCheck);

            if (isc != null)
            {
                // Passing true selects the add path; for AddConditionCheckType that means reading
                // AddedRows. ContractorLicense, Formula and NoneSelected have no branch here and
                // leave sr unchanged.
                if ((isc.CheckType == BuildingProcessStateCheckType.ConditionApproval) || (isc.CheckType == BuildingProcessStateCheckType.ConditionUnApproved))
                {
                    sr = AddConditionCheckType(true);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.Fee)
                {
                    sr = AddFeeCheckType(true);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.Inspection)
                {
                    sr = AddInspectionCheckType(true);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.Review)
                {
                    sr = AddReviewCheckType(true);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.OpenCase)
                {
                    sr = AddOpenCaseCheckType(true);
                }
            }

            // Runs whatever the check-type step above returned, and replaces its result when the
            // grid binding matches.
            if (grid.Bind.EndsWith(m_ApProcessStateColl))       sr = this.OnBldgApTypeProcessStateAddUpdate(true);

            if (grid.Bind.EndsWith("LicenseGroupTypes"))
            {
                ILicenseGroup iLicenseGroup = (ILicenseGroup)this.CompList.GetByID(BldgProcessManagerApplet.m_LicGroup);

                if (iLicenseGroup != null)
                {
                    // The error is attached to a field key built from the tab grid name plus
                    // "!GDColContractorLicenseType", so the message shows against the license-type
                    // column.
                    string sTabGrid = this.GetGridName("gLicenseGroupTypes");
                    string sFieldKey = sTabGrid + "!GDColContractorLicenseType";
                    string sErrorMsg = "";
                    bool flag = false;
                    // Only the first added row is examined, so AddedRows must hold at least one
                    // row, and its license-type cell value must be non-null for ToString.
                    string sLicenseType = grid.AddedRows[0].Cells["GDColContractorLicenseType"].Value.ToString();
                    // The cell value is unboxed straight to short, so the cell must hold a boxed
                    // short; a boxed int or other type fails the cast.
                    short sGroupNumber = (short)grid.AddedRows[0].Cells["GDColGroupNumber"].Value;

                    // A row counts as a duplicate when an existing entry has both the same license
                    // code and the same group number. For example, code EL in group 2 already
                    // present gives the message "EL already present for group 2." The search stops
                    // at the first match.
                    foreach (ILicenseGroupType ilgt in iLicenseGroup.LicenseGroupTypes)
                    {
                        if ((sLicenseType == ilgt.ContractorLicenseType.Code) && (sGroupNumber == ilgt.GroupNumber))
                        {
                            flag = true;
                            sErrorMsg += sLicenseType + " already present for group " + sGroupNumber + ".";
                            break;
                        }
                    }
                    // A duplicate only sets the validation message and skips AddContractorLicense.
                    // sr keeps the result of the earlier steps, so this method does not itself
                    // return a failure for it.
                    if (flag)
                    {
                        base.SetValidationMessage(sFieldKey, sErrorMsg);
                    }
                    else
                    {
                        sr = this.AddContractorLicense(true, grid);
                    }
                }
            }

            return sr;
        }

        /// <summary>
        /// Performs the same three steps as AddGridRows but for edited rows: the helpers get false,
        /// and the license duplicate check reads UpdatedRows[0].
        /// </summary>
        protected override Result UpdateGridRows(GridState grid)
        {
            Result sr = Result.Success;

            IProcessStateStatusCheck isc = (IProcessStateStatusCheck)this.CompList.GetByID(m_BldgProcessStateStatusCheck);
            if (isc != null)
            {
                if ((isc.CheckType == BuildingProcessStateCheckType.ConditionApproval) || (isc.CheckType == BuildingProcessStateCheckType.ConditionUnApproved))
                {
                    sr = AddConditionCheckType(false);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.Fee)
                {
                    sr = AddFeeCheckType(false);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.Inspection)
                {
                    sr = AddInspectionCheckType(false);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.Review)
                {
                    sr = AddReviewCheckType(false);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.OpenCase)
                {
                    sr = AddOpenCaseCheckType(false);
                }
            }

            // As in AddGridRows, this runs after the check-type step and replaces its result;
            // false selects the update variant.
            if (grid.Bind.EndsWith(m_ApProcessStateColl))       sr = this.OnBldgApTypeProcessStateAddUpdate(false);

            if (grid.Bind.EndsWith("LicenseGroupTypes"))
            {
                ILicenseGroup iLicenseGroup = (ILicenseGroup)this.CompList.GetByID(BldgProcessManagerApplet.m_LicGroup);

                if (iLicenseGroup != null)
                {
                    string sTabGrid = this.GetGridName("gLicenseGroupTypes");
                    string sFieldKey = sTabGrid + "!GDColContractorLicenseType";
                    string sErrorMsg = "";
                    bool flag = false;
                    // Reading UpdatedRows[0] requires at least one edited row, and only that first
                    // row is checked.
                    string sLicenseType = grid.UpdatedRows[0].Cells["GDColContractorLicenseType"].Value.ToString();
                    // The same boxed-short requirement on the group number cell applies here as on
                    // the add path.
                    short sGroupNumber = (short)grid.UpdatedRows[0].Cells["GDColGroupNumber"].Value;

                    foreach (ILicenseGroupType ilgt in iLicenseGroup.LicenseGroupTypes)
                    {
                        if ((sLicenseType == ilgt.ContractorLicenseType.Code) && (sGroupNumber == ilgt.GroupNumber))
                        {
                            flag = true;
                            sErrorMsg += sLicenseType + " already present for group " + sGroupNumber + ".";
                            break;
                        }
                    }
                    if (flag)
                    {
                        // A match only sets the message; otherwise AddContractorLicense runs with
                        // false, which selects its update path.
                        base.SetValidationMessage(sFieldKey, sErrorMsg);
                    }
                    else
                    {
                        sr = this.AddContractorLicense(false, grid);
                    }          
                }
            }

            return sr;
        }

        /// <summary>
        /// Deletes one status-check row for the current check type. Each branch reads the grid
        /// whose control name contains its grid name, takes only the first deleted key, and calls
        /// the matching Delete...StatusCheck. A missing grid or an empty DeletedKeys list returns
        /// error 100 at once. A missing status check, or a type with no branch, returns Success.
        /// </summary>
        public Result OnCheckTypeGridDelete()
        {
            // Process State Status Check grid delete only works for Fees, Conditions, Reviews, Inspections and Open Cases.
            Result sr = Result.Success;

            IProcessStateStatusCheck isc = (IProcessStateStatusCheck)this.CompList.GetByID(m_BldgProcessStateStatusCheck);

            if (isc != null)
            {
                if ((isc.CheckType == BuildingProcessStateCheckType.ConditionApproval) || (isc.CheckType == BuildingProcessStateCheckType.ConditionUnApproved))
                {
                    GridState G = (GridState)base.GetControlValueContaining("gCheckTypeCond");
                    if (G == null || G.DeletedKeys.Count == 0) return new Result(100L, ResultSeverity.Error, "Could not find grid deleted keys in control list");
                    // The key is unboxed straight to int, so DeletedKeys must hold boxed ints; any
                    // further deleted keys are ignored.
                    int nDeletedKey = (int)G.DeletedKeys[0];

                    sr = DeleteConditionStatusCheck(nDeletedKey);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.Fee)
                {
                    GridState G = (GridState)base.GetControlValueContaining("gCheckTypeFee");
                    if (G == null || G.DeletedKeys.Count == 0) return new Result(100L, ResultSeverity.Error, "Could not find grid deleted keys in control list");
                    int nDeletedKey = (int)G.DeletedKeys[0];

                    sr = DeleteFeeStatusCheck(nDeletedKey);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.Inspection)
                {
                    GridState G = (GridState)base.GetControlValueContaining("gCheckTypeInspection");
                    if (G == null || G.DeletedKeys.Count == 0) return new Result(100L, ResultSeverity.Error, "Could not find grid deleted keys in control list");
                    int nDeletedKey = (int)G.DeletedKeys[0];

                    sr = DeleteInspectionStatusCheck(nDeletedKey);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.Review)
                {
                    GridState G = (GridState)base.GetControlValueContaining("gCheckTypeReview");
                    if (G == null || G.DeletedKeys.Count == 0) return new Result(100L, ResultSeverity.Error, "Could not find grid deleted keys in control list");
                    int nDeletedKey = (int)G.DeletedKeys[0];

                    sr = DeleteReviewStatusCheck(nDeletedKey);
                }
                else if (isc.CheckType == BuildingProcessStateCheckType.OpenCase)
                {
                    // Open cases read the gOpenCheckTypeStatus grid, not one named gCheckType....
                    GridState G = (GridState)base.GetControlValueContaining("gOpenCheckTypeStatus");
                    if (G == null || G.DeletedKeys.Count == 0) return new Result(100L, ResultSeverity.Error, "Could not find grid deleted keys in control list");
                    int nDeletedKey = (int)G.DeletedKeys[0];

                    sr = DeleteOpenCaseStatusCheck(nDeletedKey);
                }
            }

            return sr;
        }

        /// <summary>
        /// Removes one open-case status check. When the parent IsLoaded, a fresh component is
        /// loaded by key and deleted in a transaction, and the collection entry is removed before
        /// the commit. When the parent is not loaded, only the collection entry is removed and no
        /// database call is made.
        /// </summary>
        private Result DeleteOpenCaseStatusCheck(int nDeletedKey)
        {
            Result sr = Result.Success;

            IProcessStateStatusCheck isc = (IProcessStateStatusCheck)this.CompList.GetByID(m_BldgProcessStateStatusCheck);
            if (isc != null)
            {                //Remove open case check from collection, the open case checks that are suppose to be in the collection were
                //retrieved from database for the specified key.

                if (isc.IsLoaded)
                {
                    IProcessStateCaseStatusCheck ocsc = (IProcessStateCaseStatusCheck)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateCaseStatusCheck", null, this.CurrentUser);

                    if (ocsc != null)
                    {
                        ocsc.ProcessStateCaseStatusCheckKey = nDeletedKey;
                        // If the load by key fails, no transaction is begun and the load error is
                        // returned.
                        sr = ocsc.LoadByKey();

                        if (sr.IsSuccess)
                        {
                            sr = ocsc.BeginTransaction();
                            if (sr.IsSuccess)
                            {
                                // The collection entry is removed only after the database delete
                                // succeeds, so a failed delete is rolled back and the collection
                                // keeps the entry.
                                sr = ocsc.Delete();

                                if (sr.IsSuccess)
                                {
                                    sr = isc.ProcessStateCaseStatusChecks.RemoveByKey(nDeletedKey);
                                }
                            }

                            // The commit happens only when both the database delete and the
                            // collection removal succeeded. Otherwise the transaction is rolled
                            // back, and sr keeps the original error.
                            if (sr.IsSuccess)
                            {
                                // The grid refresh runs after the commit call whatever the commit
                                // returned, and sr then holds the commit result.
                                sr = ocsc.CommitTransaction();
                                this.OnBldgProcessStateRefreshGrid();
                            }
                            else
                            {
                                ocsc.RollBackTransaction();
                            }
                        }
                    }
                }
                else
                {
                    // Unloaded parent: removing the entry from the in-memory collection is the
                    // whole delete.
                    sr = isc.ProcessStateCaseStatusChecks.RemoveByKey(nDeletedKey);
                }
            }

            return sr;
        }

        /// <summary>
        /// Follows the same load, delete, remove, then commit-or-rollback sequence as
        /// DeleteOpenCaseStatusCheck, applied to ProcessStateConditionStatusCheck and the
        /// ProcessStateConditionStatusChecks collection.
        /// </summary>
        private Result DeleteConditionStatusCheck(int nDeletedKey)
        {
            Result sr = Result.Success;

            IProcessStateStatusCheck isc = (IProcessStateStatusCheck)this.CompList.GetByID(m_BldgProcessStateStatusCheck);
            if (isc != null)
            {                //Remove condition check from collection, the condition checks that are suppose to be in the collection were
                //retrieved from database for the specified key.

                if (isc.IsLoaded)
                {
                    IProcessStateConditionStatusCheck icsc = (IProcessStateConditionStatusCheck)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateConditionStatusCheck", null, this.CurrentUser);

                    if (icsc != null)
                    {
                        icsc.ProcessStateConditionStatusCheckKey = nDeletedKey;
                        sr = icsc.LoadByKey();

                        if (sr.IsSuccess)
                        {
                            sr = icsc.BeginTransaction();
                            if (sr.IsSuccess)
                            {
                                sr = icsc.Delete();

                                if (sr.IsSuccess)
                                {
                                    sr = isc.ProcessStateConditionStatusChecks.RemoveByKey(nDeletedKey);
                                }
                            }

                            if (sr.IsSuccess)
                            {
                                sr = icsc.CommitTransaction();
                                // The refresh follows the commit call whatever the commit
                                // returned; sr then holds the commit result.
                                this.OnBldgProcessStateRefreshGrid();
                            }
                            else
                            {
                                icsc.RollBackTransaction();
                            }
                        }
                    }
                }
                else
                {
                    // Unloaded parent: only the in-memory condition-check collection changes.
                    sr = isc.ProcessStateConditionStatusChecks.RemoveByKey(nDeletedKey);
                }
            }

            return sr;
        }

        /// <summary>
        /// Follows the same load, delete, remove, then commit-or-rollback sequence, applied to
        /// ProcessStateFeeStatusCheck and the ProcessStateFeeStatusChecks collection.
        /// </summary>
        private Result DeleteFeeStatusCheck(int nDeletedKey)
        {
            Result sr = Result.Success;

            IProcessStateStatusCheck isc = (IProcessStateStatusCheck)this.CompList.GetByID(m_BldgProcessStateStatusCheck);
            if (isc != null)
            {                //Remove fee check from collection, the fee checks that are suppose to be in the collection were
                //retrieved from database for the specified key.

                if (isc.IsLoaded)
                {
                    IProcessStateFeeStatusCheck ifc = (IProcessStateFeeStatusCheck)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateFeeStatusCheck", null, this.CurrentUser);

                    if (ifc != null)
                    {
                        ifc.ProcessStateFeeStatusCheckKey = nDeletedKey;
                        sr = ifc.LoadByKey();

                        if (sr.IsSuccess)
                        {
                            sr = ifc.BeginTransaction();
                            if (sr.IsSuccess)
                            {
                                sr = ifc.Delete();

                                if (sr.IsSuccess)
                                {
                                    sr = isc.ProcessStateFeeStatusChecks.RemoveByKey(nDeletedKey);
                                }
                            }

                            if (sr.IsSuccess)
                            {
                                sr = ifc.CommitTransaction();
                                this.OnBldgProcessStateRefreshGrid();
                            }
                            else
                            {
                                ifc.RollBackTransaction();
                            }
                        }
                    }
                }
                else
                {
                    // Unloaded parent: only the in-memory fee-check collection changes.
                    sr = isc.ProcessStateFeeStatusChecks.RemoveByKey(nDeletedKey);
                }
            }

            return sr;
        }

        /// <summary>
        /// Follows the same load, delete, remove, then commit-or-rollback sequence, applied to
        /// ProcessStateInspectionStatusCheck.
        /// </summary>
        private Result DeleteInspectionStatusCheck(int nDeletedKey)
        {
            Result sr = Result.Success;

            IProcessStateStatusCheck isc = (IProcessStateStatusCheck)this.CompList.GetByID(m_BldgProcessStateStatusCheck);
            if (isc != null)
            {                //Remove inspection check from collection, the inspection checks that are suppose to be in the collection were
                //retrieved from database for the specified key.

                if (isc.IsLoaded)
                {
                    IProcessStateInspectionStatusCheck ii = (IProcessStateInspectionStatusCheck)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateInspectionStatusCheck", null, this.CurrentUser);

                    if (ii != null)
                    {
                        ii.ProcessStateInspectionStatusCheckKey = nDeletedKey;
                        sr = ii.LoadByKey();

                        if (sr.IsSuccess)
                        {
                            sr = ii.BeginTransaction();
                            if (sr.IsSuccess)
                            {
                                sr = ii.Delete();

                                if (sr.IsSuccess)
                                {
                                    // Inspection checks live in the collection named
                                    // ProcessStateInspStatusChecks.
                                    sr = isc.ProcessStateInspStatusChecks.RemoveByKey(nDeletedKey);
                                }
                            }

                            if (sr.IsSuccess)
                            {
                                sr = ii.CommitTransaction();
                                this.OnBldgProcessStateRefreshGrid();
                            }
                            else
                            {
                                ii.RollBackTransaction();
                            }
                        }
                    }
                }
                else
                {
                    sr = isc.ProcessStateInspStatusChecks.RemoveByKey(nDeletedKey);
                }
            }

            return sr;
        }

        /// <summary>
        /// Follows the same load, delete, remove, then commit-or-rollback sequence, applied to
        /// ProcessStateReviewStatusCheck and the ProcessStateReviewStatusChecks collection.
        /// </summary>
        private Result DeleteReviewStatusCheck(int nDeletedKey)
        {
            Result sr = Result.Success;

            IProcessStateStatusCheck isc = (IProcessStateStatusCheck)this.CompList.GetByID(m_BldgProcessStateStatusCheck);
            if (isc != null)
            {                //Remove review check from collection, the review checks that are suppose to be in the collection were
                //retrieved from database for the specified key.

                if (isc.IsLoaded)
                {
                    IProcessStateReviewStatusCheck ir = (IProcessStateReviewStatusCheck)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateReviewStatusCheck", null, this.CurrentUser);

                    if (ir != null)
                    {
                        ir.ProcessStateReviewStatusCheckKey = nDeletedKey;
                        sr = ir.LoadByKey();

                        if (sr.IsSuccess)
                        {
                            sr = ir.BeginTransaction();
                            if (sr.IsSuccess)
                            {
                                sr = ir.Delete();

                                if (sr.IsSuccess)
                                {
                                    sr = isc.ProcessStateReviewStatusChecks.RemoveByKey(nDeletedKey);
                                }
                            }

                            if (sr.IsSuccess)
                            {
                                sr = ir.CommitTransaction();
                                this.OnBldgProcessStateRefreshGrid();
                            }
                            else
                            {
                                ir.RollBackTransaction();
                            }
                        }
                    }
                }
                else
                {
                    // Unloaded parent: only the in-memory review-check collection changes.
                    sr = isc.ProcessStateReviewStatusChecks.RemoveByKey(nDeletedKey);
                }
            }

            return sr;
        }

        /// <summary>
        /// Saves added rows (bAdd true) or edited rows (bAdd false) of the gCheckTypeCond grid as
        /// condition status checks, in row order, stopping at the first failing result. For each
        /// row it finds or builds a component, copies every cell into it by column Bind, fixes up
        /// the condition type and validates it. It then stores the component in the parent's
        /// collection when the parent is not loaded, or writes it to the database in a transaction
        /// when it is. A missing status check or grid returns Success.
        /// </summary>
        private Result AddConditionCheckType(bool bAdd)
        {
            Result sr = Result.Success;
            // Keeps the ValidateConditions result apart from sr, so a failed or NoDataFound
            // validation blocks that row's save without becoming the method's returned result.
            Result srNoData = Result.Success;

            IProcessStateStatusCheck iasc = (IProcessStateStatusCheck)this.CompList.GetByID(BldgProcessManagerApplet.m_BldgProcessStateStatusCheck);

            GridState grid = FindGridState("gCheckTypeCond");
            if ((iasc != null) && (grid != null))
            {
                if (iasc != null)
                {
                    if (sr.IsSuccess)
                    {
                        try
                        {
                            //AddedRows
                            IEnumerator enumRows;
                            // AddedRows is read for adds and UpdatedRows for edits; the rest of
                            // the loop handles both.
                            if (bAdd) enumRows = grid.AddedRows.GetEnumerator();
                            else enumRows = grid.UpdatedRows.GetEnumerator();
                            
                            while (sr.IsSuccess && enumRows.MoveNext())
                            {
                                GridState.GridRow row = (GridState.GridRow)enumRows.Current;

                                // A new component is created for every row. For an add it stays as
                                // the empty record that the cells fill.
                                IProcessStateConditionStatusCheck icsc = (IProcessStateConditionStatusCheck)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateConditionStatusCheck", null, this.CurrentUser);

                                if (sr.IsSuccess && icsc != null)
                                {
                                    if (bAdd == false)
                                    {
                                        int nCSCKey = 0;
                                        // For edits, the gcKey cell gives the existing record's
                                        // key. A key below 1 leaves the new component in place,
                                        // and a key that is not an integer makes int.Parse throw
                                        // into the catch below.
                                        GridState.GridCell cell = row.Cells["gcKey"];

                                        nCSCKey = int.Parse(cell.Value.ToString());
                                        if (nCSCKey >= 1)
                                        {
                                            // Make sure component is loaded
                                            if (iasc.IsLoaded)
                                            {
                                                // Loaded parent: the record is re-read from the
                                                // database by its key.
                                                icsc.ProcessStateConditionStatusCheckKey = nCSCKey;
                                                sr = icsc.LoadByKey();
                                            }
                                            else
                                            {
                                                //The key passed was not active, and instead we need to find the active one
                                                IComponent iFindComp = null;
                                                // Unloaded parent: the component with this key is
                                                // looked up in the in-memory collection and, if
                                                // found, is edited directly in place of the new one.
                                                sr = grid.FindSelectedComponent(nCSCKey, iasc.ProcessStateConditionStatusChecks, out iFindComp);
                                                if (iFindComp != null)
                                                {
                                                    icsc = (IProcessStateConditionStatusCheck)iFindComp;
                                                }
                                            }
                                        }
                                    }

                                    // A row whose condition type and approval codes already equal
                                    // the component's values is accepted and skipped, with no
                                    // property copy, validation or save. The cells are cast to
                                    // string, so a non-string value throws into the catch below.
                                    if ((icsc.ConditionType.Code == (string)row.Cells["gcConditionType"].Value) &&
                                        (icsc.ApprovalCode.Code == (string)row.Cells["gcApproval"].Value))
                                    {
                                        grid.AcceptEdits();
                                        continue;
                                    }

                                    // Loop through our Cells and insert or update the data
                                    IEnumerator enumCells = row.Cells.GetEnumerator();
                                    // Each cell value is set on the property named by its column's
                                    // Bind. The first failing SetProperty stops the copy and,
                                    // through the outer while condition, the whole row loop.
                                    while (sr.IsSuccess && enumCells.MoveNext())
                                    {
                                        sr = icsc.SetProperty(((GridState.GridCell)enumCells.Current).Column.Bind, ((GridState.GridCell)enumCells.Current).Value);
                                    }

                                    if (sr.IsSuccess)
                                    {
                                        // A condition type code that is empty or exactly one space
                                        // counts as none: the type is cleared and its key set to
                                        // 1. Any other code gets the parent process state's
                                        // application type; code "EX", for example, keeps its code
                                        // and gains that application type.
                                        if ((icsc.ConditionType.Code.Length > 0) &&
                                            (icsc.ConditionType.Code.CompareTo(" ") != 0))
                                            icsc.ConditionType.ApplicationType = iasc.ProcessState.ApplicationType;
                                        else
                                        {
                                            icsc.ConditionType.Clear();
                                            icsc.ConditionType.ConditionTypeKey = 1;
                                        }

                                        // A failing or NoDataFound validation skips the save for
                                        // this row. Because sr is untouched, the loop moves on to
                                        // the next row and the method can still return Success.
                                        srNoData = ValidateConditions(icsc, iasc, bAdd);

                                        if (sr.IsSuccess && srNoData.IsSuccess && !srNoData.IsNoDataFound)
                                        {
                                            // Unloaded parent: an add takes the next key from
                                            // NextProcessStateStatusCheckKey and joins the
                                            // collection. An edit was already applied to the
                                            // component itself, so only the grid edits are
                                            // accepted.
                                            if (iasc.IsLoaded == false)
                                            {
                                                if (bAdd)
                                                {
                                                    icsc.ProcessStateConditionStatusCheckKey = this.NextProcessStateStatusCheckKey;
                                                    sr = iasc.ProcessStateConditionStatusChecks.Add(icsc);
                                                }

                                                // Accept the changes and update the grid
                                                grid.AcceptEdits();
                                                grid.Refresh(true);
                                            }
                                            else
                                            {
                                                // Because the parent was loaded, we can assume that it is getting saved and its key is already known.
                                                // However, this change was done after the saved parent was loaded, so the delete key is set to 0 which
                                                // makes parent.Save look for an update, which results in no update done since this collection was not
                                                // loaded from the database.  This change fixes that.
                                                icsc.ProcessStateStatusCheck.ProcessStateStatusCheckKey = iasc.ProcessStateStatusCheckKey;

                                                // Add path: the database insert and commit come
                                                // first, and the component joins the collection only
                                                // after a successful commit.
                                                if (bAdd)
                                                {
                                                    // Save the condition check to the database
                                                    sr = icsc.BeginTransaction();
                                                    if (sr.IsSuccess)
                                                    {
                                                        sr = icsc.Add();
                                                        if (sr.IsSuccess)
                                                        {
                                                            // The commit result replaces sr. After a failed
                                                            // commit the component stays out of the collection
                                                            // and the grid edits are not accepted.
                                                            sr = icsc.CommitTransaction();
                                                            if (sr.IsSuccess)
                                                            {
                                                                // Add the condition check to our collection for the applet UI
                                                                sr = iasc.ProcessStateConditionStatusChecks.Add(icsc);

                                                                // Accept the changes and update the grid
                                                                grid.AcceptEdits();
                                                                grid.Refresh(true);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // sr keeps the Add failure.
                                                            icsc.RollBackTransaction();
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Save the condition check to the database
                                                    sr = icsc.BeginTransaction();
                                                    if (sr.IsSuccess)
                                                    {
                                                        // Edit path: after a successful commit the parent is
                                                        // reloaded by key before the grid is refreshed, and
                                                        // the reload result becomes sr.
                                                        sr = icsc.Update();
                                                        if (sr.IsSuccess)
                                                        {
                                                            sr = icsc.CommitTransaction();
                                                            if (sr.IsSuccess)
                                                            {
                                                                sr = iasc.LoadByKey(); //Refresh Grid.
                                                                // Accept the changes and update the grid
                                                                grid.AcceptEdits();
                                                                grid.Refresh(true);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // As for adds, sr keeps the Update failure.
                                                            icsc.RollBackTransaction();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        catch (Exception e)
                        {
                            // Any exception while processing rows ends the loop and is returned as
                            // Fatal result 30138, carrying both the exception message and the
                            // exception itself.
                            sr = new Result(30138, ResultSeverity.Fatal, "Exception adding grid data. " + e.Message, e);
                        }
                    }
                }
            }

            // Returns the last result set in the loop, or Success when no row needed work.
            return sr;
        }

        #endregion
     }
}
