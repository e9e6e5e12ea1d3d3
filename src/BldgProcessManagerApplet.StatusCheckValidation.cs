/*
 * Validates the status-check rows (fees, inspections, reviews) and application-type rows of the
 * building process manager, and drives the popups that fill them in. Validators return a Result
 * and attach messages to cells named "gridName!columnId", where the grid name is found by suffix
 * among VContext.ControlValues keys. Popup openers save VContext.SourceID under
 * Session[SessionPopupSource] before calling a child applet or search window. FeeGroupPopupClosed
 * and DetailsAddOnPopupClosed read that entry, remove it, and write the selected key back to that
 * control. FeeTypePopupClosed instead writes into the editor record of the fee grid.
 */
using System;

namespace Welririx.CDR.Building
{
	public partial class BldgProcessManagerApplet : CDRCommonApplet.CDRProcessManagerAppletBase
	{
		#region Private Method
		/// <summary>
		/// Trims the fee code and description in place, then picks a branch. If both are non-empty,
		/// the library type and fee type are loaded. If only one is blank, that cell gets a message
		/// and NoDataFound is added. If both are blank after trimming, the key is set to 1 and no
		/// message is set. A null code or description skips the fee-type checks and leaves only the
		/// status check.
		/// </summary>
		private Welririx.Core.Result ValidateFeeType(IProcessStateFeeStatusCheck oFeeCheck)
		{
			Welririx.Core.Result res = Welririx.Core.Result.Success;

			// Validate Fee Type
			if ( (res.IsSuccess == true) 
				&& (res.IsNoDataFound == false) 
				&& (oFeeCheck.FeeType.FeeCode != null)
				&& (oFeeCheck.FeeType.FeeDescription != null))
			{
				// Remove leading and trailing whitespaces
				oFeeCheck.FeeType.FeeCode					= oFeeCheck.FeeType.FeeCode.Trim();
				oFeeCheck.FeeType.FeeDescription	= oFeeCheck.FeeType.FeeDescription.Trim();

				// Example: a code of "  A1 " and a description of " Permit" become "A1" and
				// "Permit", so both are non-empty and this branch runs.
				if ((oFeeCheck.FeeType.FeeCode.Length > 0 ) && (oFeeCheck.FeeType.FeeDescription.Length > 0))
				{
					// Check if FeeLibraryType exists in database
					res += oFeeCheck.FeeType.FeeLibraryType.LoadByID();

					// Check if FeeType exists in database
					if (res.IsSuccess == true && res.IsNoDataFound == false)
					{
						// The fee type is loaded only after its library type was found. Otherwise
						// the failure or NoDataFound from the first load stands, and both cells
						// are flagged below.
						res += oFeeCheck.FeeType.LoadByID();
					} 

					// Both the code and description cells get the message, so the error shows
					// whichever column the user edited.
					if (res.HasFailed || res.IsNoDataFound)
					{
						string sGridName = GetGridName("gCheckTypeFee");

						string sMessage = sGridName+"!gcFeeCode";
						SetValidationMessage(sMessage, "Invalid value for Fee Type");

						sMessage = sGridName+"!gcFeeType";
						SetValidationMessage(sMessage, "Invalid value for Fee Type");
					}
					else if (oFeeCheck.FeeType.FeeTypeKey <= 1)
					{
						string sGridName = GetGridName("gCheckTypeFee");

						string sMessage = sGridName+"!gcFeeCode";
						SetValidationMessage(sMessage, "Invalid value for Fee Type");

						sMessage = sGridName+"!gcFeeType";
						SetValidationMessage(sMessage, "Invalid value for Fee Type");

						// A load can succeed and still give a key of 1 or less. That is treated as
						// invalid, and res is replaced with error 3541004 so the caller sees a
						// failure.
						res = new Welririx.Core.Result(3541004, Welririx.Core.ResultSeverity.Error,"Invalid value for Fee Type");
					}
				} 
				else if ((oFeeCheck.FeeType.FeeCode.Length == 0) && (oFeeCheck.FeeType.FeeDescription.Length > 0))
				{
					// Code blank but description present: only the code cell is flagged.
					string sGridName = GetGridName("gCheckTypeFee");

					string sMessage = sGridName+"!gcFeeCode";
					SetValidationMessage(sMessage, "Invalid value for Fee Type");

					res += Welririx.Core.Result.NoDataFound;	// To set focus to current field
				}
				else if ((oFeeCheck.FeeType.FeeCode.Length > 0 ) && (oFeeCheck.FeeType.FeeDescription.Length == 0))
				{
					// Description blank but code present: only the description cell is flagged.
					string sGridName = GetGridName("gCheckTypeFee");

					string sMessage = sGridName+"!gcFeeType";
					SetValidationMessage(sMessage, "Invalid value for Fee Type");

					res += Welririx.Core.Result.NoDataFound;	// To set focus to current field
				}
				else  
				{
					// So it works fine!!
					oFeeCheck.FeeType.FeeTypeKey = 1;
				}
			} 

			// Validate Fee Status (cannot be None = 32)
			if (res.IsSuccess == true && oFeeCheck.FeeStatus == Welririx.CDR.FeeStatus.None)
			{
				string sGridName = GetGridName("gCheckTypeFee");

				string sMessage = sGridName+"!gcFeeStatus";
				SetValidationMessage(sMessage, "Fee Status cannot be None");

				// This replaces any earlier result, so the caller gets error 3541004 rather than a
				// success.
				res = new Welririx.Core.Result(3541004, Welririx.Core.ResultSeverity.Error,"Fee Status cannnot be None");
			}
			return res;
		}

