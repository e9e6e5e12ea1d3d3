/*
 * Part of the process manager applet holding three private enums, two validators and two popup
 * round trips. ValidateInspectionType checks a code against a given application type and swaps the
 * caller's reference for a loaded record. ValidateOpenCases checks an open-case status code
 * against the status table and then against the sibling checks of the same process state. The bill
 * type and category handlers open a child applet. In each close callback the chosen key is copied
 * into the ApplicationType object held in the component list under m_AppTypeCompId; the bill type
 * callback also loads the BillType object held under m_BillTypeCompId.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.CDR.CodeEnforcement;
using Welririx.UI.Web.Events;
using Welririx.Billing;
using CDRCommonApplet;

namespace Welririx.CDR.Building
{
	public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
	{
		#region enum

		private enum DetailsParentNodeType
		{
			ApplicationTypeNode = 0,
			ProcessStateNode = 1
		}
		
		private enum ApplicationCurrentPage
        {
			ApplicationTree 	= 0,
			ApplicationType 	= 1,
			Category			= 2
	    }
	
	    private enum ApplicationPageMode
	    {
		    Add 		= 0,
		    Update		= 1,
		    Delete		= 2
	    }
		#endregion

		#region private functions

		//Validates an inspection type
		private Result ValidateInspectionType(ref IInspectionType oInspectionType, IApplicationType oApType, 
										 Boolean bDisplayMessage, string sMsgID)
		{
			Result res = Result.Success;
			// When the reference is null or its code is empty, nothing is looked up: Success is
			// returned and oInspectionType is left as it was.
			if(oInspectionType != null && oInspectionType.Code.Length > 0)
			{
				IInspectionType oInspType = (IInspectionType)ServerApplication.NewComponent(
					"Welririx.CDR.Building.InspectionType", null, CurrentUser);
				if(oInspType != null)
				{
					oInspType.Code = oInspectionType.Code;
					oInspType.ApplicationType = oApType;
					res = oInspType.ValidateInspectionType();
					// A failure or no-data result leaves oInspectionType untouched; the message is
					// raised under the control id sMsgID only when bDisplayMessage is true.
					if (res.HasFailed || res.IsNoDataFound) 
					{
						if (bDisplayMessage == true)
						{
							SetValidationMessage(sMsgID, "Invalid value for Inspection Type");							
						}
					}
					//set the Inspection type returned only if the code and descriptions are retruned successfully.
					else if(oInspectionType.InspectionTypeKey > 1)
					{ 
						// With a key above 1, the record at that key is kept only if both its code
						// and description match the caller's, compared upper-cased; for example
						// key 5 with code "abc" against a stored "ABC" keeps the record loaded by
						// key.
						IInspectionType oClonedInspType = (IInspectionType)ServerApplication.NewComponent(
						"Welririx.CDR.Building.InspectionType", null, CurrentUser);
						if(oClonedInspType != null)
						{
							oClonedInspType.InspectionTypeKey = oInspectionType.InspectionTypeKey;
							oClonedInspType.LoadByKey();
							if(oInspectionType.Code.ToUpper().Equals(oClonedInspType.Code.ToUpper()) &&
								oInspectionType.Description.ToUpper().Equals(oClonedInspType.Description.ToUpper()))
							{
								oInspectionType = oClonedInspType;
							}
							else
							{
								// On a mismatch the validated object oInspType is loaded instead
								// and handed back through the ref parameter.
								oInspType.LoadByKey();
								oInspectionType = oInspType;
							}
						}

					}
					else
					{
						// For a key of 1 or less the validated object is loaded and returned
						// through the ref parameter.
						oInspType.LoadByKey();
						oInspectionType = oInspType;
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Returns Success when the entered status is empty. Otherwise it returns the status lookup
		/// result, or a failure with code 21 when another check in obj already carries the same
		/// status.
		/// </summary>
		private Result ValidateOpenCases(IProcessStateCaseStatusCheck oOpen, IProcessStateStatusCheck obj, bool bAdd)
		{
			Result res = Result.Success;
			
			// validate the recently entered cases to see if they are duplicated
			if(oOpen.CaseInfoStatus.Length > 0)
			{
				// validate the Status Code
				IStatusCode oOpenStatus = (IStatusCode)NewComponent(
					"Welririx.CDR.CodeEnforcement.StatusCode", CurrentUser);
				// If the StatusCode component cannot be created, the lookup is skipped and res
				// stays Success, so the duplicate scan still runs.
				if(oOpenStatus != null)
				{
					oOpenStatus.Code = oOpen.CaseInfoStatus;
					res = oOpenStatus.CheckInDatabase();
					if (res.HasFailed || res.IsNoDataFound) 
					{
						// error message
						string gridCaseId = GetGridName("gOpenCheckTypeStatus");
						// Errors are attached to the gcStatus column of the open-case grid,
						// addressed as the grid name followed by "!gcStatus".
						string controlID2 = gridCaseId + "!gcStatus";

						SetValidationMessage(controlID2, "Invalid value for Status Code");
					} 
					// valid status, record to use the properly cased data
					else
					{
						oOpen.CaseInfoStatus = oOpenStatus.Code;
					}
				}

				// validate the others in the collection to see if they are duplicated
				if(res.IsSuccess && !res.IsNoDataFound)
				{
					IProcessStateCaseStatusCheck ocStatus = null;
					// In update mode the entry whose key equals oOpen's key is skipped so a record
					// is not matched against itself; in add mode every entry is compared.
					// Comparison is upper-cased, so "open" and "OPEN" count as duplicates.
					foreach(Object obcStatus in obj.ProcessStateCaseStatusChecks)
					{
						ocStatus = (IProcessStateCaseStatusCheck)obcStatus;
						// don't check the open case against itself unless it's an add mode
						if((!bAdd && ocStatus.ProcessStateCaseStatusCheckKey != oOpen.ProcessStateCaseStatusCheckKey) || bAdd)
						{
							// double check for an empty string if Status code is empty, 
							// most likely to find it first as it's the most likely to be added twice
							if((oOpen.CaseInfoStatus.Length == 0 && ocStatus.CaseInfoStatus.Length == 0) ||
								(oOpen.CaseInfoStatus.Length > 0 && ocStatus.CaseInfoStatus.ToUpper() == oOpen.CaseInfoStatus.ToUpper()))
							{
                                res = new Result((long)21, ResultSeverity.Failure, "Found existing Open Case Status Check");
								// error message which is going to display by the client side check, here is to make sure that
								// no data will be submitted to the server
								string gridCaseId = GetGridName("gOpenCheckTypeStatus");
								string controlID2 = gridCaseId + "!gcStatus";

								SetValidationMessage(controlID2, "Found existing Open Case Status Code");
								// The first duplicate ends the scan, so only one message is set.
								break;
							}
						}
					}
				}
			}

			return res;
		}
		#endregion

		#region event handlers

		/// <summary>
		/// Opens the bill type popup applet with a single true argument; the selection comes back
		/// through OnBillTypePopupClose.
		/// </summary>
		public Result OnBillTypePopup()
		{
			Result res = Result.Success;
			res = CallChildApplet("Welririx.CDR.BillTypePopupApplet",
									new Welririx.UI.Web.Events.EventDelegate(OnBillTypePopupClose),
									new object[]{true});
			return res;
		}
		
		public Result OnBillTypePopupClose(params object[] val)
		{
			Result res = Result.Success;
			// Only a GridState as the first value is handled; no values or any other type returns
			// Success with nothing changed.
			if (val != null
				&& val.Length > 0
				&& val[0] is GridState) 
			{
				GridState oGState = val[0] as GridState;
				if (oGState != null
					&& oGState.SelectedRows.Count > 0)
				{
					//obtain the list of selected rows
					GridState.GridRow gr = null;
					foreach (object ogr in oGState.SelectedRows)
					{
						gr = (GridState.GridRow)ogr;
						Int32 nCurrentKey = 0;
						// Each selected row is scanned for the cell bound to BillType.BillTypeKey;
						// with several selected rows, the last qualifying key processed is the one
						// kept.
						foreach(GridState.GridCell gs in gr.Cells)
						{
							if ((gs.Column.ID != null)
								&& (gs.Column.Bind.CompareTo("BillType.BillTypeKey") == 0))
							{
								nCurrentKey = Int32.Parse(gs.Value.ToString());
								// Keys of 1 or below are ignored, so the application type keeps
								// its current bill type.
								if (nCurrentKey > 1)
								{
									IApplicationType oApType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
									IBillType oBillType = (IBillType)CompList.GetByID(m_BillTypeCompId);
									if (oApType != null)
									{
										// The bill type is loaded by the chosen key, and the same
										// key is stored on the application type, only when the
										// application type exists in the component list.
										oBillType.BillTypeKey = nCurrentKey;
										oBillType.LoadByKey();
										oApType.BillTypeKey = nCurrentKey;
									}
								}
							}
						}
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Opens the category lookup applet; the chosen value arrives as a string in
		/// OnCategoryPopupClose.
		/// </summary>
		public Result OnCategoryPopup()
		{
			Result res = Result.Success;
			res = res + CallChildApplet("Welririx.CDR.Building.CategoryLookupApplet",
										new Welririx.UI.Web.Events.EventDelegate(OnCategoryPopupClose),
										new object[]{true});
			return res;
		}

		public Result OnCategoryPopupClose(params object[] val)
		{
			Result res = Result.Success;
			if (val != null
				&& val.Length > 0
				&& val[0] is string) 
			{
				string lookupValue = val[0] as string;
				if (lookupValue != null
					&& lookupValue.Length > 0)
				{
					// Choosing the root sets the category name to NullDefault.StringDefault with
					// no database read.
					if (lookupValue.Equals(m_ROOT_ID))//root
					{
						IApplicationType oType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
						if (oType != null)
						{
							oType.ApplicationTypeCategory.CategoryName = NullDefault.StringDefault;
							oType.ApplicationTypeCategory.ApplicationTypeCategoryKey = 1;//root has the key 1
						}
						else
						{
							// A missing application type ends the handler with a Severe result
							// instead of the accumulated one.
							return new Result(AppletResultCodes.NULLComplist, ResultSeverity.Severe,
								"Not able to retrive an ApplicationType object from a complist in function OnCategoryPopupClose()");					
						}
					}
					else
					{
						IApplicationTypeCategory oCategory = (IApplicationTypeCategory)ServerApplication.NewComponent(
						"Welririx.CDR.Building.ApplicationTypeCategory", null, CurrentUser);
						if (oCategory != null)
						{
							// Any value other than m_ROOT_ID is parsed as an integer key, and
							// Int32.Parse throws on non-numeric text; for example "12" loads
							// category 12 and copies its name and key into the application type.
							oCategory.ApplicationTypeCategoryKey = Int32.Parse(lookupValue);
							res = res + oCategory.LoadByKey();
							// If the key finds no row, the no-data result is returned and the
							// application type is left unchanged.
							if (res.IsSuccess && !res.IsNoDataFound)
							{
								IApplicationType oType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
								if (oType != null)
								{
									oType.ApplicationTypeCategory.CategoryName = oCategory.CategoryName;
									oType.ApplicationTypeCategory.ApplicationTypeCategoryKey = oCategory.ApplicationTypeCategoryKey;
								}
								else
								{
									return new Result(AppletResultCodes.NULLComplist, ResultSeverity.Severe,
										"Not able to retrive an ApplicationType object from a complist in function OnCategoryPopupClose()");					
								}
							}
						}
						else
						{
							// Failure to create the category component also returns a Severe
							// result.
							return new Result(AppletResultCodes.NULLMemoryReference, ResultSeverity.Severe,
								"Not able to create a new object of ApplicationTypeCategory in function OnCategoryPopupClose()");					
						}
					}
				}
			}
			return res;
		}
		#endregion
	}
}
