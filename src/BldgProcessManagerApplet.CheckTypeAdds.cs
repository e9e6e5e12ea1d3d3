#region Using directives

using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.CDR;
using Welririx.CDR.Building;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

using CDRCommonApplet;

#endregion Using directives

namespace Welririx.CDR.Building
{
	public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
	{
		/// <summary>
		/// Add Fee Check Type
		/// </summary>
		private Result AddFeeCheckType(bool bAdd) {
			// oResult stops the row loop on failure and is what the method returns; oResult1 holds
			// only the validation outcome, so a row that fails validation is skipped without
			// saving and the loop moves on to the next row.
			Result oResult = Result.Success;
			Result oResult1 = Result.Success;
			IProcessStateStatusCheck obj = (IProcessStateStatusCheck) base.CompList.GetByID(m_BldgProcessStateStatusCheck);
			// With no status check component or no fee grid state, nothing is done and Success is
			// returned.
			GridState oState = FindGridState("gCheckTypeFee");

			if (obj != null && oState != null && oResult.IsSuccess) {
				try {
					IEnumerator oEnumerator;
					// bAdd picks the grid's added rows for inserts or its updated rows for edits;
					// the same method serves both.
					if (bAdd) {
						oEnumerator = oState.AddedRows.GetEnumerator();
					} else {
						oEnumerator = oState.UpdatedRows.GetEnumerator();
					}
					// The first failing row ends the loop; rows handled before it stay committed
					// or in the collection.
					while (oResult.IsSuccess && oEnumerator.MoveNext()) {
						GridState.GridRow oRow = (GridState.GridRow) oEnumerator.Current;
						// A fresh component is made for every row; if it comes back null, the row
						// is skipped.
						IProcessStateFeeStatusCheck oFee = (IProcessStateFeeStatusCheck) ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateFeeStatusCheck",
							null, base.CurrentUser);
						if (oResult.IsSuccess && oFee != null) {
							//Find the original component and load its data.  We don't does this for Bldg_CASE_STATUS_CHECK 
							//ids it is part of it primary key.
							if (!bAdd) {
								int nKey = 0;
								GridState.GridCell cell = oRow.Cells["gcKey"];
								// A gcKey that is not an integer throws here, and a missing value
								// throws on ToString; both end in the 30138 error below.
								nKey = int.Parse(cell.Value.ToString());
								// Keys below 1 are not looked up, so the row gets a blank
								// component filled only from its cells.
								if (nKey >= 1) {
									if (obj.IsLoaded) {//it's an existing row and we already have the db loaded
										oFee.ProcessStateFeeStatusCheckKey = nKey;
										oResult = oFee.LoadByKey();
									} else {//it's an existing row but we don't have the db loaded
										IComponent oTmp = null;
										// When the database is not loaded, the in-memory path
										// never adds an edited row again, so edits reach the
										// collection only through the component found here; if
										// none is found, the new blank component is used.
										oResult = oState.FindSelectedComponent(nKey, obj.ProcessStateFeeStatusChecks, out oTmp);
										if (oTmp != null) {
											oFee = (IProcessStateFeeStatusCheck) oTmp;
										}
									}
								}
							}
							//Set the component properties from the column values
							IEnumerator oCellEnumerator = oRow.Cells.GetEnumerator();
							// Cells are applied after loading, so grid values overwrite the loaded
							// ones.
							while (oResult.IsSuccess && oCellEnumerator.MoveNext()) {
								GridState.GridCell oCell = (GridState.GridCell) oCellEnumerator.Current;
								oResult = oFee.SetProperty(oCell.Column.Bind, oCell.Value);
							}

							//Set the Fee Type
							oFee.FeeType.FeeLibraryType.Clear();
							oFee.FeeType.Clear();
							oFee.FeeType.FeeLibraryType.CDRProductFamily = CDRProductFamily.Building;
							oFee.FeeType.FeeLibraryType.FeeCode = oRow.Cells["gcFeeCode"].Value.ToString();
							oFee.FeeType.FeeLibraryType.FeeDescription = oRow.Cells["gcFeeType"].Value.ToString();
							oFee.FeeType.ApplicationType = obj.ProcessState.ApplicationType;

							if (oResult.IsSuccess) {
								oResult1 = ValidateFeeType(oFee);
								// Validation sees the fee type as built above; only after that is
								// a key of 1 or less replaced by a cleared fee type with key 1.
								if (oFee.FeeType.FeeTypeKey <= 1) {
									oFee.FeeType.Clear();
									oFee.FeeType.FeeTypeKey = 1;
								}
								if (oResult.IsSuccess && oResult1.IsSuccess && !oResult1.IsNoDataFound) {
									if (!obj.IsLoaded) {// We don't have the a db loaded, it will just be stored in the component collection
										//Set the new key # 
										if (bAdd) {
											// In-memory rows get their key from
											// NextProcessStateStatusCheckKey; edited rows keep
											// their key and only need the grid to accept them.
											oFee.ProcessStateFeeStatusCheckKey = NextProcessStateStatusCheckKey;
											oResult = obj.ProcessStateFeeStatusChecks.Add(oFee);
										}
										oState.AcceptEdits();
										oState.Refresh(true);
									} else {
										//We are updating the db directly here
										oFee.ProcessStateStatusCheck.ProcessStateStatusCheckKey = obj.ProcessStateStatusCheckKey;
										// The parent's key is set just before writing so the new
										// or edited row links to this status check.
										if (bAdd) { //if its new, add it
											oResult = oFee.BeginTransaction();
											if (oResult.IsSuccess) {
												oResult = oFee.Add();
												if (oResult.IsSuccess) {
													oResult = oFee.CommitTransaction();
													if (oResult.IsSuccess) {
														// The row goes into the parent's collection only
														// after the commit succeeds.
														oResult = obj.ProcessStateFeeStatusChecks.Add(oFee);
														oState.AcceptEdits();
														oState.Refresh(true);
													}
												} else {
													oFee.RollBackTransaction();
												}
											}
										} else {// if its a modification to existing one, update it
											oResult = oFee.BeginTransaction();
											if (oResult.IsSuccess) {
												oResult = oFee.Update();
												if (oResult.IsSuccess) {
													oResult = oFee.CommitTransaction();
													if (oResult.IsSuccess) {
														// After an update the parent is reloaded by key
														// rather than patched, and that load's result
														// replaces the commit result.
														oResult = obj.LoadByKey();
														oState.AcceptEdits();
														oState.Refresh(true);
													}
												} else {
													oFee.RollBackTransaction();
												}
											}
										}
									}
								}
							}
						}
					}
				} catch (Exception e) {
					// Any exception, including a bad gcKey, becomes error 30138 with the exception
					// attached.
					oResult = new Result(30138, ResultSeverity.Error, "Exception adding grid data. " + e.Message, e);
				}
			}
			return oResult;
		}

