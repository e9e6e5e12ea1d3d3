using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.UnitOfWork;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.CDR;
using Welririx.CDR.Building;
using Welririx.CDR.Common;
using Welririx.Core.Search;
using CDRCommonApplet;

namespace Welririx.CDR.Building
{
	/// <summary> 
	/// This Server-side Applet is what contains all of the C# event code for your Form.
	/// </summary>
	public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
	{
		public Result OnFeeInspectionReviewPopupClose(params object[] val) 
		{
			Result result = Result.Success;
			bool exists = false;
			// get the value from the popupmanytomobny result
			if (val != null && val.Length > 0 && val[0] is GridState) 
			{	
				// open gridstate
				GridState gsState = val[0] as GridState;
				if ( gsState != null && gsState.SelectedRows.Count > 0) 
				{

					// The popup source id was saved in session when the popup was opened. Its
					// suffix decides whether the picked row becomes an inspection link or a review
					// link.
					string location = (string)VContext.Session[SessionPopupSource]; 

					// gridstate.selectedkey
					// if greater than 1, there is something selected.  otherwise, do nothing
					if (Int32.Parse(gsState.SelectedKey.ToString()) > 1)
					{

						/** ADD NEW INSPECTION TYPE**/
						if (location.EndsWith("gridFeeTypeInspection"))
						{	
							// get fee component
							IFeeType ft = (IFeeType)CompList.GetByID(m_FeeType);
							if(ft!= null)
							{		
								// key value to add (existing ones in the list cannot be added)
								int gsKeyValToAdd = (int)gsState.SelectedKey;

								// go through existing list, check for overlap
								foreach (IFeeInspectionTypeLink itl in ft.InspectionTypes)
								{
									// A key already linked to this fee type is not added a second
									// time; the user sees a warning instead.
									if (itl.InspectionType.InspectionTypeKey == gsKeyValToAdd )
									{
										// overlap, warn and exit
										exists = true;
										break;
									}	
								}		

								// if doesn't exist, add it
								if (!exists) 
								{
									IFeeInspectionTypeLink newItl = (IFeeInspectionTypeLink)NewComponent("Welririx.CDR.Building.FeeInspectionTypeLink");
									if (newItl != null)
									{
										// The new link is added to the collection before its key
										// is set.
										ft.InspectionTypes.Add(newItl);			
										newItl.InspectionType.InspectionTypeKey = (int)gsState.SelectedKey;

										// refresh
										GridState inspectionGrid = (GridState)this.GetControlValueContaining ("gridFeeTypeInspection");
										if (inspectionGrid != null) 
										{
											// The grid is refreshed so the new link appears
											// without another round trip.
											inspectionGrid.Refresh(true);
										}
									}
								}
								// warn
								else
								{
									base.OpenMessageBox("Inspection Type already exists within this Fee Type.");
								}
							}
						}	


						 /** ADD NEW REVIEW TYPE**/
						else if (location.EndsWith("gridFeeTypeReview"))
						{	
							// get fee component
							IFeeType ft = (IFeeType)CompList.GetByID(m_FeeType);
							if(ft!= null)
							{		
								// key value to add (existing ones in the list cannot be added)
								int gsKeyValToAdd = (int)gsState.SelectedKey;


								// go through existing list, check for overlap
								foreach (IFeeReviewTypeLink rtl in ft.ReviewTypes)
								{
									if (rtl.ReviewType.ReviewTypeKey == gsKeyValToAdd )
									{
										// overlap, warn and exit
										exists = true;
										break;
									}	
								}		

								// if doesn't exist, add it
								if (!exists) 
								{
									IFeeReviewTypeLink newRtl = (IFeeReviewTypeLink)NewComponent("Welririx.CDR.Building.FeeReviewTypeLink");
									if (newRtl != null)
									{
										ft.ReviewTypes.Add(newRtl);			
										newRtl.ReviewType.ReviewTypeKey = (int)gsState.SelectedKey;

										// refresh
										GridState reviewGrid = (GridState)this.GetControlValueContaining ("gridFeeTypeReview");
										if (reviewGrid != null) 
										{
											reviewGrid.Refresh(true);
										}
									}
								}
								// warn
								else
								{
									base.OpenMessageBox("Review Type already exists within this Fee Type.");
								}
							}

						} 
					} 
				} 
			}	
		
			return result;
		}


		public Result OnAdditionalDepositQtyValueSwap()
		{
			Result result = Result.Success;
			string ddbFeeValVal = (string)this.GetControlValueContaining("ddbFeeValue");
			string ddbFeeQtyVal = (string)this.GetControlValueContaining("ddbFeeQty");

			if (ddbFeeValVal != null && ddbFeeQtyVal != null)
			{
				// The value panel and the quantity panel are switched independently, each by its
				// own dropdown. An unrecognised value leaves that panel as it is.
				if (ddbFeeValVal == "ValCalculationID") //Formula
				{
					this.SwapView("uccValueSwap", this.PagePath + "/BldgFeeSetupValueCalcID.ascx");
				}
				if (ddbFeeValVal == "ValDecimalValue") //Value
				{
					this.SwapView("uccValueSwap", this.PagePath + "/BldgFeeSetupValue.ascx");
				}
				if (ddbFeeQtyVal == "QtyCalculationID") //Formula
				{
					this.SwapView("uccQtySwap", this.PagePath + "/BldgFeeSetupQtyCalcID.ascx");
				}
				if (ddbFeeQtyVal == "QtyDecimalValue") //Value
				{
					this.SwapView("uccQtySwap", this.PagePath + "/BldgFeeSetupQty.ascx");
				}
			}
			return result;
		}


		public Result OnAtCostFeeQtyValueSwap()
		{
			Result result = Result.Success;
			string testUsedFor = (string)this.GetControlValueContaining("ddbTestUsedFor");
			string ddbFeeValVal = (string) this.GetControlValueContaining("ddbFeeValue");
			string ddbFeeQtyVal = (string) this.GetControlValueContaining("ddbFeeQty");

			if (testUsedFor!=null && ddbFeeValVal != null && ddbFeeQtyVal != null)
			{
				// The formula panels depend on whether the fee is used for inspection or review
				// details. The decimal value panels below are the same for both.
				if ( testUsedFor == m_InspectionDetailsNodeDisplayText) 
				{
					if (ddbFeeValVal == "ValCalculationID") //Formula
					{
						this.SwapView("uccValueSwap", this.PagePath + "/BldgFeeAtCostInspectionValueFormula.ascx");
					}
					if (ddbFeeQtyVal == "QtyCalculationID") //Formula
					{
						this.SwapView("uccQtySwap", this.PagePath + "/BldgFeeAtCostInspectionQtyFormula.ascx");
					}
				} 
				else if ( testUsedFor == m_ReviewDetailsNodeDisplayText) 
				{
					if (ddbFeeValVal == "ValCalculationID") //Formula
					{
						this.SwapView("uccValueSwap", this.PagePath + "/BldgFeeAtCostReviewValueFormula.ascx");
					}
					if (ddbFeeQtyVal == "QtyCalculationID") //Formula
					{
						this.SwapView("uccQtySwap", this.PagePath + "/BldgFeeAtCostReviewQtyFormula.ascx");
					}
				}
				if (ddbFeeQtyVal == "QtyDecimalValue") //Value
				{
					this.SwapView("uccQtySwap", this.PagePath + "/BldgFeeAtCostQtyDecimal.ascx");
				}
				if (ddbFeeValVal == "ValDecimalValue") //Value
				{
					this.SwapView("uccValueSwap", this.PagePath + "/BldgFeeAtCostValueDecimal.ascx");
				}
	
			}
			return result;
		}


		public Result OnFeeMinBalanceValueCalcIDPopup()
		{
			/** 
			 * 9450	Formula Code
			 * 9451	Category
			 * 9452	Description
			 */
			Result result = Result.Success;
			// The caller's source id is stored before the formula popup opens, so the close
			// handler knows which control to fill.
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			// Every formula popup passes the same fixed argument order: the business object, a
			// field name, the title, then three numeric ids.
			result = CallChildApplet(	"Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet",
										new EventDelegate(this.FeeSetupCalcIDPopupClosed),
										new object[] {	"Welririx.CDR.Building.BuildingApplication",
														"MinimumBalance",
														"Formula Popup",
														9450,
														9451,
														9452	 }	);
			
			return result;
		}


		public Result OnFeeInspectionValueCalcIDPopup()
		{
			/** 
			 * 9476	Formula Code
			 * 9477	Category
			 * 9478	Description
			 */
			Result result = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			// This popup passes the field as the string "9396", where the other formula popups
			// pass a name.
			result = CallChildApplet(	"Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet",
										new EventDelegate(this.FeeSetupCalcIDPopupClosed),
										new object[] {	"Welririx.CDR.Building.BuildingApplication",
														"9396",
														"Formula Popup",
														9476,
														9477,
														9478	}	);
			
			return result;
		}


		public Result OnFeeReviewValueCalcIDPopup()
		{
			/** 
			 * 9484	Formula Code
			 * 9485	Category
			 * 9486	Description
			 */
			Result result = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			result = CallChildApplet(	"Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet",
										new EventDelegate(this.FeeSetupCalcIDPopupClosed),
										new object[] {	"Welririx.CDR.Building.BuildingApplication",
														"ReviewAtCostFeeValue",
														"Formula Popup",
														9484,
														9485,
														9486	}	);
			
			return result;
		}


		public Result OnFeeInspectionQtyCalcIDPopup()
		{
			/** 
			 * 9480	Formula Code
			 * 9481	Category
			 * 9482	Description
			 */
			Result result = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			result = CallChildApplet(	"Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet",
										new EventDelegate(this.FeeSetupCalcIDPopupClosed),
										new object[] {	"Welririx.CDR.Building.BuildingApplication",
														"InspectionAtCostFeeQty",
														"Formula Popup",
														9480,
														9481,
														9482	}	);
			
			return result;
		}


		public Result OnFeeReviewQtyCalcIDPopup()
		{
			/** 
			 * 9488	Formula Code
			 * 9489	Category
			 * 9490	Description
			 */
			Result result = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			result = CallChildApplet(	"Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet",
										new EventDelegate(this.FeeSetupCalcIDPopupClosed),
										new object[] {	"Welririx.CDR.Building.BuildingApplication",
														"ReviewAtCostFeeQty",
														"Formula Popup",
														9488,
														9489,
														9490	}	);
			
			return result;
		}


		public Result OnInitialDepositFeeTypePopup()
		{
			Result result = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;

			IFeeType newFeeType = (IFeeType)this.NewComponent("Welririx.CDR.Building.FeeType");
			// The new fee is seeded with the current application type and with the description of
			// the current initial deposit library fee before the popup is shown.
			IApplicationType appType = (IApplicationType) CompList.GetByID(m_AppTypeCompId);
			IFeeType feeTypeRef = (IFeeType)CompList.GetByID(m_FeeType);
			
			if (newFeeType != null && appType != null && feeTypeRef != null )
			{
				// The key is set before LoadByKey, because LoadByKey reads the application type
				// for this key.
				newFeeType.ApplicationType.ApplicationTypeKey = appType.ApplicationTypeKey;
				newFeeType.FeeDescription = feeTypeRef.InitialDepositFeeLibraryType.FeeDescription;
				newFeeType.ApplicationType.LoadByKey();

				result = CallChildApplet("Welririx.CDR.Building.BldgFeeDescPopupApplet",
					new EventDelegate(this.ReturnInitialDepsoit),
					new object[] {
									 newFeeType

					}
					);
			}
			return result;
		}


		public Result OnAtCostFeeTypePopup()
		{
			Result result = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			
			IFeeType ft = (IFeeType)CompList.GetByID(m_FeeType);
			if (ft != null)
			{
				// The current fee type is reloaded before it is handed to the description popup,
				// so the popup works from stored values.
				ft.Load();
				result = CallChildApplet("Welririx.CDR.Building.BldgFeeDescPopupApplet",
					new EventDelegate(this.ReturnInitialDepsoit),
					new object[] {
									ft
					}
					);
			}
			
			return result;
		}


		public Result ReturnInitialDepsoit(params object[] info) 
		{
			Result result = Result.Success;
			// The popup result is used only when a grid state came back and a source control id is
			// still in session.
			if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[SessionPopupSource] != null) 
			{	
				// open gridstate
				GridState state = info[0] as GridState;
				string location = (string)VContext.Session[SessionPopupSource];
				if( state.SelectedKey != null )
				{

					
					IFeeType ft = (IFeeType)CompList.GetByID(m_FeeType);
					if (ft != null)
					{
						// The selected row key becomes the initial deposit library fee type and is
						// loaded. The description cell is copied into the source control only if
						// that load succeeds.
						ft.InitialDepositFeeLibraryType.FeeTypeKey	= Int32.Parse (state.SelectedKey.ToString());
						result						= ft.InitialDepositFeeLibraryType.LoadByKey();
					}	

					// When the fee type is missing, result stays Success, so the description is
					// still written to the source control.
					if (result.IsSuccess)
						return SetControlValue(location, state.SelectedRows[0].Cells["ebFeeDesc"].Value.ToString());
					
				}
			}
			return result;
		}