		/// <summary>
		/// bAdd is true when a new row is added and false when an existing row is updated. Three
		/// steps run in order: resolve the inspection type, check that the result code exists, then
		/// look for a duplicate among the status check's existing rows. A step is skipped once res
		/// stops being a plain success.
		/// </summary>
		private Welririx.Core.Result ValidateInspections(IProcessStateInspectionStatusCheck oInsp, IProcessStateStatusCheck obj, bool bAdd)
		{
			Welririx.Core.Result res = Welririx.Core.Result.Success;

			if (oInsp.InspectionType != null && oInsp.InspectionType.Code.Length > 0)
			{			
				// The new component only gates the check. The variable is then pointed at the
				// row's own inspection type, which ValidateInspectionType receives by ref.
				IInspectionType dummy = (IInspectionType) Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.InspectionType", null, CurrentUser);
				if (dummy != null)
				{
					dummy = oInsp.InspectionType;
				
					// Need to validate Code and Get ID
					string sGridName = GetGridName("gCheckTypeInspection");
					string sGridID = sGridName+"!gcInspectionType";
					// On success, whatever ValidateInspectionType leaves in dummy becomes the
					// row's inspection type. That is the type whose key the duplicate scan
					// compares.
					res = ValidateInspectionType(ref dummy, oInsp.InspectionType.ApplicationType, true, sGridID);

					if (res.IsSuccess)
						oInsp.InspectionType = dummy;
				}				
			}

			// A null or empty result code is not looked up, and the row may still pass as a blank
			// result.
			if ( (res.IsSuccess == true) && (res.IsNoDataFound == false) && (oInsp.InspectionResult.Code != null) )
			{
				if (oInsp.InspectionResult.Code.Length > 0)
				{
					// Verify if the InspectionResult Code exists...
					res = oInsp.InspectionResult.CheckInDatabase();

					// Only the result cell is flagged; res keeps the failure or NoDataFound, so
					// the duplicate scan is skipped.
					if (res.HasFailed || res.IsNoDataFound)
					{
						string sGridName = GetGridName("gCheckTypeInspection");
						string sGridID = sGridName+"!gcInspectionResult";

						SetValidationMessage(sGridID, "Invalid value for Inspection Result");
					}
				}
			}	
			
			// Aha Not valid when res.NoDataFound...
			if (res.IsSuccess == true && res.IsNoDataFound == false)
			{
				// Iterate thru the existing collection of ProcessStateInspStatusChecks to see if there is a conflict
				foreach (IProcessStateInspectionStatusCheck oCheck in obj.ProcessStateInspStatusChecks)
				{
					// Aha only run check when it is bAdd or if it is update and not check against the current process'
					if ( (bAdd == false)
						&& (oCheck.ProcessStateInspectionStatusCheckKey == oInsp.ProcessStateInspectionStatusCheckKey)
						)
						continue;

					// When updating, the row with the same check key was already skipped above, so
					// a row never conflicts with itself. When adding, every existing row is
					// compared.
					if (oCheck.InspectionType.InspectionTypeKey == oInsp.InspectionType.InspectionTypeKey)
					{
						// Conflict rule: same inspection type, plus either both results blank (an
						// existing result of a single space counts as blank) or result codes equal
						// ignoring case. For example, "pass" against an existing "PASS" conflicts,
						// and blank against " " conflicts.
						// A missing result code counts as blank.
						string sInspResult = Welririx.Core.Converter.CastToString(oInsp.InspectionResult.Code);
						string sCheckResult = Welririx.Core.Converter.CastToString(oCheck.InspectionResult.Code);
						// A new result of a single space has length 1, so it takes the
						// case-insensitive branch. It matches an existing " " but not an existing
						// empty result.
						if ( ( (sInspResult.Length == 0 )
							&& ( (sCheckResult.Length == 0) || (sCheckResult.CompareTo(" ") == 0) ) )
							|| ( (sInspResult.Length > 0) && (sCheckResult.ToUpper() == sInspResult.ToUpper()))
							)
						{
								// OK Found the row already...
						res = new Welririx.Core.Result(21, Welririx.Core.ResultSeverity.Warning,"Found existing Inspection Type and Inspection Result check");

						string sGridName = GetGridName("gCheckTypeInspection");
						string sGridID = sGridName+"!gcInspectionType";
						SetValidationMessage(sGridID, "Found existing Inspection Type and Inspection Result check");
						// The scan stops at the first conflict. The caller gets a Warning with
						// code 21 and a message on the inspection-type cell.
						break;
						}
					}
				}	// end foreachloop 1

			}		// end if-conditions

			return res;
		}

