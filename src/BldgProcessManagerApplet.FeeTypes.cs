namespace Welririx.CDR.Building {
	using CDRCommonApplet;
	using Welririx.CDR;
	using Welririx.Common;
	using Welririx.Common.Controls;
	using Welririx.Controls.Graph;
	using Welririx.Core;
	using Welririx.Core.AccessControl;
	using Welririx.Core.Business;
	using Welririx.UI;
	using Welririx.UI.Help;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;
	using System;
	using System.Data;
	using System.Collections;

	/// <summary>
	///	Defines the Building Process Manager Applet.
	/// </summary>
	/// <remarks>
	///	The Building Process Manager Applet inherits from CDRProcessManagerAppletBase and supports the
	/// following commands in addition to those of the the base class.
	/// <list type="table">
	///		<listheader>
	///			<term>Method<description>Description</description></term>
	///		</listheader>
	///		<item>
	///			<term>OnAddFeeGroup<description>Creates a new fee group node on the tree.</description></term>
	///         <term>OnAddFeeType<description>Creates a new fee type node on the tree.</description></term>
	///         <term>OnUpdateFeeGroup<description>Opens the fee group and allows users to update group details.</description></term>
	///         <term>OnUpdateFeeType<description>Opens the fee type and allows users to update fee type details.</description></term>
	///         <term>OnDeleteFeeGroup<description>Deletes a fee group.</description></term>
	///         <term>OnDeleteFeeType<description>Deletes a fee type.</description></term>
	///         <term>OnFeeQtySelect<description>Changes the control depending on the user's selection.</description></term>
	///         <term>OnFeeValueSelect<description>Changes the control depending on the user's selection.</description></term>
	///         <term>OnSaveFeeGroup<description>Saves the new fee group.</description></term>
	///         <term>OnSaveFeeType<description>Saves the new fee type.</description></term>
	///         <term>OnFeeValueCalcIDPopup<description>Opens the fee calculation setup  popup.</description></term>
	///         <term>UpdateFeeType<description>Updates the fee type.</description></term>
	///         <term>FeeSetupCalcIDPopupClosed<description>Closes the fee calculation setup child applet.</description></term>
	///		</item>
	///	</list>
	/// </remarks>
	public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase {

		/// <summary>
		/// Updated services that use applet OnFeeValueCalcIDPopup() to open ChildApplet of FeeSetupCalcIDPopup
		/// </summary>
		/// <returns></returns>
		public Result OnFeeValueCalcIDPopup() {
			Result result = Result.Success;
			// Record the control that opened the popup in session before the child applet is
			// called.
			VContext.Session[SessionPopupSource] = VContext.SourceID;


			result = CallChildApplet("Welririx.CDR.Building.BldgFeeSetupCalcIDPopupApplet",
									 new EventDelegate(FeeSetupCalcIDPopupClosed),
									 "Welririx.CDR.Building.BuildingApplication",
									 "CalcValue",
									 "Formula Popup",
									  ProductFamilies.BU,
									  ClassTypes.Calculation,
									  TrackingTable.BuildingApplication);

			return result;
		}

		/// <summary>
		/// This method will open/close the fee setup quantity calculation id.
		/// </summary>
		public void OnFeeQtySelect() {
			string controlKey = null;
			string controlValue = null;

			IDictionaryEnumerator ctrlEnumerator = VContext.ControlValues.GetEnumerator();
			if (ctrlEnumerator != null) {
				while (ctrlEnumerator.MoveNext()) {
					controlKey = ctrlEnumerator.Key.ToString();
					// Keys are matched by suffix so decorated control names still match. Only the
					// first matching control is read. Any value other than the two listed leaves
					// the current view in place.
					if (controlKey.EndsWith("ddbFeeQty")) {
						controlValue = ctrlEnumerator.Value.ToString();
						if (controlValue.CompareTo("QtyDecimalValue") == 0) {
							SwapView("uccQtySwap", PagePath + "/BldgFeeSetupQty.ascx");
						} else if (controlValue.CompareTo("QtyCalculationID") == 0) {
							SwapView("uccQtySwap", PagePath + "/BldgFeeSetupQtyCalcID.ascx");
						}

						break;
					}
				}
			}
		} // OnFeeQtySelect

		/// <summary>
		/// This method will open/close the fee setup value calculation id.
		/// </summary>
		public void OnFeeValueSelect() {
			string controlKey = null;
			string controlValue = null;

			IDictionaryEnumerator ctrlEnumerator = VContext.ControlValues.GetEnumerator();
			if (ctrlEnumerator != null) {
				while (ctrlEnumerator.MoveNext()) {
					controlKey = ctrlEnumerator.Key.ToString();
					// Same rule as the quantity selector: the first matching key only, and unknown
					// values leave the view unchanged.
					if (controlKey.EndsWith("ddbFeeValue")) {
						controlValue = ctrlEnumerator.Value.ToString();
						if (controlValue.CompareTo("ValDecimalValue") == 0) {
							SwapView("uccValueSwap", PagePath + "/BldgFeeSetupValue.ascx");
						} else if (controlValue.CompareTo("ValCalculationID") == 0) {
							SwapView("uccValueSwap", PagePath + "/BldgFeeSetupValueCalcID.ascx");
						}

						break;
					}
				}
			}
		} // OnFeeValueSelect

		/// <summary>
		/// This method will load the fee scheduling rules
		/// </summary>
		/// <param name="NodeId">id of the tree node whose children are being loaded</param>
		/// <returns></returns>
		private Result LoadFeeSchedules(string NodeId) {
			Result result = Result.Success;

			// Every fee group is listed afresh, labelled as UpdateFeeGroup labels it.
			Page.AddCommand(new CmdResetNode(m_PROCESSMANAGER_TREE_ID, NodeId));
			FeeGroupCollection cFeeGroups = new FeeGroupCollection();
			result = cFeeGroups.Load();
			foreach (IFeeGroup oFeeGroup in cFeeGroups) {
				AddFeeGroupTreeCommands(oFeeGroup.Description.Length > 0 ? oFeeGroup.Code + " - " + oFeeGroup.Description : oFeeGroup.Code, oFeeGroup.Code);
			}
			if (cFeeGroups.Count == 0) {
				Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, NodeId));
			}

			return result;
		}


		private bool CheckFeeNodes( string sGroupCode ) {
			bool bCreateFeeType = false;
			Result result = Result.Success;
			try {

				// Get the fee type collection component
				IFeeTypeCollection cFeeTypes = (IFeeTypeCollection) NewComponent( "Welririx.CDR.Building.FeeTypeCollection", CurrentUser );

				if (cFeeTypes == null) {
					OpenMessageBox("Failed to create FeeTypeCollection component.");
					return bCreateFeeType;
				}

				// The group comes as its code or as its node id "<code>@FS".
				Welririx.Core.Data.DBOperativeCollection where = new Welririx.Core.Data.DBOperativeCollection();
				where.Add(new Welririx.Core.Data.IDOperativeByCommonID("CDR.Building", "FeeType.FeeGroup.Code", Welririx.Core.Data.ComparisonOperator.Equals, sGroupCode.EndsWith("@FS") ? sGroupCode.Substring(0, sGroupCode.Length - 3) : sGroupCode));
				result = cFeeTypes.Load(where);

				// NoDataFound counts as success, so it is excluded separately. Only a successful
				// load with data returns true.
				if ( ( result != null ) && ( result.IsSuccess ) && ( result != Result.NoDataFound ) )
					bCreateFeeType = true;

			} catch( Exception Ex ) {
				OpenErrorBox(Ex);
			}

			return bCreateFeeType;
		}

		/// <summary>
		/// Add commands for Building application
		/// </summary>
		/// <param name="strGroup"></param>
		/// <param name="sNodeId"></param>
		private void AddFeeGroupTreeCommands( string strGroup, string sNodeId ) {
			Result result = Result.Success;

			// The Rename command is offered only when this returns false.
			bool bCreateFeeType = CheckFeeNodes( sNodeId );

			// GetFeeScheduleChildNodes cuts the group code at the last "@", so this suffix must
			// stay after the id.
			string RecordID = sNodeId + "@FS";
			TreeNodeWeb nodeFeeGroup = new TreeNodeWeb(RecordID, strGroup );
			MenuCommand menuItem = null;

			// Menu item to Create Fee Group
			menuItem = new MenuCommand( CreateFeeGroupDisplayText, CreateFeeGroupHandler );
			menuItem.ViewAccessId = CreateFeeGroupAccessID;
			nodeFeeGroup.ContextMenu.Add(menuItem);

			// Menu Item to Edit Fee Group
			menuItem = new MenuCommand( OpenFeeGroupDisplayText, "OnUpdateFeeGroup" );
			menuItem.ViewAccessId = OpenFeeGroupAccessID;
			nodeFeeGroup.ContextMenu.Add(menuItem);

			// Menu Item to Delete Fee Group
			menuItem = new MenuCommand( DeleteFeeGroupDisplayText, DeleteFeeGroupHandler );
			menuItem.ViewAccessId = DeleteFeeGroupAccessID;
			nodeFeeGroup.ContextMenu.Add(menuItem);

			// Without fee types the group also gets Rename. Both branches add Create Fee Type.
			if ( bCreateFeeType == false ) {
				// Menu Item to Rename Fee Group
				menuItem = new MenuCommand( RenameFeeGroupDisplayText, "OnUpdateFeeGroup" );
				menuItem.ViewAccessId = RenameFeeGroupAccessID;
				nodeFeeGroup.ContextMenu.Add(menuItem);
				
				// Menu Item to Create a Fee Type
				menuItem = new MenuCommand( CreateFeeTypeDisplayText, CreateFeeTypeHandler );
				menuItem.ViewAccessId = CreateFeeTypeAccessID;
				nodeFeeGroup.ContextMenu.Add(menuItem);
			}
			else {
				menuItem = new MenuCommand( CreateFeeTypeDisplayText, CreateFeeTypeHandler );
				menuItem.ViewAccessId = CreateFeeTypeAccessID;
				nodeFeeGroup.ContextMenu.Add(menuItem);
			}

			nodeFeeGroup.IconUrl = "none";
			result += this.Page.AddCommand( new CmdAddTreeNode( m_PROCESSMANAGER_TREE_ID, m_FEESCHEDULES_ID, nodeFeeGroup ) );
			// A group without fee types is marked as having no more child nodes.
			if ( bCreateFeeType == false ) {
				this.Page.AddCommand( new CmdNoMoreTreeNodes( m_PROCESSMANAGER_TREE_ID, RecordID));
			}
		}

		/// <summary>
		/// Add commands for the subsystem specific nodes
		/// </summary>
		/// <param name="strGroup"></param>
		/// <param name="strFeeTypeDesc"></param>
		/// <param name="nFeeTypeKey"></param>
		private void AddFeeTypeTreeCommands( string strGroup, string strFeeTypeDesc, int nFeeTypeKey ) {

			string RecordID = nFeeTypeKey.ToString();
			TreeNodeWeb nodeFeeType = new TreeNodeWeb(RecordID, strFeeTypeDesc );
			MenuCommand menuItem = null;

			// Menu item to Edit Fee Type
			menuItem = new MenuCommand( EditFeeTypeDisplayText, EditFeeTypeHandler );
			menuItem.ViewAccessId = EditFeeTypeAccessID;
			nodeFeeType.ContextMenu.Add(menuItem);

			// Menu Item to Delete Fee Type
			menuItem = new MenuCommand( DeleteFeeTypeDisplayText, DeleteFeeTypeHandler );
			menuItem.ViewAccessId = DeleteFeeTypeAccessID;
			nodeFeeType.ContextMenu.Add(menuItem);

			nodeFeeType.IconUrl = "none";
			this.Page.AddCommand( new CmdAddTreeNode( m_PROCESSMANAGER_TREE_ID, strGroup, nodeFeeType ) );
			// Fee type nodes are always marked with no more child nodes.
			this.Page.AddCommand( new CmdNoMoreTreeNodes( m_PROCESSMANAGER_TREE_ID, RecordID));

		}


		/// <summary>
		/// This method loads all the fee types in the node and dynamically
		/// adds them as child nodes.
		/// </summary>
		/// <param name="strNodeId">Id of the node whoes children have to be loaded</param>
		/// <returns></returns>
		private Result GetFeeScheduleChildNodes( string strNodeId ) {
			Result result = Result.Success;

			try {

				// Reset the node first so its children are rebuilt from the loaded data.
				Page.AddCommand(new CmdResetNode(m_PROCESSMANAGER_TREE_ID, strNodeId));

				// Get the fee type collection component
				IFeeTypeCollection cFeeTypes = (IFeeTypeCollection) NewComponent( "Welririx.CDR.Building.FeeTypeCollection", CurrentUser );

				if (cFeeTypes == null) {
					OpenMessageBox("Failed to create FeeTypeCollection component.");
					return result;
				}

				DataSet pdstData = null;

				// The node id is "<code>@FS" (AddFeeGroupTreeCommands); the group code is the text
				// up to the last "@".
				string sGroupCode = strNodeId.Substring(0, strNodeId.LastIndexOf("@"));

				IFeeGroup oFeeGroup = (IFeeGroup) this.NewComponent( "Welririx.CDR.Building.FeeGroup" );
				if ( oFeeGroup != null ) {

					result = oFeeGroup.GetFeeGroupsByApplicationType( ref pdstData, sGroupCode );
					if ( ( result != null ) && ( result.IsSuccess ) && ( result != Result.NoDataFound ) && ( pdstData != null )) {
						DataTable dtbl = pdstData.Tables[0];

						foreach ( DataRow dr in dtbl.Rows ) {
							string strGroup = "";
							string strFeeTypeDesc = "";
							int nFeeTypeKey = 0;

							// Columns are read by position: group, description, fee type key.
							// DBNull leaves the defaults of empty text and 0.
							if ( dr[0] != System.DBNull.Value )
								strGroup = (string)dr[0];

							if ( dr[1] != System.DBNull.Value )
								strFeeTypeDesc = (string)dr[1];
							if ( dr[2] != System.DBNull.Value )
								nFeeTypeKey = (int)dr[2];

							// The fee type goes under the group's node, the node being expanded.
							AddFeeTypeTreeCommands(strNodeId, strFeeTypeDesc, nFeeTypeKey);
						}
					}
				}
			}
			catch( Exception Ex ) {
				OpenErrorBox(Ex);
			}

			return result;
		}

		/// <summary>
		/// Checks fees, fee status checks and inspection types in that order and stops at the first
		/// use found. An empty message means not in use. A failed load skips the later checks and
		/// returns the failing result with an empty message.
		/// </summary>
		private Result IsFeeTypeInUse(int TypeKey, int ProductFamily, out string message) {
			Result result = Result.Success;
			bool bFound = false;
			string sComponent = "";
			message = "";

			IFeeCollection cFees = (Welririx.CDR.IFeeCollection)NewComponent( "Welririx.CDR.FeeCollection");
			cFees.FeeType = TypeKey;
			cFees.ProductFamily = ProductFamily;
			result = cFees.LoadByFeeType(TypeKey, ProductFamily);
			// Count is read even when the load fails. A failing result still stops the checks that
			// follow.
			if ( cFees.Count > 0 ) {
				sComponent = LoadLocalString("Fees");
				bFound = true;
			}
			if (  result.IsSuccess && ( bFound == false ) ) {
				IProcessStateFeeStatusCheckCollection cCollection = NewComponent<IProcessStateFeeStatusCheckCollection>();
				cCollection.FeeType = TypeKey;
				result = cCollection.Load();
				if ( cCollection.Count > 0 ) {
					sComponent = LoadLocalString("FeeStatusChecks");
					bFound = true;
				}
			}
			if (  result.IsSuccess && ( bFound == false ) ) {
				IInspectionTypeCollection cCollection = NewComponent<IInspectionTypeCollection>();
				// The fee type key is supplied through MaximumInspectionFee for this lookup.
				cCollection.MaximumInspectionFee = TypeKey;
				result = cCollection.Load();
				if ( cCollection.Count > 0 ) {
					sComponent = LoadLocalString("InspectionTypes");
					bFound = true;
				}
			}
			if ( result.IsSuccess ) {
				if ( bFound ) {
					message = LoadLocalString("CannotDeleteFeeTypeMessage", new string[] { sComponent});
				}
			}

			return result;
		}

		/// <summary>
		/// This method will delete any fee type at the selected fee group
		/// if the fee type is not in use
		/// 
		/// Also delete an access group with the name "FeeTypeDescroption"
		/// </summary>
		/// <returns></returns>
		public Result OnDeleteFeeType() {
			Result result = Result.Success;

			try {
				Welririx.UI.Web.Controls.GridState gState = (GridState)GetControlValueContaining("gridFeeTypes");
				if ( gState != null ) {
					if ( gState.DeletedKeys.Count > 0 ) {
						IFeeType oFeeType = (IFeeType) NewComponent( "Welririx.CDR.Building.FeeType" );
						if ( oFeeType != null ) {
							// Only the first deleted key in the grid is handled; any others are
							// ignored.
							oFeeType.FeeTypeKey = (int)gState.DeletedKeys[0];
							result = oFeeType.LoadByKey();
							if ( ( result != null ) && ( result.IsSuccess ) && ( result != Result.NoDataFound ) ) {
								string msg = "";
								result = IsFeeTypeInUse(oFeeType.FeeTypeKey, (int)ProductFamilies.BU, out msg);
								if (result.IsSuccess) {
									if (msg.Length == 0) {
										string sSystemCode = oFeeType.ApplicationType.ApplicationType;
										string sDescription = 
											String.Format("{0} - {1}",
											oFeeType.FeeLibraryType.FeeCode,
											oFeeType.FeeLibraryType.FeeDescription);

										// The transaction covers only the delete. Removal from the
										// cached application type and the access group delete run
										// after commit. A failure there leaves the fee type
										// deleted and shows only in the returned result.
										oFeeType.BeginTransaction();
										int iFeeTypeKey = oFeeType.FeeTypeKey;
										result = oFeeType.Delete();
										if (result.IsSuccess) {
											oFeeType.CommitTransaction();

											// Remove from the AppType Component in the componentlist
											IApplicationType oAppType = 
												(IApplicationType) this.CompList.GetByID( m_AppTypeCompId );
											if(oAppType!=null)
											{
												// Break right after Remove so the loop does not keep
												// enumerating the collection it just changed.
												foreach(IFeeType oType in oAppType.FeeTypes)
												{
													if(oType.FeeTypeKey==iFeeTypeKey)
													{
														oAppType.FeeTypes.Remove(oType);
														break;
													}
												}
											}

											// Now, check to see if this is the last instance of the fee code in this group
											bool isLastInstance = true;
											// The access group is named by the "code -
											// description" text. It is removed only when no other
											// fee type key in this application type carries the
											// same text.
											foreach(IFeeType type in oFeeType.ApplicationType.FeeTypes) {
												string description = String.Format("{0} - {1}", type.FeeLibraryType.FeeCode, type.FeeLibraryType.FeeDescription);
												if (description.CompareTo(sDescription) == 0 &&
													type.FeeTypeKey != iFeeTypeKey)
													isLastInstance = false;
											}
											if (isLastInstance == true) {
												// Delete the access group
												string strgroup =
													@"CDR/Building/Application Types/" + sSystemCode + @"/Fee/" + sDescription;
												// GetGroupId takes result by reference and may
												// replace the result of the delete.
												int groupID = this.CurrentUser.GetGroupId(strgroup, ref result);
												// Ids of 1 or less are treated as no group found.
												// The fee type stays deleted and the user is told no
												// access group matched.
												if (groupID > 1) {
													IAccessGroup accessgrp = (IAccessGroup) NewComponent( "Welririx.Core.AccessControl.AccessGroup" );
													result = accessgrp.DeleteAccessGrp(groupID);
												}
												else {
													string sMessage = LoadLocalString("FeeTypeDeletedNoAccessGroupFound",
														new string[]{
																		oFeeType.FeeLibraryType.FeeCode,
																		oFeeType.FeeLibraryType.FeeDescription});
													OpenMessageBox(sMessage);
												}
											}
										}
										else {
											oFeeType.RollBackTransaction();
											gState.Refresh(force: true);
										}
									}
									else {
										OpenMessageBox(msg);
										gState.Refresh(force: true);
									}
								}
							}
							else {
								string sMessage = LoadLocalString("UnableToLoadFeeType");
								OpenMessageBox(sMessage);
							}
						}
					}
				}

			}
			catch( Exception Ex ) {
				OpenErrorBox(Ex);
			}

			return result;
		}

		/// <summary>
		/// This method will load any fee type at the selected fee group based on the type chosen
		/// </summary>
		/// <param name="FeeTypeKey"></param>
		/// <returns></returns>
		public Result OnUpdateFeeType(int FeeTypeKey) {
			Result result = Result.Success;
			int iStart = 0;
			// Save off the FeeTypeKey for the grid.
			this.SaveStateValue(m_FeeTypeKey, FeeTypeKey);

			TreeSelectionState tsNode = GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
			if (tsNode != null) {
				string sNodeStr = "";

				GridState gState = (GridState)GetControlValueContaining("gridFeeTypes");
				if ( gState != null ) {

					string sPrefix = "";
					// The tests run in this order and the first keyword found wins. IndexOf > 0
					// means a keyword at position 0 of the bind text is not counted.
					if (gState.Bind.IndexOf("DepositFee") > 0)
						sPrefix = m_INITIALDEPOSITPREFIX;
					else if (gState.Bind.IndexOf("AtCost") > 0)
						sPrefix = m_ATCOSTPREFIX;
					else if (gState.Bind.IndexOf("AdditionalDeposit") > 0)
						sPrefix = m_ADDITIONALDEPOSITPREFIX;
					else 
						sPrefix = m_REGULARPREFIX;

					bool bNodeMatch = false;
					// The selected tree node is used only when its type matches the grid's prefix.
					// Otherwise the last saved FeeTypeNode is used.
					result = NodeTypeMatch(tsNode, "gridFeeTypes", "gcProcess1", sPrefix, out bNodeMatch);
					if ( result.IsSuccess ) { // Fast Track Template does not add "Regular_" prefix.
						if ( bNodeMatch == true ) {
							sNodeStr = tsNode.ActionNodeId;
						}
						else if ( GetStateValue( "FeeTypeNode" ) != null ) {
							sNodeStr = GetStateValue( "FeeTypeNode" ).ToString();
						}

						// With neither a matching node nor a saved FeeTypeNode, an error is
						// appended and no page opens.
						if ( sNodeStr.Length == 0 ) {
							result += new Result( (long) BuildingResults.INVALID_NODE_SELECTION,
												  ResultSeverity.Error,
												  "Invalid Node Selection" );
						}
						else {
							try {
								IFeeType oFeeType =
									(IFeeType)ServerApplication.NewComponent("Welririx.CDR.Building.FeeType", null, CurrentUser);
								// The component id is reused, so the previous component is removed
								// before this one is added. UpdateFeeType and OnSaveFeeType read
								// it back under this id.
								CompList.RemoveByID( m_FeeType );
								CompList.Add(oFeeType, m_FeeType);
								if (oFeeType != null) {
									oFeeType.FeeTypeKey = FeeTypeKey;
									result = oFeeType.LoadByKey();
									IApplicationType oAppType = (IApplicationType)CompList.GetByID( m_AppTypeCompId );
									// Create and cache the application type when none is held yet,
									// so its key can be set below.
									if(oAppType==null)
									{
										oAppType	= (IApplicationType)NewComponent(ApplicationTypeMoniker);
										CompList.Add(oAppType,m_AppTypeCompId);
									}

									// save off the state of the fee schedule tree
									this.SaveStateValue("PROCESSSTATE", "Fees");
									
									// *”Y_”N*ProcessState  or NODE_”Y_DepositFee…
									if (sNodeStr.EndsWith("PROCESSSTATE")) {
										iStart = sNodeStr.IndexOf("*") + 1;
									}
									else {
										iStart = sNodeStr.IndexOf("_") + 1;
									}
									// The key is the text from iStart up to the first "@". That is
									// after the first "*" for nodes ending in PROCESSSTATE,
									// otherwise after the first "_", so "X_42@Y" gives 42. A
									// missing "*" or "_" makes iStart 0, and non-numeric text
									// makes int.Parse throw into the catch below. This runs before
									// the load result is checked.
									oAppType.ApplicationTypeKey = int.Parse(sNodeStr.Substring(iStart, sNodeStr.IndexOf("@") - iStart));

									if (result.IsSuccess && (result != Result.NoDataFound)) {

										// Decide whether to show the "include in ProcessState" Fee screens
										if (sNodeStr.EndsWith("PROCESSSTATE")) {
											// UpdateFeeType reads IsMileStone again to add the
											// process-state filter when it reloads fee types.
											IsMileStone = true;
										}
										else {
											IsMileStone = false;
										}

										// Each prefix is tested separately against the start of
										// sNodeStr. The page opened depends only on that prefix.
										if (sNodeStr.StartsWith(m_ATCOSTPREFIX)) {
											SaveStateValue("CurrentPage", "BldgFeeAtCost.aspx");
											SaveStateValue("CurrentMode", "Update");
											result = OpenModalWindow(this.PagePath + "/BldgFeeAtCost.aspx", 560, 496, "At Cost Fee Type");
										}

										if (sNodeStr.StartsWith(m_ADDITIONALDEPOSITPREFIX)) {
											SaveStateValue("CurrentPage", "BldgFeeAdditionalDeposit.aspx");
											SaveStateValue("CurrentMode", "Update");
											result = OpenModalWindow(this.PagePath + "/BldgFeeAdditionalDeposit.aspx", 590, 406, "Additional Deposit Fee Type");
										}

										if (sNodeStr.StartsWith(m_INITIALDEPOSITPREFIX)) {
											SaveStateValue("CurrentPage", "BldgFeeInitialDeposit.aspx");
											SaveStateValue("CurrentMode", "Update");
											result = OpenModalWindow(this.PagePath + "/BldgFeeInitialDeposit.aspx", 590, 436, "Initial Deposit Fee Type");
										}

										if (sNodeStr.StartsWith(m_REGULARPREFIX)) {
											if ( sNodeStr.EndsWith( "PROCESSSTATE" ) ) {
												SaveStateValue( "CurrentPage", "BldgFeeStandard.aspx" );
												SaveStateValue( "CurrentMode", "Update" );
												result = OpenModalWindow( PagePath + "/BldgFeeStandard.aspx", 590, 386, "Standard Fee Type" );
											}
											else {
												SaveStateValue( "CurrentPage", "BldgFeeStandard.aspx" );
												SaveStateValue( "CurrentMode", "Update" );
												result = OpenModalWindow( PagePath + "/BldgFeeStandard.aspx", 590, 386, "Standard Fee Type" );
											}
										}
									}
									else {
										OpenMessageBox("Failed to load the selected fee type");
									}
								}
							}
							catch(Exception ex) {
								this.OpenErrorBox(ex);
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Based on the current mode, this method will validate the rule code and display the
		/// fee set up page.
		/// </summary>
		/// <returns></returns>
		public Result OnSaveFeeType() {
			Result result = Result.Success;
			bool isValidFeeCode = false;
			// This stays 1 only when no fee type component is cached. In that case isValidFeeCode
			// stays false and nothing below uses it.
			int iApplType = 1;

			try {
				IFeeType pcomp = (IFeeType) CompList.GetByID(m_FeeType);
				if (pcomp != null) {
					string conditionFormula = (string) GetControlValueContaining("ebConditionFormula");
					// Only a formula that is present but blank clears the condition. A null
					// control value leaves it unchanged.
					if (conditionFormula != null && conditionFormula.Trim().Length == 0) { //Clear conditionformula if it is blank.
						pcomp.AddOnConditionFormula.Clear();
					}
					iApplType = pcomp.ApplicationType.ApplicationTypeKey;

					Result res = Result.Success;
					pcomp.FeeLibraryType.CDRProductFamily = Welririx.CDR.CDRProductFamily.Building;
					res = pcomp.FeeLibraryType.LoadByID();
					if (res.IsSuccess && !res.IsNoDataFound) {
						ApplicationFeeType feeTypeClass = GetFeeTypeClass();
						if (feeTypeClass == pcomp.FeeLibraryType.FeeClass) {
							isValidFeeCode = true;
						}
					}

					// If the feeType is not of correct Class type
					if (!isValidFeeCode) {
						string sMessage = LoadLocalString("InvalidFeeLibraryTypeMsg", typeof(BldgProcessManagerApplet));
						SetValidationMessage(GetDecoratedName("ebFeeCode"), sMessage);
					}

					// Check Add On Process State
					if (pcomp.AddOnProcessState.Code.Trim() != "") {
						pcomp.AddOnProcessState.ApplicationType.ApplicationTypeKey = iApplType;
						pcomp.AddOnProcessState.LoadByID();
					}

					// Check Additional Deposit Milestone
					if (pcomp.AdditionalDepositMilestone.Code.Trim() != "") {
						pcomp.AdditionalDepositMilestone.ApplicationType.ApplicationTypeKey = iApplType;
						pcomp.AdditionalDepositMilestone.LoadByID();
					}

					// Check Pay Fee Milestone
					if (pcomp.PayFeeMilestone.Code.Trim() != "") {
						pcomp.PayFeeMilestone.ApplicationType.ApplicationTypeKey = iApplType;
						pcomp.PayFeeMilestone.LoadByID();
					}

					// Check Initial Deposit Fee
					if (pcomp.InitialDepositFeeLibraryType.FeeDescription.Trim() != "") {
						pcomp.InitialDepositFeeLibraryType.LoadByID();
					}
				}

				// A fee code of the wrong class stops the save even when the page controls pass.
				// The lookups above run either way.
				if (isValidFeeCode && ValidatePageControls()) { // Validate Page Controls
					// close the page
					string mode = (string) GetStateValue("CurrentMode");
					// Update mode closes at once and skips the duplicate check, which applies only
					// to new fee types.
					if (mode == "Update") {
						return CloseModalView("UpdateFeeType");
					}

					string sFeeDescription = (string) GetControlValue("ebFeeDescription");
					sFeeDescription = sFeeDescription.Trim(); // Since we are doing check for existance, trim the description first

					string sProcessState = (string) GetControlValue("ebProcessState");
					sProcessState = sProcessState.Trim(); // Since we are doing check for existance, trim the description first

					IFeeType pNewType = (IFeeType)
						ServerApplication.NewComponent("Welririx.CDR.Building.FeeType", null, CurrentUser);
					if (pNewType != null) {
						pNewType.ApplicationType.ApplicationTypeKey = iApplType;
						pNewType.AddOnProcessState.Code = sProcessState;
						pNewType.AddOnProcessState.ApplicationType.ApplicationTypeKey = iApplType;
						pNewType.FeeLibraryType.FeeTypeKey = pcomp.FeeLibraryType.FeeTypeKey;
						result = pNewType.LoadByID();
						// A fee type with the same application type, process state and fee library
						// key counts as a duplicate. The modal stays open and the result of the
						// duplicate check is returned.
						if (result.IsSuccess && (result != Result.NoDataFound)) {
							OpenMessageBox("Fee Type " + sFeeDescription + " already exists.");
							return result;
						}
					}

					result = CloseModalView("SaveFeeType");
				}
			}
			catch(Exception Ex) {
				OpenErrorBox(Ex);

			}
			return result;
		}

		/// <summary>
		/// Based on the current mode, this method will validate the group code and select the option to
		/// close the page.
		/// </summary>
		/// <returns></returns>
		public Result OnSaveFeeGroup() {
			Result result = Result.Success;

			try {
				string mode = (string) GetStateValue("CurrentMode");
				// Update mode closes at once. The duplicate check below applies only to new
				// groups.
				if (mode == "Update") {
					return CloseModalView("UpdateFeeGroup");
				}

				string sFeeGroup = (string) GetControlValue("ebFeeGroup");
				sFeeGroup = sFeeGroup.Trim(); // Since we are doing check for existance, trim the description first

				IFeeGroup oReq = (IFeeGroup)
					ServerApplication.NewComponent("Welririx.CDR.Building.FeeGroup", null, CurrentUser);
				if (oReq != null) {
					oReq.Code = sFeeGroup;
					result = oReq.LoadByID();
					// An existing group with the same trimmed code keeps the modal open.
					if (result.IsSuccess && (result != Result.NoDataFound)) {
						OpenMessageBox("Fee Group " + sFeeGroup + " already exists.");
						return result;
					}
				}

				result = CloseModalView("SaveFeeGroup");
			}
			catch(Exception Ex) {
				OpenErrorBox(Ex);

			}
			return result;
		}

		/// <summary>
		/// This method will update the database with the Fee Type
		/// </summary>
		/// <returns></returns>
		public Result UpdateFeeType() {
			Result result = Result.Success;
			IFeeType oFee = (IFeeType)CompList.GetByID(m_FeeType);


			try {
				if (oFee != null) {
					// A key of 1 or less is taken as unset and replaced by the key saved in state
					// when the fee type was opened for update. A missing state value throws here.
					if ( oFee.FeeTypeKey <= 1 )
						oFee.FeeTypeKey = int.Parse( GetStateValue( m_FeeTypeKey ).ToString() );

					// A display name that is empty or a single space is treated as no condition
					// formula.
					if ((oFee.AddOnConditionFormula.HandlerDisplayName.Length == 0)  ||
						(oFee.AddOnConditionFormula.HandlerDisplayName.CompareTo(" ") == 0)) {
						oFee.AddOnConditionFormula.Clear();
					}

					if ((oFee.AddOnProcessState.Code.Length == 0) || 
						(oFee.AddOnProcessState.Code.CompareTo(" ") == 0)) {	//if process state is "" or " " then we need to clear object in order to get back no data.
						oFee.AddOnProcessState.Clear();
					}
					else if (oFee.AddOnProcessState.Code.Length > 0) {
						// The process state is loaded against the fee's own application type.
						oFee.AddOnProcessState.ApplicationType.ApplicationTypeKey = oFee.ApplicationType.ApplicationTypeKey;
						oFee.AddOnProcessState.ApplicationType.LoadByKey();
						oFee.AddOnProcessState.Load();	//We need to load the ProcessState Object before Update occurs.
					}



					oFee.ProcessCollectionsRecursively = true;
					// The transaction name must match the commit and rollback calls below. The
					// access group update runs inside it, so its failure rolls back the fee type
					// too.
					oFee.BeginTransaction("UpdateFeeType");

					// update the access group
					result += UpdateFeeTypeAccessGroup( ref oFee );

					if (result.IsSuccess) {

						// save the fee type
						result += oFee.Update();

						if (result.IsSuccess) {
							// commit the fee type changes
							result += oFee.CommitTransaction("UpdateFeeType");

							if (result.IsSuccess) {
								// Update the application type component in the list
								IApplicationType oAppType = 
									(IApplicationType) CompList.GetByID( m_AppTypeCompId );
								// The cached list is cleared and reloaded for this application
								// type. It is also filtered by process state when the fee type was
								// opened from a PROCESSSTATE node.
								oAppType.FeeTypes.Clear();
								oAppType.FeeTypes.ApplicationType = oFee.ApplicationType.ApplicationTypeKey;
								if (IsMileStone) {
									oAppType.FeeTypes.AddOnProcessState = oFee.AddOnProcessState.ProcessStateKey;
								}
								result += oAppType.FeeTypes.Load();

								// get the grid here and refresh it
								GridState gState = (GridState)GetControlValueContaining("gridFeeTypes");
								if ( gState != null ) {
									gState.Refresh(force: true);
								}

							}
						}
						else {
							oFee.RollBackTransaction("UpdateFeeType");
						}
					}
					else {
						oFee.RollBackTransaction("UpdateFeeType");
						OpenMessageBox("Failed to update the fee type");
					}
				}

				// Restore the session state
				SaveStateValue( "CurrentPage", "BldgFeeScheduleTree.aspx" );
			}
			catch (Exception ex) {
				oFee.RollBackTransaction("UpdateFeeType");
				this.OpenErrorBox(ex);
			}

			return result;
		}
	}
}