		/// <summary>
		/// Add OpenCase Check Type
		/// </summary>
		private Result AddOpenCaseCheckType(bool bAdd) {
			Result oResult = Result.Success;
			Result oResult1 = Result.Success;
			IProcessStateStatusCheck obj = (IProcessStateStatusCheck) base.CompList.GetByID(m_BldgProcessStateStatusCheck);
			GridState oState = FindGridState("gOpenCheckTypeStatus");

			if (obj != null && oState != null && oResult.IsSuccess) {
				try {
					IEnumerator oEnumerator;

					if (bAdd) {
						oEnumerator = oState.AddedRows.GetEnumerator();
					} else {
						oEnumerator = oState.UpdatedRows.GetEnumerator();
					}

					while (oResult.IsSuccess && oEnumerator.MoveNext()) {
						GridState.GridRow oRow = (GridState.GridRow) oEnumerator.Current;
						IProcessStateCaseStatusCheck oStatusOpenInfo = (IProcessStateCaseStatusCheck) ServerApplication.NewComponent(
							"Welririx.CDR.Building.ProcessStateCaseStatusCheck",
							null, base.CurrentUser);
						if (oResult.IsSuccess && oStatusOpenInfo != null) {
							//Find the original component and load its data.  We don't does this for Bldg_CASE_STATUS_CHECK 
							//ids it is part of it primary key.

							if (!bAdd) {
								int nKey = 0;
								GridState.GridCell cell = oRow.Cells["gcKey"];
								nKey = int.Parse(cell.Value.ToString());
								if (nKey >= 1) {
									if (obj.IsLoaded) {//it's an existing row and we already have the db loaded
										oStatusOpenInfo.ProcessStateCaseStatusCheckKey = nKey;
										oResult = oStatusOpenInfo.LoadByKey();
									} else {//it's an existing row but we don't have the db loaded
										IComponent oTmp = null;
										oResult = oState.FindSelectedComponent(nKey, obj.ProcessStateCaseStatusChecks, out oTmp);
										if (oTmp != null) {
											oStatusOpenInfo = (IProcessStateCaseStatusCheck) oTmp;
										}
									}
								}
							} else {
								oStatusOpenInfo.CaseInfoStatus = (string) oRow.Cells["gcStatus"].Value;
							}

							//Set the component properties from the column values
							IEnumerator oCellEnumerator = oRow.Cells.GetEnumerator();
							while (oResult.IsSuccess && oCellEnumerator.MoveNext()) {
								GridState.GridCell oCell = (GridState.GridCell) oCellEnumerator.Current;
								oResult = oStatusOpenInfo.SetProperty(oCell.Column.Bind, oCell.Value);
							}

							if (oResult.IsSuccess) {
								// Value and duplicate checks for the row happen in
								// ValidateOpenCases; bAdd tells it whether the row is new.
								oResult1 = ValidateOpenCases(oStatusOpenInfo, obj, bAdd);
								if (oResult.IsSuccess && oResult1.IsSuccess && !oResult1.IsNoDataFound) {
									if (!obj.IsLoaded) {// We don't have the a db loaded, it will just be stored in the component collection
										//Set the new key # 
										if (bAdd) {
											oStatusOpenInfo.ProcessStateCaseStatusCheckKey = NextProcessStateStatusCheckKey;
											oResult = obj.ProcessStateCaseStatusChecks.Add(oStatusOpenInfo);
										}
										oState.AcceptEdits();
										oState.Refresh(true);
									} else {
										//We are updating the db directly here
										oStatusOpenInfo.ProcessStateStatusCheckKey.ProcessStateStatusCheckKey = obj.ProcessStateStatusCheckKey;
										if (bAdd) { //if its new, add it
											oResult = oStatusOpenInfo.BeginTransaction();
											if (oResult.IsSuccess) {
												oResult = oStatusOpenInfo.Add();
												if (oResult.IsSuccess) {
													oResult = oStatusOpenInfo.CommitTransaction();
													if (oResult.IsSuccess) {
														oResult = obj.ProcessStateCaseStatusChecks.Add(oStatusOpenInfo);
														oState.AcceptEdits();
														oState.Refresh(true);
													}
												} else {
													oResult = oStatusOpenInfo.RollBackTransaction();
												}
											}
										} else {// if its a modification to existing one, update it
											oResult = oStatusOpenInfo.BeginTransaction();
											if (oResult.IsSuccess) {
												oResult = oStatusOpenInfo.Update();
												if (oResult.IsSuccess) {
													oResult = oStatusOpenInfo.CommitTransaction();
													if (oResult.IsSuccess) {
														oResult = obj.LoadByKey();
														oState.AcceptEdits();
														oState.Refresh(true);
													}
												} else {
													oResult = oStatusOpenInfo.RollBackTransaction();
												}
											}
										}
									}
								}
							}
						}
					}
				} catch (Exception e) {
					oResult = new Result(30138, ResultSeverity.Error, "Exception adding grid data", e);
				}
			}
			return oResult;
		}