		/// <summary>
		/// Works like ValidateInspections, but for review rows in the gCheckTypeReview grid and the
		/// status check's review collection.
		/// </summary>
		private Welririx.Core.Result ValidateReviews(IProcessStateReviewStatusCheck oReview, IProcessStateStatusCheck obj, bool bAdd)
		{
			Welririx.Core.Result res = Welririx.Core.Result.Success;

			if (oReview.ReviewType != null && oReview.ReviewType.Code.Length > 0)
			{			
				IReviewType dummy = (IReviewType) Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.ReviewType", null, CurrentUser);
				if (dummy != null)
				{
					dummy = oReview.ReviewType;
				
					// Need to validate Code and Get ID
					string sGridName = GetGridName("gCheckTypeReview");
					string sGridID = sGridName+"!gcReviewType";
					// As with inspections, the resolved review type replaces the row's review type
					// only when validation succeeds.
					res = ValidateReviewType(ref dummy, oReview.ReviewType.ApplicationType, true, sGridID);

					if (res.IsSuccess)
						oReview.ReviewType = dummy;
				}				
			}

			if ( (res.IsSuccess == true) && (res.IsNoDataFound == false) && (oReview.ReviewResult.Code != null) )
			{
				if (oReview.ReviewResult.Code.Length > 0)
				{
					// Verify if the ReviewResult Code exists...
					res = oReview.ReviewResult.CheckInDatabase();

					if (res.HasFailed || res.IsNoDataFound)
					{
						string sGridName = GetGridName("gCheckTypeReview");
						string sGridID = sGridName+"!gcReviewResult";

						SetValidationMessage(sGridID, "Invalid value for Review Result");
					}
				}
			}	

			if (res.IsSuccess == true && res.IsNoDataFound == false)
			{
				// Iterate thru the existing collection of ProcessStateReviewStatusChecks to see if there is a conflict
				foreach (IProcessStateReviewStatusCheck oCheck in obj.ProcessStateReviewStatusChecks)
				{
					// Aha only run check when it is bAdd or if it is update and not check against the current process'
					if ( (bAdd == false) 
						&& (oCheck.ProcessStateReviewStatusCheckKey == oReview.ProcessStateReviewStatusCheckKey) 
						)
						continue;

					if (oCheck.ReviewType.ReviewTypeKey == oReview.ReviewType.ReviewTypeKey)
					{
						// Same conflict rule as for inspections: same review type, and both
						// results blank (" " counts as blank) or codes equal ignoring case.
						// A missing result code counts as blank.
						string sReviewResult = Welririx.Core.Converter.CastToString(oReview.ReviewResult.Code);
						string sCheckResult = Welririx.Core.Converter.CastToString(oCheck.ReviewResult.Code);
						if ( ( (sReviewResult.Length == 0 )
									&& ( (sCheckResult.Length == 0) || (sCheckResult.CompareTo(" ") == 0) ) )
							|| ( (sReviewResult.Length > 0) && (sCheckResult.ToUpper() == sReviewResult.ToUpper()))
							)
						{
								// OK Found the row already...
							res = new Welririx.Core.Result(21, Welririx.Core.ResultSeverity.Warning,"Found existing Review Type and Review Result check");

							string sGridName = GetGridName("gCheckTypeReview");
							string sGridID = sGridName+"!gcReviewType";
							SetValidationMessage(sGridID, "Found existing Review Type and Review Result check");
							// Stops at the first matching review row and returns Warning 21.
							break;
						}
					}
				}	// end foreachloop 1

			}		// end if-conditions
			return res;
		}



