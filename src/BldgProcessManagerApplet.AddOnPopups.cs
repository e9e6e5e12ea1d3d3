/*
 * Handles the closing of selection popups and the saving of application-type milestones and
 * contractor license groups for the building process manager. Each popup-closed handler reads and
 * removes a session entry naming the control that opened the popup. It then writes a value taken
 * from the returned GridState into that control through SetControlValue. Add, update and delete
 * paths fetch shared components from CompList by stored IDs and copy grid cells into them by each
 * column's Bind path. They wrap Add/Update/Delete in Begin/Commit/RollBack transactions, then
 * accept the grid edits and refresh the grid. Tree node IDs such as "PSL_<apType>@<procState>"
 * carry keys that LoadContractorLicensesGrid parses back to pick which grid view to show.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Presentation.WebControllers;
using Welririx.Core.Presentation.ViewControllerFramework;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.ViewControllerFramework;

using CDRCommonApplet;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// This class is the static applet used to support the Building Process Management process
	/// </summary>
	public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
	{
		#region Popup Methods

		/// <summary>
		/// Returns inspection Add-On
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public Result InspectionAddOnPopupClosed(params object[] info)
		{
			// Stays empty unless a selected row has a cell bound to ApplicationProcessState.Code,
			// and an empty value means no control is set.
			string sDefaultValue = "";

			if (info != null)
			{
				if (info.Length > 0)
				{
					if (info[0] is GridState)
					{
						if (VContext.Session[this.SessionPopupSource] != null)
						{
							// The source entry is removed before the grid is inspected, so each
							// popup close uses it at most once and a repeat close without a new
							// popup returns Success.
							String source = (String)VContext.Session[this.SessionPopupSource];
							VContext.Session.Remove(this.SessionPopupSource);

							GridState grid = info[0] as GridState;
							if (grid != null)
							{
								//find out the name of the control from which the popup was invoked
								if (grid.SelectedRows.Count > 0)
								{
									// The break below leaves only the inner cell loop, so every
									// selected row is visited and the last row's code wins; rows
									// with codes "A" then "B" give "B".
									foreach (GridState.GridRow row in grid.SelectedRows)
									{
										foreach (GridState.GridCell cell in row.Cells)
										{
											if (cell.Column.ID != null && cell.Column.Bind.CompareTo("ApplicationProcessState.Code") == 0)
											{
												sDefaultValue = cell.Value.ToString();
												break;
											}
										}
									}
								}

								if (sDefaultValue != "")
								{
									// The caller receives SetControlValue's result instead of
									// Success.
									return this.SetControlValue(source, sDefaultValue);
								}
							}
						}
					}
				}
			}

			// Reached when info is null or empty, is not a GridState, has no recorded source, or
			// yields no code.
			return Result.Success;
		}

		/// <summary>
		/// Returns the code of the selected review
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public Result ReviewAddOnPopupClosed(params object[] info)
		{
			if (info != null)
			{
				if (info.Length > 0)
				{
					if (info[0] is GridState)
					{
						if (VContext.Session[this.SessionPopupSource] != null)
						{
							String source = (String)VContext.Session[this.SessionPopupSource];
							VContext.Session.Remove(this.SessionPopupSource);

							GridState grid = info[0] as GridState;
							if (grid != null)
							{
								// Unlike the inspection popup, the value written is the grid's
								// SelectedKey converted with Converter.CastToString, not a cell
								// value.
								if (grid.SelectedKey != null)
								{
									return this.SetControlValue(source, Converter.CastToString(grid.SelectedKey));
								}
							}
						}
					}
				}
			}

			return Result.Success;
		}

		/// <summary>
		/// Populates the code/description when a process state is selected from the popup
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public Result ProcessStatePopupClosed(params object[] info)
		{
			if (info != null)
			{
				if (info.Length > 0)
				{
					if (info[0] is GridState)
					{
						if (this.VContext.Session[this.SessionPopupSource] != null)
						{
							String source = (String)this.VContext.Session[this.SessionPopupSource];
							this.VContext.Session.Remove(this.SessionPopupSource);

							// The is test above guarantees info[0] is a GridState, so this as cast
							// cannot yield null here.
							GridState grid = info[0] as GridState;

							if (grid.SelectedKey != null)
							{
								return this.SetControlValue(source, Converter.CastToString(grid.SelectedKey));
							}
						}
					}
				}
			}

			return Result.Success;
		}

		/// <summary>
		/// Uses the same sequence as the review popup: consume the session source, then write
		/// SelectedKey as a string into that control.
		/// </summary>
		public Result ConditionAddOnPopupClosed(params object[] info)
		{
			if (info != null)
			{
				if (info.Length > 0)
				{
					if (info[0] is GridState)
					{
						if (this.VContext.Session[this.SessionPopupSource] != null)
						{
							String source = (String)this.VContext.Session[this.SessionPopupSource];
							this.VContext.Session.Remove(this.SessionPopupSource);

							GridState grid = info[0] as GridState;

							if (grid != null)
							{
								if (grid.SelectedKey != null)
								{
									return this.SetControlValue(source, Converter.CastToString(grid.SelectedKey));
								}
							}
						}
					}
				}
			}

			return Result.Success;
		}

		/// <summary>
		/// Besides writing SelectedKey into the source control, stores the selected row's process
		/// state key on the fee type component held in CompList.
		/// </summary>
		public Result FeeAddOnPopupClosed(params object[] info)
		{
			if (info != null)
			{
				if (info.Length > 0)
				{
					if (info[0] is GridState)
					{
						if (this.VContext.Session[this.SessionPopupSource] != null)
						{
							String source = (String)this.VContext.Session[this.SessionPopupSource];
							this.VContext.Session.Remove(this.SessionPopupSource);

							GridState grid = info[0] as GridState;
							if (grid != null)
							{
								if (grid.SelectedRows.Count > 0)
								{
									foreach (GridState.GridRow row in grid.SelectedRows)
									{
										foreach (GridState.GridCell cell in row.Cells)
										{
											if (cell.Column.ID != null && cell.Column.Bind.CompareTo("ApplicationProcessState.ProcessStateKey") == 0)
											{
												//If Process State Key grid column has more information apart from "SELECT", then only populate the value
												int iProcessStateKey = int.Parse(cell.Value.ToString());
												// Keys of 1 or less leave the fee type untouched;
												// int.Parse throws on a non-numeric cell and nothing
												// in this method catches it.
												if (iProcessStateKey > 1)
												{
													// If no fee type is registered under m_FeeType, only
													// the cell loop stops, and SelectedKey is still
													// written below.
													IFeeType tempFeeType = (IFeeType)this.CompList.GetByID(m_FeeType);
													if (tempFeeType == null)
														break;

													// The break leaves only the cell loop, so with
													// several selected rows the last row's key is the
													// one kept.
													tempFeeType.AddOnProcessState.ProcessStateKey = iProcessStateKey;
													break;
												}
											}
										}
									}
								}

								if (grid.SelectedKey != null)
								{
									return this.SetControlValue(source, Converter.CastToString(grid.SelectedKey));
								}
							}
						}
					}
				}
			}

			return Result.Success;
		}

		/// <summary>
		/// Ends the same way as the review popup: the source entry is consumed and SelectedKey is
		/// written to that control as a string.
		/// </summary>
		public Result ApTypePopupClosed(params object[] info)
		{
			if (info != null)
			{
				if (info.Length > 0)
				{
					if (info[0] is GridState)
					{
						if (this.VContext.Session[this.SessionPopupSource] != null)
						{
							String source = (String)this.VContext.Session[this.SessionPopupSource];
							this.VContext.Session.Remove(this.SessionPopupSource);

							GridState grid = info[0] as GridState;
							if (grid != null)
							{
								if (grid.SelectedRows.Count > 0)
								{
									foreach (GridState.GridRow row in grid.SelectedRows)
									{
										foreach (GridState.GridCell cell in row.Cells)
										{
											if (cell.Column.ID != null && cell.Column.Bind.CompareTo("ApplicationProcessState.ProcessStateKey") == 0)
											{
												//If Process State Key grid column has more information apart from "SELECT", then only populate the value
												int iProcessStateKey = int.Parse(cell.Value.ToString());
												if (iProcessStateKey > 1)
												{
													break;
												}
											}
										}
									}
								}

								if (grid.SelectedKey != null)
								{
									return this.SetControlValue(source, Converter.CastToString(grid.SelectedKey));
								}
							}
						}
					}
				}
			}

			return Result.Success;
		}
		#endregion

		#region AppTypeProcessState AddUpdate methods
		/// <summary>
		/// Saves each added row, or each updated row, of gApplicationTypes through the shared
		/// m_ApProcessState component, taking the milestone Code from the building process state.
		/// The while conditions test rResult, so the first failing step stops the rows that follow.
		/// </summary>
		private Result OnBldgApTypeProcessStateAddUpdate(Boolean bAdd)
		{
			Result rResult = Result.Success;
			Boolean bProceed = true;
			// A missing grid is only dereferenced inside the try below, where the exception
			// becomes result 30138.
			GridState grid = this.FindGridState("gApplicationTypes");

			IApplicationProcessState _tempApplicationTypeProcState = (IApplicationProcessState)this.CompList.GetByID(BldgProcessManagerApplet.m_BldgProcessState);
			// Nothing is saved and Success is returned when the building process state is absent
			// or its Code is empty or a single space.
			if ((_tempApplicationTypeProcState != null) && (_tempApplicationTypeProcState.Code.Length > 0) && (_tempApplicationTypeProcState.Code.CompareTo(" ") != 0) && rResult.IsSuccess)
			{
				try
				{
					IEnumerator rowEnum = (bAdd ? grid.AddedRows : grid.UpdatedRows).GetEnumerator();
					while (rResult.IsSuccess && rowEnum.MoveNext())
					{
						GridState.GridRow dRow = (GridState.GridRow)rowEnum.Current;

						// One component instance serves every row, so Clear resets it before each
						// row and keeps the previous row's values out.
						IApplicationProcessState _ApplicationTypeProcState = (IApplicationProcessState)this.CompList.GetByID(m_ApProcessState);
						if (_ApplicationTypeProcState != null)
						{
							_ApplicationTypeProcState.Clear();
							_ApplicationTypeProcState.Code = _tempApplicationTypeProcState.Code;

							if (!bAdd)
							{
								int iTempKey = 0;
								GridState.GridCell gcKey = dRow.Cells["gcKey"];
								// For updates, a key above 1 loads the stored record first, so
								// properties without a grid cell keep their database values; a
								// non-numeric key throws and is reported as 30138.
								iTempKey = int.Parse(gcKey.Value.ToString());
								if (iTempKey > 1)
								{
									_ApplicationTypeProcState.ProcessStateKey = iTempKey;
									rResult = _ApplicationTypeProcState.LoadByKey();
								}
							}

							// Each cell is written to the property named by its column's Bind,
							// stopping at the first SetProperty failure.
							IEnumerator cellEnum = dRow.Cells.GetEnumerator();
							while (rResult.IsSuccess && cellEnum.MoveNext())
								rResult = _ApplicationTypeProcState.SetProperty(((GridState.GridCell)cellEnum.Current).Column.Bind, ((GridState.GridCell)cellEnum.Current).Value);

							if (rResult.IsSuccess)
							{
								// CheckBeforeAddOrUpdate receives true for updates; when it
								// returns false the row is skipped and rResult stays Success.
								bProceed = CheckBeforeAddOrUpdate(_ApplicationTypeProcState, !bAdd);

								if (rResult.IsSuccess)
								{
									if (bProceed == true)
									{
										if (bAdd)
										{
											rResult = _ApplicationTypeProcState.BeginTransaction();
											if (rResult.IsSuccess)
											{
												// On a failed Add, the rollback's result replaces
												// the failure, so a successful rollback lets the
												// loop continue to the next row.
												rResult = _ApplicationTypeProcState.Add();
												if (rResult.IsSuccess)
												{
													rResult = _ApplicationTypeProcState.CommitTransaction();

													if (rResult.IsSuccess)
													{
														// After the commit, the new row is appended to the
														// parent application type's in-memory list so it
														// appears without a reload.
														_tempApplicationTypeProcState.ApplicationType.ApplicationProcessStates.Add(_ApplicationTypeProcState);
														grid.AcceptEdits();
														grid.Refresh(true);
													}
												}
												else
													rResult = _ApplicationTypeProcState.RollBackTransaction();
											}
										}
										else
										{
											rResult = _ApplicationTypeProcState.BeginTransaction();
											if (rResult.IsSuccess)
											{
												rResult = _ApplicationTypeProcState.Update();
												if (rResult.IsSuccess)
												{
													rResult = _ApplicationTypeProcState.CommitTransaction();

													if (rResult.IsSuccess)
													{
														// After an update, the parent process state is
														// reloaded from the database rather than patched in
														// memory.
														rResult = _tempApplicationTypeProcState.LoadByKey();
														grid.AcceptEdits();
														grid.Refresh(true);
													}
												}
												else
													rResult = _ApplicationTypeProcState.RollBackTransaction();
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
					// Rows committed before the exception stay committed; only the returned result
					// carries the error.
					rResult = new Result(30138, ResultSeverity.Exception, "Exception adding grid data. " + e.Message, e);
				}
			}

			return rResult;
		}
		#endregion

		#region AppType ProcessState Event Handlers
		/// <summary>
		/// Event handler for the Cancel button
		/// </summary>
		/// <returns></returns>
		public Result OnBldgApTypeProcessStateCancel()
		{
			// Closes the modal milestone view without saving.
			return base.CloseView();
		}

		/// <summary>
		/// Event handler for the Delete button
		/// </summary>
		/// <returns></returns>
		public Result OnBldgApTypeProcessStateDelete()
		{
			Result rResult = Result.Success;

			try
			{
				GridState grid = (GridState)this.GetControlValueContaining("gApplicationTypes");
				// Only the first deleted key is used below; any further deleted keys are ignored.
				if (grid == null || grid.DeletedKeys.Count == 0)
				{
					return new Result(100, ResultSeverity.Error, "Could not find grid deleted keys in control list");
				}

				// The unboxing cast throws if the key was stored as anything but an int, and the
				// outer catch shows it in an error box.
				int keyValue = ((int)grid.DeletedKeys[0]);

				// A fresh component is created, so deleting does not disturb the shared
				// m_ApProcessState component used by the edit view.
				IApplicationProcessState _ApplicationTypeProcState = (IApplicationProcessState)this.NewComponent(ProcessStateMoniker, this.CurrentUser);
				if (_ApplicationTypeProcState != null)
				{
					_ApplicationTypeProcState.ProcessStateKey = keyValue;
					rResult = _ApplicationTypeProcState.LoadByKey();

					// NoDataFound counts as success, so it has to be excluded explicitly to tell a
					// missing record from a loaded one.
					if (rResult.IsSuccess && rResult != Result.NoDataFound)
					{
						rResult = _ApplicationTypeProcState.BeginTransaction();
						if (rResult.IsSuccess)
						{
							try
							{
								rResult = _ApplicationTypeProcState.Delete();
								if (rResult.IsSuccess)
								{
									rResult = _ApplicationTypeProcState.CommitTransaction();

									IApplicationProcessState _tempApplicationTypeProcState = (IApplicationProcessState)CompList.GetByID(m_BldgProcessState);
									if (_tempApplicationTypeProcState != null)
									{
										// Keeps the parent's in-memory milestone list in step with
										// the deleted row.
										_tempApplicationTypeProcState.ApplicationType.ApplicationProcessStates.RemoveByKey(keyValue);
									}
								}
								else
									_ApplicationTypeProcState.RollBackTransaction();
							}
							catch (Exception e)
							{
								// An exception during Delete or Commit rolls back and shows the
								// error, and rResult keeps its last assigned value.
								_ApplicationTypeProcState.RollBackTransaction();
								this.OpenErrorBox(e);
							}
						}
					}
					else
					{
						this.OpenMessageBox("Couldn't find the selected application type milestone in the system.");
					}
				}
			}
			catch (Exception e)
			{
				this.OpenErrorBox(e);
			}

			return rResult;
		}

		/// <summary>
		/// Event handler for the Save button
		/// </summary>
		/// <returns></returns>
		public Result OnBldgApTypeProcessStateSave()
		{
			Result rResult = Result.Success;

			try
			{
				// When page validation fails, nothing is saved and Success is returned.
				if (ValidatePageControls())
				{
					//Check the current mode

					String strMode = (String)GetStateValue("CurrentMode");

					IApplicationProcessState _tempApplicationTypeProcState = (IApplicationProcessState)this.CompList.GetByID(m_ApProcessState);
					if (_tempApplicationTypeProcState != null)
					{
						// When an application type name was typed but its key is still 1 or less,
						// the key is looked up by name; if no match with a key above 1 is found,
						// the key is left unchanged.
						if ((_tempApplicationTypeProcState.ApplicationType.ApplicationType.Length > 0) && (_tempApplicationTypeProcState.ApplicationType.ApplicationTypeKey <= 1))
						{
							IApplicationType applType = (IApplicationType)Welririx.Core.ServerApplication.NewComponent(ApplicationTypeMoniker, null, base.CurrentUser);

							if (applType != null)
							{
								applType.ApplicationType = _tempApplicationTypeProcState.ApplicationType.ApplicationType;

								rResult = applType.LoadByID();
								if (rResult.IsSuccess)
								{
									if (applType.ApplicationTypeKey > 1)
										_tempApplicationTypeProcState.ApplicationType.ApplicationTypeKey = applType.ApplicationTypeKey;
								}
							}
						}

						if (rResult.IsSuccess)
						{
							IApplicationProcessState _tempBldgAppProcState = (IApplicationProcessState)CompList.GetByID(m_BldgProcessState);
							if (_tempBldgAppProcState != null)
							{
								// Duplicate check against the parent's milestones: in Add mode any
								// entry with the same ApplicationTypeKey blocks the save, and in
								// Update mode only the entry with the same ProcessStateKey passes.
								// When editing milestone 10 of type 5, reaching milestone 12 of
								// type 5 first blocks the save.
								foreach (IApplicationProcessState _existingAppTypeProcState in _tempBldgAppProcState.ApplicationTypeProcessStates)
								{
									if (_existingAppTypeProcState.ApplicationType.ApplicationTypeKey == _tempApplicationTypeProcState.ApplicationType.ApplicationTypeKey)
									{
										if (strMode == "Add")
										{
											// NoDataFound marks a blocked save; because it counts
											// as success, the check before the transaction must
											// exclude it explicitly.
											rResult = Result.NoDataFound;
											this.OpenMessageBox("Found existing Application Type");
											break;
										}

										if (_existingAppTypeProcState.ProcessStateKey == _tempApplicationTypeProcState.ProcessStateKey)
										{
											break;
										}

										rResult = Result.NoDataFound;
										this.OpenMessageBox("Found existing Application Type");
										break;
									}
								}
							}
						}

						if (rResult.IsSuccess && rResult != Result.NoDataFound)
						{
							rResult = _tempApplicationTypeProcState.BeginTransaction();

							if (rResult.IsSuccess)
							{
								// Any mode other than "Update" is saved as a new record; a null
								// mode throws here and is shown in the error box.
								if (strMode.CompareTo("Update") == 0)
									rResult = _tempApplicationTypeProcState.Update();
								else
								{
									//This is added first time AddedBy -> User Name, AddedDateTime -> Server
									_tempApplicationTypeProcState.AddedBy = base.CurrentUser.UserName;
									_tempApplicationTypeProcState.AddedDateTime = Welririx.Core.ServerApplication.GetDateNow();
									rResult = _tempApplicationTypeProcState.Add();
								}

								if (rResult.IsSuccess)
								{
									rResult = _tempApplicationTypeProcState.CommitTransaction();

									// Closing the modal names OnBldgApTypeRefreshGrid, so the
									// parent grid and process state are refreshed after the save.
									CloseModalView("OnBldgApTypeRefreshGrid");
								}
								else
									_tempApplicationTypeProcState.RollBackTransaction();
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				this.OpenErrorBox(e);
			}

			return rResult;
		}

		/// <summary>
		/// Event handler for Refresh, called at the closing of the modal for CRUD
		/// </summary>
		/// <returns></returns>
		public Result OnBldgApTypeRefreshGrid()
		{
			// Uses the same blank-Code guard as the add/update path and otherwise returns Success
			// untouched.
			Result rResult = Result.Success;

			IApplicationProcessState _tempApplicationTypeProcState = (IApplicationProcessState)this.CompList.GetByID(m_BldgProcessState);
			if ((_tempApplicationTypeProcState != null) && (_tempApplicationTypeProcState.Code.Length > 0) && (_tempApplicationTypeProcState.Code.CompareTo(" ") != 0))
			{
				// The grid is looked up by its decorated name before it is refreshed; the parent
				// is then reloaded so its collections include saved changes.
				String gridName = GetGridName("gApplicationTypes");
				GridState grid = (GridState)this.GetControlValueContaining(gridName);

				if (grid != null)
				{
					grid.Refresh(true);
				}

				rResult = _tempApplicationTypeProcState.LoadByKey();
			}

			return rResult;
		}
		#endregion

		#region Contractor License event handlers
		/// <summary>
		/// Only in Update mode does the first navigation bar item get the update access ID; in
		/// other modes the bar keeps its configured access. Errors, including an empty Items list,
		/// are shown in an error box, and Success is always returned.
		/// </summary>
		private Result InitialLoadLicenseGroup()
		{
			Result rResult = Result.Success;
			String strMode;

			try
			{
				strMode = (String)GetStateValue("CurrentMode");
				if (strMode == "Update")
				{
					NavigationBar groupLicensesCommands = (NavigationBar)FindControl("NBBldgContractorLicenseGroup");
					if (groupLicensesCommands != null)
					{
						groupLicensesCommands.Items[0].ViewAccessId = 2770;		//2770	BldgUpdateLicenseGrouping
					}
				}
			}
			catch (Exception err)
			{
				this.OpenErrorBox(err);
			}

			return rResult;
		}

		/// <summary>
		/// A blank license type code passes without a database check. A failed or NoDataFound check
		/// puts a message on the grid column control, named as the grid name plus
		/// "!GDColContractorLicenseType", and returns that result so the caller skips the row.
		/// </summary>
		private Result ValidateContractorLicenseType(ILicenseGroupType lgt)
		{
			Result rResult = Result.Success;

			if (lgt.ContractorLicenseType.Code != null && lgt.ContractorLicenseType.Code.Length > 0)
			{
				rResult = lgt.ContractorLicenseType.CheckInDatabase();

				if (rResult.HasFailed || rResult.IsNoDataFound)
				{
					string gridName	= GetGridName("gLicenseGroupTypes");
					//Set Warning/Validation error message box to highlight.
					string strContLicSuffix = "!GDColContractorLicenseType";

					string strContLicenseErrControl = gridName + strContLicSuffix;
					
					this.SetValidationMessage(strContLicenseErrControl, "Invalid value for Required License Type");
				}
			}

			return rResult;
		}

		/// <summary>
		/// Adds/updates the contractor license to the database
		/// </summary>
		/// <param name="bAdd"></param>
		/// <returns></returns>
		private Result AddContractorLicense(Boolean bAdd, GridState grid)
		{
			Result rResult = Result.Success;

			try
			{
				Result rValidationResult = Result.Success;

				ILicenseGroup licGrp = (ILicenseGroup)this.CompList.GetByID(m_LicGroup);
				// While the group is not loaded it has no key to link rows to, so the whole grid
				// is saved through SaveGridData instead of row by row; a null group throws and is
				// shown in the error box.
				if (licGrp.IsLoaded == false)
				{
					//Nothing in the LicGroup yet, add so we get a key
					rResult = this.SaveGridData();
				}
				else
				{
					IEnumerator rowEnum = (bAdd ? grid.AddedRows : grid.UpdatedRows).GetEnumerator();
					while (rResult.IsSuccess && rowEnum.MoveNext())
					{
						GridState.GridRow dRow = (GridState.GridRow)rowEnum.Current;

						// Each row gets its own new component, so no state carries over between
						// rows.
						ILicenseGroupType lgt = (ILicenseGroupType)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.LicenseGroupType", null, base.CurrentUser);

						if (rResult.IsSuccess && lgt != null)
						{
							if (!bAdd)
							{
								int iTempKey = 0;
								GridState.GridCell gcKey = dRow.Cells["gcKey"];
								iTempKey = int.Parse(gcKey.Value.ToString());
								if (iTempKey > 1)
								{
									lgt.LicenseGroupTypeKey = iTempKey;
									rResult = lgt.LoadByKey();
								}
							}

							IEnumerator cellEnum = dRow.Cells.GetEnumerator();
							while (rResult.IsSuccess && cellEnum.MoveNext())
								rResult = lgt.SetProperty(((GridState.GridCell)cellEnum.Current).Column.Bind, ((GridState.GridCell)cellEnum.Current).Value);

							// Validation goes into a separate result, so an invalid row is skipped
							// while the loop continues with the next one.
							rValidationResult = ValidateContractorLicenseType(lgt);

							if (rResult.IsSuccess && rValidationResult.IsSuccess && !rValidationResult.IsNoDataFound)
							{
								// The group key is set after the cells are bound, so a grid value
								// cannot override the link to this group.
								lgt.LicenseGroup.LicenseGroupKey = licGrp.LicenseGroupKey;
								rResult = lgt.BeginTransaction();
								if (rResult.IsSuccess)
								{
									if (bAdd)
									{
										rResult = lgt.Add();
									}
									else
									{
										rResult = lgt.Update();
									}

									if (rResult.IsSuccess)
									{
										rResult = lgt.CommitTransaction();

										if (rResult.IsSuccess)
										{
											// Added rows are appended to the in-memory collection,
											// while updates reload the whole group from the
											// database.
											if (bAdd)
											{
												rResult = licGrp.LicenseGroupTypes.Add(lgt);
											}
											else
											{
												rResult = licGrp.LoadByKey();
											}
											grid.AcceptEdits();
											grid.Refresh(true);
										}
									}
									else
										rResult = lgt.RollBackTransaction();
								}
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				this.OpenErrorBox(err);
				// Returns whatever rResult held before the exception, after showing the error.
				return rResult;
			}

			return rResult;
		}

		/// <summary>
		/// Queues page commands that add a "Required Licenses" child under nodeID in the process
		/// manager tree, but only for users holding access right 2783. A process state key of 1
		/// gives an "LCAT_" node built from nodeID after its first four characters. Any other key
		/// gives "PSL_&lt;apType&gt;@&lt;procState&gt;", so keys 7 and 15 give "PSL_7@15".
		/// </summary>
		private Result AddContractorLicenseNode(int dApTypeKey, int dProcStateKey, string nodeID)
		{
			Result rResult = Result.Success;

			try
			{
				if (CurrentUser.HasAccess(2783) == true)
				{
					if (dProcStateKey == 1)
					{
						//Set the ProcessStateKey to "LCAT_*" so the OnTLGridItemSelected method knows we are looking for any
						//contractor license groups associated with the application type
						TreeNodeWeb _LcatTree = new TreeNodeWeb("LCAT_" + nodeID.Substring(4), "Required Licenses");
						_LcatTree.IconUrl = "none";
						//Find the parent node, add the child ("License Types")
						this.Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, _LcatTree, true));
						// A CmdNoMoreTreeNodes command is queued for the new node's ID right after
						// the node is added.
						this.Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, "LCAT_" + nodeID.Substring(4)));
					}
					else
					{
						string licGrpNodeID = "PSL_" + dApTypeKey.ToString() + "@" + dProcStateKey.ToString();
						TreeNodeWeb _LcatTree = new TreeNodeWeb(licGrpNodeID, "Required Licenses");
						_LcatTree.IconUrl = "none";
						//Find the parent node, add the child ("License Types")
						this.Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, nodeID, _LcatTree, true));
						this.Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, licGrpNodeID));
					}
				}

				return rResult;
			}
			catch (Exception e)
			{
				this.OpenErrorBox(e);

				return rResult;
			}
		}

		/// <summary>
		///	Loads and opens the BldgContractorLicenseGrid user control
		/// </summary>
		/// <param name="bSwapView">pass if from tree select method. If false, then it should come from Add/Update methods</param>
		private void LoadContractorLicensesGrid(string nodeID, bool bSwapView, out bool bHandled)
		{
			// bHandled is set to true on every path, including errors.
			bHandled = true;

			try
			{
				// "PSL_7@15" parses as application type 7 (the text between index 4 and the last
				// "@") and add-on state 15; "PSL_7@" ends at the "@" and gets state 1.
				if (nodeID.StartsWith("PSL_"))
				{
					IApplicationType applType = (IApplicationType)this.CompList.GetByID(m_AppTypeCompId);

					// One collection is reused across calls: it is cleared when already
					// registered, or created and registered under m_LicGroupColl the first time.
					ILicenseGroupCollection licGrpColl = (ILicenseGroupCollection)this.CompList.GetByID(m_LicGroupColl);
					if (licGrpColl != null)
					{
						licGrpColl.Clear();
					}
					else
					{
						licGrpColl = (ILicenseGroupCollection)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.LicenseGroupCollection", null, base.CurrentUser);
						this.CompList.Add(licGrpColl, m_LicGroupColl);
					}

					if (licGrpColl != null)
					{
						this.SaveStateValue("PROCESSSTATE", "Licenses");
						licGrpColl.ApplicationType = int.Parse(nodeID.Substring(4,(nodeID.LastIndexOf("@") - 4)));
						if (nodeID.LastIndexOf("@") < nodeID.Length - 1)
							licGrpColl.AddOnProcessState = int.Parse(nodeID.Substring(nodeID.LastIndexOf("@") + 1));
						else
							licGrpColl.AddOnProcessState = 1;

						// Called from add or update paths, the grid already on screen is refreshed
						// before Load; called from the tree, the view is swapped after Load.
						if (!bSwapView)
						{
							GridState grid = (GridState)this.GetControlValueContaining("gContractorLicenseGrid");
							if (grid != null)
							{
								grid.Refresh(true);
							}
						}

						licGrpColl.Load();

						if (bSwapView)
						{
							CmdSwapView	 _CmdSwap;
							this.SwapView("uccTypes", (PagePath + "/BldgContractorLicensesGrid.ascx"), out _CmdSwap);
						}
					}
					else
					{
						this.OpenMessageBox("Failed to create LicenseGroupCollection component.");
					}
				}
				else
					if (nodeID.StartsWith("LCAT_"))
					{
						ILicenseGroupCollection licGrpColl = (ILicenseGroupCollection)this.CompList.GetByID(m_LicGroupColl);
						if (licGrpColl != null)
						{
							licGrpColl.Clear();
						}
						else
						{
							licGrpColl = (ILicenseGroupCollection)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.LicenseGroupCollection", null, base.CurrentUser);
							this.CompList.Add(licGrpColl, m_LicGroupColl);
						}

						if (licGrpColl != null)
						{
							this.SaveStateValue("PROCESSSTATE", "Licenses");

							// Look at node text to find ApplicationType key
							int dApTypeKey = int.Parse(nodeID.Substring(5, (nodeID.LastIndexOf("@AT") - 5)));

							// Set AppTypeKey
							licGrpColl.ApplicationType = dApTypeKey;

							if (!bSwapView)
							{
								GridState grid = (GridState)this.GetControlValueContaining("gContractorLicenseGrid");
								if (grid != null)
								{
									grid.Refresh(true);
								}
							}

							licGrpColl.Load();

							//Load Grid Page
							if (bSwapView)
							{
								CmdSwapView _CmdSwap;
								this.SwapView("uccTypes", (PagePath + "/BldgContractorLicensesGridAddOn.ascx"), out _CmdSwap);
							}
						}
						else
						{
							this.OpenMessageBox("Failed to create LicenseGroupCollection component.");
						}
					}
					else
					{
						//Load App Types Page
						CmdSwapView	 _CmdSwap;
						// Any node ID without a "PSL_" or "LCAT_" prefix shows the application
						// types grid.
						this.SwapView("uccTypes", (PagePath + "/BldgApplicationTypesGrid.ascx"), out _CmdSwap);
					}
			}
			catch (Exception err)
			{
				this.OpenErrorBox(err);
			}
		}

		/// <summary>
		/// Called whenever a license is about to be added (either from the directly grid or from the license type EditWindow).
		/// Will throw a warning message if the license is already part of the LicenseGroupType grid and exit out without attempting
		/// to add. Will call method to add the new row to the DB if it does meet the requirements and is a valid license, otherwise
		/// it will show a validation message describing the problem.
		/// </summary>
		/// <param name="grid"></param>
		/// <returns></returns>
		public Result ValidateContractorLicenseTypes(GridState grid, bool bAddLicense)
		{
			// Checks only the first added row, or the first updated row, against the group's
			// existing license types before saving through AddContractorLicense.
			Result rResult = Result.Success;

			ILicenseGroup licGrp = (ILicenseGroup)this.CompList.GetByID(m_LicGroup);
			// With no license group or no grid, nothing is checked or saved and Success is
			// returned.
			if ((licGrp != null) && (grid != null))
			{
				string sError = "";
				bool bDuplicate = false;
				string strCode = "";
				short sGroupNumber = 0;

				if (bAddLicense)
				{
					strCode = grid.AddedRows[0].Cells["GDColContractorLicenseType"].Value.ToString();
					// The cast requires the cell to hold a boxed short; any other type throws to
					// the caller.
					sGroupNumber = (short)grid.AddedRows[0].Cells["GDColGroupNumber"].Value;
				}
				else
				{
					strCode = grid.UpdatedRows[0].Cells["GDColContractorLicenseType"].Value.ToString();
					sGroupNumber = (short)grid.UpdatedRows[0].Cells["GDColGroupNumber"].Value;
				}

				foreach (ILicenseGroupType lgType in licGrp.LicenseGroupTypes)
				{
					// Check for duplicates in the collection.
					if (strCode == lgType.ContractorLicenseType.Code && sGroupNumber == lgType.GroupNumber)
					{
						bDuplicate = true;

						//Check for duplicates in the collection.
						//Also update the grid because now user can add the record but DB commit will fail thereby giving
						//Unhandled Exception, because method returns without calling AddContractorLicense.
						licGrp.LicenseGroupTypes.SetDirty();

						sError = sError + strCode + " already present for group " + sGroupNumber.ToString() + ".";
						break;
					}
				}

				if (bDuplicate)
				{
					// Refreshing the grid drops the rejected entry before the message is shown on
					// the decorated grid name.
					grid.Refresh(true);

					this.SetValidationMessage(this.GetDecoratedName("gLicenseGroupTypes"), sError);
				}
				else
				{
					rResult = AddContractorLicense(bAddLicense, grid) ;
				}
			}

			return rResult;
		}

		/// <summary>
		/// Grid Add handler that routes the new row through duplicate checking and saving.
		/// </summary>
		public Result OnContractorLicenseTypeAdd()
		{
			GridState grid = (GridState) this.GetControlValueContaining("gLicenseGroupTypes");
			return ValidateContractorLicenseTypes(grid, true);
		}

		/// <summary>
		/// Grid Change handler that routes the edited row through the same checks as an add, with
		/// the update flag set.
		/// </summary>
		public Result OnContractorLicenseTypeChange()
		{
			GridState grid = (GridState) this.GetControlValueContaining("gLicenseGroupTypes");
			return ValidateContractorLicenseTypes(grid, false);
		}
		#endregion
	}
}