		/// <summary>
		/// Add Inspection Check Type
		/// </summary>
		private Result AddInspectionCheckType(bool bAdd) {
			Result oResult = Result.Success;
			Result oResult1 = Result.Success;
			IProcessStateStatusCheck obj = (IProcessStateStatusCheck) base.CompList.GetByID(m_BldgProcessStateStatusCheck);
			GridState oState = FindGridState("gCheckTypeInspection");

			if (obj != null && oState != null && oResult.IsSuccess) {
				try {
					IEnumerator oEnumerator;
					if (bAdd) {
						oEnumerator = oState.AddedRows.GetEnumerator();
					} else {
						oEnumerator = oState.UpdatedRows.GetEnumerator();
					}
					while (oResult.IsSuccess && oEnumerator.MoveNext()) {
						GridState.GridRow oRow = (GridState.GridRow) oEnumerator.Current;
						IProcessStateInspectionStatusCheck oInsp = (IProcessStateInspectionStatusCheck) ServerApplication.NewComponent(
							"Welririx.CDR.Building.ProcessStateInspectionStatusCheck",
							null, base.CurrentUser);
						if (oResult.IsSuccess && oInsp != null) {
							//Find the original component and load its data.  We don't does this for Bldg_CASE_STATUS_CHECK 
							//ids it is part of it primary key.
							if (!bAdd) {
								int nKey = 0;
								GridState.GridCell cell = oRow.Cells["gcKey"];
								nKey = int.Parse(cell.Value.ToString());
								if (nKey >= 1) {
									if (obj.IsLoaded) {//it's an existing row and we already have the db loaded
										oInsp.ProcessStateInspectionStatusCheckKey = nKey;
										oResult = oInsp.LoadByKey();
									} else {//it's an existing row but we don't have the db loaded
										IComponent oTmp = null;
										oResult = oState.FindSelectedComponent(nKey, obj.ProcessStateInspStatusChecks, out oTmp);
										if (oTmp != null) {
											oInsp = (IProcessStateInspectionStatusCheck) oTmp;
										}
									}
								}
							}
							//Set the component properties from the column values
							IEnumerator oCellEnumerator = oRow.Cells.GetEnumerator();
							while (oResult.IsSuccess && oCellEnumerator.MoveNext()) {
								GridState.GridCell oCell = (GridState.GridCell) oCellEnumerator.Current;
								oResult = oInsp.SetProperty(oCell.Column.Bind, oCell.Value);
							}

							if (oResult.IsSuccess) {
								// A code that is empty or a single blank counts as no inspection
								// type, so the type is cleared and given key 1. A null code throws
								// and ends in the 30138 error.
								if (oInsp.InspectionType.Code.Length > 0 && oInsp.InspectionType.Code.CompareTo(" ") != 0) {
									oInsp.InspectionType.ApplicationType = obj.ProcessState.ApplicationType;
								} else {
									oInsp.InspectionType.Clear();
									oInsp.InspectionType.InspectionTypeKey = 1;
								}
								oResult1 = ValidateInspections(oInsp, obj, bAdd);
								if (oResult.IsSuccess && oResult1.IsSuccess && !oResult1.IsNoDataFound) {
									if (!obj.IsLoaded) {// We don't have the a db loaded, it will just be stored in the component collection
										//Set the new key # 
										if (bAdd) {
											oInsp.ProcessStateInspectionStatusCheckKey = NextProcessStateStatusCheckKey;
											oResult = obj.ProcessStateInspStatusChecks.Add(oInsp);
										}
										oState.AcceptEdits();
										oState.Refresh(true);
									} else {
										//We are updating the db directly here
										oInsp.ProcessStateStatusCheck.ProcessStateStatusCheckKey = obj.ProcessStateStatusCheckKey;
										if (bAdd) { //if its new, add it
											oResult = oInsp.BeginTransaction();
											if (oResult.IsSuccess) {
												oResult = oInsp.Add();
												if (oResult.IsSuccess) {
													oResult = oInsp.CommitTransaction();
													if (oResult.IsSuccess) {
														oResult = obj.ProcessStateInspStatusChecks.Add(oInsp);
														oState.AcceptEdits();
														oState.Refresh(true);
													}
												} else {
													oResult = oInsp.RollBackTransaction();
												}
											}
										} else {// if its a modification to existing one, update it
											oResult = oInsp.BeginTransaction();
											if (oResult.IsSuccess) {
												oResult = oInsp.Update();
												if (oResult.IsSuccess) {
													oResult = oInsp.CommitTransaction();
													if (oResult.IsSuccess) {
														oResult = obj.LoadByKey();
														oState.AcceptEdits();
														oState.Refresh(true);
													}
												} else {
													oResult = oInsp.RollBackTransaction();
												}
											}
										}
									}
								}
							}
						}
					}
				} catch (Exception e) {
					oResult = new Result(30138, ResultSeverity.Error, "Exception adding grid data. " + e.Message, e);
				}
			}
			return oResult;
		}