		#endregion Private Method

		#region Event Handling

		/// <summary>
		/// Looks up the status check cached under m_BldgProcessStateStatusCheck and passes its
		/// check type to CheckTypeSwap. If the lookup fails, a message box is shown instead.
		/// </summary>
		public void OnStatusCheckOptionSelect()
		{
			IProcessStateStatusCheck psStatusCheck = (IProcessStateStatusCheck) CompList.GetByID(m_BldgProcessStateStatusCheck);

			if (psStatusCheck != null)
			{
				CheckTypeSwap(psStatusCheck.CheckType);
			} 
			else
				OpenMessageBox("Unable to retreive ProcessStateStatusCheck from CompList.");
	
			// Set whether or not the status check was found.
			this.PerformToWindow = true;
		}

		/// <summary>
		/// Opens the fee description popup with a new fee type. The fee type is given the
		/// application type of the current status check's process state when that check is cached.
		/// If the component cannot be created, no popup opens and Success is returned.
		/// </summary>
		public Welririx.Core.Result OnFeeTypePopup()
		{
			Welririx.Core.Result res = Welririx.Core.Result.Success;
			IFeeType oFeeType = (IFeeType) Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Building.FeeType", null, CurrentUser);
			
			if (oFeeType != null)
			{
				IProcessStateStatusCheck  oPs = (IProcessStateStatusCheck) CompList.GetByID(m_BldgProcessStateStatusCheck);
				if (oPs != null)
				{
					oFeeType.ApplicationType.ApplicationTypeKey = oPs.ProcessState.ApplicationType.ApplicationTypeKey;
				}

				VContext.Session[SessionPopupSource] = VContext.SourceID;
				
				res = this.CallChildApplet(
					"Welririx.CDR.Building.BldgFeeDescPopupApplet",
					new Welririx.UI.Web.Events.EventDelegate(FeeTypePopupClosed),
					oFeeType );
			}		

			return res;
		}

