using System;
using System.Collections;
using System.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Common;
using Welririx.Billing;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Popup that lists condition, inspection or review types. InitView stores the criteria and
	/// opens the window. InitialLoad then builds the columns and fills the grid.
	/// </summary>
	public class BldgProcessManagerCheckTypePopupApplet : ChildVisualApplet 
	{
		public BldgProcessManagerCheckTypePopupApplet ()
		{
		}

		protected override string PageUrl
		{
			// The grid built at load is found on this page as gAllCheckTypes.
			get { return PagePath + "/BldgProcessManagerAllCheckTypesPopup.aspx"; }
		}

		protected override Result InitialLoad()
		{
			Result res = Result.Success;
			res += base.InitialLoad();

			//Get the criteria from the state bag, they should have been stored in the
			//InitView method

			string sCheckType = (string)GetStateValue("CheckType");
			// Type must be exactly "Condition", "Inspection" or "Review", compared with case. Any
			// other value adds no columns.
			string sType = (string)GetStateValue("Type");
			
			if( sType == "Condition")
			{
				//Set other implicit properties of the grid
				Welririx.UI.Web.Controls.Grid gGrid = 
					(Welririx.UI.Web.Controls.Grid)FindControl("gAllCheckTypes");
				if(gGrid != null)
				{
					// With UseBindForId off, columns are identified by IDs such as gcCode and
					// gcKey. These IDs match the DataTable column names in SetupCheckTypeGridData.
					gGrid.UseBindForId = false;
					gGrid.KeyColumn = "gcKey";
					gGrid.SendSelectedRow = true;
					// A double-click raises OnCheckTypeSelect. SendSelectedRow makes the selected
					// row travel with the request.
					gGrid.OnDoubleClickRuleId = "OnCheckTypeSelect";
               
					//Create column for Condition type
					GridColumn colCode = new GridColumn ("gcCode", "Condition Type", null);
					if (colCode != null)
					{
						colCode.Format = EditBox.TextFormats.AlphaNumeric;
						// Codes are limited to 10 characters and descriptions to 300.
						colCode.MaxSize = 10;
						colCode.Bind = "ConditionType";
					}

					//Create column for Description
					GridColumn colDesc = new GridColumn ("gcDesc", "Description", null);
					if (colDesc != null)
					{
						colDesc.Format = EditBox.TextFormats.AlphaNumeric;
						colDesc.MaxSize = 300;
						colDesc.Bind = "Description";
					}


					//Create column for Effective Date
					GridColumn colEffDate = new GridColumn("gcEffDate", "Effective", null);
					if (colEffDate != null)
					{
						colEffDate.Format = EditBox.TextFormats.DateTime;
						colEffDate.Bind = "EffectiveDate";
					}

					//Create column for Expire Date
					GridColumn colExpDate = new GridColumn("gcExpDate", "Expire", null);
					if (colExpDate != null)
					{
						colExpDate.Format = EditBox.TextFormats.DateTime;
						colExpDate.Bind = "ExpiredDate";
					}

					//Create column for key
					GridColumn colKey = new GridColumn ("gcKey", "Condition Type Key", null);
					if (colKey != null)
					{
						colKey.Format = EditBox.TextFormats.Integer;
						colKey.Bind = "ConditionTypeKey";
						// The key column is hidden but is still part of the row that
						// OnCheckTypeSelect returns.
						colKey.HideAlways = true;
					}

					gGrid.Columns.Add(colCode);
					gGrid.Columns.Add(colDesc);
					gGrid.Columns.Add(colEffDate);
					gGrid.Columns.Add(colExpDate);
					gGrid.Columns.Add(colKey);
				}
			}
			else if( sType == "Inspection")
			{
				//Set other implicit properties of the grid
				Welririx.UI.Web.Controls.Grid gGrid = 
					(Welririx.UI.Web.Controls.Grid)FindControl("gAllCheckTypes");
				if(gGrid != null)
				{
					gGrid.UseBindForId = false;
					gGrid.KeyColumn = "gcKey";
					gGrid.SendSelectedRow = true;
					gGrid.OnDoubleClickRuleId = "OnCheckTypeSelect";
               
					//Create column for Inspection type
					GridColumn colCode = new GridColumn ("gcCode", "Inspection Type", null);
					if (colCode != null)
					{
						colCode.Format = EditBox.TextFormats.AlphaNumeric;
						colCode.MaxSize = 10;
					}

					//Create column for Description
					GridColumn colDesc = new GridColumn ("gcDesc", "Description", null);
					if (colDesc != null)
					{
						colDesc.Format = EditBox.TextFormats.AlphaNumeric;
						colDesc.MaxSize = 300;
						colDesc.Bind = "Description";
					}


					//Create column for Effective Date
					GridColumn colEffDate = new GridColumn("gcEffDate", "Effective", null);
					if (colEffDate != null)
					{
						colEffDate.Format = EditBox.TextFormats.DateTime;
					}

					//Create column for Expire Date
					GridColumn colExpDate = new GridColumn("gcExpDate", "Expire", null);
					if (colExpDate != null)
					{
						colExpDate.Format = EditBox.TextFormats.DateTime;
					}

					//Create column for key
					GridColumn colKey = new GridColumn ("gcKey", "Inspection Type Key", null);
					if (colKey != null)
					{
						colKey.Format = EditBox.TextFormats.Integer;
						colKey.Bind = "InspectionTypeKey";
						colKey.HideAlways = true;
					}

					gGrid.Columns.Add(colCode);
					gGrid.Columns.Add(colDesc);
					gGrid.Columns.Add(colEffDate);
					gGrid.Columns.Add(colExpDate);
					gGrid.Columns.Add(colKey);
				}
			}
			else if( sType == "Review")
			{
				//Set other implicit properties of the grid
				Welririx.UI.Web.Controls.Grid gGrid = 
					(Welririx.UI.Web.Controls.Grid)FindControl("gAllCheckTypes");
				if(gGrid != null)
				{
					gGrid.UseBindForId = false;
					gGrid.KeyColumn = "gcKey";
					gGrid.SendSelectedRow = true;
					gGrid.OnDoubleClickRuleId = "OnCheckTypeSelect";
               
					//Create column for Review type
					GridColumn colCode = new GridColumn ("gcCode", "Review Type", null);
					if (colCode != null)
					{
						colCode.Format = EditBox.TextFormats.AlphaNumeric;
						colCode.MaxSize = 10;
					}

					//Create column for Description
					GridColumn colDesc = new GridColumn ("gcDesc", "Description", null);
					if (colDesc != null)
					{
						colDesc.Format = EditBox.TextFormats.AlphaNumeric;
						colDesc.MaxSize = 300;
						colDesc.Bind = "Description";
					}


					//Create column for Effective Date
					GridColumn colEffDate = new GridColumn("gcEffDate", "Effective", null);
					if (colEffDate != null)
					{
						colEffDate.Format = EditBox.TextFormats.DateTime;
					}

					//Create column for Expire Date
					GridColumn colExpDate = new GridColumn("gcExpDate", "Expire", null);
					if (colExpDate != null)
					{
						colExpDate.Format = EditBox.TextFormats.DateTime;
					}

					//Create column for key
					GridColumn colKey = new GridColumn ("gcKey", "Review Type Key", null);
					if (colKey != null)
					{
						colKey.Format = EditBox.TextFormats.Integer;
						colKey.Bind = "ReviewTypeKey";
						colKey.HideAlways = true;
					}

					gGrid.Columns.Add(colCode);
					gGrid.Columns.Add(colDesc);
					gGrid.Columns.Add(colEffDate);
					gGrid.Columns.Add(colExpDate);
					gGrid.Columns.Add(colKey);
				}
			}
			//set field values
			SetControlValue("ebCode", sCheckType);

			//Get the other values stored by the InitView methods
			int iProcessStateKey = (int)GetStateValue("ProcessStateKey");

			// #1 need to send the state key
			// #2 need to send whether this is a condition, inspection or review
			// need that info to find proper ctypes
			res += LoadCheckTypeGrid(sCheckType, sType, iProcessStateKey);

			return res;
		}

		/// <summary>
		/// Application Type contains initiate view Grid to be chosen.
		/// </summary>
		public Result InitView(string sCheckType, string sType, string sPopupTitle, int ProcessStateKey)
		{
			Result res = Result.Success;

			// Set fields to parameters. If set then proceed with initiating the state
			if (res.IsSuccess)
			{
				SaveStateValue("CheckType", sCheckType);
				SaveStateValue("Type", sType);
				SaveStateValue("ProcessStateKey", ProcessStateKey);

				// The window opens at a fixed size of 436 by 436.
				res = OpenModalWindow( PageUrl , 436, 436, sPopupTitle);
			}

			return res;
		}

		/// <summary>
		/// Clears the criteria so the next opening of the popup does not reuse them.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();

			this.ClearStateValue("CheckType");
			this.ClearStateValue("Type");
			this.ClearStateValue("ProcessStateKey");
		}
		
		public Result OnClearSearchCriteria()
		{
			Result res = Result.Success;

			// clear these controls on demand, add more ID if more criteria is added to the screen
			// the errors for other controls, such as title and max search by rules are handled
			// by the search function from client side.
			string sControlID;
			// All keys are gathered before any value is set, so the control-value collection is
			// not changed while it is being enumerated.
			ArrayList editboxCollectors = new ArrayList();
			IDictionaryEnumerator enumControlIDs = VContext.ControlValues.GetEnumerator();
			while (enumControlIDs.MoveNext())
			{
				// Control IDs carry a prefix, so the search box is matched by the suffix "ebCode"
				// alone.
				if (enumControlIDs.Key.ToString().EndsWith("ebCode"))
				{
					editboxCollectors.Add(enumControlIDs.Key.ToString());
				}
			}
         
			foreach (object oIDHolder in editboxCollectors)
			{
				sControlID = (string)oIDHolder;
				if (sControlID.Length > 0)
				{
					res = SetControlValue(sControlID, "");
				}
				// Stops at the first control that fails to clear.
				if (res.IsSuccess == false)
				{
					break;
				}
			}

			return res;
		}

		public Result OnCheckTypeSearch() 
		{
			Result res = Result.Success;

			//Get ( dynamic ) control ID
			string sCheckType = "";
			IDictionaryEnumerator enumControlIDs = VContext.ControlValues.GetEnumerator();
			ArrayList editboxCollectors = new ArrayList();
			while (enumControlIDs.MoveNext())
			{
				// Only the first ebCode match is read. sCheckType stays empty if none is present.
				if (enumControlIDs.Key.ToString().EndsWith("ebCode"))
				{
					sCheckType = (string)GetControlValue(enumControlIDs.Key.ToString());
					break;
				}
			}

			//Get the other values stored by the InitView methods
			string sType = (string)GetStateValue("Type");

			if( sCheckType != null )
			{
				int iProcessStateKey = (int)GetStateValue("ProcessStateKey");

				// #1 need to send the state key
				// #2 need to send whether this is a condition, inspection or review
				res = LoadCheckTypeGrid(sCheckType, sType, iProcessStateKey);
			}
			return res;
		}

      
      
		public Result OnCheckTypeSelect() 
		{
			Result res = Result.Success;

			//Obtain selected number from grid 
			string sGridID = "gAllCheckTypes"; 
			if(sGridID != null)
			{
				GridState gstate = GetControlValue(sGridID) as GridState;
				if (gstate != null
					&& gstate.SelectedRows.Count > 0)
				{
					// return the grid state, the psag object will obtain rows and columns from the state.
					CloseModalView(new object[]{gstate,"gcCode"});
				}
			}
			return res;
		}

		public void OnCheckTypeClose()
		{
			CloseModalView();
		}
      
		private Result LoadCheckTypeGrid(string sCheckType, string sType, int ProcessStateKey) 
		{
			Result res = Result.Success;
			DataSet ds = null;

			//3. find all the conditions with similar order (version)
			
			if( sType == "Condition")
			{
				//Create a ConditionType and fill the Data set                  
				IConditionType oCType = (IConditionType)ServerApplication.NewComponent(
					"Welririx.CDR.Building.ConditionType", null, CurrentUser);
				if(oCType != null)
				{
					// #1 need to send the state key
					// #2 need to send whether this is a condition, inspection or review
					res = oCType.GetDistinctConditionTypes(ref ds, sCheckType, ProcessStateKey);
				}
				
			}
			else if( sType == "Inspection")
			{
				//Create an InspectionType and fill the Data set                  
				IInspectionType oCType = (IInspectionType)ServerApplication.NewComponent(
					"Welririx.CDR.Building.InspectionType", null, CurrentUser);
				if(oCType != null)
				{
					// #1 need to send the state key
					// #2 need to send whether this is a condition, inspection or review
					res = oCType.GetDistinctInspectionTypes(ref ds, sCheckType, ProcessStateKey);
				}
			}
			else if( sType == "Review")
			{
				//Create a ReviewType and fill the Data set                  
				IReviewType oCType = (IReviewType)ServerApplication.NewComponent(
					"Welririx.CDR.Building.ReviewType", null, CurrentUser);
				if(oCType != null)
				{
					// #1 need to send the state key
					// #2 need to send whether this is a condition, inspection or review
					res = oCType.GetDistinctReviewTypes(ref ds, sCheckType, ProcessStateKey);
				}
			}
			
			//If query was successfull then load data to grid; a search with no match empties it
			if (res.IsSuccess) 
			{
				CmdModifyGrid modGrid = new CmdModifyGrid("gAllCheckTypes");
				DataTable gridData = new DataTable();
				SetupCheckTypeGridData(gridData);
				modGrid.UseCaption = true;
				if (ds != null
					&& ds.Tables.Count > 0)
				{
					//Check for NULL field data. In Oracle we cannot assume that the fields
					//will be returned as NULL.
					DataTable CheckTypeData = ds.Tables[0];
					string sCode;
					string sDesc;
					int nKey;
					DateTime dtEffDate;
					DateTime dtExpDate;
         
					//Load grid with data
					foreach (DataRow itemData in CheckTypeData.Rows)
					{
						//Initialize the variables
						sCode = "";
						sDesc = "";
						nKey = 0;
						// DateTime.MinValue stands in for a null date.
						// A missing key becomes 0.
						dtEffDate = DateTime.MinValue;
						dtExpDate = DateTime.MinValue;

						//Parse the data set then fill the data
						if (itemData[0] != System.DBNull.Value)
						{
							sCode = (string)itemData[0];
						}
						if (itemData[1] != System.DBNull.Value)
						{
							dtEffDate = (DateTime)itemData[1];
						}
						if (itemData[2] != System.DBNull.Value)
						{
							dtExpDate = (DateTime)itemData[2];
						}
						if (itemData[3] != System.DBNull.Value)
						{
							sDesc = (string)itemData[3];
						}
						if (itemData[4] != System.DBNull.Value)
						{
							// The key goes through the provider rather than a direct cast, so the
							// numeric type the database returns is mapped to int.
							nKey = CurrentUser.GetProvider().GetInt(itemData[4]);
						}
						FillCheckTypeGridData(sCode,sDesc,nKey, dtEffDate, dtExpDate, gridData);
					}
					// ClearFirst replaces the previous rows, so a new search does not add to the
					// old results.
					modGrid.ClearFirst = true;
					modGrid.AppendRows(gridData);
					VContext.Page.AddCommand(modGrid);
				}
			}
         
			return res;
		}

		private void SetupCheckTypeGridData(DataTable TempTable) 
		{
			//1. setup the columns
			TempTable.Columns.Add("gcCode", typeof(string));
			TempTable.Columns.Add("gcDesc", typeof(string));
			TempTable.Columns.Add("gcEffDate", typeof(DateTime));
			TempTable.Columns.Add("gcExpDate", typeof(DateTime));
			TempTable.Columns.Add("gcKey", typeof(int));
		}

		private void FillCheckTypeGridData(string sCode, string sDesc, int nKey, DateTime dtEffDate, DateTime dtExpDate, DataTable TempTable) 
		{
			//2. add a row
			TempTable.Rows.Add(new object[]{sCode,sDesc,dtEffDate,dtExpDate, nKey});
		}
	}
}