		/// <summary>
		/// Add Review Check Type
		/// </summary>
		private Result AddReviewCheckType(bool bAdd) {
			Result oResult = Result.Success;
			Result oResult1 = Result.Success;
			IProcessStateStatusCheck obj = (IProcessStateStatusCheck) base.CompList.GetByID(m_BldgProcessStateStatusCheck);
			GridState oState = FindGridState("gCheckTypeReview");

			if (obj != null && oState != null && oResult.IsSuccess) {
				try {
					IEnumerator oEnumerator;
					if (bAdd) {
						oEnumerator = oState.AddedRows.GetEnumerator();
					} else {
						oEnumerator = oState.UpdatedRows.GetEnumerator();
					}
					while (oResult.IsSuccess && oEnumerator.MoveNext()) {
						GridState.GridRow oRow = (GridState.GridRow) oEnumerator.Current;
						IProcessStateReviewStatusCheck oRev = (IProcessStateReviewStatusCheck) ServerApplication.NewComponent(
							"Welririx.CDR.Building.ProcessStateReviewStatusCheck",
							null, base.CurrentUser);
						if (oResult.IsSuccess && oRev != null) {
							//Find the original component and load its data.  We don't does this for Bldg_CASE_STATUS_CHECK 
							//ids it is part of it primary key.
							if (!bAdd) {
								int nKey = 0;
								GridState.GridCell cell = oRow.Cells["gcKey"];
								nKey = int.Parse(cell.Value.ToString());
								if (nKey >= 1) {
									if (obj.IsLoaded) {//it's an existing row and we already have the db loaded
										oRev.ProcessStateReviewStatusCheckKey = nKey;
										oResult = oRev.LoadByKey();
									} else {//it's an existing row but we don't have the db loaded
										IComponent oTmp = null;
										oResult = oState.FindSelectedComponent(nKey, obj.ProcessStateReviewStatusChecks, out oTmp);
										if (oTmp != null) {
											oRev = (IProcessStateReviewStatusCheck) oTmp;
										}
									}
								}
							}
							//Set the component properties from the column values
							IEnumerator oCellEnumerator = oRow.Cells.GetEnumerator();
							while (oResult.IsSuccess && oCellEnumerator.MoveNext()) {
								GridState.GridCell oCell = (GridState.GridCell) oCellEnumerator.Current;
								oResult = oRev.SetProperty(oCell.Column.Bind, oCell.Value);
							}

							if (oResult.IsSuccess) {
								// Same rule as for inspection types: an empty or single-blank
								// review code gives a cleared review type with key 1.
								if (oRev.ReviewType.Code.Length > 0 && oRev.ReviewType.Code.CompareTo(" ") != 0) {
									oRev.ReviewType.ApplicationType = obj.ProcessState.ApplicationType;
								} else {
									oRev.ReviewType.Clear();
									oRev.ReviewType.ReviewTypeKey = 1;
								}
								oResult1 = ValidateReviews(oRev, obj, bAdd);
								if (oResult.IsSuccess && oResult1.IsSuccess && !oResult1.IsNoDataFound) {
									if (!obj.IsLoaded) {// We don't have the a db loaded, it will just be stored in the component collection
										//Set the new key # 
										if (bAdd) {
											oRev.ProcessStateReviewStatusCheckKey = NextProcessStateStatusCheckKey;
											oResult = obj.ProcessStateReviewStatusChecks.Add(oRev);
										}
										oState.AcceptEdits();
										oState.Refresh(true);
									} else {
										//We are updating the db directly here
										oRev.ProcessStateStatusCheck.ProcessStateStatusCheckKey = obj.ProcessStateStatusCheckKey;
										if (bAdd) { //if its new, add it
											oResult = oRev.BeginTransaction();
											if (oResult.IsSuccess) {
												oResult = oRev.Add();
												if (oResult.IsSuccess) {
													oResult = oRev.CommitTransaction();
													if (oResult.IsSuccess) {
														oResult = obj.ProcessStateReviewStatusChecks.Add(oRev);
														oState.AcceptEdits();
														oState.Refresh(true);
													}
												} else {
													oResult = oRev.RollBackTransaction();
												}
											}
										} else {// if its a modification to existing one, update it
											oResult = oRev.BeginTransaction();
											if (oResult.IsSuccess) {
												oResult = oRev.Update();
												if (oResult.IsSuccess) {
													oResult = oRev.CommitTransaction();
													if (oResult.IsSuccess) {
														oResult = obj.LoadByKey();
														oState.AcceptEdits();
														oState.Refresh(true);
													}
												} else {
													oResult = oRev.RollBackTransaction();
												}
											}
										}
									}
								}
							}
						}
					}
				} catch (Exception e) {
					oResult = new Result(30138, ResultSeverity.Error, "Exception adding grid data. " + e.Message, e);
				}
			}
			return oResult;
		}