		/// <summary>
		/// Copies each selected popup row into the "_EDITOR_RECORD_" row of the gCheckTypeFee grid,
		/// matching cells by bind path. With several rows selected, each row overwrites the last,
		/// so the final row wins.
		/// </summary>
		public Welririx.Core.Result FeeTypePopupClosed(params object[] val)
		{
			Welririx.Core.Result res = Welririx.Core.Result.Success;
			// Can be null when no control value matches. The loops still run, but nothing is
			// written.
			Welririx.UI.Web.Controls.GridState gs = FindGridState("gCheckTypeFee");

			if (val != null && val.Length > 0 && val[0] is Welririx.UI.Web.Controls.GridState)
			{
				Welririx.UI.Web.Controls.GridState oPopupGrid = val[0] as Welririx.UI.Web.Controls.GridState;

				if (oPopupGrid != null && oPopupGrid.SelectedRows.Count > 0)
				{
					foreach (Welririx.UI.Web.Controls.GridState.GridRow row in oPopupGrid.SelectedRows)
					{
						foreach (Welririx.UI.Web.Controls.GridState.GridCell cell in row.Cells )
						{
							if (cell.Column.ID != null)
							{
								if (cell.Column.Bind.CompareTo("FeeType.FeeTypeKey") == 0)
								{
									// int.Parse throws if the cell text is not an integer. A
									// parsed key of 1 or less is not copied, so the editor keeps
									// its current key.
									int nVal = int.Parse(cell.Value.ToString());

									if (nVal > 1 && gs != null)
									{
										gs.SetCellValue("_EDITOR_RECORD_",
											gs.Columns[ "gcFeeTypeKey" ], // the column's id
											nVal ); // value is the key
									} 
								} 
								else if (cell.Column.Bind.CompareTo("FeeType.FeeLibraryType.FeeDescription") == 0)
								{
									string strVal = cell.Value.ToString();

									if (strVal != null && gs != null)
									{
										gs.SetCellValue("_EDITOR_RECORD_",
											gs.Columns[ "gcFeeType" ], // the column's id
											strVal ); // value is the string
									}
								}
								else if (cell.Column.Bind.CompareTo("FeeType.FeeLibraryType.FeeCode") == 0)
								{
									string strVal = cell.Value.ToString();

									if (strVal != null && gs != null)
									{
										gs.SetCellValue("_EDITOR_RECORD_",
											gs.Columns[ "gcFeeCode" ], // the column's id
											strVal ); // value is the string
									}
								}
							}
						}
					}
				}
			}

			return (res);
		}

