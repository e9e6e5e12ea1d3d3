/*
 * Handles the process manager's tree selections and the grid edits they lead to.
 * LoadApplicationTypes reads the selected tree node's action ID and dispatches on its prefix. Each
 * branch parses keys out of the ID, loads or reuses a collection kept in CompList under a fixed
 * name, and swaps the "uccTypes" view to the matching grid. The constraints path loads a
 * constraint collection into a grid. OnUpdateConstraint saves edited rows, copies settings back to
 * earlier milestones through setCascadingMilestone, and then refreshes that grid. The popup
 * handlers store the calling control's ID in session when a lookup opens, and read and remove it
 * on close to decide which field or formula gets the selection.
 */
using System;
using System.Collections.Specialized;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using CDRCommonApplet;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Handles interactions with process manager web user interface
	/// </summary>
	public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
	{
		#region Constraints

		/// <summary>
		/// Load the constraits grid
		/// </summary>
		public void LoadConstraintsGrid(string nodeID, bool swapView, out bool bHandled)
		{
			Result oResult = Result.Success;
			// bHandled is set to true before any parsing, so callers see the node as handled even
			// when an exception is caught below.
			bHandled = true;
			try
			{
				// The collection is kept in CompList under "Constraints" and reused across
				// requests. OnUpdateConstraint later fetches it by the same name.
				IConstraintCollection oConCol = (IConstraintCollection)CompList.GetByID("Constraints");
				if (oConCol != null)
				{
					oConCol.Clear();
				}
				else
				{
					oConCol = (IConstraintCollection)ServerApplication.NewComponent("Welririx.CDR.Building.ConstraintCollection", null, CurrentUser);
					CompList.Add((IComponent)oConCol, "Constraints");
				}

				// Two ID forms are accepted. "PSCS_" IDs carry a milestone after the last "@" and
				// use application type 1. Any other ID is read as a 6-character prefix, an
				// application type key, then "@", and uses milestone 1.
				if (nodeID.StartsWith("PSCS_"))
				{
					if (oConCol != null)
					{
						oConCol.ApplicationTypeKey = 1;
						// For example, "PSCS_XXXX@5" has its last "@" at index 9, so Substring(10)
						// gives "5" and Milestone becomes 5.
						oConCol.Milestone = int.Parse(nodeID.Substring(nodeID.LastIndexOf("@") + 1));
						oResult = oConCol.Load();

						// With swapView true the grid control is created fresh by SwapView and
						// filled directly. With false the existing grid's posted state is cleared
						// and refilled in place.
						if (swapView)
						{
							SwapView("uccTypes", PagePath + "/BldgConstraintsGrid.ascx", out _);
							Grid gConGrid = (Grid)FindControl("gConstraintsGrid");
							if (gConGrid != null)
							{
								LoadConstraintsGridData(gConGrid, oConCol);
								// Sorting is set after the data load, on the constraint name
								// column, ascending.
								gConGrid.SortColumn = "gcConstraint";
								gConGrid.SortAscending = true;
							}
							else
								OpenMessageBox("Failed to find Constraints grid.");
						}
						else
						{
							GridState oGrid = (GridState)GetControlValueContaining("gConstraintsGrid");
							if (oGrid != null)
							{
								// The state is cleared first so reloaded rows replace the previous
								// rows rather than being appended to them.
								oGrid.ClearData();
								LoadConstraintsGridData(oGrid, oConCol);
							}
							else
								OpenMessageBox("Failed to find Constraints grid.");

						}
					}
					else
						OpenMessageBox("Failed to create ConstraintsCollection component.");
				}
				else
				{
					if (oConCol != null)
					{
						// For example, "CSCAT_12@AT" has "@" at index 8, so Substring(6, 2) yields
						// "12". The fixed offset 6 matches the length of "CSCAT_".
						string strAppTypeKey = nodeID.Substring(6, (nodeID.LastIndexOf("@") - 6));
						oConCol.ApplicationTypeKey = int.Parse(strAppTypeKey);
						oConCol.Milestone = 1;
						oResult = oConCol.Load();

						if (swapView)
						{
							SwapView("uccTypes", PagePath + "/BldgConstraintsGrid.ascx", out _);
							Grid gConGrid = (Grid)FindControl("gConstraintsGrid");
							if (gConGrid != null)
							{
								LoadConstraintsGridData(gConGrid, oConCol);
								gConGrid.SortColumn = "gcConstraint";
								gConGrid.SortAscending = true;
							}
							else
								OpenMessageBox("Failed to find Constraints grid.");
						}
						else
						{
							GridState oGrid = (GridState)GetControlValueContaining("gConstraintsGrid");
							if (oGrid != null)
							{
								oGrid.ClearData();
								LoadConstraintsGridData(oGrid, oConCol);
							}
						}
					}
					else
						OpenMessageBox("Failed to create ConstraintsCollection component.");
				}

			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}
		}

		/// <summary>
		/// Fills the caller's dictionary with label-to-value pairs for a constraint's setting
		/// choices, chosen by its control type. ListDictionary.Add throws on a duplicate key, so
		/// the dictionary passed in must not already hold these labels.
		/// </summary>
		private void SetEditOptions(ref System.Collections.Specialized.ListDictionary _EditOptions, IConstraint oCon, bool bInStart)
		{

			switch (oCon.ConstraintControlType)
			{
				case CDRConstraintControlEnum.Milestone:
					// Contractor-configured application types get only "Required" for milestone
					// constraints. All other types also get "Default Available" and "Not Present",
					// plus "Display Only" when bInStart is false.
					if (oCon.ApplicationTypeKey.AccountTypeConfiguration != CDRAccountTypeConfiguration.Contractor)
					{
						_EditOptions.Add("Default Available", "Default");
						if (!bInStart)
						{
							_EditOptions.Add("Display Only", "DisplayOnly");
						}
						_EditOptions.Add("Not Present", "NotPresent");
					}
					_EditOptions.Add("Required", "Required");
					break;
				case CDRConstraintControlEnum.Report:
					_EditOptions.Add("Default Available", "Default");
					_EditOptions.Add("Required", "Required");
					_EditOptions.Add("Display Only", "DisplayOnly");
					// When bInStart is true, "Not Present" is left out for report constraints. The
					// same rule applies to additional-info constraints below.
					if (!bInStart)
					{
						_EditOptions.Add("Not Present", "NotPresent");
					}
					break;
				case CDRConstraintControlEnum.AdditionalInfo:
					_EditOptions.Add("Default Available", "Default");
					_EditOptions.Add("Required", "Required");
					_EditOptions.Add("Display Only", "DisplayOnly");
					if (!bInStart)
					{
						_EditOptions.Add("Not Present", "NotPresent");
					}
					break;
				case CDRConstraintControlEnum.StatusCode:
					_EditOptions.Add("Default", "Default");
					_EditOptions.Add("Required", "Required");
					_EditOptions.Add("Display Only", "DisplayOnly");
					_EditOptions.Add("Not Present", "NotPresent");
					_EditOptions.Add("Available", "Available");
					break;
				case CDRConstraintControlEnum.QuickStatus:
					_EditOptions.Add("Default", "Default");
					_EditOptions.Add("Required", "Required");
					_EditOptions.Add("Display Only", "DisplayOnly");
					_EditOptions.Add("Not Present", "NotPresent");
					_EditOptions.Add("Available", "Available");
					break;
				case CDRConstraintControlEnum.ApplicantType:
					_EditOptions.Add("Default", "Default");
					_EditOptions.Add("Required", "Required");
					_EditOptions.Add("Display Only", "DisplayOnly");
					_EditOptions.Add("Not Present", "NotPresent");
					_EditOptions.Add("Available", "Available");
					break;
				// Contractor license constraints offer just two choices, and the first one is
				// labelled as display-only while carrying the "Default" value.
				case CDRConstraintControlEnum.ContractorLicense:
					_EditOptions.Add("Default Display Only", "Default");
					_EditOptions.Add("Not Present", "NotPresent");
					break;
				default:
					_EditOptions.Add("Default Available", "Default");
					_EditOptions.Add("Required", "Required");
					_EditOptions.Add("Display Only", "DisplayOnly");
					_EditOptions.Add("Not Present", "NotPresent");
					break;
			}

		}

		/// <summary>
		/// Update Constraint event
		/// </summary>
		public Result OnUpdateConstraint()
		{
			Result res = Result.Success;

			try
			{
				// Relies on LoadConstraintsGrid having put the collection into CompList. Without
				// it an error Result with code 100 is returned and nothing is saved.
				IConstraintCollection conCol = (IConstraintCollection)CompList.GetByID("Constraints");
				if (conCol == null)
				{
					Result errRes = new Result(100, ResultSeverity.Error, "Could not load Constraint Collection from component list.");
					return errRes;
				}

				int appTypeKey = conCol.ApplicationTypeKey;

				// One constraint component is reused for every updated row. Each pass overwrites
				// its key fields and reloads it by key.
				IConstraint con = (IConstraint)ServerApplication.NewComponent("Welririx.CDR.Building.Constraint", null, CurrentUser);
				if (con != null)
				{
					GridState oGrid = (GridState)GetControlValueContaining("gConstraintsGrid");

					// A missing grid state, or one with no updated rows, is reported as an error
					// before any database work.
					if (oGrid == null || oGrid.UpdatedRows.Count == 0)
					{
						Result errRes = new Result(100, ResultSeverity.Error, "Could not find grid or updated rows in control list");
						return errRes;
					}
					try
					{
						foreach (GridState.GridRow osr in oGrid.UpdatedRows)
						{
							// After the first failed load, update or cascade, res stays failed and
							// the remaining rows are skipped. Rows saved earlier stay committed.
							if (res.IsSuccess)
							{
								con.ConstraintName = osr.Cells["gcConstraint"].Value.ToString();
								con.ConstraintKey = int.Parse(osr.Cells["gcConstraintKey"].Value.ToString());
								// The application type and milestone sub-components are loaded by
								// key before the constraint itself. This makes milestone fields
								// such as DisplayOrder available for the cascade check.
								con.ApplicationTypeKey.ApplicationTypeKey = int.Parse(osr.Cells["gcApplTypeKey"].Value.ToString());
								con.ApplicationTypeKey.LoadByKey();
								con.Milestone.ProcessStateKey = int.Parse(osr.Cells["gcMilestoneKey"].Value.ToString());
								con.Milestone.LoadByKey();
								res = con.LoadByKey();

								if (res.IsSuccess && !res.IsNoDataFound)
								{
									// A gcSetting value that matches none of these strings leaves
									// the setting as it was loaded from the database.
									switch (osr.Cells["gcSetting"].Value.ToString())
									{
										case "Default":
											con.Setting = CDRConstraintsEnum.Default;
											break;
										case "Available":
											con.Setting = CDRConstraintsEnum.Available;
											break;
										case "Required":
											con.Setting = CDRConstraintsEnum.Required;
											break;
										case "DisplayOnly":
											con.Setting = CDRConstraintsEnum.DisplayOnly;
											break;
										case "NotPresent":
											con.Setting = CDRConstraintsEnum.NotPresent;
											break;
									}
									// The update and any cascade run between BeginTransaction and
									// CommitTransaction under the same name. A failure in either
									// leads to a rollback and a message box.
									res = con.BeginTransaction("OnEditConstraint");
									if (res.IsSuccess)
									{
										res = con.Update();
										if (res.IsSuccess)
										{
											// Cascading happens only for milestone keys above 1
											// that have a positive display order. For example, a
											// constraint at key 1 or at display order 0 is saved
											// alone.
											if (con.Milestone.ProcessStateKey > 1 && con.Milestone.DisplayOrder > 0)
											{
												res = setCascadingMilestone(con);
											}

											if (res.IsSuccess)
											{
												res = con.CommitTransaction("OnEditConstraint");

											}
											else
											{
												con.RollBackTransaction("OnEditConstraint");
												OpenMessageBox("Update failed on cascading milestones. Constraint cannot be updated.");
											}
										}
										else
										{
											con.RollBackTransaction("OnEditConstraint");

											OpenMessageBox("Update failed. Constraint cannot be updated.");
										}
									}

								}
							}
						}
						// Reloads the collection and refreshes the grid without swapping the view;
						// a failed save keeps its result.
						// The node ID is rebuilt in the form LoadConstraintsGrid parses.
						// Application type keys above 1 give "CSCAT_12@AT". Otherwise the
						// milestone is put after "@", as in "PSCS_XXXX@5".
						res += conCol.Load();

						bool bHandled;
						if (con.ApplicationTypeKey.ApplicationTypeKey > 1)
						{
							LoadConstraintsGrid("CSCAT_" + con.ApplicationTypeKey.ApplicationTypeKey + "@AT", false, out bHandled);
						}
						else
						{
							LoadConstraintsGrid("PSCS_XXXX@" + con.Milestone.ProcessStateKey, false, out bHandled);
						}

					}
					catch (Exception ex)
					{
						OpenErrorBox(ex);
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
		/// Copies the given constraint's setting to every constraint of the same control type whose
		/// milestone has the same application type and a lower display order. For example, setting
		/// Required at display order 3 also sets Required on matching constraints at orders 1 and
		/// 2. Each update result is summed into the returned Result, and Success is returned when
		/// the collection component cannot be created.
		/// </summary>
		public Result setCascadingMilestone(IConstraint oConstraintComp)
		{
			Result res = Result.Success;
			IConstraintCollection conCol = (IConstraintCollection)ServerApplication.NewComponent("Welririx.CDR.Building.ConstraintCollection", CurrentUser);

			if (conCol != null)
			{
				DBOperativeCollection oDBOC = new DBOperativeCollection();
				// The three filters are combined in one DBOperativeCollection passed to Load: same
				// application type, earlier display order, and same control type.
				oDBOC.Add(new IDOperativeByCommonID("CDR.Building", "Constraint.Milestone.ApplicationType.ApplicationTypeKey", ComparisonOperator.Equal, oConstraintComp.Milestone.ApplicationType.ApplicationTypeKey));
				oDBOC.Add(new IDOperativeByCommonID("CDR.Building", "Constraint.Milestone.DisplayOrder", ComparisonOperator.LessThan, oConstraintComp.Milestone.DisplayOrder));
				oDBOC.Add(new IDOperativeByCommonID("CDR.Building", "Constraint.ConstraintControlType", ComparisonOperator.Equal, oConstraintComp.ConstraintControlType));
				res = conCol.Load(oDBOC);

				if (res.IsSuccess && !res.IsNoDataFound)
				{
					foreach (IConstraint oCon in conCol)
					{
						oCon.Setting = oConstraintComp.Setting;
						res = res + oCon.Update();
					}
				}
			}
			return res;
		}

		#endregion

		/// <summary>
		/// Dispatches on the prefix of the tree's action node ID, not on the nodeID argument.
		/// nodeID is only forwarded to the license and constraint loaders. Returns whether a branch
		/// handled the node. It returns false when the tree state is missing, and also when there
		/// is no action ID, in which case the application types grid is shown instead.
		/// </summary>
		public bool LoadApplicationTypes(string nodeID)
		{
			bool bHandled = false;

			try
			{
				TreeSelectionState oTreeState;

				oTreeState = GetControlValue("trProcessManagerTree") as TreeSelectionState;

				if (oTreeState == null)
					return bHandled;

				string nodeActionID = oTreeState.ActionNodeId;

				if (nodeActionID != null)
				{
					// The branches below use this component without a null check, so an "ApplType"
					// entry is expected in CompList. If it is missing, the resulting exception
					// ends in the catch block and OpenErrorBox.
					IApplicationType oAppType = (IApplicationType)CompList.GetByID("ApplType");

					// This check is a separate if, not part of the else-if chain below. An "LCAT_"
					// ID therefore still falls through the remaining prefix tests.
					if (nodeActionID.StartsWith("LCAT_"))
					{
						LoadContractorLicensesGrid(nodeID, true, out bHandled);
					}

					if (nodeActionID.StartsWith("ICAT_"))
					{
						IInspectionTypeCollection oInspTypeColl = (IInspectionTypeCollection)CompList.GetByID("InspectionType");

						if (oInspTypeColl != null)
						{
							oInspTypeColl.Clear();
						}
						else
						{
							oInspTypeColl = (IInspectionTypeCollection)ServerApplication.NewComponent("Welririx.CDR.Building.InspectionTypeCollection", null, CurrentUser);
							CompList.Add(oInspTypeColl, "InspectionType");
						}

						if (oInspTypeColl != null)
						{
							SaveStateValue("PROCESSSTATE", "Inspections");
							// For example, "ICAT_7@AT" has "@AT" at index 6, so Substring(5, 1)
							// gives "7". The same parsing is repeated for the PCAT_, CCAT_, SCAT_,
							// VCAT_ and RCAT_ prefixes.
							int iAppTypeKey = int.Parse(nodeActionID.Substring(5, nodeActionID.LastIndexOf("@AT") - 5));
							oInspTypeColl.ApplicationType = iAppTypeKey;
							oAppType.ApplicationTypeKey = iAppTypeKey;
							oInspTypeColl.Load();
							SwapView("uccTypes", PagePath + "/BldgInspectionTypesGridAddOn.ascx", out _);
						}
						else
							OpenMessageBox("Failed to create InspectionTypeCollection component.");

						bHandled = true;
					}
					else if (nodeActionID.StartsWith("PCAT_"))
					{
						IReviewTypeCollection oRevTypeColl = (IReviewTypeCollection)CompList.GetByID("ReviewType");

						if (oRevTypeColl != null)
						{
							oRevTypeColl.Clear();
						}
						else
						{
							oRevTypeColl = (IReviewTypeCollection)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewTypeCollection", null, CurrentUser);
							CompList.Add(oRevTypeColl, "ReviewType");
						}

						if (oRevTypeColl != null)
						{
							SaveStateValue("PROCESSSTATE", "Reviews");
							int iAppTypeKey = int.Parse(nodeActionID.Substring(5, nodeActionID.LastIndexOf("@AT") - 5));
							oRevTypeColl.ApplicationType = iAppTypeKey;
							oAppType.ApplicationTypeKey = iAppTypeKey;
							oRevTypeColl.Load();
							CompList.Add(oRevTypeColl, "ReviewType");
							SwapView("uccTypes", PagePath + "/BldgReviewTypesGridAddOn.ascx", out _);
						}
						else
							OpenMessageBox("Failed to create InspectionTypeCollection component.");
						bHandled = true;
					}
					else if (nodeActionID.StartsWith("CCAT_"))
					{
						IConditionTypeCollection oCondTypeColl = (IConditionTypeCollection)CompList.GetByID("ConditionType");
						if (oCondTypeColl != null)
						{
							oCondTypeColl.Clear();
						}
						else
						{
							oCondTypeColl = (IConditionTypeCollection)ServerApplication.NewComponent("Welririx.CDR.Building.ConditionTypeCollection", null, CurrentUser);
							CompList.Add(oCondTypeColl, "ConditionType");
						}
						if (oCondTypeColl != null)
						{
							SaveStateValue("PROCESSSTATE", "Conditions");
							int iAppTypeKey = int.Parse(nodeActionID.Substring(5, nodeActionID.LastIndexOf("@AT") - 5));
							oCondTypeColl.ApplicationType = iAppTypeKey;
							oAppType.ApplicationTypeKey = iAppTypeKey;
							oCondTypeColl.Load();
							CompList.Add(oCondTypeColl, "ConditionType");
							SwapView("uccTypes", PagePath + "/BldgConditionTypesGridAddOn.ascx", out _);
						}
						else
							OpenMessageBox("Failed to create ConditionTypeCollection component.");
						bHandled = true;
					}
					else if (nodeActionID.StartsWith("PF_"))
					{
						// Fee Types

						int addOnParentKey = int.Parse(nodeActionID.Substring(3, (nodeActionID.IndexOf("*") - 3)));

						// Fee type IDs carry two keys, "PF_" then the add-on parent key, then "*",
						// then the application type key, then "@". For example, "PF_3*12@x" gives
						// parent key 3 (Substring(3, 1)) and application type 12 (start 5, length
						// 7 - 5 = 2).
						int strAppTypeKeyStart = nodeActionID.IndexOf("*") + 1;
						int strAppTypeKeyLength = nodeActionID.IndexOf("@") - strAppTypeKeyStart;

						int appTypeKey = int.Parse(nodeActionID.Substring(strAppTypeKeyStart, strAppTypeKeyLength));
						oAppType.ApplicationTypeKey = appTypeKey;
						oAppType.Load();
						oAppType.FeeTypes.AddOnProcessState = addOnParentKey;
						oAppType.FeeTypes.Load();
						SwapView("uccTypes", PagePath + "/BldgFeeTypesGrid.ascx", out _);
						bHandled = true;
					}
					else if (nodeActionID.StartsWith("AF_"))
					{
						// Fee Types for add ons

						oAppType.Clear();
						// For "AF_12@..." this reads from index 3 up to the first "@", giving 12.
						// It uses the first "@", while the other branches use the last "@AT".
						oAppType.ApplicationTypeKey = int.Parse(oTreeState.ActionNodeId.Substring(3, (oTreeState.ActionNodeId.IndexOf("@") - 3)));
						oAppType.Load();
						SwapView("uccTypes", PagePath + "/BldgFeeTypesGridAddOn.ascx", out _);
						bHandled = true;
					}
					else if (nodeActionID.StartsWith("SCAT_"))
					{
						// The component is cleared before the new key is set, so no fields from a
						// previously selected type carry over into the Load.
						oAppType.Clear();
						int iAppTypeKey = int.Parse(nodeActionID.Substring(5, nodeActionID.LastIndexOf("@AT") - 5));
						oAppType.ApplicationTypeKey = iAppTypeKey;
						oAppType.Load();
						CompList.Add(oAppType, "ApplType");
						SwapView("uccTypes", PagePath + "/BldgStatusCodesGrid.ascx", out _);
						bHandled = true;

					}
					else if (nodeActionID.StartsWith("VCAT_"))
					{
						IInspectionTypeCodeViolationGroupCollection oGroupCol = (IInspectionTypeCodeViolationGroupCollection)CompList.GetByID("InspectionTypeCodeViolationGroup");
						IInspectionTypeCodeViolationGroup oGroup = (IInspectionTypeCodeViolationGroup)CompList.GetByID("InspectionTypeCodeViolationGroupId");

						if (oGroup != null)
						{
							oGroup.Clear();
						}
						else
						{
							oGroup = (IInspectionTypeCodeViolationGroup)ServerApplication.NewComponent("Welririx.CDR.Building.InspectionTypeCodeViolationGroup", null, CurrentUser);
							CompList.Add(oGroup, "InspectionTypeCodeViolationGroupId");
						}

						if (oGroupCol != null)
						{
							oGroupCol.Clear();
						}
						else
						{
							oGroupCol = (IInspectionTypeCodeViolationGroupCollection)ServerApplication.NewComponent("Welririx.CDR.Building.InspectionTypeCodeViolationGroupCollection", null, CurrentUser);
							CompList.Add(oGroupCol, "InspectionTypeCodeViolationGroup");
						}

						if (oGroupCol != null)
						{
							// The application type key is saved to state as well as the section
							// name, and the group collection is loaded by that key.
							SaveStateValue("PROCESSSTATE", "InspectionTypeCodeViolationGroups");
							int iAppTypeKey = int.Parse(nodeActionID.Substring(5, nodeActionID.LastIndexOf("@AT") - 5));
							SaveStateValue("AppTypeKey", iAppTypeKey);
							oGroupCol.LoadByAppType(iAppTypeKey);
							oAppType.ApplicationTypeKey = iAppTypeKey;
							CompList.Add(oGroupCol, "InspectionTypeCodeViolationGroup");
							SwapView("uccTypes", PagePath + "/BldgInspectionTypeCodeViolationGrid.ascx", out _);
						}
						else
							OpenMessageBox("Failed to create InspectionTypeCodeViolationGroupCollection component.");

						bHandled = true;
					}
					else if (nodeActionID.StartsWith("RCAT_"))
					{
						IReviewTypeCodeViolationGroupCollection oGroupCol = (IReviewTypeCodeViolationGroupCollection)CompList.GetByID("ReviewTypeCodeViolationGroup");
						IReviewTypeCodeViolationGroup oGroup = (IReviewTypeCodeViolationGroup)CompList.GetByID("ReviewTypeCodeViolationGroupId");

						if (oGroup != null)
						{
							oGroup.Clear();
						}
						else
						{
							oGroup = (IReviewTypeCodeViolationGroup)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewTypeCodeViolationGroup", null, CurrentUser);
							CompList.Add(oGroup, "ReviewTypeCodeViolationGroupId");
						}

						if (oGroupCol != null)
						{
							oGroupCol.Clear();
						}
						else
						{
							oGroupCol = (IReviewTypeCodeViolationGroupCollection)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewTypeCodeViolationGroupCollection", null, CurrentUser);
							CompList.Add(oGroupCol, "ReviewTypeCodeViolationGroup");
						}

						if (oGroupCol != null)
						{
							SaveStateValue("PROCESSSTATE", "ReviewTypeCodeViolationGroups");
							int iAppTypeKey = int.Parse(nodeActionID.Substring(5, nodeActionID.LastIndexOf("@AT") - 5));
							SaveStateValue("AppTypeKey", iAppTypeKey);
							oGroupCol.LoadByAppType(iAppTypeKey);
							oAppType.ApplicationTypeKey = iAppTypeKey;
							CompList.Add(oGroupCol, "ReviewTypeCodeViolationGroup");
							SwapView("uccTypes", PagePath + "/BldgReviewTypeCodeViolationGrid.ascx", out _);
						}
						else
							OpenMessageBox("Failed to create ReviewTypeCodeViolationGroupCollection component.");

						bHandled = true;
					}
					else if (nodeActionID.StartsWith("CSCAT_"))
					{
						// Constraint nodes go to LoadConstraintsGrid with swapView true, and that
						// call sets bHandled.
						LoadConstraintsGrid(nodeID, true, out bHandled);
					}

				}
				else
				{
					// With no action ID the application types grid is shown and bHandled stays
					// false.
					SwapView("uccTypes", PagePath + "/BldgApplicationTypesGrid.ascx", out _);
				}

			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}

			return bHandled;
		}

		#region Popup Applet Controls (Lookup)

		/// <summary>
		/// Opens the penalty code lookup, seeded with the current text of the penalty assessment
		/// code box. OnPenaltyCodePopupClose is registered as the callback.
		/// </summary>
		public Result OnPenaltyCodePopupOpen()
		{
			Result res = Result.Success;
			res += CallChildApplet("Welririx.Billing.ManagePenaltyCodePopupApplet", OnPenaltyCodePopupClose, new object[] { Converter.CastToString(GetControlValueContaining("ebPenaltyAssessmentCode")) });

			return res;
		}

		/// <summary>
		/// Receives the lookup's grid state as its first argument. If at least one row is selected,
		/// the first selected row's PenaltyCode.Code cell is written back to the edit box. With no
		/// arguments or no selection the box is left unchanged.
		/// </summary>
		public Result OnPenaltyCodePopupClose(params object[] p_objGridState)
		{
			Result res = Result.Success;

			// Select the first row if we got one
			if (p_objGridState != null && p_objGridState.Length > 0)
			{
				GridState oGrid = (GridState)p_objGridState[0];
				if (oGrid.SelectedRows.Count > 0)
				{
					SetControlValueContaining("ebPenaltyAssessmentCode", Converter.CastToString(oGrid.SelectedRows[0].Cells["PenaltyCode.Code"].Value));
				}
			}

			return res;
		}
		#endregion

		#region Fee Type Pop-ups

		/// <summary>
		/// Close handler for the add-on condition formula lookup. It reads and removes the source
		/// control ID that OnFeeConditionFormulaPopup stored in session, so each open is matched by
		/// one close.
		/// </summary>
		public Result FeeConditionFormulaPopupClosed(params object[] val)
		{
			string popupSource = "";
			IFeeType oFeeType = (IFeeType)CompList.GetByID("FeeType");

			if (VContext.Session[SessionPopupSource] != null)
			{
				popupSource = (string)VContext.Session[SessionPopupSource];
				VContext.Session.Remove(SessionPopupSource);
			}


			// Only a GridState with a selected key is acted on. Anything else returns Success with
			// no changes.
			if (val != null && val.Length > 0 && val[0] is GridState)
			{
				GridState oGrid = val[0] as GridState;

				if (oGrid != null)
				{
					if (oGrid.SelectedKey != null)
					{
						int handlerKey = int.Parse(oGrid.SelectedKey.ToString());

						// The handler key is stored on the fee type only when it exceeds 1 and a
						// "FeeType" component exists in CompList. The display name is written to
						// the source control either way.
						if (handlerKey > 1 && oFeeType != null)
						{
							oFeeType.AddOnConditionFormula.HandlerKey = handlerKey;
						}

						if (popupSource != null)
						{
							// The first selected row's "dispName" cell becomes the text of the
							// control that opened the popup, and SetControlValue's result is
							// returned.
							return SetControlValue(popupSource, oGrid.SelectedRows[0].Cells["dispName"].Value.ToString());
						}


					}
				}
			}
			return Result.Success;
		}

		/// <summary>
		/// Opens the shared formula lookup applet in "AddOnCondition" mode, passing localized title
		/// and column headings. The current source control ID is saved first so the close handler
		/// knows which field to fill.
		/// </summary>
		public Result OnFeeConditionFormulaPopup()
		{
			Result res = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			res = CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet", FeeConditionFormulaPopupClosed
			   , new object[] {  true, "Welririx.CDR.Building.BuildingApplication", "AddOnCondition"
						, -1 
						,MarbleLocalization.GetString("Formula Popup")
						,MarbleLocalization.GetString("Name"), MarbleLocalization.GetString("AddDate"), MarbleLocalization.GetString("ModDate")});
			return res;
		}

		/// <summary>
		/// This pops up an Edit Box with limited lookups in it.
		/// It will return the value from the ID field as selected from the StandardFunction ID
		/// </summary> 
		public Result OnFeeQtyCalcIDPopup()
		{
			Result res = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			// Uses the same popup applet as the condition formula, but in "CalcQuantity" mode,
			// without the leading flag and -1 argument, and with FeeSetupCalcIDPopupClosed as the
			// callback.
			res = CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet", FeeSetupCalcIDPopupClosed
				, new object[] { "Welririx.CDR.Building.BuildingApplication", "CalcQuantity"
						,MarbleLocalization.GetString("Formula Popup")
						,MarbleLocalization.GetString("Name"), MarbleLocalization.GetString("AddDate"), MarbleLocalization.GetString("ModDate") });
			return res;
		}

		/// <summary>
		/// Close handler for the calculation lookup. It chooses which formula on the fee type
		/// receives the selected handler key from the suffix of the saved source control ID, then
		/// shows the selection's display name in that control.
		/// </summary>
		public Result FeeSetupCalcIDPopupClosed(params object[] val)
		{
			string popupSource = "";
			IFeeType oFeeType = (IFeeType)CompList.GetByID("FeeType");

			if (VContext.Session[SessionPopupSource] != null)
			{
				popupSource = (string)VContext.Session[SessionPopupSource];
				VContext.Session.Remove(SessionPopupSource);
			}

			if (val != null && val.Length > 0 && val[0] is GridState)
			{
				GridState oGrid = val[0] as GridState;

				if (oGrid != null)
				{
					if (oGrid.SelectedKey != null)
					{
						int handlerKey = int.Parse(oGrid.SelectedKey.ToString());

						if (handlerKey > 1 && oFeeType != null)
						{
							var oFeeTypeCommon = (IFeeTypeCommon)oFeeType;
							// A source ID ending in "QtyCalcID" sets the quantity formula, and one
							// ending in "BalanceCalcID" sets the minimum balance formula. Any
							// other ID, including the empty string used when no source was saved,
							// sets the value formula.
							if (popupSource.EndsWith("QtyCalcID"))
							{
								oFeeTypeCommon.QuantityFormula.HandlerKey = handlerKey;
							}
							else if (popupSource.EndsWith("BalanceCalcID"))
							{
								oFeeTypeCommon.MinimumBalanceFormula.HandlerKey = handlerKey;
							}
							else
							{
								oFeeTypeCommon.ValueFormula.HandlerKey = handlerKey;
							}
						}

						if (popupSource != null)
						{
							return SetControlValue(popupSource, oGrid.SelectedRows[0].Cells["dispName"].Value.ToString());
						}
					}
				}
			}
			return Result.Success;
		}
		#endregion
	}
}