		/// <summary>
		/// Validate this current condition
		/// </summary>
		private Result ValidateConditions(IProcessStateConditionStatusCheck oCond, IProcessStateStatusCheck obj, bool bAdd) {
			// Each step runs only while the earlier ones succeeded without "no data found"; a
			// failed step also sets a message on the condition grid field.
			Result oResult = Result.Success;
			// The condition type is checked only when one is given with a non-empty code.
			if (oCond.ConditionType != null && oCond.ConditionType.Code.Length > 0) {
				IConditionType oTmp = (IConditionType) ServerApplication.NewComponent("Welririx.CDR.Building.ConditionType", null, base.CurrentUser);
				if (oTmp != null) {
					oTmp.Code = oCond.ConditionType.Code;
					oTmp.ApplicationType = oCond.ConditionType.ApplicationType;
					// The type is validated by its code and application type together.
					oResult = oTmp.ValidateConditionType();
					if (oResult.HasFailed || oResult.IsNoDataFound) {
						string sPrefix = GetGridName("gCheckTypeCond");
						string sField = sPrefix + "!gcConditionType";
						SetValidationMessage(sField, "Invalid value for Condition Type");
					} else {
						// With a key above 1, the type loaded by that key is kept only if its code
						// and description match the row's, ignoring case; otherwise the type
						// validated by code is loaded and used instead.
						if (oCond.ConditionType.ConditionTypeKey > 1) {
							IConditionType oTmp1 = (IConditionType) ServerApplication.NewComponent("Welririx.CDR.Building.ConditionType", null, base.CurrentUser);
							if (oTmp1 != null) {
								oTmp1.ConditionTypeKey = oCond.ConditionType.ConditionTypeKey;
								oTmp1.LoadByKey();
								if (oCond.ConditionType.Code.ToUpper().Equals(oTmp1.Code.ToUpper())
									&& oCond.ConditionType.Description.ToUpper().Equals(oTmp1.Description.ToUpper())) {
									oCond.ConditionType = oTmp1;
								} else {
									oTmp.LoadByKey();
									oCond.ConditionType = oTmp;
								}
							}
						} else {
							oTmp.LoadByKey();
							oCond.ConditionType = oTmp;
						}
					}
				}
			}
			// A non-empty approval code must exist in the database.
			if (oResult.IsSuccess && !oResult.IsNoDataFound && oCond.ApprovalCode.Code != null && oCond.ApprovalCode.Code.Length > 0) {
				oResult = oCond.ApprovalCode.CheckInDatabase();
				if (oResult.HasFailed || oResult.IsNoDataFound) {
					string sPrefix = GetGridName("gCheckTypeCond");
					string sField = sPrefix + "!gcApproval";
					SetValidationMessage(sField, "Invalid value for Approval Code");
				}
			}

			if (oResult.IsSuccess && !oResult.IsNoDataFound) {
				foreach (IProcessStateConditionStatusCheck oCondition in obj.ProcessStateConditionStatusChecks) {
					// An added row is compared with every existing condition check; an edited row
					// skips the check with its own key so it does not match itself.
					if (bAdd ||
							(!bAdd && oCondition.ProcessStateConditionStatusCheckKey != oCond.ProcessStateConditionStatusCheckKey)) {
						if (oCondition.ConditionType.ConditionTypeKey == oCond.ConditionType.ConditionTypeKey) {
							// For ConditionType checks, any other check with the same condition
							// type key is a duplicate.
							if ((int) obj.CheckType == (int) CheckType.ConditionType) {
								// Code 21 with Fail severity, and the scan stops at the first
								// duplicate.
								oResult = new Result(21, ResultSeverity.Fail, "Found existing Condition Type check");
								string sPrefix = GetGridName("gCheckTypeCond");
								string sField = sPrefix + "!gcConditionType";
								SetValidationMessage(sField, "Found existing Condition Type check");
								break;
							} else if ((int) obj.CheckType == (int) CheckType.ConditionCode) {
								// For ConditionCode checks, the same condition type is a duplicate
								// only with the same approval code, ignoring case, or when both
								// codes are blank. For example, "ab" clashes with an existing
								// "AB", and an empty code clashes with an existing " ".
								if ((oCond.ApprovalCode.Code.Length == 0
									&& ((oCondition.ApprovalCode.Code.Length == 0) || (oCondition.ApprovalCode.Code.CompareTo(" ") == 0)))
									|| (oCond.ApprovalCode.Code.Length > 0 && oCondition.ApprovalCode.Code.ToUpper() == oCond.ApprovalCode.Code.ToUpper())) {
									oResult = new Result(21, ResultSeverity.Fail, "Found existing Condition Type and Approval Code check");
									string sPrefix = GetGridName("gCheckTypeCond");
									string sField = sPrefix + "!gcConditionType";
									SetValidationMessage(sField, "Found existing Condition Type and Approval Code check");
									break;
								}
							}
						}
					}
				}
			}

			return oResult;
		}
	}
}