		/// <summary>
		/// Returns the first control value whose key equals sGridID or contains "_" + sGridID and
		/// whose runtime type name is exactly GridState. For example, "gCheckTypeFee" matches a key
		/// "frm_gCheckTypeFee". Returns null when nothing matches. With several matches,
		/// enumeration order decides.
		/// </summary>
		private Welririx.UI.Web.Controls.GridState FindGridState(string sGridID)
		{
			string sGridState = "_"+sGridID;
			System.Collections.IDictionaryEnumerator dMsg = this.VContext.ControlValues.GetEnumerator();
			while(dMsg.MoveNext())
			{
				if ( (dMsg.Key.ToString() == sGridID) || (dMsg.Key.ToString().IndexOf(sGridState) != -1) )
				{
					// There should be a ControlValue here...
					if (dMsg.Value.GetType().FullName == "Welririx.UI.Web.Controls.GridState")
					{
						return	(Welririx.UI.Web.Controls.GridState ) dMsg.Value;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The selected FeeGroup key comes back through FeeGroupPopupClosed, which writes it to the
		/// control saved here.
		/// </summary>
		public void OnFeeGroupPopup()
		{
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			
				OpenGenericSearchWindow(
					new Welririx.UI.Web.Events.EventDelegate(FeeGroupPopupClosed),
					true,
					true,
					"Welririx.CDR.Building.FeeGroup",
					"FeeGroup.Code");
		}

		/// <summary>
		/// Writes the selected key to the control recorded when the search window opened, and
		/// removes the session entry. If nothing was selected, the entry stays and Success is still
		/// returned.
		/// </summary>
		public Welririx.Core.Result FeeGroupPopupClosed(params object[] val)
		{
			if ( (val != null) && (val.Length > 0) && (val[0] is Welririx.UI.Web.Controls.GridState) )
			{
				Welririx.UI.Web.Controls.GridState gs = val[0] as Welririx.UI.Web.Controls.GridState;

				if (gs != null)
				{
					string sKey = "";
					sKey = gs.SelectedKey == null ? null : gs.SelectedKey.ToString();

					if (sKey != null)
					{
						string sControlID = (string) VContext.Session[SessionPopupSource];
						VContext.Session.Remove(SessionPopupSource);
						SetControlValue(sControlID, sKey);
					}
				} 
			}

			return (Welririx.Core.Result.Success);
		}

		/// <summary>
		/// Returns the first ControlValues key that ends with sName, or an empty string. With an
		/// empty result, callers build cell ids such as "!gcType" with no grid prefix. Example: key
		/// "frm_gApplicationTypes" gives "frm_gApplicationTypes!gcType".
		/// </summary>
		private string GetGridName(string sName)
		{
			string sGridName = "";
			string strKey = "";

			System.Collections.IDictionaryEnumerator	eGrids = this.VContext.ControlValues.GetEnumerator();
			if (eGrids != null)
			{
				while(eGrids.MoveNext())
				{
					strKey = eGrids.Key.ToString();
					
					if (strKey.EndsWith(sName))
					{
					sGridName = strKey;
					break;
					}
				}
			}
			
			return (sGridName);
		}

		/// <summary>
		/// Returns true when the row being saved is flagged as the initial milestone but its
		/// application type already has a different initial milestone. In that case the flag is
		/// cleared and a message is set on the type cell. Otherwise it returns false, including
		/// when a lookup fails or the type key is 1 or less.
		/// </summary>
		private bool OnBldgApTypeIsInitialCheck()
		{
			Welririx.Core.Result res = Welririx.Core.Result.Success;
			bool bOops = false;

			string sGridName = GetGridName("gApplicationTypes");
			string sGridID = sGridName+"!gcType";

			IApplicationProcessState psProcess = (IApplicationProcessState) CompList.GetByID(m_BldgProcessState);
			IApplicationProcessState psAp = (IApplicationProcessState) CompList.GetByID(m_ApProcessState);
			
			// The building process state must have a code that is neither empty nor a single
			// space. Otherwise no check is made and false is returned.
			if ((psProcess != null) && (psProcess.Code.Length > 0) && (psProcess.Code.CompareTo(" ")!= 0) 
				&& (psAp != null) )
			{

				IApplicationType ap = (IApplicationType) base.NewComponent(ApplicationTypeMoniker, CurrentUser);
				if (ap != null)
				{
					
					ap.ApplicationTypeKey = psAp.ApplicationType.ApplicationTypeKey;
					// Aha don't check generic!
					if ( (ap.ApplicationTypeKey > 1) && (psAp.IsInitialProcessState == true) )
					{

						res = ap.LoadByKey();

						if (res.IsSuccess)
						{
							string sInitialProcessState="";
							// CheckInitialState fills in the code of the type's current initial
							// milestone by ref. The comparison with this row's code is exact and
							// case-sensitive.
							if (ap.CheckInitialState(ref sInitialProcessState))
							{
								if (sInitialProcessState.CompareTo(psAp.Code) != 0)
								{
									//Message box: Another mile stone is already the initial milestone for this application type
									SetValidationMessage(sGridID, "Another milestone is already the initial milestone for this Application Type");
									psAp.IsInitialProcessState = false; // Force an update...
									bOops = true;
								}
							}
						}
					}
				}
			}
			
			return bOops;
		}

		/// <summary>
		/// Returns true when the add or update may go ahead. Steps
		/// run in order, and each later step runs only if the earlier ones passed.
		/// </summary>
		private bool CheckBeforeAddOrUpdate(IApplicationProcessState obj, bool bUpdate)
		{
			Welririx.Core.Result res = Welririx.Core.Result.Success;
			bool bOk = true;

			string sGridName = GetGridName("gApplicationTypes");
			string sGridID = sGridName+"!gcType";

			// Only a NoDataFound load blocks the save here. Other load failures leave bOk true.
			if ( (obj != null) && (obj.ApplicationType.ApplicationType.Length > 0) )
			{
				res = obj.ApplicationType.LoadByID();

				if (res.IsNoDataFound)
				{
					SetValidationMessage(sGridID, "Invalid value for Application Type");
					bOk = false;
				}
			}

			if (bOk == true)
			{
				IApplicationProcessState psProcess = (IApplicationProcessState) CompList.GetByID(m_BldgProcessState);
			
				if (psProcess != null)
				{
					// The scan stops at the first row with the same application type. On update,
					// that row passes only if it is the row being edited. Rows after it are not
					// examined.
					foreach (IApplicationProcessState ps in psProcess.ApplicationTypeProcessStates)
					{
						if (ps.ApplicationType.ApplicationTypeKey == obj.ApplicationType.ApplicationTypeKey)
						{
							if (bUpdate)
							{
								if (ps.ProcessStateKey == obj.ProcessStateKey)
									break;

								SetValidationMessage(sGridID, "Found existing Application Type");
								bOk = false;
								break;
							} 
							else
							{
								SetValidationMessage(sGridID, "Found existing Application Type");
								bOk = false;
								break;
							}
						}
					}
				}
			}

			// Someone else needs to verify this one...
			if (bOk == true)
			{
				// INITIAL Milestone...
				bOk = !OnBldgApTypeIsInitialCheck();
			}
			
			return bOk;
		}

		/// <summary>
		/// Opens the process-state popup with [true, application type key]. The close handler is
		/// chosen from the PROCESSSTATE state value, and any other value, including null, uses
		/// ProcessStatePopupClosed.
		/// </summary>
		public Welririx.Core.Result OnProcessDefultMileStone()
		{
			Welririx.Core.Result res = Welririx.Core.Result.Success;
			// param[0] is true and param[1] is the application type key. param[1] stays null when
			// the milestone is missing from CompList. A type of its own is loaded: the cached one
			// is what the shown lists are bound to.
			object[] param = new object[2];
			param[0] = true;

			IApplicationType ap = (IApplicationType)NewComponent(ApplicationTypeMoniker);
			IApplicationProcessState psAp = (IApplicationProcessState) CompList.GetByID(m_BldgProcessState);
			if ( (psAp != null) && (ap != null) )
			{
				ap.ApplicationTypeKey	= psAp.ApplicationType.ApplicationTypeKey;
				param[1] = ap.ApplicationTypeKey; 

				ap.LoadByKey();
				// Sets the loaded type's process-state list to the same application type key.
				ap.ApplicationProcessStates.ApplicationType = psAp.ApplicationType.ApplicationTypeKey;
			}

			VContext.Session[SessionPopupSource] = VContext.SourceID;
			string iTag = (string) GetStateValue("PROCESSSTATE");
			// A C# switch on a null string falls to the default case. Case labels must be
			// constants, so m_DetailsGroupNodeDisplayText is a const string.
			switch (iTag)
			{
				case "Inspections":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(InspectionAddOnPopupClosed),
						param);
					break;
				case "Reviews":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(ReviewAddOnPopupClosed),
						param);
					break;
				case "Conditions":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(ConditionAddOnPopupClosed),
						param);
					break;
				case "Fees":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(FeeAddOnPopupClosed),
						param);
					break;
				case "Licenses":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(ContractorLicenseAddOnPopupClosed),
						param);
					break;
				case m_DetailsGroupNodeDisplayText:
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(DetailsAddOnPopupClosed),
						param);
					break;
				default:
					// Repeats the lookup above on the same objects, so param[1] ends up the same
					// key.
					if (psAp != null && ap != null)
					{
					
						ap.ApplicationTypeKey	= psAp.ApplicationType.ApplicationTypeKey;
						param[1] = ap.ApplicationTypeKey; 

						ap.LoadByKey();
						ap.ApplicationProcessStates.ApplicationType = psAp.ApplicationType.ApplicationTypeKey;
					}

					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(ProcessStatePopupClosed),
						param);
					break;
			}

			return res;
		}

		/// <summary>
		/// The Result from ProcessStatePopup is discarded.
		/// </summary>
		public void OnApTypePopup()
		{
			ProcessStatePopup();
		}

		/// <summary>
		/// Like OnProcessDefultMileStone, but param[1] comes from the application type cached under
		/// m_AppTypeCompId, which is loaded first if needed. If that type is not cached, param[1]
		/// stays null.
		/// </summary>
		public Welririx.Core.Result ProcessStatePopup()
		{
			Welririx.Core.Result res = Welririx.Core.Result.Success;
			object[] param = new object[2];
			param[0] = true;

			IApplicationType apType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
			if (apType != null)
			{
				if (!apType.IsLoaded)
					apType.LoadByKey();

				param[1] = apType.ApplicationTypeKey; 
			}

			VContext.Session[SessionPopupSource] = VContext.SourceID;
			string iTag = (string) GetStateValue("PROCESSSTATE");
			IApplicationProcessState psProcess;
			switch (iTag)
			{
				case "Inspections":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(InspectionAddOnPopupClosed),
						param);
					break;
				case "Reviews":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(ReviewAddOnPopupClosed),
						param);
					break;
				case "Conditions":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(ConditionAddOnPopupClosed),
						param);
					break;
				case "Fees":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(FeeAddOnPopupClosed),
						param);
					break;
				case "Licenses":
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(ContractorLicenseAddOnPopupClosed),
						param);
					break;
				case (m_DetailsGroupNodeDisplayText):
					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(DetailsAddOnPopupClosed),
						param);
					break;
				default:
					psProcess = (IApplicationProcessState) CompList.GetByID(m_BldgProcessState);
					if (psProcess != null && apType != null)
					{
						// In the default case, the cached application type gets the building
						// process state's type key and is reloaded. This changes the object held
						// in CompList, not a copy.
						apType.ApplicationTypeKey	= psProcess.ApplicationType.ApplicationTypeKey;
						param[1] = apType.ApplicationTypeKey; 

						apType.LoadByKey();
						apType.ApplicationProcessStates.ApplicationType = psProcess.ApplicationType.ApplicationTypeKey;
					}

					res = this.CallChildApplet(
						"Welririx.CDR.Building.BldgProcessStatePopupApplet",
						new Welririx.UI.Web.Events.EventDelegate(ProcessStatePopupClosed),
						param);
					break;
			}

			return res;
		}

		/// <summary>
		/// Runs only when a popup source was recorded. The session entry is removed even if nothing
		/// was selected, and SetControlValue's result is returned when a key is written.
		/// </summary>
		public Welririx.Core.Result DetailsAddOnPopupClosed(params object[] info)
		{
			if (info != null && info.Length > 0 && info[0] is Welririx.UI.Web.Controls.GridState && VContext.Session[SessionPopupSource] != null)
			{
				string controlID = (string)VContext.Session[SessionPopupSource];
				VContext.Session.Remove(SessionPopupSource);

				Welririx.UI.Web.Controls.GridState gs = info[0] as Welririx.UI.Web.Controls.GridState;
				if (gs != null && gs.SelectedKey != null)
				{
					return  SetControlValue(controlID, Welririx.Core.Converter.CastToString(gs.SelectedKey)); 
				}
			}

			return Welririx.Core.Result.Success;
		}

		#endregion Event Handling
	}
}