		public Result OnAddAtCostFeeType()
		{
			Result result			= Result.Success;

			try
			{
				// get the treeselectionstate
				TreeSelectionState treeSelection = this.GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
				if (treeSelection != null)
				{

					string selectedNode = "";
					bool validraise		= false;
						
					// check for selected node of specific type via a move
					// to the right, from the move right button call
					result = NodeTypeMatch(treeSelection, "gridFeeTypes", "gcProcess1", m_ATCOSTPREFIX, out validraise);
					if (result.IsSuccess)
					{

						//  select based on where the event came from
						if (validraise)
						{
							selectedNode = treeSelection.ActionNodeId;
						}
						// if not a raise event, then use the stored fee type node
						else if (this.GetStateValue("FeeTypeNode") != null)
						{
							selectedNode = this.GetStateValue("FeeTypeNode").ToString();
						}

						// no valid node selection at this point, exit
						if (selectedNode.Length == 0)
						{
							result += new Result(21, ResultSeverity.Warning, "Invalid Node Selection");  
						}
						// go into add fee configuration
						else
						{
							IApplicationType appType	= (IApplicationType)CompList.GetByID(m_AppTypeCompId);
							// If no application type component exists yet, one is created and
							// registered, so the milestone branch can always set its keys.
							if (appType == null)
							{
								appType = (IApplicationType)NewComponent(ApplicationTypeMoniker);
								CompList.Add(appType, m_AppTypeCompId);
							}

							// save off the type of fee, for retrieval in popup
							// after return from whatever is dictated by the node type
							this.SaveStateValue(m_FeeType, "AtCost");

							// add new atcost fee to application type
							if (selectedNode.EndsWith(m_ApplicationTypeNodeSuffix))
							{
								IFeeType ft		= (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
								// Any previous fee type is removed before the new one is added
								// under the same id, so only one fee type is held under m_FeeType
								// at a time.
								CompList.RemoveByID(m_FeeType);
								CompList.Add(ft, m_FeeType);

								// new fee, set the application type
								ft.ApplicationType.ApplicationTypeKey 
												= Int32.Parse(selectedNode.Substring(7, selectedNode.IndexOf("@")-7));

								this.SaveStateValue("PROCESSSTATE", "Fees");
								// The flag is set to false for the application type path and to
								// true for the milestone path. It must agree with the chosen node
								// before the page opens.
								IsMileStone		= false;		// set up require fee aspects
								this.SaveStateValue("CurrentPage", "BldgFeeAtCost.aspx");
								this.SaveStateValue("CurrentMode", "Add");
								result			= OpenModalWindow(PagePath + "/BldgFeeAtCost.aspx", 560, 496, "At Cost Fee Type");

							}
							// add new atcost fee to mile stone
							else if (selectedNode.EndsWith(m_ProcessStateNodeSuffix))
							{
								// get the processstate key, indication that fee is a custom fee from 
								// milestone
								int psKey	= Int32.Parse(selectedNode.Substring(7, selectedNode.IndexOf("*") - 7));
								// This is the start of the application key, one character past the
								// "*".
								int appstartvalue	= selectedNode.IndexOf("*")+1;
								int appKey	= Int32.Parse(selectedNode.Substring(appstartvalue,selectedNode.IndexOf("@")-appstartvalue));

								// be sure to assign back to the application type
								appType.ApplicationTypeKey = appKey;
								// These filters are set before Load so that the fee list loaded
								// for the application type is limited to this milestone.
								appType.FeeTypes.ApplicationType = appKey;
								appType.FeeTypes.AddOnProcessState = psKey;
								result						= appType.FeeTypes.Load();

								// now create a new fee type component
								IFeeType ft		= (IFeeType)CompList.GetByID(m_FeeType);
								// Unlike the other add handlers, this branch reuses the fee type
								// already stored under m_FeeType when there is one. Clear below
								// wipes whatever it held, so the new fee always starts empty.
								if (ft == null)
								{
									ft		= (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
									CompList.Add(ft, m_FeeType);
								}
								ft.Clear();		// clear because may have previous values
			
								// set the process state key, since fee belongs to a milestone
								ft.AddOnProcessState.ProcessStateKey	= psKey;
								ft.ApplicationType.ApplicationTypeKey	= appKey;
								// The fee type key is set to 1 before the milestone is loaded.
								// Every milestone add path sets this same value.
								ft.FeeTypeKey							= 1;
								ft.FeeLibraryType.CDRProductFamily		= CDRProductFamily.Building;
								// The modal window opens only if the milestone loads. On failure,
								// the failed result is returned and no window appears.
								result									= ft.AddOnProcessState.LoadByKey();

								if (result.IsSuccess)
								{
									IsMileStone		= true;		// set up require fee aspects
									this.SaveStateValue("PROCESSSTATE", "Fees");
									this.SaveStateValue("CurrentPage", "BldgFeeAtCost.aspx");								
									this.SaveStateValue("CurrentMode", "Add");
									result			= OpenModalWindow(PagePath + "/BldgFeeAtCost.aspx", 560, 496, "At Cost Fee Type");
								}
							}
						}					
					}
				}
			}
			catch (Exception ex)
			{
				this.OpenErrorBox(ex);
			}

			
			return result;
		}


		public Result OnAddRegularFeeType()
		{
			Result result			= Result.Success;

			try
			{
				// get the treeselectionstate
				TreeSelectionState treeSelection = this.GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
				if (treeSelection != null)
				{

					string selectedNode = "";
					bool validraise		= false;
						
					// check for selected node of specific type via a move
					// to the right, from the move right button call
					result = NodeTypeMatch(treeSelection, "gridFeeTypes", "gcProcess1", m_REGULARPREFIX, out validraise);
					if (result.IsSuccess)
					{

						//  select based on where the event came from
						if (validraise)
						{
							selectedNode = treeSelection.ActionNodeId;
						}
						// if not a raise event, then use the stored fee type node
						else if (this.GetStateValue("FeeTypeNode") != null)
						{
							selectedNode = this.GetStateValue("FeeTypeNode").ToString();
						}

						// no valid node selection at this point, exit
						if (selectedNode.Length == 0)
						{
							result += new Result(21, ResultSeverity.Warning, "Invalid Node Selection");  
						}
						// go into add fee configuration
						else
						{
							IApplicationType appType	= (IApplicationType)CompList.GetByID(m_AppTypeCompId);
							if (appType == null)
							{
								appType = (IApplicationType)NewComponent(ApplicationTypeMoniker);
								CompList.Add(appType, m_AppTypeCompId);
							}

							// save off the type of fee, for retrieval in popup
							// after return from whatever is dictated by the node type
							this.SaveStateValue(m_FeeType, "Regular");

							// add new regular fee to application type
							if (selectedNode.EndsWith(m_ApplicationTypeNodeSuffix))
							{
								IFeeType ft		= (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
								CompList.RemoveByID(m_FeeType);
								CompList.Add(ft, m_FeeType);

								// Standard fees also get a fresh library fee type, stored under
								// its own id and attached to the new fee before the window opens.
								Welririx.CDR.IFeeType ftlib		= (Welririx.CDR.IFeeType)NewComponent("Welririx.CDR.FeeType");
								CompList.RemoveByID(m_FeeTypeLib);
								CompList.Add(ftlib, m_FeeTypeLib);
								ft.FeeLibraryType				= ftlib;

								// new fee, set the application type
								ft.ApplicationType.ApplicationTypeKey 
												= Int32.Parse(selectedNode.Substring(8, selectedNode.IndexOf("@")-8));

								this.SaveStateValue("PROCESSSTATE", "Fees");
								IsMileStone		= false;		// set up require fee aspects
								this.SaveStateValue("CurrentMode", "Add");
								this.SaveStateValue("CurrentPage", "BldgFeeStandard.aspx");
								result			= OpenModalWindow(PagePath + "/BldgFeeStandard.aspx", 590, 406, "Standard Fee Type");

							}
							// add new regular fee to mile stone
							else if (selectedNode.EndsWith(m_ProcessStateNodeSuffix))
							{
								// get the processstate key, indication that fee is a custom fee from 
								// milestone
								int psKey	= Int32.Parse(selectedNode.Substring(8, selectedNode.IndexOf("*") - 8));

								int appstartvalue	= selectedNode.IndexOf("*")+1;
								int appKey			= Int32.Parse(selectedNode.Substring(appstartvalue,selectedNode.IndexOf("@")-appstartvalue));


								// be sure to assign back to the application type
								appType.ApplicationTypeKey = appKey;
								appType.FeeTypes.ApplicationType = appKey;
								appType.FeeTypes.AddOnProcessState = psKey;
								result						= appType.FeeTypes.Load();

								// now create a new fee type component
								IFeeType ft		= (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
								CompList.RemoveByID(m_FeeType);
								CompList.Add(ft, m_FeeType);
								ft.Clear();		// clear because may have previous values
			
								// set the process state key, since fee belongs to a milestone
								ft.AddOnProcessState.ProcessStateKey	= psKey;
								ft.ApplicationType.ApplicationTypeKey	= appKey;
								ft.FeeTypeKey							= 1;
								ft.FeeLibraryType.CDRProductFamily		= CDRProductFamily.Building;
								result									= ft.AddOnProcessState.LoadByKey();

								if (result.IsSuccess)
								{
									IsMileStone		= true;		// set up require fee aspects
									this.SaveStateValue("PROCESSSTATE", "Fees");
									this.SaveStateValue("CurrentMode", "Add");
									this.SaveStateValue("CurrentPage", "BldgFeeStandard.aspx");
									result			= OpenModalWindow(PagePath + "/BldgFeeStandard.aspx", 590, 406, "Standard Fee Type");	
								}
							}
						}					
					}
				}
			}
			catch (Exception ex)
			{
				this.OpenErrorBox(ex);
			}

			
			return result;
		}


		public Result OnAddAdditionalFeeType()
		{
			Result result			= Result.Success;

			try
			{
				// get the treeselectionstate
				TreeSelectionState treeSelection = this.GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
				if (treeSelection != null)
				{

					string selectedNode = "";
					bool validraise		= false;
						
					// check for selected node of specific type via a move
					// to the right, from the move right button call
					result = NodeTypeMatch(treeSelection, "gridFeeTypes", "gcProcess1", m_ADDITIONALDEPOSITPREFIX, out validraise);
					if (result.IsSuccess)
					{

						//  select based on where the event came from
						if (validraise)
						{
							selectedNode = treeSelection.ActionNodeId;
						}
						// if not a raise event, then use the stored fee type node
						else if (this.GetStateValue("FeeTypeNode") != null)
						{
							selectedNode = this.GetStateValue("FeeTypeNode").ToString();
						}

						// no valid node selection at this point, exit
						if (selectedNode.Length == 0)
						{
							result += new Result(21, ResultSeverity.Warning, "Invalid Node Selection");  
						}
						// go into add fee configuration
						else
						{
							IApplicationType appType	= (IApplicationType)CompList.GetByID(m_AppTypeCompId);
							if (appType == null)
							{
								appType = (IApplicationType)NewComponent(ApplicationTypeMoniker);
								CompList.Add(appType, m_AppTypeCompId);
							}

							// save off the type of fee, for retrieval in popup
							// after return from whatever is dictated by the node type
							this.SaveStateValue(m_FeeType, "Additional");

							// add new additional deposit fee to application type
							if (selectedNode.EndsWith(m_ApplicationTypeNodeSuffix))
							{
								IFeeType ft		= (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
								CompList.RemoveByID(m_FeeType);
								CompList.Add(ft, m_FeeType);

								// new fee, set the application type
								ft.ApplicationType.ApplicationTypeKey 
												= Int32.Parse(selectedNode.Substring(18, selectedNode.IndexOf("@")-18));

								this.SaveStateValue("PROCESSSTATE", "Fees");
								IsMileStone		= false;		// set up require fee aspects
								this.SaveStateValue("CurrentMode", "Add");
								this.SaveStateValue("CurrentPage", "BldgFeeAdditionalDeposit.aspx");
								result			= OpenModalWindow(PagePath + "/BldgFeeAdditionalDeposit.aspx", 590, 406, "Additional Deposit Fee Type");


							}
							// add new additional fee to mile stone
							else if (selectedNode.EndsWith(m_ProcessStateNodeSuffix))
							{
								// get the processstate key, indication that fee is a custom fee from 
								// milestone
								int psKey	= Int32.Parse(selectedNode.Substring(18, selectedNode.IndexOf("*") - 18));

								int appstartvalue	= selectedNode.IndexOf("*")+1;
								int appKey			= Int32.Parse(selectedNode.Substring(appstartvalue,selectedNode.IndexOf("@")-appstartvalue));


								// be sure to assign back to the application type
								appType.ApplicationTypeKey = appKey;
								appType.FeeTypes.ApplicationType = appKey;
								appType.FeeTypes.AddOnProcessState = psKey;
								result						= appType.FeeTypes.Load();

								// now create a new fee type component
								IFeeType ft		= (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
								CompList.RemoveByID(m_FeeType);
								CompList.Add(ft, m_FeeType);
								ft.Clear();		// clear because may have previous values
			
								// set the process state key, since fee belongs to a milestone
								ft.AddOnProcessState.ProcessStateKey	= psKey;
								ft.ApplicationType.ApplicationTypeKey	= appKey;
								ft.FeeTypeKey							= 1;
								ft.FeeLibraryType.CDRProductFamily		= CDRProductFamily.Building;
								result									= ft.AddOnProcessState.LoadByKey();

								if (result.IsSuccess)
								{
									IsMileStone		= true;		// set up require fee aspects
									this.SaveStateValue("PROCESSSTATE", "Fees");
									this.SaveStateValue("CurrentMode", "Add");
									this.SaveStateValue("CurrentPage", "BldgFeeAdditionalDeposit.aspx");
									result			= OpenModalWindow(PagePath + "/BldgFeeAdditionalDeposit.aspx", 590, 406, "Additional Deposit Fee Type");

								}
							}
						}					
					}
				}
			}
			catch (Exception ex)
			{
				this.OpenErrorBox(ex);
			}

			
			return result;
		}


		public Result OnAddInitialFeeType()
		{
			Result result			= Result.Success;

			try
			{
				// get the treeselectionstate
				TreeSelectionState treeSelection = this.GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
				if (treeSelection != null)
				{

					string selectedNode = "";
					bool validraise		= false;
						
					// check for selected node of specific type via a move
					// to the right, from the move right button call
					result = NodeTypeMatch(treeSelection, "gridFeeTypes", "gcProcess1", m_INITIALDEPOSITPREFIX, out validraise);
					if (result.IsSuccess)
					{

						//  select based on where the event came from
						if (validraise)
						{
							selectedNode = treeSelection.ActionNodeId;
						}
						// if not a raise event, then use the stored fee type node
						else if (this.GetStateValue("FeeTypeNode") != null)
						{
							selectedNode = this.GetStateValue("FeeTypeNode").ToString();
						}

						// no valid node selection at this point, exit
						if (selectedNode.Length == 0)
						{
							result += new Result(21, ResultSeverity.Warning, "Invalid Node Selection");  
						}
						// go into add fee configuration
						else
						{
							IApplicationType appType	= (IApplicationType)CompList.GetByID(m_AppTypeCompId);
							if (appType == null)
							{
								appType = (IApplicationType)NewComponent(ApplicationTypeMoniker);
								CompList.Add(appType, m_AppTypeCompId);
							}

							// save off the type of fee, for retrieval in popup
							// after return from whatever is dictated by the node type
							this.SaveStateValue(m_FeeType, "Initial");

							// add new initial deposit fee to application type
							if (selectedNode.EndsWith(m_ApplicationTypeNodeSuffix))
							{
								IFeeType ft		= (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
								CompList.RemoveByID(m_FeeType);
								CompList.Add(ft, m_FeeType);

								// new fee, set the application type
								ft.ApplicationType.ApplicationTypeKey 
												= Int32.Parse(selectedNode.Substring(15, selectedNode.IndexOf("@")-15));

								this.SaveStateValue("PROCESSSTATE", "Fees");
								IsMileStone		= false;		// set up require fee aspects
								this.SaveStateValue("CurrentMode", "Add");
								this.SaveStateValue("CurrentPage", "BldgFeeInitialDeposit.aspx");
								result			= OpenModalWindow(PagePath + "/BldgFeeInitialDeposit.aspx", 590, 436, "Initial Deposit Fee Type");


							}
							// add new fee to mile stone
							else if (selectedNode.EndsWith(m_ProcessStateNodeSuffix))
							{
								// get the processstate key, indication that fee is a custom fee from 
								// milestone
								int psKey	= Int32.Parse(selectedNode.Substring(15, selectedNode.IndexOf("*") - 15));

								int appstartvalue	= selectedNode.IndexOf("*")+1;
								int appKey	= Int32.Parse(selectedNode.Substring(appstartvalue,selectedNode.IndexOf("@")-appstartvalue));


								// be sure to assign back to the application type
								appType.ApplicationTypeKey = appKey;
								appType.FeeTypes.ApplicationType = appKey;
								appType.FeeTypes.AddOnProcessState = psKey;
								result						= appType.FeeTypes.Load();

								// now create a new fee type component
								IFeeType ft		= (IFeeType)NewComponent("Welririx.CDR.Building.FeeType");
								CompList.RemoveByID(m_FeeType);
								CompList.Add(ft, m_FeeType);
								ft.Clear();		// clear because may have previous values
			
								// set the process state key, since fee belongs to a milestone
								ft.AddOnProcessState.ProcessStateKey	= psKey;
								ft.ApplicationType.ApplicationTypeKey	= appKey;
								ft.FeeTypeKey							= 1;
								ft.FeeLibraryType.CDRProductFamily		= CDRProductFamily.Building;
								result									= ft.AddOnProcessState.LoadByKey();

								if (result.IsSuccess)
								{
									IsMileStone		= true;		// set up require fee aspects
									this.SaveStateValue("PROCESSSTATE", "Fees");
									this.SaveStateValue("CurrentMode", "Add");
									this.SaveStateValue("CurrentPage", "BldgFeeInitialDeposit.aspx");
									result			= OpenModalWindow(PagePath + "/BldgFeeInitialDeposit.aspx", 590, 436, "Initial Deposit Fee Type");
								}
							}
						}					
					}
				}
			}
			catch (Exception ex)
			{
				this.OpenErrorBox(ex);
			}

			
			return result;
		}
	}
}
