/*
 * Drives a tree-and-grid page for maintaining building filter groups of four kinds, each kind
 * under its own category root in the tree. Tree node ids carry their meaning: "CAT_<kind>Root" for
 * categories, "GROUP_<name>¯<kind>" for groups and "CODE_<name>¯<code kind><kind>" for leaves, and
 * the handlers parse these strings to find the group name and what to load. SetDefaultValues
 * registers shared components in CompList by id, and LoadGrid stores the chosen group's key in
 * state as CurrentGroupKey, which every link add and delete handler needs before it touches the
 * database. Group create and modify pass ActionNodeId and CurrentMode through state to
 * OnCreateGroupSave, and popups pass their source control id through session to their close
 * handlers.
 */
using System;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building {
	/// <summary>
	/// The class holds no instance fields beyond constants. Whatever must survive between requests
	/// lives in CompList, in applet state (SaveStateValue/GetStateValue) or in VContext.Session, so
	/// each handler reads back what it needs.
	/// </summary>
	public class BldgFilterCodeTypeManagerApplet : VisualApplet {
		// Backing components
		private const string m_GroupId = "FilterGroup";
		/// <summary>
		/// Each of these ids gets its own FilterGroup component in SetDefaultValues. They are
		/// separate from the m_GroupId instance, which is the one the create, modify and delete
		/// handlers load and edit.
		/// </summary>
		private const string m_AWGroupId = "AWFilterGroup";
		private const string m_WOGroupId = "WOFilterGroup";
		private const string m_RRGroupId = "RRFilterGroup";
		private const string m_IRGroupId = "IRFilterGroup";

		/// <summary>
		/// Each id is both the CompList key of a link collection and the text AddGridRows looks for
		/// inside a grid's Bind, so renaming one changes which add routine a grid reaches.
		/// </summary>
		private const string m_ApplTypeGroupLinkColl = "ApplTypeGroupLinkCollection";
		private const string m_WorkTypeGroupLinkColl = "WorkTypeGroupLinkCollection";
		private const string m_ApplWorkGroupLinkColl = "ApplWorkGroupLinkCollection";
		private const string m_OccupancyTypeGroupLinkColl = "OccupancyTypeGroupLinkCollection";
		private const string m_ReviewTypeGroupLinkColl = "ReviewTypeGroupLinkCollection";
		private const string m_ReviewResultGroupLinkColl = "ReviewResultGroupLinkCollection";
		private const string m_InspectionTypeGroupLinkColl = "InspectionTypeGroupLinkCollection";
		private const string m_InspectionResultGroupLinkColl = "InspectionResultGroupLinkCollection";

		/// <summary>
		/// State key for the FilterGroupKey (an int) of the group whose code node LoadGrid last
		/// opened. CloseGrid clears it. Each link handler casts it back to int and reports "Cannot
		/// find selected group key" while it is absent.
		/// </summary>
		private const string m_CurrentGroupKey = "CurrentGroupKey";

		//UI tree id
		private const string m_treeId = "trFilterGroupTree";
		private const string m_cvGroupId = "ApplType";
		private const string m_cvTypeCollId = "CodeViolationTypeCollection";
		private const string m_inspCVGroupId = "InspectionTypeCodeViolationGroup";
		private const string m_revCVGroupId = "ReviewTypeCodeViolationGroup";

		/// <summary>
		/// Cleared both on applet entry and on cleanup, so no value under this key outlives one run
		/// of the applet.
		/// </summary>
		private const string m_TypeKey = "TypeKey";

		//used when setting initial value
		private const string m_root_id = "";

		/// <summary>
		/// default constructor
		/// </summary>
		public BldgFilterCodeTypeManagerApplet() {}

		/// <summary>
		/// InitView shows this page. It hosts the tree and the "uccFilterCodeType" area that
		/// LoadGrid and CloseGrid swap.
		/// </summary>
		protected override string PageUrl {
			get {
				return PagePath + "/BldgFilterCodeTypeManagerTree.aspx";	
			}
		}

		/// <summary>
		/// Keyed by the applet instance id, so an instance id "X" gives "X_SOURCE" and each
		/// instance keeps its own record of which control opened a popup.
		/// </summary>
		protected string SessionPopupSource {
			get {
				return VContext.InstanceId + "_SOURCE";
			}
		}
		
		protected override void CleanUpStateSettings() {
			// After the base cleanup, each state key this applet writes is dropped, so a later run
			// starts without a stale mode, action node, popup source or current group.
			base.CleanUpStateSettings();
			
			ClearStateValue("CurrentMode");
			ClearStateValue("ActionNodeId");
			ClearStateValue(SessionPopupSource);
			ClearStateValue(m_CurrentGroupKey);

			ClearStateValue(m_TypeKey);
			ClearStateValue("AddOrUpdate");
		}

		/// <summary>
		/// Entry into applet. Load components to backing component manager.
		/// </summary>
		/// <returns>Result</returns>
		protected override Result SetDefaultValues() {
			// If base.SetDefaultValues throws, the catch shows an error box and the Success set
			// here is still returned.
			Result res = Result.Success;

			ClearStateValue(m_TypeKey);

			try {
				res = base.SetDefaultValues();
				if (res.IsSuccess) {
					// Each component is created only when its id is missing from CompList, so
					// re-entering the applet keeps existing components and whatever they hold. A
					// null from NewComponent leaves that id unregistered, with no message.
					if (CompList.GetByID(m_GroupId) == null) {
						IFilterGroup filtGroup = (IFilterGroup) ServerApplication.NewComponent("Welririx.CDR.Building.FilterGroup", null, CurrentUser);
						if (filtGroup != null) {
							CompList.Add(filtGroup, m_GroupId);
						}
					}

					if (CompList.GetByID(m_AWGroupId) == null) {
						IFilterGroup appWorkGroup = (IFilterGroup) ServerApplication.NewComponent("Welririx.CDR.Building.FilterGroup", null, CurrentUser);
						if (appWorkGroup != null) {
							CompList.Add(appWorkGroup, m_AWGroupId);
						}
					}

					if (CompList.GetByID(m_WOGroupId) == null) {
						IFilterGroup workOccGroup = (IFilterGroup) ServerApplication.NewComponent("Welririx.CDR.Building.FilterGroup", null, CurrentUser);
						if (workOccGroup != null) {
							CompList.Add(workOccGroup, m_WOGroupId);
						}
					}

					// Add review-result group
					if (CompList.GetByID(m_RRGroupId) == null) {
						IFilterGroup reviewGroup = (IFilterGroup) ServerApplication.NewComponent("Welririx.CDR.Building.FilterGroup", null, CurrentUser);
						if (reviewGroup != null) {
							CompList.Add(reviewGroup, m_RRGroupId);
						}
					}

					if (CompList.GetByID(m_IRGroupId) == null) {
						IFilterGroup inspGroup = (IFilterGroup) ServerApplication.NewComponent("Welririx.CDR.Building.FilterGroup", null, CurrentUser);
						if (inspGroup != null) {
							CompList.Add(inspGroup, m_IRGroupId);
						}
					}


					// The eight link collections are fetched back by id in LoadGrid and in the add
					// and delete handlers. A handler that finds its collection missing returns an
					// error Result instead of creating one.
					if (CompList.GetByID(m_ApplTypeGroupLinkColl) == null) {
						IApplTypeGroupLinkCollection applTypeColl = (IApplTypeGroupLinkCollection) ServerApplication.NewComponent("Welririx.CDR.Building.ApplTypeGroupLinkCollection", null, CurrentUser);
						if (applTypeColl != null) {
							CompList.Add(applTypeColl, m_ApplTypeGroupLinkColl);
						}
					}

					if (CompList.GetByID(m_ApplWorkGroupLinkColl) == null) {
						IApplWorkGroupLinkCollection applworkColl = (IApplWorkGroupLinkCollection) ServerApplication.NewComponent("Welririx.CDR.Building.ApplWorkGroupLinkCollection", null, CurrentUser);
						if (applworkColl != null) {
							CompList.Add(applworkColl, m_ApplWorkGroupLinkColl);
						}
					}

					if (CompList.GetByID(m_WorkTypeGroupLinkColl) == null) {
						IWorkTypeGroupLinkCollection workTypeColl = (IWorkTypeGroupLinkCollection) ServerApplication.NewComponent("Welririx.CDR.Building.WorkTypeGroupLinkCollection", null, CurrentUser);
						if (workTypeColl != null) {
							CompList.Add(workTypeColl, m_WorkTypeGroupLinkColl);
						}
					}

					if (CompList.GetByID(m_OccupancyTypeGroupLinkColl) == null) {
						IOccupancyTypeGroupLinkCollection occupancyTypeColl = (IOccupancyTypeGroupLinkCollection) ServerApplication.NewComponent("Welririx.CDR.Building.OccupancyTypeGroupLinkCollection", null, CurrentUser);
						if (occupancyTypeColl != null) {
							CompList.Add(occupancyTypeColl, m_OccupancyTypeGroupLinkColl);
						}
					}

					if (CompList.GetByID(m_ReviewTypeGroupLinkColl) == null) {
						IReviewTypeGroupLinkCollection reviewTypeColl = (IReviewTypeGroupLinkCollection) ServerApplication.NewComponent("Welririx.CDR.Building.ReviewTypeGroupLinkCollection", null, CurrentUser);
						if (reviewTypeColl != null) {
							CompList.Add(reviewTypeColl, m_ReviewTypeGroupLinkColl);
						}
					}

					if (CompList.GetByID(m_ReviewResultGroupLinkColl) == null) {
						IReviewResultGroupLinkCollection reviewResultColl = (IReviewResultGroupLinkCollection) ServerApplication.NewComponent("Welririx.CDR.Building.ReviewResultGroupLinkCollection", null, CurrentUser);
						if (reviewResultColl != null) {
							CompList.Add(reviewResultColl, m_ReviewResultGroupLinkColl);
						}
					}

					if (CompList.GetByID(m_InspectionTypeGroupLinkColl) == null) {
						IInspectionTypeGroupLinkCollection inspTypeColl = (IInspectionTypeGroupLinkCollection) ServerApplication.NewComponent("Welririx.CDR.Building.InspectionTypeGroupLinkCollection", null, CurrentUser);
						if (inspTypeColl != null) {
							CompList.Add(inspTypeColl, m_InspectionTypeGroupLinkColl);
						}
					}

					if (CompList.GetByID(m_InspectionResultGroupLinkColl) == null) {
						IInspectionResultGroupLinkCollection inspResultColl = (IInspectionResultGroupLinkCollection) ServerApplication.NewComponent("Welririx.CDR.Building.InspectionResultGroupLinkCollection", null, CurrentUser);
						if (inspResultColl != null) {
							CompList.Add(inspResultColl, m_InspectionResultGroupLinkColl);
						}
					}

				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Set up initial view of page
		/// </summary>
		/// <returns>Result</returns>
		public override Result InitView() {
			// Only the page is set here; the four category roots are added separately in
			// InitialLoad.
			return SetViewPage(PageUrl);
		}
		
		/// <summary>
		/// Load the treeView on the page
		/// </summary>
		/// <returns>Result</returns>
		protected override Result InitialLoad() {
			Result res = Result.Success;
			
			try {
				// Each root's Result is folded into res with +=, and the four roots are added in
				// the order AW, WO, RR, IR. An exception stops the remaining calls and shows an
				// error box.
				res = base.InitialLoad();

				// applicationtype - worktype group - root
				res += InitialFilterGroup("AW", "Work Group", "none");

				res += InitialFilterGroup("WO", "Occupancy Group", "none");

				res += InitialFilterGroup("RR", "Review - Result", "none");

				// inspection - result root
				res += InitialFilterGroup("IR", "Inspection - Result", "none");

			}
			catch (Exception ex) {
				OpenErrorBox(ex);
			}
			
			return res;
		}

		/// <summary>
		/// Adds one collapsed category root whose id is "CAT_" + index + "Root"; for example, "RR"
		/// gives "CAT_RRRoot", the form LoadCategoryNode and OnCreateGroupSave recognise. Its
		/// groups are not added here. The load below only decides whether the root should show an
		/// expander, and LoadCategoryNode fills it when it is expanded.
		/// </summary>
		protected Result InitialFilterGroup(string RootNodeTextIndex, string DisplayText, string imageFile) {
			Result res = Result.Success;

			TreeNodeWeb categoryNode = new TreeNodeWeb("CAT_" + RootNodeTextIndex + "Root", DisplayText);
			categoryNode.IconUrl = "none";

			categoryNode.IsInitiallyExpanded = false;

			// The menu command names its handler, OnCreateGroup, which reads this node's id back
			// from the tree selection and saves it as ActionNodeId.
			MenuCommand create = new MenuCommand("Create a group", "OnCreateGroup");
			categoryNode.ContextMenu.Add(create);

			res += Page.AddCommand(new CmdAddRootTreeNode(m_treeId, categoryNode));

			IFilterGroupCollection groupColl = (IFilterGroupCollection) NewComponent("Welririx.CDR.Building.FilterGroupCollection", CurrentUser);

			if (groupColl != null) {
				DBOperativeCollection groupOpColl = new DBOperativeCollection();
				// The index picks the GroupType filter. Any other index leaves groupOpColl empty,
				// so Load runs without a GroupType condition.
				if (RootNodeTextIndex == "AW") {
					groupOpColl.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equal, CDRFilterCodeGroupType.AppWork));
				}
				else if (RootNodeTextIndex == "WO") {
					groupOpColl.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equal, CDRFilterCodeGroupType.WorkOccupancy));
				}
				else if (RootNodeTextIndex == "IR") {
					groupOpColl.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equal, CDRFilterCodeGroupType.InspectionResult));
				}
				else if (RootNodeTextIndex == "RR") {
					groupOpColl.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equal, CDRFilterCodeGroupType.ReviewResult));
				}


				// res is replaced here, so the Result of queuing the root node is not part of what
				// this method returns.
				res = groupColl.Load(groupOpColl);

				// A successful load that finds no rows marks the root as having no children, which
				// removes its expand marker. If any group of this kind exists, the root stays
				// expandable.
				if (res.IsSuccess && res.IsNoDataFound) {
					// add no more category
					Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, categoryNode.NodeId));
				}
			}

			return res;
		}

		/// <summary>
		/// Execute this method when user clicks on review type code cell 
		/// </summary>
		/// <returns>Result</returns>
		public Result OnReviewResPopup() {
			// Opens the review-result picker for a grid cell. The cell's control id goes to
			// session, and its current text seeds a ReviewResult component that is passed to the
			// child applet. OnResultPopupClosed later writes the picked key back into that same
			// cell. No try block surrounds this, so a failing cast or component creation reaches
			// the caller.
			Result res = Result.Success;

			VContext.Session[SessionPopupSource] = VContext.SourceID;

			//current value is stored here
			string currentCode = (string) GetControlValue(VContext.SourceID);

			IReviewResult revResItem = (IReviewResult) NewComponent("Welririx.CDR.Building.ReviewResult");
			revResItem.Code = currentCode;
			

			res = CallChildApplet("Welririx.CDR.Building.BldgReviewResultCodePopupApplet", new	EventDelegate(OnResultPopupClosed), new object[] { revResItem});

			return res;
		}

		/// <summary>
		/// Execute this method when user clicks on inspection type code cell 
		/// </summary>
		/// <returns>Result</returns>
		public Result OnInspectionResPopup() {
			// Same flow as OnReviewResPopup, but with an InspectionResult component and the
			// inspection-result picker. Both use OnResultPopupClosed as the callback and the same
			// session key, so only one such popup per instance can be pending.
			Result res = Result.Success;

			VContext.Session[SessionPopupSource] = VContext.SourceID;

			//current value is stored here
			string currentCode = (string) GetControlValue(VContext.SourceID);

			IInspectionResult inspResItem = (IInspectionResult) NewComponent("Welririx.CDR.Building.InspectionResult");
			inspResItem.Code = currentCode;
			

			res = CallChildApplet("Welririx.CDR.Building.BldgInspectionResultCodePopupApplet", new	EventDelegate(OnResultPopupClosed), new object[] { inspResItem});

			return res;
		}

		/// <summary>
		/// info is null or empty when the popup closes without a choice. The guard also needs the
		/// session source, so a close that arrives after the key was removed changes nothing. A
		/// null SelectedKey leaves the cell unchanged, though the session key has already been
		/// removed by then.
		/// </summary>
		public Result OnResultPopupClosed(params object[] info) {
			Result res = Result.Success;

			// User might close the popup window. Validate that info is not null 
			if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[SessionPopupSource] != null) {
				// Retreived source control id from session state
				string controlToSet = (string) VContext.Session[SessionPopupSource];

				// Very Important... deleted it from session after we get
				VContext.Session.Remove(SessionPopupSource);

				GridState grid = info[0] as GridState;
				
				if (grid.SelectedKey != null) {
					// The Result of writing the cell becomes this method's Result; on every other
					// path Success is returned.
					res = SetControlValue(controlToSet, Converter.CastToString(grid.SelectedKey));
				}
			}

			return res;
		}

		/// <summary>
		/// Add new coded item to grid. Validates that no duplicate items are added.
		/// </summary>
		/// <param name="grid">Grid</param>
		/// <returns>Result</returns>
		protected override Result AddGridRows(GridState grid) {
			// Each test is a substring search on the grid's Bind. Every matching branch runs in
			// turn, and res keeps the last branch's Result. The inspection-type and review-type
			// routines read SelectedRows from the grid passed in. The other six ignore that grid
			// and read AddedRows from the grid they find among the control values.
			Result res = Result.Success;

			if (grid.Bind.IndexOf(m_ApplTypeGroupLinkColl) > -1) {
				res = AddApplTypeGroupLinkGridRow(grid);
			}

			if (grid.Bind.IndexOf(m_WorkTypeGroupLinkColl) > -1) {
				res = AddWorkTypeGroupLinkGridRow(grid);
			}

			if (grid.Bind.IndexOf(m_ApplWorkGroupLinkColl) > -1) {
				res = AddApplWorkGroupLinkGridRow(grid);
			}

			if (grid.Bind.IndexOf(m_OccupancyTypeGroupLinkColl) > -1) {
				res = AddOccupancyTypeGroupLinkGridRow(grid);
			}

			if (grid.Bind.IndexOf(m_InspectionTypeGroupLinkColl) > -1) {
				res = AddInspectionTypeGroupLinkGridRow(grid);
			}

			if (grid.Bind.IndexOf(m_InspectionResultGroupLinkColl) > -1) {
				res = AddInspectionResultGroupLinkGridRow(grid);
			}

			if (grid.Bind.IndexOf(m_ReviewTypeGroupLinkColl) > -1) {
				res = AddReviewTypeGroupLinkGridRow(grid);
			}

			if (grid.Bind.IndexOf(m_ReviewResultGroupLinkColl) > -1) {
				res = AddReviewResultGroupLinkGridRow(grid);
			}

			return res;
		}

		/// <summary>
		/// Runs for the node selected in the tree. A "CODE_" node shows the link grid for its group
		/// and code kind, and any other node closes the grid. Errors land in the catch and show an
		/// error box; one such error is a "CODE_" id without "¯".
		/// </summary>
		public void LoadGrid() {
			try {
				Result res = Result.Success;

				TreeSelectionState ts = GetControlValue(m_treeId) as TreeSelectionState;
				if (ts != null) {
					string nodeId = ts.ActionNodeId;

					// The group name skips the five characters of "CODE_" and stops at the first
					// "¯". For example, "CODE_Main¯WorkTypeAW" has "¯" at index 9, so Substring(5,
					// 4) gives "Main". Without "¯", IndexOf returns -1, the length goes negative
					// and Substring throws.
					if (nodeId.StartsWith("CODE_")) {
						// now we need to figure out what group id is
						string groupName = nodeId.Substring(5, nodeId.IndexOf("¯")-5);

						// A fresh FilterGroup is used here rather than the shared m_GroupId one,
						// so opening a leaf does not replace the values held for the group create
						// and modify windows.
						IFilterGroup filtGroup = (IFilterGroup) NewComponent("Welririx.CDR.Building.FilterGroup", CurrentUser);
						if (filtGroup != null) {
							filtGroup.Name = groupName;
							res = filtGroup.LoadByID();
							// The key is saved before any branch runs, so the add and delete
							// handlers act on this group even when the branch shows only the blank
							// message.
							if (res.IsSuccess && !res.IsNoDataFound) {
								SaveStateValue(m_CurrentGroupKey, filtGroup.FilterGroupKey);

								DBOperativeCollection opGroupColl = new DBOperativeCollection();

								// Each suffix names the code kind together with the category. No
								// suffix ends with another, so at most one branch runs, and an id
								// matching none leaves the view as it was.
								if (nodeId.EndsWith("¯ApplicationTypeAW")) {
									IApplTypeGroupLinkCollection applTypeColl = (IApplTypeGroupLinkCollection) CompList.GetByID(m_ApplTypeGroupLinkColl);
									if (applTypeColl != null) {
										// The collection is one shared component reused for every
										// group, so it is cleared first to keep the previous
										// group's rows out before this group's rows are loaded.
										applTypeColl.Clear();

										opGroupColl.Add(new IDOperativeByCommonID("CDR.Building", "ApplTypeGroupLink.FilterGroup.Name", ComparisonOperator.Equal, groupName));

										// Here the rows are filtered by group name through the
										// link's FilterGroup. The add and delete handlers instead
										// reload by setting the collection's FilterGroup key to
										// the value saved above.
										applTypeColl.Load(opGroupColl);

										SwapView("uccFilterCodeType", PagePath + "/BldgApplTypeGroupGrid.ascx");
									}
									else {
										OpenMessageBox("Unable to load ApplTypeGroupLinkCollection into the grid.");
									}
								}
								else if(nodeId.EndsWith("¯WorkTypeAW")) {
									// A group flagged ShowAllCode keeps no explicit list for this
									// leaf, so the blank-message control is swapped in instead of
									// a grid. The same flag adds " (ALL)" to the group's text in
									// the tree.
									if (!filtGroup.ShowAllCode) {
										IWorkTypeGroupLinkCollection workTypeColl = (IWorkTypeGroupLinkCollection) CompList.GetByID(m_WorkTypeGroupLinkColl);
										if (workTypeColl != null) {
											workTypeColl.Clear();

											opGroupColl.Add(new IDOperativeByCommonID("CDR.Building", "WorkTypeGroupLink.FilterGroup.Name", ComparisonOperator.Equal, groupName));

											workTypeColl.Load(opGroupColl);

											SwapView("uccFilterCodeType", PagePath + "/BldgWorkTypeGroupGrid.ascx");
										}
										else {
											OpenMessageBox("Unable to load WorkTypeGroupLinkCollection into the grid.");
										}
									}
									else {
										SwapView("uccFilterCodeType", PagePath + "/BldgBlankMsg.ascx");
									}
								}
								else if(nodeId.EndsWith("¯WorkTypeWO")) {
									// For a Work-Occupancy group, the "Work Group" leaf lists the
									// linked Application-Work groups. They are matched on the
									// link's WorkOccGroup name rather than on a FilterGroup name.
									IApplWorkGroupLinkCollection applWorkColl = (IApplWorkGroupLinkCollection) CompList.GetByID(m_ApplWorkGroupLinkColl);
									if (applWorkColl != null) {
										applWorkColl.Clear();

										opGroupColl.Add(new IDOperativeByCommonID("CDR.Building", "ApplWorkGroupLink.WorkOccGroup.Name", ComparisonOperator.Equal, groupName));

										applWorkColl.Load(opGroupColl);

										SwapView("uccFilterCodeType", PagePath + "/BldgApplWorkGroupGrid.ascx");
									}
									else {
										OpenMessageBox("Unable to load ApplWorkGroupLinkCollection into the grid.");
									}
								}
								else if(nodeId.EndsWith("¯OccupancyTypeWO")) {
									if (!filtGroup.ShowAllCode) {
										IOccupancyTypeGroupLinkCollection occpTypeColl = (IOccupancyTypeGroupLinkCollection) CompList.GetByID(m_OccupancyTypeGroupLinkColl);
										if (occpTypeColl != null) {
											occpTypeColl.Clear();

											opGroupColl.Add(new IDOperativeByCommonID("CDR.Building", "OccupancyTypeGroupLink.FilterGroup.Name", ComparisonOperator.Equal, groupName));

											occpTypeColl.Load(opGroupColl);

											SwapView("uccFilterCodeType", PagePath + "/BldgOccupancyTypeGroupGrid.ascx");
										}
										else {
											OpenMessageBox("Unable to load OccupancyTypeGroupLinkCollection into the grid.");
										}
									}
									else {
										SwapView("uccFilterCodeType", PagePath + "/BldgBlankMsg.ascx");
									}
								}
								
								else if(nodeId.EndsWith("¯InspectionTypeIR")) {
									// The first leaf of every kind loads regardless of
									// ShowAllCode. Only the second leaf (work type, occupancy type
									// or result) checks the flag.
									IInspectionTypeGroupLinkCollection inspTypeColl = (IInspectionTypeGroupLinkCollection) CompList.GetByID(m_InspectionTypeGroupLinkColl);
									if (inspTypeColl != null) {
										inspTypeColl.Clear();

										opGroupColl.Add(new IDOperativeByCommonID("CDR.Building", "InspectionTypeGroupLink.FilterGroup.Name", ComparisonOperator.Equal, groupName));

										inspTypeColl.Load(opGroupColl);

										SwapView("uccFilterCodeType", PagePath + "/BldgInspectionTypeGroupGrid.ascx");
									}
									else {
										OpenMessageBox("Unable to load InspectionTypeGroupLinkCollection into the grid.");
									}
								}
								else if(nodeId.EndsWith("¯ResultIR")) {
									if (!filtGroup.ShowAllCode) {
										IInspectionResultGroupLinkCollection inspResultColl = (IInspectionResultGroupLinkCollection) CompList.GetByID(m_InspectionResultGroupLinkColl);
										if (inspResultColl != null) {
											inspResultColl.Clear();

											opGroupColl.Add(new IDOperativeByCommonID("CDR.Building", "InspectionResultGroupLink.FilterGroup.Name", ComparisonOperator.Equal, groupName));

											inspResultColl.Load(opGroupColl);

											SwapView("uccFilterCodeType", PagePath + "/BldgInspectionResultGroupGrid.ascx");
										}
										else {
											OpenMessageBox("Unable to load InspectionResultGroupLinkCollection into the grid.");
										}
									}
									else {
										SwapView("uccFilterCodeType", PagePath + "/BldgBlankMsg.ascx");
									}
								}
								else if(nodeId.EndsWith("¯ReviewTypeRR")) {
									IReviewTypeGroupLinkCollection reviewTypeColl = (IReviewTypeGroupLinkCollection) CompList.GetByID(m_ReviewTypeGroupLinkColl);
									if (reviewTypeColl != null) {
										reviewTypeColl.Clear();

										opGroupColl.Add(new IDOperativeByCommonID("CDR.Building", "ReviewTypeGroupLink.FilterGroup.Name", ComparisonOperator.Equal, groupName));

										reviewTypeColl.Load(opGroupColl);

										SwapView("uccFilterCodeType", PagePath + "/BldgReviewTypeGroupGrid.ascx");
									}
									else {
										OpenMessageBox("Unable to load ReviewTypeGroupLinkCollection into the grid.");
									}
								}
								else if(nodeId.EndsWith("¯ResultRR")) {
									if (!filtGroup.ShowAllCode) {
										IReviewResultGroupLinkCollection reviewResultColl = (IReviewResultGroupLinkCollection) CompList.GetByID(m_ReviewResultGroupLinkColl);
										if (reviewResultColl != null) {
											reviewResultColl.Clear();

											opGroupColl.Add(new IDOperativeByCommonID("CDR.Building", "ReviewResultGroupLink.FilterGroup.Name", ComparisonOperator.Equal, groupName));

											reviewResultColl.Load(opGroupColl);

											SwapView("uccFilterCodeType", PagePath + "/BldgReviewResultGroupGrid.ascx");
										}
										else {
											OpenMessageBox("Unable to load ReviewResultGroupLinkCollection into the grid.");
										}
									}
									else {
										SwapView("uccFilterCodeType", PagePath + "/BldgBlankMsg.ascx");
									}
								}
								
								
								
							}
							else {
								// LoadByID found no group with the parsed name. For example, the
								// group may have been deleted by another user after this tree was
								// drawn.
								OpenMessageBox("Invalid Group Name.");
							}
						}
						else {
							OpenMessageBox("Unable to create filter group component.");
						}
						
					} else {
						// Category and group nodes have no grid. CloseGrid also clears
						// CurrentGroupKey, so the link handlers refuse to run until a code node is
						// selected again.
						CloseGrid();
					}
				}
			}
			catch (Exception ex) {
				OpenErrorBox(ex);
			}
		}

		public Result OnWorkGroupPopup() {
			Result res = Result.Success;
			// "CDR.Building" is the only argument handed to the work-group search popup.
			object[] args = new object[1] {"CDR.Building"};
		
			// The source cell's id is stored before the child applet opens, because
			// WorkGroupPopupClosed finds the cell to fill only through this session entry.
			VContext.Session[SessionPopupSource] = VContext.SourceID;

			res = CallChildApplet("Welririx.CDR.WorkGroupSearchPopupApplet", new	EventDelegate(WorkGroupPopupClosed), args );

			return res;
		}

		/// <summary>
		/// Unlike OnResultPopupClosed, this returns the Result of queuing focus on the cell, and
		/// the Result of setting the cell's value is dropped. Focus is queued even when nothing was
		/// selected, as long as the session source was present.
		/// </summary>
		public Result WorkGroupPopupClosed(params object[] info) {
			Result res = Result.Success;

			// As in OnResultPopupClosed, a missing source id or SelectedKey leaves the cell as it
			// was.
			if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[SessionPopupSource] != null) {
				string controlToSet = (string) VContext.Session[SessionPopupSource];
				VContext.Session.Remove(SessionPopupSource);

				if (((GridState) info[0]).SelectedKey != null)
					SetControlValue(controlToSet, ((GridState) info[0]).SelectedKey.ToString());

				res = Page.AddCommand(new CmdSetFocus(controlToSet));
			}

			return res;
		}

		/// <summary>
		/// Only asks the question. The delete happens in OnConfirmDeleteGroup, which receives the
		/// button that was pressed.
		/// </summary>
		public Result OnDeleteGroup() {
			Result res = Result.Success;

			res = OpenMessageBox("Do you want to remove this group?", CmdShowMessageBox.MessageBoxType.Prompt, new EventDelegate(OnConfirmDeleteGroup), CmdShowMessageBox.MessageBoxButton.Yes, CmdShowMessageBox.MessageBoxButton.No);
			
			return res;
		}

		/// <summary>
		/// The pressed button arrives first in obj, and only "Yes" goes on to the delete. A null
		/// obj throws on Length and is reported through the catch.
		/// </summary>
		public Result OnConfirmDeleteGroup(params object[] obj) {
			Result res = Result.Success;

			try {
				if (obj.Length > 0 && Converter.CastToString(obj[0]).Equals("Yes")) {
					// The shared m_GroupId component is reused here. Setting Name and calling
					// LoadByID replaces whatever values it held.
					IFilterGroup filtGroup = (IFilterGroup) CompList.GetByID(m_GroupId);
					if (filtGroup != null) {
						TreeSelectionState ts = GetControlValue(m_treeId) as TreeSelectionState;
						if (ts != null) {
							string nodeId = ts.ActionNodeId;
							// The selected node is a group node, "GROUP_<name>¯<kind>", so the six
							// characters of "GROUP_" are skipped. For example, "GROUP_Main¯AW" has
							// "¯" at index 10, so Substring(6, 4) gives "Main".
							string groupName = nodeId.Substring(6, nodeId.IndexOf("¯")-6);

							filtGroup.Name = groupName;
							res = filtGroup.LoadByID();
							if (res.IsSuccess && !res.IsNoDataFound) {
								string rootNodeId = "";

								// GroupType picks the category root to rebuild after the delete. A
								// type outside these four leaves rootNodeId empty, and
								// LoadChildren then matches neither prefix and redraws nothing.
								if(filtGroup.GroupType == CDRFilterCodeGroupType.AppWork) {
									rootNodeId = "CAT_AWRoot";
								}
								else if(filtGroup.GroupType == CDRFilterCodeGroupType.WorkOccupancy) {
									rootNodeId = "CAT_WORoot";
								}
								else if(filtGroup.GroupType == CDRFilterCodeGroupType.InspectionResult) {
									rootNodeId = "CAT_IRRoot";
								}
								else if(filtGroup.GroupType == CDRFilterCodeGroupType.ReviewResult) {
									rootNodeId = "CAT_RRRoot";
								}

								// A group still referenced by Application-Work or Work-Occupancy
								// links is kept. When both counts are nonzero, the Work-Occupancy
								// message wins. For example, counts of 1 and 0 give the
								// ApplicationType-WorkType message, and counts of 0 and 2 give the
								// Work-Occupancy message.
								if (filtGroup.ApplWorkRelationships.Count == 0 && filtGroup.WorkOccRelationships.Count == 0) {
									res = filtGroup.Delete();
									if (res.IsSuccess) {
										// Rebuilding the category drops the deleted group's node.
										// CloseGrid then empties the grid area and forgets the
										// current group key.
										LoadChildren(rootNodeId);
										CloseGrid();
									}
								}
									
								else {
									string sMsg = "";
									if (filtGroup.WorkOccRelationships.Count > 0) {
										sMsg = "This group is being used by Work-Occupancy Type. Remove it before deleting this group.";
									}
									else {
										sMsg = "Remove ApplicationType-WorkType Group link before deleting this group.";
									}
									OpenMessageBox(sMsg);
								}
							}
							else {
								OpenMessageBox("Cannot load selected group.");
							}
						}
					}
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Loads the selected group into the shared m_GroupId component and leaves it loaded for
		/// the modal window opened below. ActionNodeId is set to the category root rather than the
		/// group node, so the "LoadChildren" callback in OnCreateGroupSave rebuilds the whole
		/// category and shows a renamed group under its new id.
		/// </summary>
		public Result OnModifyGroup() {
			Result res = Result.Success;

			try {
				IFilterGroup filtGroup = (IFilterGroup) CompList.GetByID(m_GroupId);
				if (filtGroup != null) {
					TreeSelectionState ts = GetControlValue(m_treeId) as TreeSelectionState;
					if (ts != null) {
						string nodeId = ts.ActionNodeId;
						string groupName = nodeId.Substring(6, nodeId.IndexOf("¯")-6);

						filtGroup.Name = groupName;
						res = filtGroup.LoadByID();
						if (res.IsSuccess && !res.IsNoDataFound) {
							string rootNodeId = "";

							if(filtGroup.GroupType == CDRFilterCodeGroupType.AppWork) {
								rootNodeId = "CAT_AWRoot";
							}
							else if(filtGroup.GroupType == CDRFilterCodeGroupType.WorkOccupancy) {
								rootNodeId = "CAT_WORoot";
							}
							else if(filtGroup.GroupType == CDRFilterCodeGroupType.InspectionResult) {
								rootNodeId = "CAT_IRRoot";
							}
							else if(filtGroup.GroupType == CDRFilterCodeGroupType.ReviewResult) {
								rootNodeId = "CAT_RRRoot";
							}

							SaveStateValue("ActionNodeId", rootNodeId);
							// "UPDATE" makes OnCreateGroupSave run its rename check and call
							// Update instead of Add.
							SaveStateValue("CurrentMode", "UPDATE");

							res = OpenModalWindow(PagePath + "/BldgFilterCodeManagerFilterGroup.aspx", 450, 286, "Modify a Filter Group");
						}
						else {
							OpenMessageBox("Cannot load selected group.");
						}
					}
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		public Result OnFilterSetupClosed() {
			// CompList is emptied before closing, so the next entry into the applet recreates
			// every component in SetDefaultValues.
			CompList.Clear();
			
			return CloseView();
		}
		
		/// <summary>
		/// Clears the shared group so the modal window starts from blank values. This command is
		/// offered only on category roots, so the ActionNodeId saved here is a
		/// "CAT_&lt;kind&gt;Root" id, which OnCreateGroupSave uses to pick the new group's
		/// GroupType.
		/// </summary>
		public Result OnCreateGroup() {
			Result res = Result.Success;
			
			try {
				IFilterGroup filtGroup = (IFilterGroup) CompList.GetByID(m_GroupId);
				if (filtGroup != null) {
					((IReadOnlyComponent)filtGroup).Clear();

					TreeSelectionState ts = GetControlValue(m_treeId) as TreeSelectionState;
					if (ts != null) {
						string nodeId = ts.ActionNodeId;

						// keep ActionNodeId for the moment
						SaveStateValue("ActionNodeId", nodeId); // send category node id to create group popup
						SaveStateValue("CurrentMode", "ADD");

						res = OpenModalWindow(PagePath + "/BldgFilterCodeManagerFilterGroup.aspx", 450, 286, "Create a Filter Group");
					}
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}
			
			return res;
		}

		/// <summary>
		/// Handles the modal window's save for both create and modify, told apart by CurrentMode. A
		/// separate tempGroup is looked up by the entered name to detect a clash, while the shared
		/// filtGroup keeps the user's edits. If the mode or node id is missing from state, the
		/// string calls throw and the catch shows the error.
		/// </summary>
		public Result OnCreateGroupSave() {
			Result res = Result.Success;
			
			try {
				IFilterGroup filtGroup = (IFilterGroup) CompList.GetByID(m_GroupId);
				if (filtGroup != null) {
					if (ValidatePageControls()) {
						string nodeId = (string) GetStateValue("ActionNodeId");
						string addorUpdate = (string) GetStateValue("CurrentMode");

						// A new component is needed for the lookup, because loading by name into
						// filtGroup would overwrite the values the user just entered.
						IFilterGroup tempGroup = (IFilterGroup) NewComponent("Welririx.CDR.Building.FilterGroup", CurrentUser);
						if (tempGroup != null) {
							tempGroup.Name = filtGroup.Name;
							res = tempGroup.LoadByID();

							// For "ADD", a lookup that succeeds but finds no data means the name
							// is free. The category prefix of nodeId then sets GroupType; for
							// example, "CAT_IRRoot" gives InspectionResult. A node id matching
							// none of the four leaves GroupType unchanged.
							if (addorUpdate.ToUpper() == "ADD") {
								if (res.IsSuccess && res.IsNoDataFound) {
									if (nodeId.StartsWith("CAT_AWRoot")) {
										filtGroup.GroupType = CDRFilterCodeGroupType.AppWork;
									}

									else if (nodeId.StartsWith("CAT_WORoot")) { // Work-Occupancy
										filtGroup.GroupType = CDRFilterCodeGroupType.WorkOccupancy;
									}

									else if (nodeId.StartsWith("CAT_IRRoot")) {
										filtGroup.GroupType = CDRFilterCodeGroupType.InspectionResult;
									}

									else if (nodeId.StartsWith("CAT_RRRoot")) {
										filtGroup.GroupType = CDRFilterCodeGroupType.ReviewResult;
									}


									
									res = filtGroup.Add();
									
									if (res.IsSuccess) {
										// The "LoadChildren" callback with the category id
										// rebuilds that category so the new group appears. The
										// shared group is cleared afterwards, ready for the next
										// create.
										res = CloseModalView("LoadChildren", nodeId);
										((IReadOnlyComponent)filtGroup).Clear();
									}
								}
								else if (res.IsSuccess) {
									// A successful lookup that found data means a group with this
									// name already exists, so nothing is added.
									SetValidationMessage("ebGroupName", "Duplicate group name found.");
								}
							}
							else if (addorUpdate.ToUpper() == "UPDATE") {
								if (res.IsSuccess) {
									// For "UPDATE", the save goes ahead when no group has the
									// name, or when the group found is this same one. For example,
									// editing key 7 and keeping its name finds key 7 and updates.
									// Renaming it to a name held by key 9 finds key 9 and shows
									// the duplicate message.
									if (res.IsNoDataFound || (!res.IsNoDataFound && tempGroup.FilterGroupKey == filtGroup.FilterGroupKey)) {
										res = filtGroup.Update();
										if (res.IsSuccess) {
											res = CloseModalView("LoadChildren", nodeId);
											((IReadOnlyComponent)filtGroup).Clear();
										}
									}
									else if (!res.IsNoDataFound) {
										SetValidationMessage("ebGroupName", "Duplicate group name found.");
									}
								}
							}
						}
					}
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}
			
			return res;
		}

		/// <summary>
		/// Runs for the node being expanded. The selection's ActionNodeId names the node whose
		/// children are wanted.
		/// </summary>
		public void MakeTree() {
			try {
				TreeSelectionState ts = GetControlValue(m_treeId) as TreeSelectionState;
				if (ts != null) {
					string nodeId = ts.ActionNodeId;
					LoadChildren(nodeId);
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}
		}

		/// <summary>
		/// "CODE_" leaves and any other ids fall through and add nothing; those leaves were marked
		/// as having no children when they were created.
		/// </summary>
		public void LoadChildren(string nodeId) {
			if (nodeId.StartsWith("CAT_")) {
				LoadCategoryNode(nodeId);
			} 
			else if (nodeId.StartsWith("GROUP_")) {
				LoadGroupNode(nodeId);
			}
		}

		/// <summary>
		/// Deletes each link the application type grid marked as deleted, pairing each deleted key
		/// with the current group key. The first component created is only tested for null, and
		/// each loop pass creates a fresh one so no values carry over between keys. Once res stops
		/// being a success, the remaining keys are skipped, but the collection is still reloaded
		/// and the grid refreshed.
		/// </summary>
		public Result OnDeleteApplTypeGroupLink() {
			Result res = Result.Success;
			
			try {
				IApplTypeGroupLinkCollection applTypeColl = (IApplTypeGroupLinkCollection) CompList.GetByID(m_ApplTypeGroupLinkColl);
				if (applTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IApplTypeGroupLink applType;
				GridState grid;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					applType = (IApplTypeGroupLink) NewComponent("Welririx.CDR.Building.ApplTypeGroupLink", CurrentUser);

					if (applType != null) {
						grid = (GridState) GetControlValueContaining("grApplTypeGroupLink");
						// With no deleted keys, this returns an error Result before anything is
						// touched, and the grid is not refreshed.
						if (grid == null || grid.DeletedKeys.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
						}
					
						foreach (object o in grid.DeletedKeys) {
							if (res.IsSuccess) {
								applType = (IApplTypeGroupLink) NewComponent("Welririx.CDR.Building.ApplTypeGroupLink", CurrentUser);
								applType.FilterGroup.FilterGroupKey = iKey;
								// The grid's deleted key is read as the application type key of
								// the link to remove.
								applType.ApplicationType.ApplicationTypeKey = Converter.CastToInt(o);
								
								res = applType.LoadByKey();
								if (res.IsSuccess && !res.IsNoDataFound) {
									res = applType.Delete();
									if (res.IsSuccess) {
										applTypeColl.RemoveByKey(applType.PrimaryKey);
									}
								}
								else if (res.IsNoDataFound) {
									OpenMessageBox("Cannot load selected link");
								}
							}
						}
						// The reload goes through the collection's FilterGroup key, which is the
						// value LoadGrid saved, rather than the group-name filter LoadGrid used.
						applTypeColl.Clear();
						applTypeColl.FilterGroup = iKey;
						res += applTypeColl.Load();

						grid.Refresh(true);
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Inserts a link for each row the user added to the application type grid. Only cells
		/// whose bind ends in ".ApplicationType" count. Each value must name an existing
		/// application type and must not already be linked. GetGridName finds the grid's full
		/// control id so that valControl ("&lt;grid&gt;!gcApplType") can attach messages to the
		/// application type column. The collection reloads only if at least one insert succeeded.
		/// </summary>
		private Result AddApplTypeGroupLinkGridRow(GridState grid) {
			Result res = Result.Success;
			bool bAdd = false;

			try {
				string gridName = GetGridName("grApplTypeGroupLink");
				string valControl = gridName + "!gcApplType";


				IApplTypeGroupLinkCollection applTypeColl = (IApplTypeGroupLinkCollection) CompList.GetByID(m_ApplTypeGroupLinkColl);
				if (applTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IApplTypeGroupLink applType;
				GridState grApplType;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					applType = (IApplTypeGroupLink) NewComponent("Welririx.CDR.Building.ApplTypeGroupLink", CurrentUser);

					if (applType != null) {
						grApplType = (GridState) GetControlValueContaining("grApplTypeGroupLink");
						if (grApplType == null || grApplType.AddedRows.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids added rows in control list");
						}
				
						// A failed lookup or insert leaves res failing, and the remaining rows are
						// skipped.
						foreach (GridState.GridRow row in grApplType.AddedRows) {
							if (res.IsSuccess) {
								applType = (IApplTypeGroupLink) NewComponent("Welririx.CDR.Building.ApplTypeGroupLink", CurrentUser);
								foreach(GridState.GridCell cell in row.Cells) {
									string bind = cell.Column.Bind;
									if (bind.EndsWith(".ApplicationType") ) {
										IApplicationType appType = (IApplicationType) NewComponent("Welririx.CDR.Building.ApplicationType", CurrentUser);
										appType.ApplicationType = (string) cell.Value;
										res = appType.LoadByID();

										if (res.IsSuccess && !res.IsNoDataFound) {
											// check for duplicate
											bool bDuplicate = false;
											foreach (IApplTypeGroupLink tmpApplType in applTypeColl) {
												// The comparison ignores case and surrounding
												// spaces, so " ab " and "AB" both become "AB" and
												// count as the same type.
												if (tmpApplType.ApplicationType.ApplicationType.ToUpper().Trim() == ((string) cell.Value).ToUpper().Trim()) {
													bDuplicate = true;
												}
											}
											if (!bDuplicate) {
												applType.FilterGroup.FilterGroupKey = iKey;
												applType.ApplicationType.ApplicationType = (string) cell.Value;
												res = applType.Add();

												if (res.IsSuccess) {
													bAdd = true;
												}
											}
											else {
												SetValidationMessage(valControl, "Duplicate found.");
											}
										}
										else {
											SetValidationMessage(valControl, "Invalid application type.");
										}
									}
								}
								
							}
						}
						// Clearing and reloading brings in the new rows with their stored keys
						// before the grid is redrawn.
						if (bAdd) {
							applTypeColl.Clear();
							applTypeColl.FilterGroup = iKey;
							res += applTypeColl.Load();

							grApplType.Refresh(true);
						}
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Follows the application type deletion, but the grid's keys are the FilterGroupKeys of
		/// linked Application-Work groups, and the current group fills the link's WorkOccGroup
		/// side. Each link is read with Load rather than LoadByKey, and the collection reloads
		/// through its WorkOccGroup key.
		/// </summary>
		public Result OnDeleteApplWorkGroupLink() {
			Result res = Result.Success;
			
			try {
				IApplWorkGroupLinkCollection applWorkColl = (IApplWorkGroupLinkCollection) CompList.GetByID(m_ApplWorkGroupLinkColl);
				if (applWorkColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IApplWorkGroupLink applWork;
				GridState grid;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					applWork = (IApplWorkGroupLink) NewComponent("Welririx.CDR.Building.ApplWorkGroupLink", CurrentUser);

					if (applWork != null) {
						grid = (GridState) GetControlValueContaining("grApplWorkGroupLink");
						if (grid == null || grid.DeletedKeys.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
						}
					
						foreach (object o in grid.DeletedKeys) {
							if (res.IsSuccess) {
								applWork = (IApplWorkGroupLink) NewComponent("Welririx.CDR.Building.ApplWorkGroupLink", CurrentUser);
								applWork.WorkOccGroup.FilterGroupKey = iKey;
								applWork.ApplWorkGroup.FilterGroupKey = Converter.CastToInt(o);
								
								res = applWork.Load();
								if (res.IsSuccess && !res.IsNoDataFound) {
									res = applWork.Delete();
									if (res.IsSuccess) {
										applWorkColl.RemoveByKey(applWork.PrimaryKey);
									}
								}
								else if (res.IsNoDataFound) {
									OpenMessageBox("Cannot load selected link");
								}
							}
						}
						applWorkColl.Clear();
						applWorkColl.WorkOccGroup = iKey;
						res += applWorkColl.Load();

						grid.Refresh(true);
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Links Application-Work groups to the current Work-Occupancy group. Each cell bound to a
		/// name ending in "ApplWorkGroup.Name" must name an existing group whose GroupType is
		/// AppWork. Naming an inspection-result group, for example, gives "Enter an
		/// ApplicationType/WorkType group." Duplicates are checked by group name, ignoring case and
		/// surrounding spaces.
		/// </summary>
		private Result AddApplWorkGroupLinkGridRow(GridState grid) {
			Result res = Result.Success;
			bool bAdd = false;

			try {
				string gridName = GetGridName("grApplWorkGroupLink");
				string valControl = gridName + "!gcApplType";


				IApplWorkGroupLinkCollection applWorkColl = (IApplWorkGroupLinkCollection) CompList.GetByID(m_ApplWorkGroupLinkColl);
				if (applWorkColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IApplWorkGroupLink applWork;
				GridState grApplWork;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					applWork = (IApplWorkGroupLink) NewComponent("Welririx.CDR.Building.ApplWorkGroupLink", CurrentUser);

					if (applWork != null) {
						grApplWork = (GridState) GetControlValueContaining("grApplWorkGroupLink");
						if (grApplWork == null || grApplWork.AddedRows.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids added rows in control list");
						}
				
						foreach (GridState.GridRow row in grApplWork.AddedRows) {
							if (res.IsSuccess) {
								applWork = (IApplWorkGroupLink) NewComponent("Welririx.CDR.Building.ApplWorkGroupLink", CurrentUser);
								foreach(GridState.GridCell cell in row.Cells) {
									string bind = cell.Column.Bind;
									if (bind.EndsWith("ApplWorkGroup.Name") ) {
										IFilterGroup filtGroup = (IFilterGroup) NewComponent("Welririx.CDR.Building.FilterGroup", CurrentUser);
										filtGroup.Name = (string) cell.Value;
										res = filtGroup.LoadByID();

										if (res.IsSuccess && !res.IsNoDataFound) {
											// The type check keeps Work-Occupancy groups from
											// linking other Work-Occupancy, review or inspection
											// groups.
											if (filtGroup.GroupType == CDRFilterCodeGroupType.AppWork) {
												// check for duplicate
												bool bDuplicate = false;
												foreach (IApplWorkGroupLink tmpApplWork in applWorkColl) {
													if (tmpApplWork.ApplWorkGroup.Name.ToUpper().Trim() == ((string) cell.Value).ToUpper().Trim()) {
														bDuplicate = true;
													}
												}
												if (!bDuplicate) {
													applWork.WorkOccGroup.FilterGroupKey = iKey;
													applWork.ApplWorkGroup.Name = (string) cell.Value;
													res = applWork.Add();

													if (res.IsSuccess) {
														bAdd = true;
													}
												}
												else {
													SetValidationMessage(valControl, "Duplicate found.");
												}
											}
											else {
												SetValidationMessage(valControl, "Enter an ApplicationType/WorkType group.");
											}
										}
										else {
											SetValidationMessage(valControl, "Invalid group link.");
										}
									}
								}
								
							}
						}
						if (bAdd) {
							applWorkColl.Clear();
							applWorkColl.WorkOccGroup = iKey;
							res += applWorkColl.Load();

							grApplWork.Refresh(true);
						}
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// The deleted keys here are work type codes, read as strings and paired with the current
		/// group key. The steps otherwise follow OnDeleteApplTypeGroupLink, including the reload
		/// through the collection's FilterGroup key.
		/// </summary>
		public Result OnDeleteWorkTypeGroupLink() {
			Result res = Result.Success;
			
			try {
				IWorkTypeGroupLinkCollection workTypeColl = (IWorkTypeGroupLinkCollection) CompList.GetByID(m_WorkTypeGroupLinkColl);
				if (workTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IWorkTypeGroupLink workType;
				GridState grid;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					workType = (IWorkTypeGroupLink) NewComponent("Welririx.CDR.Building.WorkTypeGroupLink", CurrentUser);

					if (workType != null) {
						grid = (GridState) GetControlValueContaining("grWorkTypeGroupLink");
						if (grid == null || grid.DeletedKeys.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
						}
					
						foreach (object o in grid.DeletedKeys) {
							if (res.IsSuccess) {
								workType = (IWorkTypeGroupLink) NewComponent("Welririx.CDR.Building.WorkTypeGroupLink", CurrentUser);
								workType.FilterGroup.FilterGroupKey = iKey;
								workType.WorkType.Code = Converter.CastToString(o);
								
								res = workType.LoadByKey();
								if (res.IsSuccess && !res.IsNoDataFound) {
									res = workType.Delete();
									if (res.IsSuccess) {
										workTypeColl.RemoveByKey(workType.PrimaryKey);
									}
								}
								else if (res.IsNoDataFound) {
									OpenMessageBox("Cannot load selected link");
								}
							}
						}
						workTypeColl.Clear();
						workTypeColl.FilterGroup = iKey;
						res += workTypeColl.Load();

						grid.Refresh(true);
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Inserts work type links from the grid's added rows. A cell counts when its bind ends in
		/// "Code", and its value must load as an existing WorkType by key. Duplicates are checked
		/// against the collection, ignoring case and surrounding spaces.
		/// </summary>
		private Result AddWorkTypeGroupLinkGridRow(GridState grid) {
			Result res = Result.Success;
			bool bAdd = false;

			try {
				string gridName = GetGridName("grWorkTypeGroupLink");
				string valControl = gridName + "!gcWorkType";


				IWorkTypeGroupLinkCollection workTypeColl = (IWorkTypeGroupLinkCollection) CompList.GetByID(m_WorkTypeGroupLinkColl);
				if (workTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IWorkTypeGroupLink workType;
				GridState grWorkType;

				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					workType = (IWorkTypeGroupLink) NewComponent("Welririx.CDR.Building.WorkTypeGroupLink", CurrentUser);

					if (workType != null) {
						grWorkType = (GridState) GetControlValueContaining("grWorkTypeGroupLink");
						if (grWorkType == null || grWorkType.AddedRows.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids added rows in control list");
						}
				
						foreach (GridState.GridRow row in grWorkType.AddedRows) {
							if (res.IsSuccess) {
								workType = (IWorkTypeGroupLink) NewComponent("Welririx.CDR.Building.WorkTypeGroupLink", CurrentUser);
								foreach(GridState.GridCell cell in row.Cells) {
									string bind = cell.Column.Bind;
									if (bind.EndsWith("Code") ) {
										IWorkType wrkType = (IWorkType) NewComponent("Welririx.CDR.Building.WorkType", CurrentUser);
										wrkType.Code = (string) cell.Value;
										res = wrkType.LoadByKey();

										if (res.IsSuccess && !res.IsNoDataFound) {
											// check for duplicate
											bool bDuplicate = false;
											foreach (IWorkTypeGroupLink tmpWorkType in workTypeColl) {
												if (tmpWorkType.WorkType.Code.ToUpper().Trim() == ((string) cell.Value).ToUpper().Trim()) {
													bDuplicate = true;
												}
											}
											if (!bDuplicate) {
												workType.FilterGroup.FilterGroupKey = iKey;
												workType.WorkType.Code = (string) cell.Value;
												res = workType.Add();

												if (res.IsSuccess) {
													workTypeColl.Add(workType);

													bAdd = true;
												}
											}
											else {
												SetValidationMessage(valControl, "Duplicate found.");
											}
										}
										else {
											SetValidationMessage(valControl, "Invalid work type.");
										}
									}
								}
								// This check sits inside the row loop. Once any insert succeeds,
								// the collection is cleared and reloaded after that row and after
								// each later row, so later rows are checked for duplicates against
								// the codes just inserted.
								if (bAdd) {
									workTypeColl.Clear();
									workTypeColl.FilterGroup = iKey;
									res += workTypeColl.Load();

									grWorkType.Refresh(true);
								}
							}
						}
					}
				}
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// The deleted keys here are occupancy type codes, read as strings. The load, delete,
		/// remove and reload steps match the other link deletions.
		/// </summary>
		public Result OnDeleteOccupancyTypeGroupLink() {
			Result res = Result.Success;
			
			try {
				IOccupancyTypeGroupLinkCollection occpTypeColl = (IOccupancyTypeGroupLinkCollection) CompList.GetByID(m_OccupancyTypeGroupLinkColl);
				if (occpTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IOccupancyTypeGroupLink occpType;
				GridState grid;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					occpType = (IOccupancyTypeGroupLink) NewComponent("Welririx.CDR.Building.OccupancyTypeGroupLink", CurrentUser);

					if (occpType != null) {
						grid = (GridState) GetControlValueContaining("grOccupancyTypeGroupLink");
						if (grid == null || grid.DeletedKeys.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
						}
					
						foreach (object o in grid.DeletedKeys) {
							if (res.IsSuccess) {
								occpType = (IOccupancyTypeGroupLink) NewComponent("Welririx.CDR.Building.OccupancyTypeGroupLink", CurrentUser);
								occpType.FilterGroup.FilterGroupKey = iKey;
								occpType.OccupancyType.Code = Converter.CastToString(o);
								
								res = occpType.LoadByKey();
								if (res.IsSuccess && !res.IsNoDataFound) {
									res = occpType.Delete();
									if (res.IsSuccess) {
										occpTypeColl.RemoveByKey(occpType.PrimaryKey);
									}
								}
								else if (res.IsNoDataFound) {
									OpenMessageBox("Cannot load selected link");
								}
							}
						}
						occpTypeColl.Clear();
						occpTypeColl.FilterGroup = iKey;
						res += occpTypeColl.Load();

						grid.Refresh(true);
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Inserts occupancy type links from the added rows. Cells whose bind ends in "Code" must
		/// name an existing OccupancyType and must not already be in the collection, ignoring case
		/// and surrounding spaces.
		/// </summary>
		private Result AddOccupancyTypeGroupLinkGridRow(GridState grid) {
			Result res = Result.Success;
			bool bAdd = false;
			
			try {
				string gridName = GetGridName("grOccupancyTypeGroupLink");
				string valControl = gridName + "!gcOccupancyType";


				IOccupancyTypeGroupLinkCollection occpTypeColl = (IOccupancyTypeGroupLinkCollection) CompList.GetByID(m_OccupancyTypeGroupLinkColl);
				if (occpTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IOccupancyTypeGroupLink occpType;
				GridState grOccpType;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					occpType = (IOccupancyTypeGroupLink) NewComponent("Welririx.CDR.Building.OccupancyTypeGroupLink", CurrentUser);

					if (occpType != null) {
						grOccpType = (GridState) GetControlValueContaining("grOccupancyTypeGroupLink");
						if (grOccpType == null || grOccpType.AddedRows.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids added rows in control list");
						}
				
						foreach (GridState.GridRow row in grOccpType.AddedRows) {
							if (res.IsSuccess) {
								occpType = (IOccupancyTypeGroupLink) NewComponent("Welririx.CDR.Building.OccupancyTypeGroupLink", CurrentUser);
								foreach(GridState.GridCell cell in row.Cells) {
									string bind = cell.Column.Bind;
									if (bind.EndsWith("Code") ) {
										IOccupancyType occupancyType = (IOccupancyType) NewComponent("Welririx.CDR.Building.OccupancyType", CurrentUser);
										occupancyType.Code = (string) cell.Value;
										res = occupancyType.LoadByKey();

										if (res.IsSuccess && !res.IsNoDataFound) {
											// check for duplicate
											bool bDuplicate = false;
											foreach (IOccupancyTypeGroupLink tmpOccupancy in occpTypeColl) {
												if (tmpOccupancy.OccupancyType.Code.ToUpper().Trim() == ((string) cell.Value).ToUpper().Trim()) {
													bDuplicate = true;
												}
											}
											if (!bDuplicate) {
												occpType.FilterGroup.FilterGroupKey = iKey;
												occpType.OccupancyType.Code = (string) cell.Value;
												res = occpType.Add();

												// bAdd is set after Add whatever Add returned, so
												// any attempted insert triggers the reload below. A
												// failed Add still stops later rows through res.
												bAdd = true;
											}
											else {
												SetValidationMessage(valControl, "Duplicate found.");
											}
										}
										else {
											SetValidationMessage(valControl, "Invalid occupancy type.");
										}
									}
								}
								
							}
						}
						if (bAdd) {
							occpTypeColl.Clear();
							occpTypeColl.FilterGroup = iKey;
							res += occpTypeColl.Load();

							grOccpType.Refresh(true);
						}
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}
		/// <summary>
		/// Opens the inspection type picker, passing true and 1 as its arguments. The chosen rows
		/// come back to OnInspectionTypePopupClosed, which inserts them as links directly rather
		/// than writing them into a cell.
		/// </summary>
		public Result OnInspectionTypePopup() {
			Result res = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;

			res = CallChildApplet("Welririx.CDR.Building.BldgInspectionTypePopupApplet", new EventDelegate(OnInspectionTypePopupClosed), new object[] {true, 1});

			return res;
		}

		/// <summary>
		/// Nothing happens when the popup returns no grid or a grid with no selected rows.
		/// </summary>
		public Result OnInspectionTypePopupClosed(params object[] info) {
			Result res = Result.Success;

			if (info != null && info.Length > 0 && info[0] is GridState) {
				GridState grid = (GridState) info[0];
				if (grid.SelectedRows.Count > 0) {
					res = AddInspectionTypeGroupLinkGridRow(grid);
				}	

			}
			return res;
		}

		/// <summary>
		/// The deleted keys here are inspection type keys, read as ints; otherwise this follows the
		/// other link deletions.
		/// </summary>
		public Result OnDeleteInspectionTypeGroupLink() {
			Result res = Result.Success;
			
			try {
				IInspectionTypeGroupLinkCollection inspTypeColl = (IInspectionTypeGroupLinkCollection) CompList.GetByID(m_InspectionTypeGroupLinkColl);
				if (inspTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IInspectionTypeGroupLink inspType;
				GridState grid;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					inspType = (IInspectionTypeGroupLink) NewComponent("Welririx.CDR.Building.InspectionTypeGroupLink", CurrentUser);

					if (inspType != null) {
						grid = (GridState) GetControlValueContaining("grInspectionTypeGroupLink");
						if (grid == null || grid.DeletedKeys.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
						}
					
						foreach (object o in grid.DeletedKeys) {
							if (res.IsSuccess) {
								inspType = (IInspectionTypeGroupLink) NewComponent("Welririx.CDR.Building.InspectionTypeGroupLink", CurrentUser);
								inspType.FilterGroup.FilterGroupKey = iKey;
								inspType.InspectionType.InspectionTypeKey = Converter.CastToInt(o);
								
								res = inspType.LoadByKey();
								if (res.IsSuccess && !res.IsNoDataFound) {
									res = inspType.Delete();
									if (res.IsSuccess) {
										inspTypeColl.RemoveByKey(inspType.PrimaryKey);
									}
								}
								else if (res.IsNoDataFound) {
									OpenMessageBox("Cannot load selected link");
								}
							}
						}
						inspTypeColl.Clear();
						inspTypeColl.FilterGroup = iKey;
						res += inspTypeColl.Load();

						grid.Refresh(true);
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Inserts a link for each row selected in the popup's grid, which is passed in as grid. A
		/// cell whose bind ends in "InspectionTypeKey" supplies the key. The page's own inspection
		/// type grid only has to exist, because it is only refreshed. Duplicates are found by key
		/// equality. Messages go to a message box because no cell in the page grid stands for the
		/// chosen row.
		/// </summary>
		private Result AddInspectionTypeGroupLinkGridRow(GridState grid) {
			Result res = Result.Success;

			try {
				string gridName = GetGridName("grInspectionTypeGroupLink");
				string valControl = gridName + "!gcInspectionType";


				IInspectionTypeGroupLinkCollection inspTypeColl = (IInspectionTypeGroupLinkCollection) CompList.GetByID(m_InspectionTypeGroupLinkColl);
				if (inspTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}


				int iKey;
				IInspectionTypeGroupLink inspType;
				GridState grInspType;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);

					inspType = (IInspectionTypeGroupLink) NewComponent("Welririx.CDR.Building.InspectionTypeGroupLink", CurrentUser);

					if (inspType != null) {
						grInspType = (GridState) GetControlValueContaining("grInspectionTypeGroupLink");
						if (grInspType == null) {
							return new Result(100, ResultSeverity.Error, "Could not find grid");
						}
				
						foreach (GridState.GridRow row in grid.SelectedRows) {
							if (res.IsSuccess) {
								inspType = (IInspectionTypeGroupLink) NewComponent("Welririx.CDR.Building.InspectionTypeGroupLink", CurrentUser);
								foreach(GridState.GridCell cell in row.Cells) {
									string bind = cell.Column.Bind;
									if (bind.EndsWith("InspectionTypeKey") ) {
										IInspectionType inspectionType = (IInspectionType) NewComponent("Welririx.CDR.Building.InspectionType", CurrentUser);
										inspectionType.InspectionTypeKey = Converter.CastToInt(cell.Value);
										res = inspectionType.LoadByKey();

										if (res.IsSuccess && !res.IsNoDataFound) {
											// check for duplicate
											bool bDuplicate = false;
											foreach (IInspectionTypeGroupLink tmpInspectionType in inspTypeColl) {
												if (tmpInspectionType.InspectionType.InspectionTypeKey == inspectionType.InspectionTypeKey) {
													bDuplicate = true;
												}
											}
											if (!bDuplicate) {
												inspType.FilterGroup.FilterGroupKey = iKey;
												inspType.InspectionType.InspectionTypeKey = inspectionType.InspectionTypeKey;
												res = inspType.Add();

												if (res.IsSuccess) {
													inspTypeColl.Add(inspType);

													grInspType.Refresh(true);
												}
											}
											else {
												OpenMessageBox("Duplicate found.");
											}
										}
										else {
											OpenMessageBox("Invalid Inspection type.");
										}
									}
								}

							}
						}
						// The reload runs whether or not any row was inserted, so the grid always
						// ends up showing what is stored for this group.
						inspTypeColl.Clear();
						inspTypeColl.FilterGroup = iKey;
						res += inspTypeColl.Load();

						grInspType.Refresh(true);
					}
				}
				else {
					OpenMessageBox("Cannot find selected group key");
				}
				
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// The deleted keys here are inspection result codes, read as strings; otherwise this
		/// follows the other link deletions.
		/// </summary>
		public Result OnDeleteInspectionResultGroupLink() {
			Result res = Result.Success;
			
			try {
				IInspectionResultGroupLinkCollection inspRslt = (IInspectionResultGroupLinkCollection) CompList.GetByID(m_InspectionResultGroupLinkColl);
				if (inspRslt == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IInspectionResultGroupLink inspResult;
				GridState grid;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					inspResult = (IInspectionResultGroupLink) NewComponent("Welririx.CDR.Building.InspectionResultGroupLink", CurrentUser);

					if (inspResult != null) {
						grid = (GridState) GetControlValueContaining("grInspectionResultGroupLink");
						if (grid == null || grid.DeletedKeys.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
						}
					
						foreach (object o in grid.DeletedKeys) {
							if (res.IsSuccess) {
								inspResult = (IInspectionResultGroupLink) NewComponent("Welririx.CDR.Building.InspectionResultGroupLink", CurrentUser);
								inspResult.FilterGroup.FilterGroupKey = iKey;
								inspResult.InspectionResult.Code = Converter.CastToString(o);
								
								res = inspResult.LoadByKey();
								if (res.IsSuccess && !res.IsNoDataFound) {
									res = inspResult.Delete();
									if (res.IsSuccess) {
										inspRslt.RemoveByKey(inspResult.PrimaryKey);
									}
								}
								else if (res.IsNoDataFound) {
									OpenMessageBox("Cannot load selected link");
								}
							}
						}
						inspRslt.Clear();
						inspRslt.FilterGroup = iKey;
						res += inspRslt.Load();

						grid.Refresh(true);
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Inserts inspection result links from the added rows. A cell counts when its bind ends in
		/// "Result.Code", and its value must load as an InspectionResult. Duplicates are checked
		/// ignoring case and surrounding spaces. As in the occupancy routine, bAdd is set after any
		/// attempted Add.
		/// </summary>
		private Result AddInspectionResultGroupLinkGridRow(GridState grid) {
			Result res = Result.Success;
			bool bAdd = false;

			try {
				string gridName = GetGridName("grInspectionResultGroupLink");
				string valControl = gridName + "!gcInspectionResult";


				IInspectionResultGroupLinkCollection inspResultColl = (IInspectionResultGroupLinkCollection) CompList.GetByID(m_InspectionResultGroupLinkColl);
				if (inspResultColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IInspectionResultGroupLink inspResult;
				GridState grInspResult;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					inspResult = (IInspectionResultGroupLink) NewComponent("Welririx.CDR.Building.InspectionResultGroupLink", CurrentUser);

					if (inspResult != null) {
						grInspResult = (GridState) GetControlValueContaining("grInspectionResultGroupLink");
						if (grInspResult == null || grInspResult.AddedRows.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids added rows in control list");
						}
				
						foreach (GridState.GridRow row in grInspResult.AddedRows) {
							if (res.IsSuccess) {
								inspResult = (IInspectionResultGroupLink) NewComponent("Welririx.CDR.Building.InspectionResultGroupLink", CurrentUser);
								foreach(GridState.GridCell cell in row.Cells) {
									string bind = cell.Column.Bind;
									if (bind.EndsWith("Result.Code") ) {
										IInspectionResult inspectionResult = (IInspectionResult) NewComponent("Welririx.CDR.Building.InspectionResult", CurrentUser);
										inspectionResult.Code = (string) cell.Value;
										res = inspectionResult.LoadByKey();

										if (res.IsSuccess && !res.IsNoDataFound) {
											// check for duplicate
											bool bDuplicate = false;
											foreach (IInspectionResultGroupLink tmpInspResult in inspResultColl) {
												if (tmpInspResult.InspectionResult.Code.ToUpper().Trim() == ((string) cell.Value).ToUpper().Trim()) {
													bDuplicate = true;
												}
											}
											if (!bDuplicate) {
												inspResult.FilterGroup.FilterGroupKey = iKey;
												inspResult.InspectionResult.Code = (string) cell.Value;
												res = inspResult.Add();

												bAdd = true;
											}
											else {
												SetValidationMessage(valControl, "Duplicate found.");
											}
										}
										else {
											SetValidationMessage(valControl, "Invalid inspection result.");
										}
									}
								}
							}
						}
						if (bAdd) {
							inspResultColl.Clear();
							inspResultColl.FilterGroup = iKey;
							res += inspResultColl.Load();

							grInspResult.Refresh(true);
						}
					}
				}
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Follows OnInspectionTypePopup for review types. The arguments are true and 1, and the
		/// selected rows go straight to AddReviewTypeGroupLinkGridRow through
		/// OnReviewTypePopupClosed.
		/// </summary>
		public Result OnReviewTypePopup() {
			Result res = Result.Success;
			VContext.Session[SessionPopupSource] = VContext.SourceID;

			res = CallChildApplet("Welririx.CDR.Building.BldgReviewTypePopupApplet", new EventDelegate(OnReviewTypePopupClosed), new object[] {true, 1});

			return res;
		}

		/// <summary>
		/// Only a returned grid with at least one selected row leads to inserts; any other close is
		/// ignored.
		/// </summary>
		public Result OnReviewTypePopupClosed(params object[] info) {
			Result res = Result.Success;

			if (info != null && info.Length > 0 && info[0] is GridState) {
				GridState grid = (GridState) info[0];
				if (grid.SelectedRows.Count > 0) {
					res = AddReviewTypeGroupLinkGridRow(grid);
				}	

			}
			return res;
		}

		/// <summary>
		/// The deleted keys here are review type keys, read as ints; otherwise this follows the
		/// other link deletions.
		/// </summary>
		public Result OnDeleteReviewTypeGroupLink() {
			Result res = Result.Success;
			
			try {
				IReviewTypeGroupLinkCollection reviewTypeColl = (IReviewTypeGroupLinkCollection) CompList.GetByID(m_ReviewTypeGroupLinkColl);
				if (reviewTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IReviewTypeGroupLink reviewType;
				GridState grid;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					reviewType = (IReviewTypeGroupLink) NewComponent("Welririx.CDR.Building.ReviewTypeGroupLink", CurrentUser);

					if (reviewType != null) {
						grid = (GridState) GetControlValueContaining("grReviewTypeGroupLink");
						if (grid == null || grid.DeletedKeys.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
						}
					
						foreach (object o in grid.DeletedKeys) {
							if (res.IsSuccess) {
								reviewType = (IReviewTypeGroupLink) NewComponent("Welririx.CDR.Building.ReviewTypeGroupLink", CurrentUser);
								reviewType.FilterGroup.FilterGroupKey = iKey;
								reviewType.ReviewType.ReviewTypeKey = Converter.CastToInt(o);
								
								res = reviewType.LoadByKey();
								if (res.IsSuccess && !res.IsNoDataFound) {
									res = reviewType.Delete();
									if (res.IsSuccess) {
										reviewTypeColl.RemoveByKey(reviewType.PrimaryKey);
									}
								}
								else if (res.IsNoDataFound) {
									OpenMessageBox("Cannot load selected link");
								}
							}
						}
						reviewTypeColl.Clear();
						reviewTypeColl.FilterGroup = iKey;
						res += reviewTypeColl.Load();

						grid.Refresh(true);
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Follows AddInspectionTypeGroupLinkGridRow for review types. Keys come from popup cells
		/// whose bind ends in "ReviewTypeKey", each must load as a ReviewType, and duplicates are
		/// found by key. The collection always reloads at the end.
		/// </summary>
		private Result AddReviewTypeGroupLinkGridRow(GridState grid) {
			Result res = Result.Success;

			try {
				string gridName = GetGridName("grReviewTypeGroupLink");
				string valControl = gridName + "!gcReviewType";


				IReviewTypeGroupLinkCollection reviewTypeColl = (IReviewTypeGroupLinkCollection) CompList.GetByID(m_ReviewTypeGroupLinkColl);
				if (reviewTypeColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}


				int iKey;
				IReviewTypeGroupLink reviewType;
				GridState grReviewType;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);

					reviewType = (IReviewTypeGroupLink) NewComponent("Welririx.CDR.Building.ReviewTypeGroupLink", CurrentUser);

					if (reviewType != null) {
						grReviewType = (GridState) GetControlValueContaining("grReviewTypeGroupLink");
						if (grReviewType == null) {
							return new Result(100, ResultSeverity.Error, "Could not find grid");
						}
				
						foreach (GridState.GridRow row in grid.SelectedRows) {
							if (res.IsSuccess) {
								reviewType = (IReviewTypeGroupLink) NewComponent("Welririx.CDR.Building.ReviewTypeGroupLink", CurrentUser);
								foreach(GridState.GridCell cell in row.Cells) {
									string bind = cell.Column.Bind;
									if (bind.EndsWith("ReviewTypeKey") ) {
										IReviewType rvwType = (IReviewType) NewComponent("Welririx.CDR.Building.ReviewType", CurrentUser);
										rvwType.ReviewTypeKey = Converter.CastToInt(cell.Value);
										res = rvwType.LoadByKey();

										if (res.IsSuccess && !res.IsNoDataFound) {
											// check for duplicate
											bool bDuplicate = false;
											foreach (IReviewTypeGroupLink tmpReviewType in reviewTypeColl) {
												if (tmpReviewType.ReviewType.ReviewTypeKey == rvwType.ReviewTypeKey) {
													bDuplicate = true;
												}
											}
											if (!bDuplicate) {
												reviewType.FilterGroup.FilterGroupKey = iKey;
												reviewType.ReviewType.ReviewTypeKey = rvwType.ReviewTypeKey;
												res = reviewType.Add();

												if (res.IsSuccess) {
													reviewTypeColl.Add(reviewType);

													grReviewType.Refresh(true);
												}
											}
											else {
												OpenMessageBox("Duplicate found.");
											}
										}
										else {
											OpenMessageBox("Invalid review type.");
										}
									}
								}
							}
						}
						reviewTypeColl.Clear();
						reviewTypeColl.FilterGroup = iKey;
						res += reviewTypeColl.Load();

						grReviewType.Refresh(true);
					}
				}
				else {
					OpenMessageBox("Cannot find selected group key");
				}
				
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// The deleted keys here are review result codes, read as strings; otherwise this follows
		/// the other link deletions.
		/// </summary>
		public Result OnDeleteReviewResultGroupLink() {
			Result res = Result.Success;
			
			try {
				IReviewResultGroupLinkCollection reviewResultColl = (IReviewResultGroupLinkCollection) CompList.GetByID(m_ReviewResultGroupLinkColl);
				if (reviewResultColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IReviewResultGroupLink revResult;
				GridState grid;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					revResult = (IReviewResultGroupLink) NewComponent("Welririx.CDR.Building.ReviewResultGroupLink", CurrentUser);

					if (revResult != null) {
						grid = (GridState) GetControlValueContaining("grReviewResultGroupLink");
						if (grid == null || grid.DeletedKeys.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
						}
					
						foreach (object o in grid.DeletedKeys) {
							if (res.IsSuccess) {
								revResult = (IReviewResultGroupLink) NewComponent("Welririx.CDR.Building.ReviewResultGroupLink", CurrentUser);
								revResult.FilterGroup.FilterGroupKey = iKey;
								revResult.ReviewResult.Code = Converter.CastToString(o);
								
								res = revResult.LoadByKey();
								if (res.IsSuccess && !res.IsNoDataFound) {
									res = revResult.Delete();
									if (res.IsSuccess) {
										reviewResultColl.RemoveByKey(revResult.PrimaryKey);
									}
								}
								else if (res.IsNoDataFound) {
									OpenMessageBox("Cannot load selected link");
								}
							}
						}
						reviewResultColl.Clear();
						reviewResultColl.FilterGroup = iKey;
						res += reviewResultColl.Load();

						grid.Refresh(true);
					}
				}
				
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Follows AddInspectionResultGroupLinkGridRow for review results. Cells ending in
		/// "Result.Code" must load as a ReviewResult, duplicates are compared ignoring case and
		/// surrounding spaces, and bAdd is set after any attempted Add.
		/// </summary>
		private Result AddReviewResultGroupLinkGridRow(GridState grid) {
			Result res = Result.Success;
			bool bAdd = false;

			try {
				string gridName = GetGridName("grReviewResultGroupLink");
				string valControl = gridName + "!gcReviewResult";


				IReviewResultGroupLinkCollection reviewResultColl = (IReviewResultGroupLinkCollection) CompList.GetByID(m_ReviewResultGroupLinkColl);
				if (reviewResultColl == null) {
					return new Result(100, ResultSeverity.Error, "Could not load Condition Type Collection from component list.");
				}

				int iKey;
				IReviewResultGroupLink reviewResult;
				GridState grReviewResult;
				if (GetStateValue(m_CurrentGroupKey) != null) {
					iKey = (int) GetStateValue(m_CurrentGroupKey);
					reviewResult = (IReviewResultGroupLink) NewComponent("Welririx.CDR.Building.ReviewResultGroupLink", CurrentUser);

					if (reviewResult != null) {
						grReviewResult = (GridState) GetControlValueContaining("grReviewResultGroupLink");
						if (grReviewResult == null || grReviewResult.AddedRows.Count == 0) {
							return new Result(100, ResultSeverity.Error, "Could not find grid or grids added rows in control list");
						}
				
						foreach (GridState.GridRow row in grReviewResult.AddedRows) {
							if (res.IsSuccess) {
								reviewResult = (IReviewResultGroupLink) NewComponent("Welririx.CDR.Building.ReviewResultGroupLink", CurrentUser);
								foreach(GridState.GridCell cell in row.Cells) {
									string bind = cell.Column.Bind;
									if (bind.EndsWith("Result.Code") ) {
										IReviewResult rvwResult = (IReviewResult) NewComponent("Welririx.CDR.Building.ReviewResult", CurrentUser);
										rvwResult.Code = (string) cell.Value;
										res = rvwResult.LoadByKey();

										if (res.IsSuccess && !res.IsNoDataFound) {
											// check for duplicate
											bool bDuplicate = false;
											foreach (IReviewResultGroupLink tmpRvwResult in reviewResultColl) {
												if (tmpRvwResult.ReviewResult.Code.ToUpper().Trim() == ((string) cell.Value).ToUpper().Trim()) {
													bDuplicate = true;
												}
											}
											if (!bDuplicate) {
												reviewResult.FilterGroup.FilterGroupKey = iKey;
												reviewResult.ReviewResult.Code = (string) cell.Value;
												res = reviewResult.Add();

												bAdd = true;
											}
											else {
												SetValidationMessage(valControl, "Duplicate found.");
											}
										}
										else {
											SetValidationMessage(valControl, "Invalid review result.");
										}
									}
								}
								
							}
						}
						if (bAdd) {
							reviewResultColl.Clear();
							reviewResultColl.FilterGroup = iKey;
							res += reviewResultColl.Load();

							grReviewResult.Refresh(true);
						}
					}
				}
				else {
					OpenMessageBox("Cannot find selected group key");
				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Helper method to close grid view 
		/// </summary>
		private void CloseGrid() {
			try {
				// With the group key cleared, every link handler reports "Cannot find selected
				// group key" until LoadGrid opens a code node again. SwapView with null empties
				// the grid area, and a ResultException from either call is ignored.
				ClearStateValue(m_CurrentGroupKey);
				SwapView("uccFilterCodeType", null);
			} 
			catch (ResultException) {
			}
		}

		/// <summary>
		/// Helper method to load category child
		/// </summary>
		/// <param name="nodeId">Node Id</param>
		/// <returns>Result</returns>
		private Result LoadCategoryNode(string nodeId) {
			Result res = Result.Success;

			// The node is reset before its children are added again. Create, modify and delete all
			// rebuild a category through this method.
			Page.AddCommand(new CmdResetNode(m_treeId, nodeId));

			try {
				IFilterGroupCollection groupColl = (IFilterGroupCollection) NewComponent("Welririx.CDR.Building.FilterGroupCollection", CurrentUser);
				DBOperativeCollection opFilterGroup = new DBOperativeCollection();

				if (groupColl != null) {
					// category
					string category = nodeId.Substring(4, nodeId.Length - 4);

					// Dropping "CAT_" leaves, for example, "AWRoot". Its upper-case form picks
					// both the GroupType filter and the suffix "¯AW" that every group node below
					// it carries. An unknown category leaves the suffix empty and adds no filter,
					// so groups of every type are loaded.
					string suffix = "";
					switch(category.ToUpper()) {
						case "AWROOT":
						    suffix = "¯AW";
							opFilterGroup.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equal, CDRFilterCodeGroupType.AppWork));
							break;
						case "WOROOT":
							suffix = "¯WO";
							opFilterGroup.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equal, CDRFilterCodeGroupType.WorkOccupancy));
							break;
							case "RRROOT":
								suffix = "¯RR";
								opFilterGroup.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equal, CDRFilterCodeGroupType.ReviewResult));
								break;
						case "IRROOT":
							suffix = "¯IR";
							opFilterGroup.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equal, CDRFilterCodeGroupType.InspectionResult));
							break;
					}

					DBOperativeCollection groupSortOrder = new DBOperativeCollection();
					// The groups are loaded sorted by Name, so their nodes are added in name
					// order.
					groupSortOrder.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.Name"));

					res = groupColl.Load(null, opFilterGroup, groupSortOrder);
					if (res.IsSuccess && !res.IsNoDataFound) {
						foreach (IFilterGroup group in groupColl) {
							string name = group.Name;

							if (group.ShowAllCode) {
								name += " (ALL)";
							}

							// The id uses the bare name while the displayed text may end in "
							// (ALL)", so parsing the id never picks up that marker. For example,
							// group "Main" with ShowAllCode under WO gets the id "GROUP_Main¯WO"
							// and the text "Main (ALL)".
							TreeNodeWeb treeNode = new TreeNodeWeb("GROUP_" + group.Name + suffix, name);
							treeNode.IconUrl = "page";

							// The delete and modify menu commands name the handlers OnDeleteGroup
							// and OnModifyGroup, which read this node's id back from the tree
							// selection.
							MenuCommand delete = new MenuCommand("Delete " + group.Name, "OnDeleteGroup");
							treeNode.ContextMenu.Add(delete);

							MenuCommand modify = new MenuCommand("Modify " + group.Name, "OnModifyGroup");
							treeNode.ContextMenu.Add(modify);

							Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeId, treeNode, true));
						}
					}
					else if (groupColl.Count <= 0) { // so the plus goes away
						Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, nodeId));
					}
				}

			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}

		/// <summary>
		/// Returns the first control-value key, in enumeration order, that ends with sName, or ""
		/// when none does. The keys can carry text ahead of the grid id, which is why the match is
		/// on the suffix. The result only builds the targets for validation messages.
		/// </summary>
		private string GetGridName(string sName) {
			string sFoundKey = "";
			string key = "";
			System.Collections.IDictionaryEnumerator cv = VContext.ControlValues.GetEnumerator();

			if (cv != null) {
				while (cv.MoveNext()) {
					key = cv.Key.ToString();

					if (key.EndsWith(sName)) {
						sFoundKey = key;
						break;
					}
				}
			}
			return sFoundKey;
		}

		/// <summary>
		/// Helper method to load group node child
		/// </summary>
		/// <param name="nodeId">Node Id</param>
		/// <returns>Result</returns>
		private Result LoadGroupNode(string nodeId) {
			Result res = Result.Success;

			Page.AddCommand(new CmdResetNode(m_treeId, nodeId));

			// Skips "GROUP_" and stops at the first "¯". This runs outside the try, so an id
			// without "¯" throws out of the method instead of reaching the error box.
			string groupName = nodeId.Substring(6, nodeId.IndexOf("¯") - 6);
			
			try {
				// if groupName is AppWork
				if (nodeId.EndsWith("¯AW")) {
					// Each kind gets two "CODE_" leaves whose ids end in the code kind plus the
					// category. For example, group "Main" under RR gives "CODE_Main¯ReviewTypeRR"
					// and "CODE_Main¯ResultRR", the endings LoadGrid switches on.
					TreeNodeWeb treeNodeApplType = new TreeNodeWeb("CODE_" + groupName + "¯ApplicationTypeAW", "Application Type");
					treeNodeApplType.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeId, treeNodeApplType, true));
					// Each leaf is marked as having no children right after it is added, so it
					// shows no expander.
					Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, treeNodeApplType.NodeId));

					TreeNodeWeb treeNodeWorkType = new TreeNodeWeb("CODE_" + groupName + "¯WorkTypeAW", "Work Type");
					treeNodeWorkType.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeId, treeNodeWorkType, true));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, treeNodeWorkType.NodeId));

				}
				// if groupName is WorkOcc
				else if (nodeId.EndsWith("¯WO")) {
					TreeNodeWeb treeNodeWorkType = new TreeNodeWeb("CODE_" + groupName + "¯WorkTypeWO", "Work Group");
					treeNodeWorkType.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeId, treeNodeWorkType, true));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, treeNodeWorkType.NodeId));

					TreeNodeWeb treeNodeOccupancyType = new TreeNodeWeb("CODE_" + groupName + "¯OccupancyTypeWO", "Occupancy Type");
					treeNodeOccupancyType.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeId, treeNodeOccupancyType, true));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, treeNodeOccupancyType.NodeId));
				}

				// if groupName is Inspection Result
				else if (nodeId.EndsWith("¯IR")) {
					TreeNodeWeb treeNodeInspType = new TreeNodeWeb("CODE_" + groupName + "¯InspectionTypeIR", "Inspection Type");
					treeNodeInspType.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeId, treeNodeInspType, true));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, treeNodeInspType.NodeId));

					TreeNodeWeb treeNodeResultInsp = new TreeNodeWeb("CODE_" + groupName + "¯ResultIR", "Result");
					treeNodeResultInsp.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeId, treeNodeResultInsp, true));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, treeNodeResultInsp.NodeId));


				}

				else if (nodeId.EndsWith("¯RR")) {
					TreeNodeWeb treeNodeInspType = new TreeNodeWeb("CODE_" + groupName + "¯ReviewTypeRR", "Review Type");
					treeNodeInspType.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeId, treeNodeInspType, true));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, treeNodeInspType.NodeId));

					TreeNodeWeb treeNodeResultInsp = new TreeNodeWeb("CODE_" + groupName + "¯ResultRR", "Result");
					treeNodeResultInsp.IconUrl = "none";
					Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeId, treeNodeResultInsp, true));
					Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, treeNodeResultInsp.NodeId));

				}
			} catch (Exception ex) {
				OpenErrorBox(ex);
			}

			return res;
		}
	}
}
