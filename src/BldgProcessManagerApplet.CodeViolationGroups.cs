/*
 * Edits the links between inspection or review types and code violation groups for one application
 * type, opens a review type picker popup, and adds process manager tree nodes and detail type
 * grids. Each add or update handler takes the link component registered in CompList, or a new one,
 * along with the registered collection and a fresh group component. It then reads the single
 * changed grid row and, inside one transaction, sets the dates, validates the type, confirms the
 * group loads and checks for a duplicate pair before writing. It then commits or rolls back,
 * reloads the collection by the "AppTypeKey" state value and refreshes the grid. The popup keeps
 * its source control ID in session between CVReviewTypePopup and CVReviewTypePopupClosed, and the
 * closed callback can register a link component that the review handlers then reuse.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Welririx.Core;
using Welririx.Core.Exceptions;
using Welririx.Core.Integration;
using Welririx.Core.Business;
using Welririx.Persistence;
using Welririx.Security;
using Welririx.Sql.Database;
using Welririx.Integration;
using Welririx.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;
using CDRCommonApplet;

namespace Welririx.CDR.Building
{
    public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
    {
        #region Event Handlers

        /// <summary>
        /// Saves the one edited row of the grid whose ID contains "grInspTypeCVGrps" back to its
        /// inspection type link. Problems are reported through message boxes, and the method
        /// returns the last Result it produced. The link component registered under
        /// m_InspTypeCVGroupId is reused when present, so loading a row replaces whatever it held;
        /// it is cleared again before returning.
        /// </summary>
        public Result InspCVGrpUpdate()
        {
            Result rslt = Result.Success;
            IInspectionTypeCodeViolationGroup comp = (IInspectionTypeCodeViolationGroup)CompList.GetByID(m_InspTypeCVGroupId);
            if (comp == null)
            {
                // With no registered link component, a new one is made; it is not added to
                // CompList here.
                comp = (IInspectionTypeCodeViolationGroup)NewComponent("Welririx.CDR.Building.InspectionTypeCodeViolationGroup", CurrentUser);
            }
            // The collection must already be registered; without it nothing is saved and "Unable
            // to load all components." is shown.
            IInspectionTypeCodeViolationGroupCollection coll = (IInspectionTypeCodeViolationGroupCollection)CompList.GetByID(m_InspTypeCVGroupCollId);
            // This fresh group component is used only to confirm that the group code typed in the
            // row loads.
            ICodeViolationGroup comp1 = (ICodeViolationGroup)NewComponent("Welririx.CDR.Building.CodeViolationGroup", CurrentUser);
            if (comp != null && coll != null && comp1 != null)
            {
                // This unboxing cast runs before the try block, so a missing or non-int
                // "AppTypeKey" state value throws out of this method rather than reaching
                // OpenErrorBox.
                int ApplTypeKey = (int)GetStateValue("AppTypeKey");
                int InspTypeKey = comp.InspectionType.InspectionTypeKey;

                //update
                try
                {
                    Welririx.UI.Web.Controls.GridState grid = (Welririx.UI.Web.Controls.GridState)GetControlValueContaining("grInspTypeCVGrps");
                    // Exactly one updated row is required; zero or several edited rows both fall
                    // through to the message below, and nothing is saved.
                    if (grid != null && grid.UpdatedRows.Count == 1)
                    {
                        // The transaction belongs to the link component; the row's Update runs
                        // inside it, and the commit or rollback follows the loop.
                        comp.BeginTransaction();
                        try
                        {
                            string prop2;
                            foreach (GridState.GridRow row in grid.UpdatedRows)
                            {
                                // Clearing before setting the key keeps values from an earlier use
                                // of the shared component out of the load.
                                comp.Clear();
                                // Column.Bind is the property path the column is bound to, so
                                // SetProperty writes the cell value through that path onto the
                                // component.
                                prop2 = row.Cells["gcKey"].Column.Bind;
                                rslt = comp.SetProperty(prop2, row.Cells["gcKey"].Value);
                                // Load's result replaces the SetProperty result, so the row is
                                // judged on whether a record with that key was found.
                                rslt = comp.Load();

                                // A Result can report success and "no data found" together, so
                                // both flags are tested; a missing record leaves IsNoDataFound
                                // set, which leads to the rollback below.
                                if (rslt.IsSuccess && !(rslt.IsNoDataFound))
                                {
                                    prop2 = row.Cells["gcEffDate"].Column.Bind;
                                    rslt = comp.SetProperty(prop2, row.Cells["gcEffDate"].Value);

                                    prop2 = row.Cells["gcExpDate"].Column.Bind;
                                    // The += keeps a failure from the effective date even when the
                                    // expiry date sets cleanly.
                                    rslt += comp.SetProperty(prop2, row.Cells["gcExpDate"].Value);
                                    // A date that cannot be set fails the row, which is rolled back below.
                                    if (rslt.HasFailed)
                                        break;

                                    // The code and application type key are set on the link's
                                    // nested inspection type so ValidateInspectionType resolves
                                    // the type within the current application type.
                                    comp.InspectionType.Code = (string)row.Cells["gcInspType"].Value;
                                    comp.InspectionType.ApplicationType.ApplicationTypeKey = ApplTypeKey;

                                    //validate insp type is still valid
                                    IInspectionType typeComp = (IInspectionType)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.InspectionType", null, this.CurrentUser);
                                    // typeComp ends up holding the link's own inspection type and
                                    // is passed by ref; whatever instance it holds afterward is
                                    // assigned back to the link on success.
                                    if (typeComp != null)
                                    {
                                        typeComp = comp.InspectionType;
                                    }
                                    // rslt now reflects only the type validation; the date results
                                    // were already checked above.
                                    rslt = ValidateInspectionType(ref typeComp, comp.InspectionType.ApplicationType, false, "");
                                    // A type that is not found shows a message, and rslt keeps
                                    // IsNoDataFound, so the group check is skipped and the
                                    // transaction rolls back.
                                    if (rslt.IsNoDataFound)
                                    {
                                        OpenMessageBox("Unable to find " + ((string)row.Cells["gcInspType"].Value) + " Inspection type in this Application type. Or Inspection Type is expired.");
                                    }
                                    else
                                    {
                                        comp.InspectionType = typeComp;
                                    }

                                    if (rslt.IsSuccess && !(rslt.IsNoDataFound))
                                    {
                                        //validate Comp Viol Group is still valid
                                        comp1.Code = (string)row.Cells["gcCVGrp"].Value;
                                        // Loads the group by the code from the row; the result
                                        // decides whether the link may be written.
                                        rslt = comp1.Load();
                                        // A missing group shows a message, and rslt still carries
                                        // IsNoDataFound, so the test after the loop rolls back.
                                        if (rslt.IsSuccess && rslt.IsNoDataFound)
                                        {
                                            OpenMessageBox("Unable to find Code Violation Group " + ((string)row.Cells["gcCVGrp"].Value) + ".");
                                        }
                                        else if (rslt.IsSuccess)
                                        {
                                            comp.CodeViolationGroup.Code = (string)row.Cells["gcCVGrp"].Value;
                                            // The returned value is the key of any link already
                                            // holding this type and group pair, and callers read 0
                                            // as none.
                                            int i = doesInspLinkExist(comp.InspectionType.InspectionTypeKey, comp.CodeViolationGroup.Code);

                                            // The update goes ahead when no link holds the pair or
                                            // the holder is this row itself. Example: row key 15
                                            // with holder 15 or 0 updates, while holder 22 shows
                                            // the message. The (int) cast throws if gcKey is not a
                                            // boxed int, which the inner catch turns into a
                                            // rollback.
                                            if (i == (int)row.Cells["gcKey"].Value || i == 0)
                                            {
                                                rslt = comp.Update();
                                            }
                                            else
                                            {
                                                // rslt stays successful here, so the transaction is
                                                // still committed even though Update was not called.
                                                OpenMessageBox("Unable to update Inspsection Type. The Inspection Type " + ((string)row.Cells["gcInspType"].Value) + " already exist in Code Violation Group " + ((string)row.Cells["gcCVGrp"].Value) + ".");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    OpenMessageBox("Record not found.");
                                }
                            }
                            // A commit happens only when the last result is a success without "no
                            // data found"; every other outcome rolls back, and the rollback's
                            // Result becomes the return value.
                            if (rslt.IsSuccess && !(rslt.IsNoDataFound))
                            {
                                rslt = comp.CommitTransaction();
                            }
                            else
                            {
                                rslt = comp.RollBackTransaction();
                            }

                            // The collection is reloaded and the grid refreshed after both commit
                            // and rollback, so the grid shows what is stored.
                            coll.Clear();
                            coll.LoadByAppType(ApplTypeKey);
                            grid.Refresh(true);
                        }
                        catch (System.Exception ex)
                        {
                            // An exception anywhere in the row handling rolls back and is shown;
                            // the reload and grid refresh are then skipped.
                            comp.RollBackTransaction();
                            OpenErrorBox(ex);
                        }
                    }
                    else
                    {
                        OpenMessageBox("Unable to find grid, or row to add to grid.");
                    }
                }
                catch (System.Exception ex)
                {
                    OpenErrorBox(ex);
                }
                // The shared link component is cleared on every path that got this far, so no row
                // data stays on it after the handler.
                comp.Clear();
            }
            else
            {
                OpenMessageBox("Unable to load all components.");
            }
            return rslt;

        }

        /// <summary>
        /// Builds a new link component, sets the group code and inspection type key on it, and
        /// loads it by those IDs. Returns the link's key, which the callers compare with 0 and with
        /// the row's own key.
        /// </summary>
        public int doesInspLinkExist(int typeKey, string cvGroup)
        {
            IInspectionTypeCodeViolationGroup comp = (IInspectionTypeCodeViolationGroup)NewComponent("Welririx.CDR.Building.InspectionTypeCodeViolationGroup", CurrentUser);
            comp.CodeViolationGroup.Code = cvGroup;
            // Assigning the nested object back through its property runs the property setter after
            // the code has been changed on it.
            comp.CodeViolationGroup = comp.CodeViolationGroup;
            comp.InspectionType.InspectionTypeKey = typeKey;
            comp.InspectionType = comp.InspectionType;
            // The Result of LoadByID is not checked; the returned key alone tells the caller what
            // was found.
            comp.LoadByID();
            return comp.InspectionTypeCodeViolationGroupKey;
        }


        /// <summary>
        /// Opens the review type picker child applet for the application type of the component
        /// registered under m_AppTypeCompId, passing true and that type key.
        /// CVReviewTypePopupClosed is registered as the callback.
        /// </summary>
        public Result CVReviewTypePopup()
        {
            Result rslt = Result.Success;
            IApplicationType comp = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
            if (comp != null)
            {                
                int appTypeKey = comp.ApplicationTypeKey;
                // The ID of the control that raised the event is stored in session so the closed
                // callback knows which control to fill.
                VContext.Session[SessionPopupSource] = VContext.SourceID;
                rslt = CallChildApplet("Welririx.CDR.Building.BldgReviewTypePopupApplet", new EventDelegate(CVReviewTypePopupClosed), new object[] { true, appTypeKey });
            }
            else
            {
                OpenMessageBox("Unable to load ApplicationType component.");
            }
            return rslt;
        }

        /// <summary>
        /// Handles the popup closing. Nothing happens unless info[0] is a GridState and the session
        /// still holds the source ID. The method returns Success on every path except the selected
        /// key branch, which returns SetControlValue's result.
        /// </summary>
        public Result CVReviewTypePopupClosed(params object[] info)
        {
            if (info != null && info.Length > 0 && (info[0] is GridState) && VContext.Session[SessionPopupSource] != null)
            {
                string source = (string)VContext.Session[SessionPopupSource];
                // The session entry is removed before use, so a later close without a new popup
                // does nothing.
                VContext.Session.Remove(SessionPopupSource);

                GridState state = info[0] as GridState;
                if (state != null)
                {
                    // When rows are selected, their cells are walked; when none are, the single
                    // selected key is written to the source control instead.
                    if (state.SelectedRows.Count > 0)
                    {
                        IReviewTypeCodeViolationGroup review = (IReviewTypeCodeViolationGroup)CompList.GetByID(m_ReviewTypeCVGroupId);
                        if (review == null)
                        {
                            review = (IReviewTypeCodeViolationGroup)NewComponent("Welririx.CDR.Building.ReviewTypeCodeViolationGroup", CurrentUser);
                        }
                        if (review != null)
                        {
                            // The link component is cleared before the selected rows are applied
                            // to it.
                            review.Clear();
                            foreach (GridState.GridRow row in state.SelectedRows)
                            {
                                foreach (GridState.GridCell cell in row.Cells)
                                {
                                    // Cells whose column has no ID are skipped.
                                    if (cell.Column.ID != null)
                                    {
                                        // When the popup was opened from a gcReviewType cell, the
                                        // review type code is written straight into that control
                                        // and the rest of the cell handling is skipped.
                                        if (cell.Column.Bind.CompareTo("ReviewType.Code") == 0 && source.EndsWith("gcReviewType"))
                                        {
                                            SetControlValue(source, cell.Value.ToString());
                                            continue;
                                        }
                                        else if (cell.Column.Bind.EndsWith("TypeKey"))
                                        {
                                            // A column bound to a path ending in "TypeKey" sets
                                            // the review type key on the link; int.Parse throws on
                                            // a non-numeric value, and no catch here handles it.
                                            review.ReviewType.ReviewTypeKey = int.Parse(cell.Value.ToString());
                                            // Registers the link under m_ReviewTypeCVGroupId, so
                                            // ReviewCVGrpAdd and ReviewCVGrpUpdate pick up this
                                            // instance; with several selected rows, the key from
                                            // the last matching cell remains on it.
                                            CompList.Add(review, m_ReviewTypeCVGroupId);
                                        }
                                    }                                   
                                }
                            }
                        }
                        else
                        {
                            OpenMessageBox("Could not load ReviewTypeCodeViolationGroup component.");
                        }
                        
                    }
                    else if (state.SelectedKey != null)
                    {                    
                        // The selected key is converted to a string and written into the source
                        // control.
                        return SetControlValue(source, Welririx.Core.Converter.CastToString(state.SelectedKey));                    
                    }
                }
            }
            return Result.Success;
        }

        /// <summary>
        /// Inserts the one added row of the grid whose ID contains "grReviewTypeCVGrps" as a new
        /// review type link. It follows the update flow, except that it does not load by key and
        /// accepts a pair only when no link holds it yet. The registered link component, possibly
        /// filled by CVReviewTypePopupClosed, is reused.
        /// </summary>
        public Result ReviewCVGrpAdd()
        {
            Result rslt = Result.Success;
            IReviewTypeCodeViolationGroup comp = (IReviewTypeCodeViolationGroup)CompList.GetByID(m_ReviewTypeCVGroupId);
            if (comp == null)
            {
                comp = (IReviewTypeCodeViolationGroup)NewComponent("Welririx.CDR.Building.ReviewTypeCodeViolationGroup", CurrentUser);
            }
            IReviewTypeCodeViolationGroupCollection coll = (IReviewTypeCodeViolationGroupCollection)CompList.GetByID(m_ReviewTypeCVGroupCollId);
            ICodeViolationGroup comp1 = (ICodeViolationGroup)NewComponent("Welririx.CDR.Building.CodeViolationGroup", CurrentUser);
            if (comp != null && coll != null && comp1 != null)
            {
                // As in the update handlers, this cast sits outside the try block, so a missing or
                // non-int state value throws out of the method.
                int ApplTypeKey = (int)GetStateValue("AppTypeKey");
                int ReviewTypeKey = comp.ReviewType.ReviewTypeKey;
       

                //add
                try
                {
                    Welririx.UI.Web.Controls.GridState grid = (Welririx.UI.Web.Controls.GridState)GetControlValueContaining("grReviewTypeCVGrps");
                    // Exactly one added row is required; any other count shows the message below.
                    if (grid != null && grid.AddedRows.Count == 1)
                    {
                        comp.BeginTransaction();
                        try
                        {
                            string prop2;

                            foreach (GridState.GridRow row in grid.AddedRows) // this is a 1 row grid so this is ok
                            {

                                // The dates are set on the component as it stands, without Clear,
                                // so values already on it, such as a review type key from the
                                // popup callback, remain until the type is validated.
                                prop2 = row.Cells["gcEffDate"].Column.Bind;
                                rslt = comp.SetProperty(prop2, row.Cells["gcEffDate"].Value);

                                prop2 = row.Cells["gcExpDate"].Column.Bind;
                                rslt += comp.SetProperty(prop2, row.Cells["gcExpDate"].Value);
                                // A date that cannot be set fails the row, which is rolled back below.
                                if (rslt.HasFailed)
                                    break;

                                // The code and application type key let ValidateReviewType resolve
                                // the review type within the current application type.
                                comp.ReviewType.Code = (string)row.Cells["gcReviewType"].Value;
                                comp.ReviewType.ApplicationType.ApplicationTypeKey = ApplTypeKey;

                                //validate review type is still valid
                                IReviewType typeComp = (IReviewType)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType", null, this.CurrentUser);
                                if (typeComp != null)
                                {
                                    typeComp = comp.ReviewType;
                                }
                                rslt = ValidateReviewType(ref typeComp, comp.ReviewType.ApplicationType, false, "");

                                // The validated type is assigned only on success; a not-found
                                // result still reaches the message below.
                                if (rslt.IsSuccess)
                                {
                                    comp.ReviewType = typeComp;
                                }
                                
                                if (rslt.IsNoDataFound)
                                {
                                    OpenMessageBox("Unable to find " + ((string)row.Cells["gcReviewType"].Value) + " Review type in this Application type. Or Review Type is expired.");
                                }
                                
                                if (rslt.IsSuccess && !(rslt.IsNoDataFound))
                                {
                                    //validate Comp Viol Group is still valid
                                    comp1.Code = (string)row.Cells["gcCVGrp"].Value;
                                    // The group must load by its code before the link is added.
                                    rslt = comp1.Load();
                                    if (rslt.IsSuccess && rslt.IsNoDataFound)
                                    {
                                        OpenMessageBox("Unable to find Code Violation Group " + ((string)row.Cells["gcCVGrp"].Value) + ".");
                                    }
                                    else if (rslt.IsSuccess)
                                    {
                                        comp.CodeViolationGroup.Code = (string)row.Cells["gcCVGrp"].Value;
                                        // Any nonzero key means a link already holds this pair, so
                                        // an add never creates a second one. Example: 0 adds the
                                        // link, while 8 shows the message.
                                        int i = doesReviewLinkExist(comp.ReviewType.ReviewTypeKey, comp.CodeViolationGroup.Code);

                                        if (i == 0)
                                        {
                                            rslt = comp.Add();
                                        }
                                        else
                                        {
                                            // rslt stays successful here, so the transaction still
                                            // commits without Add having been called.
                                            OpenMessageBox("Unable to add Review Type. The Review Type " + ((string)row.Cells["gcReviewType"].Value) + " already exist in Code Violation Group " + ((string)row.Cells["gcCVGrp"].Value) + ".");
                                        }
                                    }

                                }
                            }
                            // A commit happens only on a plain success; any failure or "no data
                            // found" rolls back.
                            if (rslt.IsSuccess && !(rslt.IsNoDataFound))
                            {
                                rslt = comp.CommitTransaction();
                            }
                            else
                            {
                                // Here the rollback's Result is not kept, so the method returns
                                // the result that caused the rollback.
                                comp.RollBackTransaction();
                            }

                            // The reload and refresh run after both commit and rollback.
                            coll.Clear();
                            coll.LoadByAppType(ApplTypeKey);
                            grid.Refresh(true);
                        }
                        catch (System.Exception ex)
                        {
                            comp.RollBackTransaction();
                            OpenErrorBox(ex);
                        }
                    }
                    else
                    {
                        OpenMessageBox("Unable to find grid or rows to add to grid.");
                    }
                }
                catch (System.Exception ex)
                {
                    OpenErrorBox(ex);
                }
                // The shared component is cleared so the next handler starts from an empty link.
                comp.Clear();
            }
            else
            {
                OpenMessageBox("Unable to load all components.");
            }
            return rslt;
        }

        /// <summary>
        /// Updates the one edited row of the review type grid. It follows the same steps as
        /// InspCVGrpUpdate: load by key, set the dates, validate the type, check the group, check
        /// for a duplicate pair allowing the row's own key, update, then commit or roll back and
        /// reload.
        /// </summary>
        public Result ReviewCVGrpUpdate()
        {
            Result rslt = Result.Success;
            IReviewTypeCodeViolationGroup comp = (IReviewTypeCodeViolationGroup)CompList.GetByID(m_ReviewTypeCVGroupId);
            if (comp == null)
            {
                comp = (IReviewTypeCodeViolationGroup)NewComponent("Welririx.CDR.Building.ReviewTypeCodeViolationGroup", CurrentUser);
            }
            IReviewTypeCodeViolationGroupCollection coll = (IReviewTypeCodeViolationGroupCollection)CompList.GetByID(m_ReviewTypeCVGroupCollId);
            ICodeViolationGroup comp1 = (ICodeViolationGroup)NewComponent("Welririx.CDR.Building.CodeViolationGroup", CurrentUser);
            if (comp != null && coll != null && comp1 != null)
            {
                int ApplTypeKey = (int)GetStateValue("AppTypeKey");
                int ReviewTypeKey = comp.ReviewType.ReviewTypeKey;
            

                //update
                try
                {
                    Welririx.UI.Web.Controls.GridState grid = (Welririx.UI.Web.Controls.GridState)GetControlValueContaining("grReviewTypeCVGrps");
                    if (grid != null && grid.UpdatedRows.Count == 1)
                    {
                        comp.BeginTransaction();
                        try
                        {
                            string prop2;
                            foreach (GridState.GridRow row in grid.UpdatedRows)
                            {
                                // Clearing before the key load drops any values left by the popup
                                // callback or an earlier add.
                                comp.Clear();
                                prop2 = row.Cells["gcKey"].Column.Bind;
                                rslt = comp.SetProperty(prop2, row.Cells["gcKey"].Value);
                                // The record is found by the key set from gcKey; a miss shows
                                // "Record not found." and leads to rollback.
                                rslt = comp.Load();

                                if (rslt.IsSuccess && !(rslt.IsNoDataFound))
                                {
                                    prop2 = row.Cells["gcEffDate"].Column.Bind;
                                    rslt = comp.SetProperty(prop2, row.Cells["gcEffDate"].Value);

                                    prop2 = row.Cells["gcExpDate"].Column.Bind;
                                    rslt += comp.SetProperty(prop2, row.Cells["gcExpDate"].Value);
                                    // A date that cannot be set fails the row, which is rolled back below.
                                    if (rslt.HasFailed)
                                        break;

                                    comp.ReviewType.Code = (string)row.Cells["gcReviewType"].Value;
                                    comp.ReviewType.ApplicationType.ApplicationTypeKey = ApplTypeKey;

                                    //validate review type is still valid
                                    IReviewType typeComp = (IReviewType)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType", null, this.CurrentUser);
                                    if (typeComp != null)
                                    {
                                        typeComp = comp.ReviewType;
                                    }
                                    rslt = ValidateReviewType(ref typeComp, comp.ReviewType.ApplicationType, false, "");
                                    // The validated type replaces the link's review type only on
                                    // success.
                                    if (rslt.IsSuccess)
                                    {
                                        comp.ReviewType = typeComp;
                                    }
                                    if (rslt.IsNoDataFound)
                                    {
                                        OpenMessageBox("Unable to find " + ((string)row.Cells["gcReviewType"].Value) + " Review type in this Application type. Or Review Type is expired.");
                                    }

                                    if (rslt.IsSuccess && !(rslt.IsNoDataFound))
                                    {
                                        //validate Comp Viol Group is still valid
                                        comp1.Code = (string)row.Cells["gcCVGrp"].Value;
                                        rslt = comp1.Load();
                                        if (rslt.IsSuccess && rslt.IsNoDataFound)
                                        {
                                            OpenMessageBox("Unable to find Code Violation Group " + ((string)row.Cells["gcCVGrp"].Value) + ".");
                                        }
                                        else if (rslt.IsSuccess)
                                        {
                                            comp.CodeViolationGroup.Code = (string)row.Cells["gcCVGrp"].Value;
                                            int i = doesReviewLinkExist(comp.ReviewType.ReviewTypeKey, comp.CodeViolationGroup.Code);

                                            // As with inspection links, the update proceeds when
                                            // the pair is free (0) or already belongs to this
                                            // row's key.
                                            if (i == (int)row.Cells["gcKey"].Value || i == 0)
                                            {
                                                rslt = comp.Update();
                                            }
                                            else
                                            {
                                                OpenMessageBox("Unable to update Review Type. The Review Type " + ((string)row.Cells["gcReviewType"].Value) + " already exist in Code Violation Group " + ((string)row.Cells["gcCVGrp"].Value) + ".");
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    OpenMessageBox("Record not found.");
                                }
                            }

                            if (rslt.IsSuccess && !(rslt.IsNoDataFound))
                            {
                                rslt = comp.CommitTransaction();
                            }
                            else
                            {
                                // The rollback's Result becomes the return value here, as in
                                // InspCVGrpUpdate.
                                rslt = comp.RollBackTransaction();
                            }

                            coll.Clear();
                            coll.LoadByAppType(ApplTypeKey);
                            grid.Refresh(true);
                        }
                        catch (System.Exception ex)
                        {
                            comp.RollBackTransaction();
                            OpenErrorBox(ex);
                        }
                    }
                    else
                    {
                        OpenMessageBox("Unable to find grid or rows to add to grid.");
                    }
                }
                catch (System.Exception ex)
                {
                    OpenErrorBox(ex);
                }
                comp.Clear();
            }
            else
            {
                OpenMessageBox("Unable to load all components.");
            }
            return rslt;
        }


        /// <summary>
        /// Same lookup as doesInspLinkExist, but for review type links: it sets the group code and
        /// review type key, loads by those IDs and returns the link key.
        /// </summary>
        public int doesReviewLinkExist(int typeKey, string cvGroup)
        {
            IReviewTypeCodeViolationGroup comp = (IReviewTypeCodeViolationGroup)NewComponent("Welririx.CDR.Building.ReviewTypeCodeViolationGroup", CurrentUser);
            comp.CodeViolationGroup.Code = cvGroup;
            comp.CodeViolationGroup = comp.CodeViolationGroup;
            comp.ReviewType.ReviewTypeKey = typeKey;
            comp.ReviewType = comp.ReviewType;
            comp.LoadByID();
            return comp.ReviewTypeCodeViolationGroupKey;
        }


        #endregion
        #region Private Methods
        /// <summary>
        /// Adds a "Code Violation Groups" child under tree node nodeID when the user has either
        /// access code. For process state 1, the child's ID is "GRP_" followed by nodeID from its
        /// fifth character, and it is left expandable. Otherwise, its ID is built from the keys and
        /// marked as having no children. Example: app type 3 and state 5 give "PSI_3@PS5".
        /// </summary>
        private Result AddCodeViolationNode(int dApTypeKey, int dProcStateKey, string nodeID)
        {
            Result rslt = Result.Success;
            try
            {
                if (CurrentUser.HasAccess(2749) || CurrentUser.HasAccess(2750))
                {
                    if (dProcStateKey == 1)
                    {
                        // Example: nodeID "APT_12" gives the child ID "GRP_12"; a nodeID shorter
                        // than four characters throws, and the catch shows the error.
                        TreeNodeWeb node = new TreeNodeWeb("GRP_" + nodeID.Substring(4), "Code Violation Groups");
                        node.IconUrl = "none";
                        Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, node, true));
                    }
                    else
                    {
                        string NodeID = "PSI_" + dApTypeKey.ToString() + "@PS" + dProcStateKey.ToString();
                        TreeNodeWeb node = new TreeNodeWeb(NodeID, "Code Violation Groups");
                        node.IconUrl = "none";
                        Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, node, true));
                        // The second command marks the new node as having no further children.
                        Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, NodeID));
                    }
                }
                // Success is returned on every path, including after an exception has been shown.
                return rslt;
            }
            catch (System.Exception e)
            {
                base.OpenErrorBox(e);
                return rslt;
            }
        }

        /// <summary>
        /// Adds an "Inspections" node under nodeID when the user has access code 2749. Its ID is
        /// "VCAT_" followed by nodeID from its fifth character, for example "GRP_12" gives
        /// "VCAT_12", and it is marked as having no children. Success is always returned.
        /// </summary>
        private Result AddInspCodeViolationCategoryNode(string nodeID)
        {
            Result rslt = Result.Success;
            try
            {
                if (CurrentUser.HasAccess(2749))
                {
                    TreeNodeWeb node = new TreeNodeWeb("VCAT_" + nodeID.Substring(4), "Inspections");
                    node.IconUrl = "none";
                    Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, node, true));
                    Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, "VCAT_" + nodeID.Substring(4)));
                }
                return rslt;
            }
            catch (System.Exception e)
            {
                base.OpenErrorBox(e);
                return rslt;
            }
        }

        /// <summary>
        /// Adds a "Reviews" node under nodeID when the user has access code 2750. Its ID is "RCAT_"
        /// followed by nodeID from its fifth character, for example "GRP_12" gives "RCAT_12", and
        /// it is marked as having no children. Success is always returned.
        /// </summary>
        private Result AddReviewCodeViolationCategoryNode(string nodeID)
        {
            Result rslt = Result.Success;
            try
            {
                if (CurrentUser.HasAccess(2750))
                {
                    TreeNodeWeb node = new TreeNodeWeb("RCAT_" + nodeID.Substring(4), "Reviews");
                    node.IconUrl = "none";
                    Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, node, true));
                    Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, "RCAT_" + nodeID.Substring(4)));
                }
                return rslt;
            }
            catch (System.Exception e)
            {
                base.OpenErrorBox(e);
                return rslt;
            }
        }

        /// <summary>
        /// Loads the detail type collection for a tree node and swaps the "uccTypes" view to the
        /// matching page. The node ID suffix picks the filter: an application type key or an add-on
        /// process state. bHandled is set true on entry and never changed, so callers see the node
        /// as handled even when neither suffix matches.
        /// </summary>
        private void LoadApplicationDetailsGrid(string nodeID, out bool bHandled)
        {
            bHandled = true;
            try
            {
                IApplicationDetailTypeCollection collection = null;
                // The key is the text between the prefix and this suffix. Example: with a prefix
                // of length 3, a suffix of length 3 and an ID of length 9, it is the three
                // characters starting at index 3.
                if (nodeID.EndsWith(m_ApplicationTypeNodeSuffix))
                {
                    collection = (IApplicationDetailTypeCollection)CompList.GetByID(m_APPLICATIONDETAILTYPECOLLECTION_ID);
                    if (collection == null)
                    {
                        // If NewComponent returns null, the Clear below throws and the catch shows
                        // the error.
                        collection = (IApplicationDetailTypeCollection)base.NewComponent(ApplDetailTypeCollectionMoniker);
                        if (collection != null)
                        {
                            CompList.Add(collection, m_APPLICATIONDETAILTYPECOLLECTION_ID);
                        }
                    }
                    collection.Clear();
                    // int.Parse throws when the text between prefix and suffix is not a number,
                    // which ends in the error box.
                    collection.ApplicationType = int.Parse(nodeID.Substring(
                        m_ApplicationDetailsNodePrefix.Length, nodeID.Length - m_ApplicationDetailsNodePrefix.Length - m_ApplicationTypeNodeSuffix.Length));
                    collection.Load();

                    CmdSwapView cmd;
                    SwapView("uccTypes", this.PagePath + ApplicationDetailsATPage, out cmd);
                }
                else
                    if (nodeID.EndsWith(m_ProcessStateNodeSuffix))
                    {
                        // Only this branch stores m_DetailsGroupNodeDisplayText under
                        // "PROCESSSTATE", and it does so before the load.
                        SaveStateValue("PROCESSSTATE", m_DetailsGroupNodeDisplayText);

                        collection = (IApplicationDetailTypeCollection)CompList.GetByID(m_APPLICATIONDETAILTYPECOLLECTION_ID);
                        if (collection == null)
                        {
                            collection = (IApplicationDetailTypeCollection)base.NewComponent(ApplDetailTypeCollectionMoniker);
                            if (collection != null)
                            {
                                CompList.Add(collection, m_APPLICATIONDETAILTYPECOLLECTION_ID);
                            }
                        }
                        collection.Clear();
                        // The same prefix is stripped here, but the length of the process state
                        // suffix is used to cut off the end.
                        collection.AddOnProcessState = int.Parse(nodeID.Substring(
                            m_ApplicationDetailsNodePrefix.Length, nodeID.Length - m_ApplicationDetailsNodePrefix.Length - m_ProcessStateNodeSuffix.Length));
                        collection.Load();

                        CmdSwapView cmd;
                        SwapView("uccTypes", this.PagePath + ApplicationDetailsPSPage, out cmd);
                    }
            }
            catch (System.Exception eX)
            {
                // Any failure is shown in an error box, and bHandled stays true.
                base.OpenErrorBox(eX);
            }

        }
        #endregion
    }
}
