/*
 * Applies grid edits from the inspection-type and review-type editors to stored components, and
 * keeps the access group for each review type code in step. Each grid handler reads a GridState
 * from the page controls and builds a fresh component for each updated, added or deleted row. It
 * copies cell values onto that component by each column's Bind path and writes it inside a
 * BeginTransaction/CommitTransaction/RollBackTransaction bracket on the same component. After a
 * successful write, the handler sets IsClean and reloads or edits the collection held in CompList
 * under a stored component id. OnReviewConditionRule stores the source control id in session
 * before opening a popup, and ReviewConditionFormulaPopupClosed reads and removes it when the
 * popup returns.
 */
namespace Welririx.CDR.Building
{
	using System;
	using CDRCommonApplet;
	using Welririx.Core;
	using Welririx.Core.AccessControl;
	using Welririx.Core.Business;
	using Welririx.Core.DataEngine;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;
	using Welririx.UI.Web.Menus;
	using Welririx.UI.Web.Wizards;

	public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
	{
        /// <summary>
        /// Saves the rows in the inspection-type grid's UpdatedRows, one transaction per row. Each
        /// row gets a new InspectionType component, filled with the entered values and looked up
        /// with LoadByID. A match whose key differs from the row's gcKey is treated as a code
        /// clash, and the row is skipped. Otherwise the component is reloaded by the original key,
        /// the cells are copied over it, and it is updated. The loop stops at the first row whose
        /// result is not success. The collection is then reloaded and the grid refreshed.
        /// </summary>
        public Welririx.Core.Result OnEditInspectionType()
        {
            // Holds the outcome of the latest step for the current row; it is what the method
            // returns and what stops the row loop.
            Result _result = Result.Success;

            // Errors outside the row loop, such as a cast failing on the object from CompList, go
            // to OpenErrorBox, and the method still returns _result.
            try
            {
                // find the inspection type collection
                //
                IInspectionTypeCollection _inspTypeColl = (IInspectionTypeCollection)this.CompList.GetByID(m_InspTypeCollCompId);
                // Without the collection there is no application type key, so the call ends with
                // an error Result before any row is read.
                if (_inspTypeColl == null)
                {
                    return new Result(100L, ResultSeverity.Error,
                        "Could not load Inspection Type Collection from component list.");
                }

                // This application type key is stamped onto every edited inspection type and is
                // used for its add-on process state and maximum-inspection fee lookups.
                int _applicationType = _inspTypeColl.ApplicationType;

                // initialize work insp type
                //
                IInspectionType _insptype =
                    (IInspectionType)ServerApplication.NewComponent("Welririx.CDR.Building.InspectionType", null, CurrentUser);

                // Only this first component's null check gates the work; each row below creates
                // its own component.
                if (_insptype != null)
                {
                    // pickup updates from the grid
                    //
                    GridState state = (GridState)GetControlValueContaining("gridInspectionTypes");

                    // An absent grid, or one with no updated rows, is reported as an error Result
                    // rather than as a successful no-op.
                    if (state == null || state.UpdatedRows.Count == 0)
                    {
                        return new Result(100L, ResultSeverity.Error,
                                            "Could not find grid or updated rows in control list");
                    }

                    // An exception while processing rows, such as Int32.Parse on a non-numeric
                    // cell, lands in the catch below. That skips the collection reload and grid
                    // refresh, but rows already committed stay committed.
                    try
                    {
                        foreach (GridState.GridRow _row in state.UpdatedRows)
                        {
                            // A failure left by the previous row stops the loop, so later updated
                            // rows are not saved in this call.
                            if (!_result.IsSuccess)
                                break;

                            // The flags and the fee values are those of this row only.
                            bool zap_formula_handler = false;
                            // Each zap flag records that a display name or fee cell was blank. The
                            // matching sub-object is cleared only after the cell loop, so the
                            // clear wins over a key cell for the same formula that is read later
                            // in the row.
                            bool zap_max_inspection_formula_handler = false;
                            bool zap_assignment_group_formula = false;
                            bool zap_schedule_condition_formula = false;
                            bool zap_max_fee = false;
                            // Set to false when the entered code belongs to another inspection
                            // type. That skips saving this row but lets the loop carry on to the
                            // next one.
                            bool continue_with_update = true;

                            // for fee calc id
                            string _feeCode = "";
                            // Both fee values must end up non-empty for the fee library lookup
                            // further down to run.
                            string _feeDesc = "";

                            // A fresh component per row keeps values set for one row from leaking
                            // into the next.
                            _insptype = (IInspectionType)ServerApplication.NewComponent("Welririx.CDR.Building.InspectionType", null, CurrentUser);

                            if (_result.IsSuccess)
                            {
                                // gcKey is the row's stored key. A value that does not parse as an
                                // integer throws, and the inner catch then ends the whole batch.
                                int _origKey = Int32.Parse(_row.Cells["gcKey"].Value.ToString());
                                // Code, description, process state key and application type are
                                // set before LoadByID, so the lookup runs against the values just
                                // entered.
                                _insptype.Code = _row.Cells["gcType"].Value.ToString();
                                _insptype.Description = _row.Cells["gcDescription"].Value.ToString();
                                _insptype.AddOnProcessState.ProcessStateKey = Int32.Parse(_row.Cells["gcProcessStateKey"].Value.ToString());
                                _insptype.ApplicationType.ApplicationTypeKey = _applicationType;
                                _insptype.ApplicationType.LoadByKey();

                                // For example, if row gcKey 12 has its code changed to one already
                                // held by key 7, LoadByID loads key 7. Since 12 != 7, the row is
                                // refused with a message box. Any result other than NoDataFound is
                                // compared this way.
                                _result = _insptype.LoadByID();
                                if (!_result.IsNoDataFound && _origKey != _insptype.InspectionTypeKey)
                                {
                                    // Display error message if Inspection Type Codes override an existing Inspection Type Key value
                                    this.OpenMessageBox("Inspection Type already exists");
                                    continue_with_update = false;
                                }

                                if (continue_with_update)
                                {
                                    // load the original key
                                    //
                                    _insptype.InspectionTypeKey = _origKey;
                                    // Reloading by the original key replaces whatever LoadByID
                                    // loaded, so the cell values below are applied on top of the
                                    // stored record for this row.
                                    _result = _insptype.LoadByKey();
                                    // If the reload fails, the row is left unsaved and _result
                                    // carries the failure, which stops the loop at the next row.
                                    if (_result.IsSuccess)
                                    {
                                        // set the rest of the values
                                        //
                                        foreach (GridState.GridCell _cell in _row.Cells)
                                        {
                                            // Cells are routed by their column's Bind path. Most
                                            // names match by suffix, AddOnProcessState.Code
                                            // matches exactly, and any other column is written
                                            // through SetProperty using that path.
                                            String _fieldName = _cell.Column.Bind;

                                            if (_fieldName.EndsWith("AddOnConditionFormula.HandlerDisplayName"))
                                            {
                                                // A blank or whitespace-only display name flags the
                                                // formula for clearing instead of storing the text.
                                                if (_cell.Value.ToString().Trim() != "")
                                                    _insptype.AddOnConditionFormula.HandlerDisplayName = (string)_cell.Value;
                                                else
                                                    zap_formula_handler = true;
                                            }
                                            else if (_fieldName.EndsWith("AddOnConditionFormula.HandlerKey"))
                                            {
                                                // An empty key cell leaves the loaded key as it was;
                                                // a non-empty, non-numeric one throws.
                                                if (_cell.Value.ToString().Length > 0)
                                                    _insptype.AddOnConditionFormula.HandlerKey = Int32.Parse(_cell.Value.ToString());
                                            }
                                            else if (_fieldName == "AddOnProcessState.Code")
                                            {
                                                // empty means to clear the field
                                                //
                                                if ((string)_cell.Value == "")
                                                {
                                                    // An empty code sets process state key 1. The
                                                    // AddOnProcessState.ProcessStateKey branch below
                                                    // then leaves the key untouched, because it tests
                                                    // for 1.
                                                    _insptype.AddOnProcessState.ProcessStateKey = 1;
                                                }
                                                else
                                                {
                                                    _insptype.AddOnProcessState.Code = (string)_cell.Value;
                                                }
                                            }
                                            else if (_fieldName.EndsWith("MaximumInspectionFormula.HandlerKey"))
                                            {
                                                if (_cell.Value.ToString().Length > 0)
                                                    _insptype.MaximumInspectionFormula.HandlerKey = Int32.Parse(_cell.Value.ToString());
                                            }
                                            else if (_fieldName.EndsWith("MaximumInspectionFormula.HandlerDisplayName"))
                                            {
                                                if (_cell.Value.ToString().Trim() != "")
                                                    _insptype.MaximumInspectionFormula.HandlerDisplayName = (string)_cell.Value;
                                                else
                                                    zap_max_inspection_formula_handler = true;
                                            }
                                            else if (_fieldName.EndsWith("MaximumInspectionFee.FeeTypeKey"))
                                            {
                                                if (_cell.Value.ToString().Length > 0)
                                                    _insptype.MaximumInspectionFee.FeeTypeKey = Int32.Parse(_cell.Value.ToString());
                                            }
                                            else if (_fieldName.EndsWith("MaximumInspectionFee.FeeCode"))
                                            {
                                                // An empty fee code or fee description flags the
                                                // whole maximum-inspection fee for clearing after
                                                // the loop.
                                                if (_cell.Value.ToString().Length > 0)
                                                {
                                                    _insptype.MaximumInspectionFee.FeeCode = (string)_cell.Value;
                                                    _feeCode = (string)_cell.Value;
                                                }
                                                else
                                                    zap_max_fee = true;
                                            }
                                            else if (_fieldName.EndsWith("MaximumInspectionFee.FeeDescription"))
                                            {
                                                if (_cell.Value.ToString().Length > 0)
                                                {
                                                    _insptype.MaximumInspectionFee.FeeDescription = (string)_cell.Value;
                                                    _feeDesc = (string)_cell.Value;
                                                }
                                                else
                                                    zap_max_fee = true;
                                            }
                                            else if (_fieldName.EndsWith("AssignmentGroupFormula.HandlerDisplayName"))
                                            {
                                                if (_cell.Value.ToString().Trim() != "")
                                                    _insptype.AssignmentGroupFormula.HandlerDisplayName = (string)_cell.Value;
                                                else
                                                    zap_assignment_group_formula = true;
                                            }
                                            else if (_fieldName.EndsWith("AssignmentGroupFormula.HandlerKey"))
                                            {
                                                if (_cell.Value.ToString().Length > 0)
                                                    _insptype.AssignmentGroupFormula.HandlerKey = Int32.Parse(_cell.Value.ToString());
                                            }
                                            else if (_fieldName.EndsWith("ScheduleConditionFormula.HandlerDisplayName"))
                                            {
                                                if (_cell.Value.ToString().Trim() != "")
                                                    _insptype.ScheduleConditionFormula.HandlerDisplayName = (string)_cell.Value;
                                                else
                                                    zap_schedule_condition_formula = true;
                                            }
                                            else if (_fieldName.EndsWith("ScheduleConditionFormula.HandlerKey"))
                                            {
                                                if (_cell.Value.ToString().Length > 0)
                                                    _insptype.ScheduleConditionFormula.HandlerKey = Int32.Parse(_cell.Value.ToString());
                                            }
                                            else if (_fieldName.EndsWith("AddOnProcessState.ProcessStateKey"))
                                            {
                                                // This test sees the key left by the reload and by
                                                // any cells already visited. Whether the key cell is
                                                // applied therefore depends on the code cell coming
                                                // earlier in the row.
                                                if (_insptype.AddOnProcessState.ProcessStateKey != 1)
                                                {
                                                    if (_cell.Value.ToString().Length > 0)
                                                        _insptype.AddOnProcessState.ProcessStateKey = Int32.Parse(_cell.Value.ToString());
                                                }
                                            }
                                            else
                                            {
                                                // Any column not matched above is written by its
                                                // Bind path; the Result of SetProperty is not kept
                                                // here.
                                                _insptype.SetProperty(_fieldName, _cell.Value);
                                            }
                                        }

                                        // These clears run after the cell loop, so they override
                                        // any handler key copied for the same formula in this row.
                                        if (zap_assignment_group_formula == true)
                                        {
                                            _insptype.AssignmentGroupFormula.Clear();
                                        }

                                        if (zap_schedule_condition_formula == true)
                                        {
                                            _insptype.ScheduleConditionFormula.Clear();
                                        }

                                        // set the add on process state
                                        //
                                        if (_insptype.AddOnProcessState.Code.Length > 0)
                                        {
                                            // When a process state code is present, the state's
                                            // application type is loaded and then the state
                                            // itself. If the Result of both loads, joined with +=,
                                            // equals NoDataFound, the key is set to -1.
                                            _insptype.AddOnProcessState.ApplicationType.ApplicationTypeKey = _applicationType;
                                            _result = _insptype.AddOnProcessState.ApplicationType.LoadByKey();
                                            _result += _insptype.AddOnProcessState.Load();
                                            if (_result == Result.NoDataFound)
                                            {
                                                _insptype.AddOnProcessState.ProcessStateKey = -1;
                                            }
                                        }
                                        else
                                        {
                                            // An empty process state code clears the whole process
                                            // state sub-object.
                                            _insptype.AddOnProcessState.Clear();
                                        }

                                        // set the _feetype, if necessary
                                        //
                                        // The Fee Code and Fee Description can't be entered from the Inspection Type Editor, so
                                        // this is for future use
                                        //
                                        if (_feeCode.Length > 0 && _feeDesc.Length > 0)
                                        {
                                            // Runs only when both fee code and fee description
                                            // were non-empty. The fee library type is looked up
                                            // for the Building product family with FeeTypeKey 0,
                                            // and then the fee itself is loaded by ID.
                                            _insptype.MaximumInspectionFee.ApplicationType.ApplicationTypeKey = _applicationType;
                                            _insptype.MaximumInspectionFee.ApplicationType.LoadByKey();
                                            _insptype.MaximumInspectionFee.FeeLibraryType.CDRProductFamily = CDRProductFamily.Building;
                                            _insptype.MaximumInspectionFee.FeeLibraryType.FeeCode = _feeCode;
                                            _insptype.MaximumInspectionFee.FeeLibraryType.FeeDescription = _feeDesc;
                                            _insptype.MaximumInspectionFee.FeeLibraryType.FeeTypeKey = 0;
                                            _insptype.MaximumInspectionFee.FeeLibraryType.LoadByID();
                                            _insptype.MaximumInspectionFee.LoadByID();
                                        }

                                        // Zap the EventHandlers, if necessary
                                        //
                                        if (zap_formula_handler == true)
                                        {
                                            _insptype.AddOnConditionFormula.Clear();
                                        }

                                        if (zap_max_inspection_formula_handler == true)
                                        {
                                            _insptype.MaximumInspectionFormula.Clear();
                                        }

                                        // The zap clears run after the fee lookup. So a blank fee
                                        // code or description empties the fee, even when the other
                                        // fee cell had a value.
                                        if (zap_max_fee == true)
                                        {
                                            _insptype.MaximumInspectionFee.Clear();
                                        }

                                        // The transaction covers both the access group update and
                                        // the record update. A failure in either rolls back, and
                                        // the rollback Result is joined onto the failure with +=.
                                        _result = _insptype.BeginTransaction("OnEditInspectionType");
                                        if (_result.IsSuccess)
                                        {
                                            // The user may or may not have modified the Type Code field.  If they have, we
                                            // need to update the access group and the name of the workflow to match.
                                            //
                                            // The following function will handle these updates as necessary.
                                            //
                                            _result = UpdateInspectionTypeAccessGroup(ref _insptype);
                                            if (_result.IsSuccess)
                                            {
                                                _result = _insptype.Update();
                                                if (_result.IsSuccess)
                                                {
                                                    // set Inspector clean so the changes aren't copied
                                                    //
                                                    this.IsClean = true;
                                                    // IsClean is set before the commit is attempted, so
                                                    // it stays set even if CommitTransaction reports a
                                                    // failure.
                                                    _result = _insptype.CommitTransaction("OnEditInspectionType");
                                                }
                                                else
                                                {
                                                    _result += _insptype.RollBackTransaction("OnEditInspectionType");
                                                }
                                            }
                                            else
                                            {
                                                _result += _insptype.RollBackTransaction("OnEditInspectionType");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The reload and refresh run once after the loop, whatever happened to
                        // individual rows; the Load result is joined onto _result.
                        _result += _inspTypeColl.Load();
                        state.Refresh(true);
                    }
                    catch (Exception e)
                    {
                        // An exception here skips the reload and refresh; the method returns
                        // whatever _result the last completed step left.
                        OpenErrorBox(e);
                    }
                }
            }
            catch (Exception e)
            {
                // Shows the exception and falls through to return _result, which still holds its
                // value from before the throw.
                OpenErrorBox(e);
            }

            return _result;
        }

		/// <summary>
		/// Callback for the formula popup opened by OnReviewConditionRule. It takes the source
		/// control id from session and removes it. If the popup passed back a GridState whose
		/// selected key is above 1, it writes the selected row's FormulaName into that control and
		/// the key into the review grid's hidden editor row. With no selection, a key of 1 or less,
		/// or a first argument that is not a GridState, only the session entry is removed. The
		/// method always returns success.
		/// </summary>
		public Welririx.Core.Result ReviewConditionFormulaPopupClosed(params object[] val)
		{

			IReviewTypeCollection _RevTypeColl = (IReviewTypeCollection)this.CompList.GetByID(m_ReviewTypeCollCompId);

			string _controlID = "";
			// The entry is removed as soon as it is read, so each stored control id is consumed by
			// exactly one popup close.
			if (VContext.Session[SessionPopupSource] != null)
			{
				_controlID = (string) VContext.Session[SessionPopupSource];
				VContext.Session.Remove(SessionPopupSource);
			}

			if (val != null && val.Length > 0 && val[0] is GridState)
			{
				GridState _state = val[0] as GridState;
				if (_state != null && _state.SelectedKey != null)
				{
					// SelectedKey must parse as an integer; otherwise Int32.Parse throws, and this
					// method does not catch it.
					int _key = Int32.Parse(_state.SelectedKey.ToString());
					// Only keys above 1 are written back. For example, a selected key of 1 leaves
					// both the control and the grid unchanged.
					if (_controlID != null && _key > 1)
					{
						// Get all necessary column data from 'grid' rows and send them back.
						//
						SetControlValue(_controlID, _state.SelectedRows[0].Cells.GetByInternalColumnID("FormulaName").Value);
						// The SetCel for the Code etc is not sufficient to get the column value for the 
						// '_EDITOR_RECORD_' hidden row, so we'll set the cell value explicitly
						//
						GridState gridReviewTypes = FindGridState("gridReviewTypes");
						if (gridReviewTypes != null)
						{
							// Writes the chosen key into gcConditionKey of the _EDITOR_RECORD_
							// row, so the pending grid edit carries the formula key as well as its
							// name.
							gridReviewTypes.SetCellValue("_EDITOR_RECORD_", gridReviewTypes.Columns["gcConditionKey"], _key);
						}
					}
				}
			}
			return Result.Success;
		}

		/// <summary>
		/// Opens the formula picker child applet with ReviewConditionFormulaPopupClosed as its
		/// callback. The triggering control's SourceID is stored in session first, because the
		/// callback reads it to find the control that receives the chosen formula name. The
		/// argument array is handed to the child applet as given. The method returns the Result of
		/// CallChildApplet.
		/// </summary>
		public Welririx.Core.Result OnReviewConditionRule()
		{
			Result r = Result.Success;

			// store from control id on session
			//
			VContext.Session[SessionPopupSource] = VContext.SourceID;

			// open popup
			//
			r = CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet", new EventDelegate(ReviewConditionFormulaPopupClosed), new object[] {true, "Welririx.CDR.Building.BuildingApplication", "AddOnCondition", -1, "Formula Popup", 1871, 1872, 1873 });

			return r;
		}

		/// <summary>
		/// Deletes the review type named by the grid's first deleted key, DeletedKeys[0]; other
		/// deleted keys are not touched in this call. If no other review type in the same
		/// application type shares its code, the access group built from the application type and
		/// code is also deleted. Both deletes share one transaction on the review type. Either
		/// failure rolls back and shows a message.
		/// </summary>
		public Welririx.Core.Result OnDeleteReviewType()
        {
            Result _result = Result.Success;

            try
            {
                // find the review type grid
                //
                GridState state = (GridState)GetControlValueContaining("gridReviewTypes");

                // An absent grid, or one with no deleted keys, returns an error Result without
                // touching any data.
                if (state == null || state.DeletedKeys.Count == 0)
                {
                    return new Result(100L, ResultSeverity.Error,
                                        "Could not find grid or deleted keys in control list");
                }

                // Load the partial record of the review type
                //
                int _revTypeKey;
                // The key is unboxed directly to int, so the grid must hold it as a boxed int. Any
                // other type throws InvalidCastException, which the outer catch shows.
                _revTypeKey = (int)state.DeletedKeys[0];

                IReviewType _revType =
                    (IReviewType)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType", null, CurrentUser);

                if (_revType != null)
                {
                    _revType.ReviewTypeKey = _revTypeKey;
                    _result = _revType.LoadByKey();

                    // Both conditions are required, so a lookup that finds nothing falls through
                    // to the "couldn't find" message instead of attempting a delete.
                    if (_result.IsSuccess && _result != Result.NoDataFound)
                    {
                        // The review type exists... the access group name is derived from the
                        // application type and the review type code.
                        //
                        string msg = _revType.CheckCollectionConstraints();
                        // A message that is non-empty and is not a single space blocks the delete.
                        // The user sees it, and the grid is refreshed with nothing removed.
                        if (msg != null && msg.Length > 0 && msg != " ")
                        {
                            this.OpenMessageBox(msg);
                            state.Refresh(true);
                        }
                        else
                        {
                            _result = _revType.BeginTransaction("OnDeleteReviewType");
                            if (_result.IsSuccess)
                            {
                                try
                                {
                                    // The application type name and code are captured before
                                    // Delete, because the access group name is built from them
                                    // afterwards.
                                    string _applType = _revType.ApplicationType.ApplicationType;
                                    string _revCode = _revType.Code;

                                    // Now we can delete the Review Type.  If it fails, rollback.
                                    //
                                    _result = _revType.Delete();
                                    if (_result.IsSuccess)
                                    {
                                        // The user may or may not have deleted the last instance of a Review Type
                                        //
                                        bool _Deleteit = true;
                                        // Looks for another review type with the same code but a
                                        // different key; any such entry keeps the shared access
                                        // group. For example, with code RQA at keys 5 and 9,
                                        // deleting key 5 finds key 9, so the group stays. The key
                                        // test excludes the deleted type itself in case it is
                                        // still listed.
                                        foreach (IReviewType _wRevType in _revType.ApplicationType.ReviewTypes)
                                        {
                                            if (_wRevType.Code.CompareTo(_revCode) == 0 && _wRevType.ReviewTypeKey != _revTypeKey)
                                            {
                                                _Deleteit = false;
                                            }
                                        }

                                        if (_Deleteit == true)
                                        {
                                            // Then Delete the access group generated for the Rev type
                                            //
                                            string _accessGroupName = "CDR/Building/Application Types/" + _applType + "/Review/" + _revCode;
                                            // The group path is CDR/Building/Application
                                            // Types/<application type>/Review/<code>. If the id
                                            // lookup fails, _result carries that failure and the
                                            // transaction is rolled back below.
                                            int _accessGroupId = CurrentUser.GetGroupId(_accessGroupName, ref _result);
                                            if (_result.IsSuccess)
                                            {
                                                IAccessGroup _acct = (IAccessGroup)NewComponent("Welririx.Core.AccessControl.AccessGroup");
                                                _result = _acct.DeleteAccessGrp(_accessGroupId);

                                            }
                                        }

                                        // Here _result is the group lookup or delete result when
                                        // the group was removed, or still the Delete result when
                                        // the group was kept.
                                        if (_result.IsSuccess)
                                        {

                                            // The collection is edited only after the commit call.
                                            // The Result of RemoveByKey then replaces the commit
                                            // Result as the method's return value.
                                            _result = _revType.CommitTransaction("OnDeleteReviewType");

                                            // remove it from the collection, but only if it's in the collection... if it's not in the collection
                                            // do not remove it...
                                            IReviewTypeCollection _coll = (IReviewTypeCollection)this.CompList.GetByID(m_ReviewTypeCollCompId);
                                            if (_coll != null)
                                            {
                                                this.IsClean = true;
                                                _result = _coll.RemoveByKey(_revTypeKey);
                                            }
                                        }
                                        else
                                        {
                                            // The Result of the rollback is not kept; the message
                                            // box tells the user the delete failed.
                                            _revType.RollBackTransaction("OnDeleteReviewType");
                                            this.OpenMessageBox("Failed to delete the selected Review type.");
                                        }
                                    }
                                    else
                                    {
                                        _revType.RollBackTransaction("OnDeleteReviewType");
                                        this.OpenMessageBox("Failed to delete the selected Review type.");
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An exception after the transaction began rolls it back
                                    // before the error is shown, so nothing from this attempt is
                                    // committed.
                                    _revType.RollBackTransaction("OnDeleteReviewType");
                                    OpenErrorBox(e);
                                }
                            }
                        }
                    }
                    else
                    {
                        this.OpenMessageBox("Couldn't find the selected review type in the system.");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from loading the grid or component are shown, and the method returns
                // _result as it stood.
                OpenErrorBox(e);
            }

            return _result;
        }


        /// <summary>
        /// Creates a new Review Type from the grid.
        /// 
        /// In addition to adding the review type to the CDR Tables, an access group is created
        /// to delimit the review type.  The newly created Review Type and the associated Access
        /// Group are derived from the value entered in the Code column in the grid.
        /// 
        /// </summary>
        /// <returns>Result</returns>
        public Welririx.Core.Result OnCreateReviewType()
        {
            // Carries failure between rows. Once it fails, the remaining added rows are skipped by
            // continue, and an invalid department ends the loop with break.
            Result _result = Result.Success;

            try
            {
                // find the review type collection
                //
                IReviewTypeCollection _RevTypeColl = (IReviewTypeCollection)this.CompList.GetByID(m_ReviewTypeCollCompId);
                // Without the collection there is no application type key or default process
                // state, so the call ends with an error Result.
                if (_RevTypeColl == null)
                {
                    return new Result(100L, ResultSeverity.Error,
                        "Could not load Review Type Collection from component list.");
                }

                // This application type key is applied to each new review type and to its add-on
                // process state lookup.
                int _applicationType = _RevTypeColl.ApplicationType;

                IReviewType _revType =
                    (IReviewType)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType", null, CurrentUser);

                if (_revType != null)
                {
                    // pickup updates from the grid
                    //
                    GridState state = (GridState)GetControlValueContaining("gridReviewTypes");

                    // An absent grid, or one with no added rows, is reported as an error Result
                    // and nothing is created.
                    if (state == null || state.AddedRows.Count == 0)
                    {
                        return new Result(100L, ResultSeverity.Error,
                                            "Could not find grid or grids added rows in control list");
                    }



                    try
                    {
                        foreach (GridState.GridRow _row in state.AddedRows)
                        {
                            Result _resDepartment = Result.Success;

                            // Rows after a failure are still visited but are not processed.
                            if (!_result.IsSuccess)
                                continue;

                            // A fresh component per added row keeps values from one row out of the
                            // next.
                            _revType = (IReviewType)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType", null, CurrentUser);

                            if (_result.IsSuccess)
                            {
                                // grid returns a row containing all of the cells displayed
                                foreach (GridState.GridCell _cell in _row.Cells)
                                {
                                    // Cells are routed by Bind path. Display names and
                                    // AddOnProcessState.Code are stored as given, even when blank,
                                    // and other columns go through SetProperty.
                                    String _fieldName = _cell.Column.Bind;

                                    if (_fieldName.EndsWith("AddOnConditionFormula.HandlerDisplayName"))
                                    {
                                        _revType.AddOnConditionFormula.HandlerDisplayName = (string)_cell.Value;
                                    }
                                    else if (_fieldName.EndsWith("AddOnConditionFormula.HandlerKey"))
                                    {
                                        // An empty key cell leaves the handler key at its default;
                                        // a non-numeric one throws into the inner catch.
                                        if (_cell.Value.ToString().Length > 0)
                                            _revType.AddOnConditionFormula.HandlerKey = Int32.Parse(_cell.Value.ToString());
                                    }
                                    else if (_fieldName == "AddOnProcessState.Code")
                                    {
                                        _revType.AddOnProcessState.Code = (string)_cell.Value;
                                    }
                                    else if (_fieldName.EndsWith("AssignmentGroupFormula.HandlerDisplayName"))
                                    {
                                        _revType.AssignmentGroupFormula.HandlerDisplayName = (string)_cell.Value;
                                    }
                                    else if (_fieldName.EndsWith("AssignmentGroupFormula.HandlerKey"))
                                    {
                                        if (_cell.Value.ToString().Length > 0)
                                            _revType.AssignmentGroupFormula.HandlerKey = Int32.Parse(_cell.Value.ToString());
                                    }
                                    else
                                    {
                                        _result = _revType.SetProperty(_fieldName, _cell.Value);
                                    }
                                }

                                // Make sure Key is defaulted...
                                if (_revType.AddOnConditionFormula.HandlerDisplayName.Trim() == "")
                                {
                                    // A blank display name sets handler key 1, regardless of any
                                    // key cell copied above.
                                    _revType.AddOnConditionFormula.HandlerKey = 1;
                                }
                                if (_revType.AssignmentGroupFormula.HandlerDisplayName.Trim() == "")
                                {
                                    _revType.AssignmentGroupFormula.HandlerKey = 1;
                                }

                                // Process State can be 'N/A' by virtue of the appliaction type TYPEPROCESS record...
                                //
                                // Quickly check to see if there's a default Process State key
                                //
                                if (_RevTypeColl.AddOnProcessState > 1)
                                {
                                    // Only a collection default above 1 overrides the state key;
                                    // with 1 or less, the values from the row stand.
                                    _revType.AddOnProcessState.ProcessStateKey = _RevTypeColl.AddOnProcessState;
                                }


                                // The application type is set and loaded before LoadByID, so both
                                // the lookup and the duplicate message can use it.
                                _revType.ApplicationType.ApplicationTypeKey = _applicationType;
                                _revType.ApplicationType.LoadByKey();

                                // Any outcome other than NoDataFound, including an error, is
                                // reported as an existing review type, and that row is not added.
                                _result = _revType.LoadByID();
                                if (_result.IsNoDataFound == false)
                                {
                                    this.OpenMessageBox("Review type " + _revType.Code + " with Application type " + _revType.ApplicationType.ApplicationType +  " already exists.");
                                }
                                else
                                {
                                    // set the add on process state
                                    //
                                    if (_revType.AddOnProcessState.Code.Length > 0)
                                    {
                                        // With a process state code present, the state is loaded
                                        // under the collection's application type. The Results of
                                        // these loads are not kept.
                                        _revType.AddOnProcessState.ApplicationType.ApplicationTypeKey = _applicationType;
                                        _revType.AddOnProcessState.ApplicationType.LoadByKey();
                                        _revType.AddOnProcessState.Load();
                                    }
                                    else
                                    {
                                        _revType.AddOnProcessState.Clear();
                                    }

                                    // set the department
                                    //
                                    IDepartment _dept = (IDepartment)ServerApplication.NewComponent("Welririx.CDR.Department", null, CurrentUser);
                                    // The collection's Department is set to the row's department
                                    // code, and a Department component is then loaded by that same
                                    // code.
                                    _RevTypeColl.Department = _revType.Department.Code;
                                    _dept.Code = _RevTypeColl.Department;
                                    _resDepartment = _dept.Load();

                                    // check to see if department is being set and is valid...
                                    //
                                    if (_resDepartment.IsSuccess == false || (_resDepartment.IsNoDataFound == true && _dept.Code.Length > 0 && _dept.Code.CompareTo(" ") != 0))
                                    {
                                        // A department is rejected when Load is not success, or
                                        // when Load reports NoDataFound for a code that is neither
                                        // empty nor a single space. The error is joined onto
                                        // _result, and break ends the loop, so later added rows
                                        // are not processed.
                                        _result += new Result(2950004L, ResultSeverity.Error, "Invalid value for Department '" + _revType.Department.Code + "'.");
                                        break;
                                    }
                                    else
                                    {

                                        if (_result.IsSuccess)
                                        {
                                            // The Result of BeginTransaction is replaced at once
                                            // by that of Add, so only the outcome of Add decides
                                            // between the access group step and rollback.
                                            _result = _revType.BeginTransaction("OnCreateReviewType");
                                            _result = _revType.Add();
                                            if (_result.IsSuccess)
                                            {
                                                // Create the Access Group
                                                //
                                                _result += CreateReviewTypeAccessGroup(ref _revType);
                                                if (_result.IsSuccess)
                                                {
                                                    _result = _revType.CommitTransaction("OnCreateReviewType");
                                                    if (_result.IsSuccess)
                                                    {
                                                        // set Inspector clean so the changes aren't copied
                                                        //
                                                        this.IsClean = true;

                                                        // add the review type to the collection
                                                        //
                                                        _RevTypeColl.Add(_revType);
                                                    }
                                                }
                                                else
                                                {
                                                    _revType.RollBackTransaction("OnCreateReviewType");
                                                }
                                            }
                                            else
                                            {
                                                _revType.RollBackTransaction("OnCreateReviewType");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The refresh runs after the loop, including when the department check
                        // ended it early.
                        state.Refresh(true);
                    }
                    catch (Exception e)
                    {
                        OpenErrorBox(e);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from loading the grid or components are shown, and the method returns
                // _result as it stood.
                OpenErrorBox(e);
            }

            return _result;
        }

        /// <summary>
        /// Creates the access group for the review type being created...
        /// 
        /// The new group will be an immediate child of the CDR/Building/ApplType/Review/Review group
        /// The Group Name will be the same as the code entered to generate the review type.  For example, CDR/Apps/Review/RQA
        /// 
        /// The group will have the specific code of RQA.
        /// 
        /// </summary>
        /// <param name="ReviewType"></param>
        /// <returns>Result</returns>
        private Welririx.Core.Result CreateReviewTypeAccessGroup(ref IReviewType ReviewType)
        {
            // Returns success when nothing is created. A null review type, an existing access item
            // or an unresolved parent all leave _result unchanged.
            Result _result = Result.Success;
            IAccessItem _accessItem = null;
            try
            {
                if (ReviewType != null)
                {
                    // Get initial access grp.
                    //
                    Result _resAccess = Result.Success;
                    int _typeKeyAccess = 0;

                    // Load the full applicationtype
                    //						
                    ReviewType.ApplicationType.LoadByKey();

                    // Passed in Review - test for existence of name before creating access group
                    //
                    _typeKeyAccess = CurrentUser.GetAccessId("CDR/Building/Application Types/" + ReviewType.ApplicationType.ApplicationType + "/Review/" + ReviewType.Code + "/" + ReviewType.Code, ref _resAccess);
                    // The existence test uses the path ending in /Review/<code>/<code>, and a
                    // non-zero id means nothing is added. For example, application type X with
                    // code RQA checks CDR/Building/Application Types/X/Review/RQA/RQA.
                    if (_typeKeyAccess == 0)
                    {
                        // The parent is the access item at .../Review/Review under the same
                        // application type. It must resolve with a successful lookup to an id
                        // above 0, or nothing is created.
                        int _parentId = CurrentUser.GetAccessId("CDR/Building/Application Types/" + ReviewType.ApplicationType.ApplicationType + "/Review/Review", ref _resAccess);
                        if (_resAccess.IsSuccess && _parentId > 0)
                        {
                            _accessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");
                            if (_accessItem != null)
                            {
                                // The parent access item is loaded by id and then its group, which
                                // supplies the group key the new group is created under.
                                _accessItem.AccessId = _parentId;
                                _accessItem.LoadByKey();
                                _accessItem.AccessGroup.LoadByKey();

                                // AddTypeAccessGroup receives the parent group key,
                                // m_ReviewTypeSourceAccessGroupKey and the review type code; its
                                // Result becomes this method's return value.
                                _result = AddTypeAccessGroup(_accessItem.AccessGroup.AccessGroupKey, m_ReviewTypeSourceAccessGroupKey, ReviewType.Code);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception leaves _result as success, so OnCreateReviewType goes on to commit
                // the new review type.
                OpenErrorBox(e);
            }

            return _result;
        }
    }
}
