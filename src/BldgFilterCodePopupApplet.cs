/*
 * Runs a modal lookup popup for building filter codes (work types, occupancy types, inspection
 * results and review results) and lets the user search, pick, add, change and delete codes in its
 * grid. InitView stores the caller's group type and starting values in applet state. It then
 * narrows a shared filter-group collection from the related type record and opens the page that
 * PageUrl picks. When the page loads and on each search, LoadFilterCode turns those groups and the
 * code, description and effective-only inputs into a query, and fills the code collection that the
 * gFilterCodePopup grid shows. An empty group collection means no group filter, so codes are then
 * queried directly, limited only by the search inputs. The row handlers copy the grid's first
 * added, updated or deleted row onto an entity, save it and reload the grid, and
 * CleanUpStateSettings drops the stored inputs.
 */
using System;
using System.Collections;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Utility;
using Welririx.Utility.Data;
using Welririx.Utility.Security;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building
{
    /// <summary>
    /// Inputs live in applet state through GetStateValue and SaveStateValue, and data lives in
    /// components registered on CompList under the two ids below. That lets InitView, the page
    /// load, the search and the grid handlers, which run as separate calls, all see the same group
    /// type, starting values and collections.
    /// </summary>
    public class BldgFilterCodePopupApplet : Welririx.UI.Web.ChildVisualApplet
    {
        /// <summary>
        /// Component id of the code collection the grid shows. InitView registers the collection
        /// class for the chosen type under it, LoadFilterCode clears and refills it, and OnClear
        /// empties it.
        /// </summary>
        private const string m_FilterCodeCollection = "FilterCodeCollection";
        /// <summary>
        /// Component id of the filter-group collection shared between InitView, which fills it, and
        /// LoadFilterCode, which reads it. SetDefaultValues registers it.
        /// </summary>
        private const string m_FilterGroupCollection = "FilterGroupCollection";
        /// <summary>
        /// Window caption passed to OpenModalWindow. InitView replaces this default with a
        /// type-specific title in each of its five branches, so only a group type with no branch
        /// keeps it.
        /// </summary>
        private string popupTitle = "Filter Code";

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BldgFilterCodePopupApplet()
            : base()
        {

        }

        #endregion Constructor

        #region Applet Properties

        /// <summary>
        /// Gets the path and filename of the aspx page
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                // The page is chosen from the group type held in state, not from an argument.
                // LegalOccupancyType shares the occupancy page. None, or any type without a
                // branch, returns the bare base.PagePath with no page name appended.
                string sPageUrl = base.PagePath;

                if (this.FilterCodeGroupType == CDRFilterCodeGroupType.WorkType)
                {
                    sPageUrl += "/BldgFilterWorkTypePopup.aspx";
                }
                else if ((this.FilterCodeGroupType == CDRFilterCodeGroupType.OccupancyType) || (this.FilterCodeGroupType == CDRFilterCodeGroupType.LegalOccupancyType))
                {
                    sPageUrl += "/BldgFilterOccupancyTypePopup.aspx";
                }
                else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.InspectionResult)
                {
                    sPageUrl += "/BldgFilterInspectionResultPopup.aspx";
                }
                else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.ReviewResult)
                {
                    sPageUrl += "/BldgFilterReviewResultPopup.aspx";
                }

                return sPageUrl;
            }
        }

        /// <summary>
        /// Group type set by InitView. It selects the popup page, the link and code field paths in
        /// LoadFilterCode, and the entity class in every row handler. When the state value is unset
        /// it reads as CDRFilterCodeGroupType.None, which matches none of those branches, so
        /// searches then have empty field paths and row handlers do nothing but refresh.
        /// </summary>
        protected CDRFilterCodeGroupType FilterCodeGroupType
        {
            get
            {
                if (GetStateValue("FilterCodeGroupType") == null)
                    return CDRFilterCodeGroupType.None;

                return (CDRFilterCodeGroupType)GetStateValue("FilterCodeGroupType");
            }
            set { SaveStateValue("FilterCodeGroupType", value); }
        }

        /// <summary>
        /// Code text the popup starts with. InitialLoad copies it into the ebCode box and uses it
        /// as the filter for the first search. An unset value reads as an empty string, which adds
        /// no code clause.
        /// </summary>
        protected string InitialCode
        {
            get
            {
                if (GetStateValue("InitialCode") == null)
                    return "";

                return (string)GetStateValue("InitialCode");
            }
            set { SaveStateValue("InitialCode", value); }
        }

        /// <summary>
        /// String form of InitView's initialType argument, and its meaning depends on the group
        /// type. For WorkType and LegalOccupancyType it is looked up as an application type ID, and
        /// for OccupancyType as a work type code. An unset value reads as an empty string, which
        /// skips those lookups.
        /// </summary>
        protected string InitialType
        {
            get
            {
                if (GetStateValue("InitialType") == null)
                    return "";

                return (string)GetStateValue("InitialType");
            }
            set { SaveStateValue("InitialType", value); }
        }

        /// <summary>
        /// Integer form of InitView's initialType argument. It is read only by the InspectionResult
        /// and ReviewResult branches, which load their type record only when the key is above 1. An
        /// unset value reads as 1, so those branches then skip the lookup and leave the group
        /// collection as it is.
        /// </summary>
        protected int InitialTypeKey
        {
            get
            {
                if (GetStateValue("InitialTypeKey") == null)
                    return 1;

                return (int)GetStateValue("InitialTypeKey");
            }
            set { SaveStateValue("InitialTypeKey", value); }
        }

        /// <summary>
        /// Application type ID, set only through the three-argument InitView overload. When it is
        /// non-empty and its record is found, the OccupancyType branch adds a clause on that
        /// application type's key to both of its group searches.
        /// </summary>
        protected string ApplicationType
        {
            get
            {
                if (GetStateValue("ApplicationType") == null)
                    return "";

                return (string)GetStateValue("ApplicationType");
            }
            set { SaveStateValue("ApplicationType", value); }
        }

        #endregion Applet Properties

        #region Public Methods

        /// <summary>
        /// Adds the filter-group collection to CompList under m_FilterGroupCollection, on top of
        /// the base defaults. The GetByID check keeps a repeated call from registering a second
        /// one. LoadFilterCode skips its whole search when the collection is missing, and most
        /// InitView branches skip their group step.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = base.SetDefaultValues();

            if (CompList.GetByID(m_FilterGroupCollection) == null)
            {
                CompList.Add("Welririx.CDR.Building.FilterGroupCollection", m_FilterGroupCollection);
            }

            return result;
        }

        /// <summary>
        /// Opens the popup for occupancy types. It first stores sApplicationType in state, then
        /// passes sWorkType on as a string initialType, so the OccupancyType branch treats it as a
        /// work type code. sOccupancyType becomes the starting code.
        /// </summary>
        public Result InitView(string sApplicationType, string sWorkType, string sOccupancyType)
        {
            this.ApplicationType = sApplicationType;

            return InitView(CDRFilterCodeGroupType.OccupancyType, sWorkType, sOccupancyType);

        }

        /// <summary>
        /// Records the group type and starting values, builds the filter-group collection for that
        /// type, and opens the popup. Every branch copies matching groups into the shared
        /// collection but empties it once a group with ShowAllCode is met, since an empty
        /// collection makes LoadFilterCode search without group limits. For example, with groups A
        /// and B where only B has ShowAllCode, A and B are added, the loop stops at B, and Clear
        /// leaves nothing. The window opens only when the final result is a success.
        /// </summary>
        public Result InitView(CDRFilterCodeGroupType type, object initialType, string initialCode)
        {
            Result result = Result.Success;
            // Clause lists for group searches. operCollection1 and operCollection2 are used only
            // by the OccupancyType branch, which runs two group searches side by side and then a
            // third built from both.
            DBOperativeCollection operCollection = new DBOperativeCollection();
            DBOperativeCollection operCollection1 = new DBOperativeCollection();
            DBOperativeCollection operCollection2 = new DBOperativeCollection();

            try
            {
                this.FilterCodeGroupType = type;

                // A string goes to InitialType and an int goes to InitialTypeKey. A null or any
                // other type sets neither, so both keep whatever the state already holds.
                if (initialType is string)
                    this.InitialType = Converter.CastToString(initialType);
                else if (initialType is int)
                    this.InitialTypeKey = Converter.CastToInt(initialType);

                this.InitialCode = initialCode;

                // Here InitialType is an application type ID, and the groups are the work-type
                // groups linked to that application type's key.
                if (type == CDRFilterCodeGroupType.WorkType)
                {
                    this.popupTitle = "Work Types";

                    // Makes the work type collection the grid's code collection under
                    // m_FilterCodeCollection, so the no-group path in LoadFilterCode loads work
                    // types.
                    base.CompList.Add("Welririx.CDR.Building.WorkTypeCollection", m_FilterCodeCollection);

                    // With no usable ID, there is no lookup and the group collection is not
                    // touched before the window opens.
                    if ((initialType != null) && (this.InitialType.Trim() != ""))
                    {
                        IApplicationType oApplType = (IApplicationType)base.NewComponent("Welririx.CDR.Building.ApplicationType");
                        oApplType.ApplicationType = InitialType;
                        result = oApplType.LoadByID();
                        

                        // If the application type is not found, the groups are left as they are.
                        // If the lookup fails, result stays a failure and the window is not opened
                        // at the end.
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            // groupColl receives the search, and collection is the shared one from
                            // CompList. Both must exist before the shared collection is cleared
                            // and refilled.
                            IFilterGroupCollection groupColl = (IFilterGroupCollection)base.NewComponent("Welririx.CDR.Building.FilterGroupCollection", base.CurrentUser.UserInfo);
                            IFilterGroupCollection collection = (IFilterGroupCollection)base.CompList.GetByID(m_FilterGroupCollection);
                            if ((collection != null) && (groupColl != null))
                            {
                                collection.Clear();

                                operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.WorkType));
                                operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.ApplicationTypeLinks.ApplicationType", ComparisonOperator.Equals, oApplType.ApplicationTypeKey));

                                // result takes the load outcome, replacing the lookup's, and each
                                // Add below is folded into it with +=.
                                result = groupColl.Load(operCollection);

                                bool bShowAll = false;
                                foreach (IFilterGroup group in groupColl)
                                {
                                    result += collection.Add(group);
                                    if (group.ShowAllCode)
                                    {
                                        bShowAll = true;
                                        break;
                                    }
                                }
                                // Once any group shows all codes, no group limit applies, so the
                                // groups added before the break are removed as well.
                                if (bShowAll)
                                    result += collection.Clear();
                            }
                        }
                    }
                }
                else if (type == CDRFilterCodeGroupType.OccupancyType)
                {
                    // Here InitialType is a work type code. The branch first finds work-type
                    // groups, then the occupancy-type groups tied to them through
                    // ApplWorkRelationships, and those form the shared collection.
                    this.popupTitle = "Occupancy Types";

                    base.CompList.Add("Welririx.CDR.Building.OccupancyTypeCollection", m_FilterCodeCollection);

                    if ((InitialType != null) && (InitialType.Trim() != ""))
                    {
                        // Loads the work type by its code. If it is not found, the shared
                        // collection keeps its earlier contents.
                        IWorkType oWorkType = (IWorkType)base.NewComponent("Welririx.CDR.Building.WorkType");
                        oWorkType.Code = InitialType;
                        result = oWorkType.LoadByKey();


                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            IFilterGroupCollection workTypeGroupColl = (IFilterGroupCollection)base.NewComponent("Welririx.CDR.Building.FilterGroupCollection", base.CurrentUser.UserInfo);
                            IFilterGroupCollection applTypeGroupColl = (IFilterGroupCollection)base.NewComponent("Welririx.CDR.Building.FilterGroupCollection", base.CurrentUser.UserInfo);
                            // Three collections must all exist: two for the work-type group
                            // searches, and the shared one that ends up holding the occupancy-type
                            // groups.
                            IFilterGroupCollection collection = (IFilterGroupCollection)base.CompList.GetByID(m_FilterGroupCollection);
                            if ((collection != null) && (workTypeGroupColl != null) && (applTypeGroupColl != null))
                            {
                                collection.Clear();

                                Result applTypeSearchResult = Result.Success;
                                Result workTypeSearchResult = Result.Success;

                                // Keys of work-type groups already turned into clauses. A group
                                // returned by both searches then adds only one clause.
                                ArrayList groupKeys = new ArrayList();

                                //Load ApplicationType groups
                                if (ApplicationType != "")
                                {
                                    // When this application type is found, both searches gain a
                                    // clause on its key. When ApplicationType is empty or not
                                    // found, the searches run across all application types. This
                                    // lookup's result replaces the work type's in result.
                                    IApplicationType oApplicationType = (IApplicationType)base.NewComponent("Welririx.CDR.Building.ApplicationType");
                                    oApplicationType.ApplicationType = ApplicationType;
                                    result = oApplicationType.LoadByID();

                                    if (result.IsSuccess && !result.IsNoDataFound)
                                    {
                                        operCollection1.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.ApplicationTypeLinks.ApplicationType", ComparisonOperator.Equals, oApplicationType.ApplicationTypeKey));
                                        operCollection2.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.ApplicationTypeLinks.ApplicationType", ComparisonOperator.Equals, oApplicationType.ApplicationTypeKey));
                                    }
                                }

                                // First search, loaded into applTypeGroupColl: work-type groups
                                // linked to this work type code.
                                operCollection1.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.WorkType));
                                operCollection1.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.WorkTypeLinks.WorkType", ComparisonOperator.Equals, oWorkType.Code));
                                // Second search, loaded into workTypeGroupColl: work-type groups
                                // flagged ShowAllCode "Y", whichever work types they link.
                                operCollection2.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.WorkType));
                                operCollection2.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.ShowAllCode", ComparisonOperator.Equals, "Y"));

                                applTypeSearchResult = applTypeGroupColl.Load(operCollection1);
                                workTypeSearchResult = workTypeGroupColl.Load(operCollection2);

                                // The groups are used only when both searches succeed. Otherwise
                                // the shared collection stays as cleared above.
                                if ((applTypeSearchResult.IsSuccess) && (workTypeSearchResult.IsSuccess))
                                {
                                    // When neither search finds a group, the collection stays
                                    // empty, so every occupancy code matching the search inputs is
                                    // offered.
                                    if ((applTypeSearchResult.IsNoDataFound) && (workTypeSearchResult.IsNoDataFound))
                                        result += collection.Clear();
                                    else
                                    {
                                        // A fresh list, so the third search holds only the nested
                                        // pairs built below.
                                        operCollection = new DBOperativeCollection();

                                        // Each distinct work-type group adds one nested pair:
                                        // group type OccupancyType, and ApplWorkGroup equal to
                                        // that group's key. The pair is joined with And inside and
                                        // with Or to the other pairs. For example, keys 5 and 7
                                        // from the first search and 7 and 9 from the second give
                                        // three pairs, for 5, 7 and 9.
                                        foreach (IFilterGroup group in applTypeGroupColl)
                                        {
                                            if (!groupKeys.Contains(group.FilterGroupKey))
                                            {
                                                operCollection1 = new DBOperativeCollection();

                                                operCollection1.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.OccupancyType));
                                                operCollection1.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.ApplWorkRelationships.ApplWorkGroup", ComparisonOperator.Equals, group.FilterGroupKey));

                                                operCollection.Add(new IDOpNestCollection(operCollection1, Concatinator.And, Concatinator.Or));
                                                groupKeys.Add(group.FilterGroupKey);
                                            }
                                        }

                                        foreach (IFilterGroup group in workTypeGroupColl)
                                        {
                                            if (!groupKeys.Contains(group.FilterGroupKey))
                                            {
                                                operCollection1 = new DBOperativeCollection();

                                                operCollection1.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.OccupancyType));
                                                operCollection1.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.ApplWorkRelationships.ApplWorkGroup", ComparisonOperator.Equals, group.FilterGroupKey));

                                                operCollection.Add(new IDOpNestCollection(operCollection1, Concatinator.And, Concatinator.Or));
                                                groupKeys.Add(group.FilterGroupKey);
                                            }
                                        }

                                        // applTypeGroupColl is emptied and reused to load the
                                        // occupancy-type groups that match any pair. A no-data
                                        // result leaves the shared collection empty.
                                        applTypeGroupColl.Clear();

                                        result = applTypeGroupColl.Load(operCollection);
                                        if (result.IsSuccess && !result.IsNoDataFound)
                                        {
                                            // The same ShowAllCode rule as the other branches,
                                            // applied here to the occupancy-type groups.
                                            bool bShowAll = false;
                                            foreach (IFilterGroup group in applTypeGroupColl)
                                            {
                                                result += collection.Add(group);
                                                if (group.ShowAllCode)
                                                {
                                                    bShowAll = true;
                                                    break;
                                                }
                                            }
                                            if (bShowAll)
                                                result = collection.Clear();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (type == CDRFilterCodeGroupType.LegalOccupancyType)
                {
                    // Uses the occupancy page and code collection, but InitialType is an
                    // application type ID here. The work-type groups of that application type lead
                    // to their occupancy-type groups.
                    this.popupTitle = "Occupancy Types";

                    base.CompList.Add("Welririx.CDR.Building.OccupancyTypeCollection", m_FilterCodeCollection);

                    if ((InitialType != null) && (InitialType.Trim() != ""))
                    {
                        IApplicationType oApplType = (IApplicationType)base.NewComponent("Welririx.CDR.Building.ApplicationType");
                        oApplType.ApplicationType = InitialType;
                        result = oApplType.LoadByID();

                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            // The shared collection is not null-checked here, unlike in the other
                            // branches.
                            IFilterGroupCollection collection = (IFilterGroupCollection)base.CompList.GetByID(m_FilterGroupCollection);

                            IFilterGroupCollection groupColl = (IFilterGroupCollection)base.NewComponent("Welririx.CDR.Building.FilterGroupCollection");

                            if (groupColl != null)
                            {
                                groupColl.Clear();
                                // As in the other branches, groups of an earlier opening go.
                                collection.Clear();

                                // Loads the work-type groups linked to the application type's key.
                                operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.WorkType));
                                operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.ApplicationTypeLinks.ApplicationType", ComparisonOperator.Equals, oApplType.ApplicationTypeKey));

                                result = groupColl.Load(operCollection);

                                bool bShow = false;

                                // groupColl2, like operCollection, is cleared and reloaded for
                                // each work-type group. Reusing operCollection is possible because
                                // groupColl has already been loaded from it.
                                IFilterGroupCollection groupColl2 = (IFilterGroupCollection)base.NewComponent("Welririx.CDR.Building.FilterGroupCollection");
                                foreach (IFilterGroup group1 in groupColl)
                                {
                                    if (groupColl2 != null)
                                    {
                                        groupColl2.Clear();
                                        operCollection.Clear();

                                        operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.OccupancyType));
                                        operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.ApplWorkRelationships.ApplWorkGroup", ComparisonOperator.Equals, group1.FilterGroupKey));

                                        result = groupColl2.Load(operCollection);

                                        // An occupancy group with ShowAllCode ends only this inner
                                        // loop. The outer loop still visits the remaining
                                        // work-type groups, and the flag clears the collection
                                        // after all of them. A group already present by key is
                                        // skipped, so a group reached from two work-type groups is
                                        // added once.
                                        foreach (IFilterGroup group2 in groupColl2)
                                        {
                                            if (group2.ShowAllCode)
                                            {
                                                bShow = true;
                                                break;
                                            }
                                            IComponent tempGroup = null;
                                            result += collection.FindByKey(group2.FilterGroupKey, ref tempGroup);
                                            if (tempGroup == null)
                                                collection.Add(group2);
                                        }
                                    }
                                }
                                if (bShow)
                                    result += collection.Clear();
                            }
                        }
                    }
                }
                else if (type == CDRFilterCodeGroupType.InspectionResult)
                {
                    // InitialTypeKey is an inspection type key here, and the groups are
                    // InspectionResult groups linked to that inspection type.
                    this.popupTitle = "Inspection Results";

                    base.CompList.Add("Welririx.CDR.Building.InspectionResultCollection", m_FilterCodeCollection);

                    if (this.InitialTypeKey > 1)
                    {
                        IInspectionType oInspType = (IInspectionType)base.NewComponent("Welririx.CDR.Building.InspectionType", base.CurrentUser.UserInfo);
                        oInspType.InspectionTypeKey = this.InitialTypeKey;
                        result = oInspType.LoadByKey();

                        // If the inspection type is not found, the shared collection is left as it
                        // was, and a failed lookup keeps the window closed.
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            IFilterGroupCollection groupColl = (IFilterGroupCollection)base.NewComponent("Welririx.CDR.Building.FilterGroupCollection", base.CurrentUser.UserInfo);
                            IFilterGroupCollection collection = (IFilterGroupCollection)base.CompList.GetByID(m_FilterGroupCollection);
                            if ((collection != null) && (groupColl != null))
                            {
                                collection.Clear();
                                operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.InspectionResult));
                                operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.InspectionTypeLinks.InspectionType", ComparisonOperator.Equals, oInspType.InspectionTypeKey));
                                result = groupColl.Load(operCollection);

                                bool bShowAll = false;
                                foreach (IFilterGroup group in groupColl)
                                {
                                    result += collection.Add(group);
                                    if (group.ShowAllCode)
                                    {
                                        bShowAll = true;
                                        break;
                                    }
                                }
                                if (bShowAll)
                                    result += collection.Clear();
                            }
                        }
                    }
                }
                else if (type == CDRFilterCodeGroupType.ReviewResult)
                {
                    // Mirrors the InspectionResult branch, using a review type key and
                    // ReviewResult groups.
                    this.popupTitle = "Review Results";

                    base.CompList.Add("Welririx.CDR.Building.ReviewResultCollection", m_FilterCodeCollection);

                    if (this.InitialTypeKey > 1)
                    {
                        IReviewType oReviewType = (IReviewType)base.NewComponent("Welririx.CDR.Building.ReviewType", base.CurrentUser.UserInfo);
                        oReviewType.ReviewTypeKey = this.InitialTypeKey;
                        result = oReviewType.LoadByKey();
                        // If the review type is not found, the shared collection is left as it
                        // was, and a failed lookup keeps the window closed.
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            IFilterGroupCollection groupColl = (IFilterGroupCollection)base.NewComponent("Welririx.CDR.Building.FilterGroupCollection", base.CurrentUser.UserInfo);
                            IFilterGroupCollection collection = (IFilterGroupCollection)base.CompList.GetByID(m_FilterGroupCollection);
                            if ((collection != null)  && (groupColl != null))
                            {
                                collection.Clear();
                                operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.ReviewResult));
                                operCollection.Add(new IDOperativeByCommonID("CDR.Building", "FilterGroup.ReviewTypeLinks.ReviewType", ComparisonOperator.Equals, oReviewType.ReviewTypeKey));
                                result = groupColl.Load(operCollection);

                                bool bShowAll = false;
                                foreach (IFilterGroup group in groupColl)
                                {
                                    result += collection.Add(group);
                                    if (group.ShowAllCode)
                                    {
                                        bShowAll = true;
                                        break;
                                    }
                                }
                                if (bShowAll)
                                    result += collection.Clear();
                            }
                        }
                    }
                }

                // Opens PageUrl at 675 by 586 with the branch's title, but only if the branch's
                // result is a success.
                if (result.IsSuccess)
                    result = base.OpenModalWindow(PageUrl, 675, 586, popupTitle);
            }
            catch (System.Exception ex)
            {
                // Any exception skips the window. The error box shows it, and the method returns
                // result as it was last assigned.
                base.OpenErrorBox(ex);
            }

            return result;
        }

        #endregion Public Methods

        #region Private/Protected Methods

        /// <summary>
        /// Invoked when the applet has been loaded by the parent.
        /// </summary>
        protected override Result InitialLoad()
        {
            // Runs as the popup page loads. It fills ebCode from InitialCode when that is not
            // blank, then runs the first search with bIsInitialSearch true, which filters on
            // InitialCode alone and reads neither edit box.
            Result result = Result.Success;

            result += base.InitialLoad();

            if ((InitialCode != null) && (InitialCode.Trim() != ""))
            {
                EditBox ebCode = (EditBox)FindControl("ebCode");
                if (ebCode != null)
                {
                    ebCode.Text = this.InitialCode;
                }

            }

            result += LoadFilterCode(true);
            base.Page.ScriptMgr.Includes.Add("CALENDAR");

            return result;
        }

        protected override void CleanUpStateSettings()
        {
            // Removes the five values InitView stored, so later reads fall back to None, empty
            // strings and 1, and the next InitView starts from those defaults.
            base.CleanUpStateSettings();

            this.ClearStateValue("InitialCode");
            this.ClearStateValue("InitialType");
            this.ClearStateValue("InitialTypeKey");
            this.ClearStateValue("FilterCodeGroupType");
            this.ClearStateValue("ApplicationType");
        }

        /// <summary>
        /// Searches on the edit box values, then refreshes the grid. RefreshCodeGrid runs
        /// LoadFilterCode(false) itself before the refresh, so the grid shows that second load.
        /// </summary>
        public Result OnSearch()
        {
            Result result = Result.Success;

            result = LoadFilterCode(false);

            if (result.IsSuccess)
            {
                result = RefreshCodeGrid();
            }

            return result;
        }

        /// <summary>
        /// Closes the popup with a three-item array. Only the first item is set, to the grid's
        /// selected key; the second stays an empty string and the third stays 1. With no grid or no
        /// selection, nothing is closed and Success is returned, so the popup stays open.
        /// </summary>
        public Result OnSelect()
        {
            Result result = Result.Success;

            object[] selectedValues = { "", "", 1 };

            GridState theGrid = (GridState)GetControlValue("gFilterCodePopup");
            if (theGrid != null)
            {
                if (theGrid.SelectedKey != null)
                {
                    selectedValues[0] = theGrid.SelectedKey;

                    result = base.CloseModalView(selectedValues);
                }
            }

            return result;
        }

        /// <summary>
        /// Blanks the edit boxes, empties the code collection and refreshes the grid, so the grid
        /// has no rows behind it until the next search.
        /// </summary>
        public Result OnClear()
        {
            Result result = Result.Success;

            IDictionaryEnumerator varEnum = VContext.ControlValues.GetEnumerator();
            // Keys are gathered first and set afterwards, so no control value changes while the
            // enumerator is still walking ControlValues. Only entries holding strings are kept,
            // which leaves non-string values such as the grid's state alone.
            ArrayList keyList = new ArrayList();

            while (varEnum.MoveNext())
            {
                if (varEnum.Value.GetType() == typeof(string))
                    keyList.Add(varEnum.Key.ToString());
            }

            // Of those string entries, only keys starting with eb, such as ebCode and ebDesc, are
            // set to an empty string.
            foreach (string sKey in keyList)
                if (sKey.StartsWith("eb"))
                    result = base.SetControlValue(sKey, "");

            // Only the code collection is emptied. The filter groups built by InitView stay, so
            // the next search is still limited to them.
            IComponentCollection codeColl = (IComponentCollection)base.CompList.GetByID(m_FilterCodeCollection);
            if (codeColl != null)
                codeColl.Clear();

            GridState theGrid = (GridState)GetControlValue("gFilterCodePopup");
            if (theGrid != null)
            {
                result += theGrid.Refresh(true);
            }

            return result;
        }

        /// <summary>
        /// Fills the code collection behind the grid. When the filter-group collection has groups,
        /// it searches the group-link table for the type, such as WorkTypeGroupLink, for links to
        /// any of those groups by name, and then loads each linked code. With no groups, it queries
        /// the code collection itself. Both paths share the code, description and effective-date
        /// filters. bIsInitialSearch chooses InitialCode with no description over the ebCode and
        /// ebDesc values.
        /// </summary>
        private Result LoadFilterCode(bool bIsInitialSearch)
        {
            Result result = Result.Success;

            string sCollPrefix = "";
            string sCollSuffix = "";
            // The prefix names the group-link entity and the suffix the code entity reached
            // through it. Together they build field paths such as WorkTypeGroupLink.WorkType.Code.
            // With None, both stay empty.
            if (this.FilterCodeGroupType == CDRFilterCodeGroupType.WorkType)
            {
                sCollPrefix = "WorkTypeGroupLink";
                sCollSuffix = "WorkType";
            }
            else if ((this.FilterCodeGroupType == CDRFilterCodeGroupType.OccupancyType) || (this.FilterCodeGroupType == CDRFilterCodeGroupType.LegalOccupancyType))
            {
                sCollPrefix = "OccupancyTypeGroupLink";
                sCollSuffix = "OccupancyType";
            }
            else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.InspectionResult)
            {
                sCollPrefix = "InspectionResultGroupLink";
                sCollSuffix = "InspectionResult";
            }
            else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.ReviewResult)
            {
                sCollPrefix = "ReviewResultGroupLink";
                sCollSuffix = "ReviewResult";
            }

            IComponentCollection codeCollectionControlValues = (IComponentCollection)base.CompList.GetByID(m_FilterCodeCollection);
            IFilterGroupCollection filterGroupColl = (IFilterGroupCollection)base.CompList.GetByID(m_FilterGroupCollection);
            DBOperativeCollection operCollection = new DBOperativeCollection();

            // Clear out previous control values
            result = codeCollectionControlValues.Clear();

            // The code collection is cleared before anything else, so a search skipped for a
            // missing group collection leaves the grid's collection empty.
            if (result.IsSuccess && (codeCollectionControlValues != null) && (filterGroupColl != null))
            {
                string sCode, sDesc;
                if (bIsInitialSearch)
                {
                    sCode = InitialCode;
                    sDesc = "";
                }
                else
                {
                    // Later searches take the edit box values, and a blank box adds no clause
                    // below.
                    sCode = (string)base.GetControlValContaining("ebCode");
                    sDesc = (string)base.GetControlValContaining("ebDesc");
                }

                if (result.IsSuccess)
                {
                    if (filterGroupColl.Count > 0)
                    {
                        DBOperativeCollection innerCollection = new DBOperativeCollection();

                        // All four link collections are created, and the group type further down
                        // picks the one that loads.
                        IWorkTypeGroupLinkCollection oWorkTypeGroupLinkColl = (IWorkTypeGroupLinkCollection)base.NewComponent("Welririx.CDR.Building.WorkTypeGroupLinkCollection", base.CurrentUser);
                        IOccupancyTypeGroupLinkCollection oOccTypeGroupLinkColl = (IOccupancyTypeGroupLinkCollection)base.NewComponent("Welririx.CDR.Building.OccupancyTypeGroupLinkCollection", base.CurrentUser);
                        IInspectionResultGroupLinkCollection oInspResultGroupLinkColl = (IInspectionResultGroupLinkCollection)base.NewComponent("Welririx.CDR.Building.InspectionResultGroupLinkCollection", base.CurrentUser);
                        IReviewResultGroupLinkCollection oReviewResultGroupLinkColl = (IReviewResultGroupLinkCollection)base.NewComponent("Welririx.CDR.Building.ReviewResultGroupLinkCollection", base.CurrentUser);

                        innerCollection = new DBOperativeCollection();
                        foreach (IFilterGroup oFilterGroup in filterGroupColl)
                        {
                            // One name clause per group, joined by Or inside the nest, with the
                            // nest joined by And to the clauses after it, so a link matches when
                            // its group has any of the names. For example, groups A and B give a
                            // nest of Name = A Or Name = B, which must then also meet the code,
                            // description and date clauses.
                            innerCollection.Add(new IDOperativeByCommonID("CDR.Building", sCollPrefix + ".FilterGroup.Name", ComparisonOperator.Equals, oFilterGroup.Name));
                        }
                        operCollection.Add(new IDOpNestCollection(innerCollection, Concatinator.Or, Concatinator.And));

                        // Code and description use Contains, so part of a code or description
                        // finds it.
                        if (sCode.Trim() != "")
                            operCollection.Add(new IDOperativeByCommonID("CDR.Building", sCollPrefix + "." + sCollSuffix + ".Code", ComparisonOperator.Contains, sCode));
                        if (sDesc.Trim() != "")
                            operCollection.Add(new IDOperativeByCommonID("CDR.Building", sCollPrefix + "." + sCollSuffix + ".Description", ComparisonOperator.Contains, sDesc));

                        // The effective-only filter applies when the cbEffectiveOnly control is
                        // checked, and also when its decorated name comes back null. A code passes
                        // when its effective date is null or on or before today, and its expiry
                        // date is null or after today. So a code taking effect today is kept, and
                        // one expiring today is left out.
                        string sEffectiveOnlyName = base.GetDecoratedName("cbEffectiveOnly");
                        if ((sEffectiveOnlyName == null) || (bool)base.GetControlValue(sEffectiveOnlyName))
                        {
                            DBOperativeCollection innerCollection1 = new DBOperativeCollection();
                            innerCollection1.Add(new IDOperativeByCommonID("CDR.Building", sCollPrefix + "." + sCollSuffix + ".EffectiveDate", ComparisonOperator.Equals, "null"));
                            innerCollection1.Add(new IDOperativeByCommonID("CDR.Building", sCollPrefix + "." + sCollSuffix + ".EffectiveDate", ComparisonOperator.LessThanEquals, ServerApplication.GetDateToday()));
                            operCollection.Add(new IDOpNestCollection(innerCollection1, Concatinator.Or, Concatinator.And));

                            DBOperativeCollection innerCollection2 = new DBOperativeCollection();
                            innerCollection2.Add(new IDOperativeByCommonID("CDR.Building", sCollPrefix + "." + sCollSuffix + ".ExpireDate", ComparisonOperator.Equals, "null"));
                            innerCollection2.Add(new IDOperativeByCommonID("CDR.Building", sCollPrefix + "." + sCollSuffix + ".ExpireDate", ComparisonOperator.GreaterThan, ServerApplication.GetDateToday()));
                            operCollection.Add(new IDOpNestCollection(innerCollection2, Concatinator.Or, Concatinator.And));
                        }

                        if (this.FilterCodeGroupType == CDRFilterCodeGroupType.WorkType)
                        {
                            // Loads the matching links, then loads each linked work type as a full
                            // record by its code.
                            result = oWorkTypeGroupLinkColl.Load(operCollection);

                            foreach (IWorkTypeGroupLink groupLink in oWorkTypeGroupLinkColl)
                            {
                                IWorkType oWorkType = (IWorkType)base.NewComponent("Welririx.CDR.Building.WorkType", base.CurrentUser);
                                oWorkType.Code = groupLink.WorkType.Code;

                                result += oWorkType.LoadByKey();
                                
                                if (result.IsSuccess && !result.IsNoDataFound)
                                {
                                    IComponent compTemp = null;
                                    // A code linked through several matching groups comes back as
                                    // several links, so FindByKey on the code keeps one copy. For
                                    // example, code X in groups A and B gives two links and one
                                    // row.
                                    codeCollectionControlValues.FindByKey(oWorkType.Code, ref compTemp);
                                    if (compTemp == null)
                                        codeCollectionControlValues.Add(oWorkType);
                                }
                            }
                        }
                        else if ((this.FilterCodeGroupType == CDRFilterCodeGroupType.OccupancyType) || (this.FilterCodeGroupType == CDRFilterCodeGroupType.LegalOccupancyType))
                        {
                            // Occupancy and legal occupancy share the occupancy link table and
                            // code entity, and links are de-duplicated by code the same way.
                            result = oOccTypeGroupLinkColl.Load(operCollection);

                            foreach (IOccupancyTypeGroupLink groupLink in oOccTypeGroupLinkColl)
                            {
                                IOccupancyType oOccType = (IOccupancyType)base.NewComponent("Welririx.CDR.Building.OccupancyType", base.CurrentUser);
                                oOccType.Code = groupLink.OccupancyType.Code;

                                result += oOccType.LoadByKey();

                                if (result.IsSuccess && !result.IsNoDataFound)
                                {
                                    IComponent compTemp = null;
                                    codeCollectionControlValues.FindByKey(oOccType.Code, ref compTemp);
                                    if (compTemp == null)
                                        codeCollectionControlValues.Add(oOccType);
                                }
                            }
                        }
                        else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.InspectionResult)
                        {
                            // Same link-then-record load for inspection results, de-duplicated by
                            // code.
                            result = oInspResultGroupLinkColl.Load(operCollection);

                            foreach (IInspectionResultGroupLink groupLink in oInspResultGroupLinkColl)
                            {
                                IInspectionResult oInspResult = (IInspectionResult)base.NewComponent("Welririx.CDR.Building.InspectionResult", base.CurrentUser);
                                oInspResult.Code = groupLink.InspectionResult.Code;
                                
                                result += oInspResult.LoadByKey();
                                
                                if (result.IsSuccess && !result.IsNoDataFound)
                                {
                                    IComponent compTemp = null;
                                    codeCollectionControlValues.FindByKey(oInspResult.Code, ref compTemp);
                                    if (compTemp == null)
                                        codeCollectionControlValues.Add(oInspResult);
                                }
                            }
                        }
                        else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.ReviewResult)
                        {
                            // Same link-then-record load for review results, de-duplicated by
                            // code.
                            result = oReviewResultGroupLinkColl.Load(operCollection);

                            foreach (IReviewResultGroupLink groupLink in oReviewResultGroupLinkColl)
                            {
                                IReviewResult oReviewResult = (IReviewResult)base.NewComponent("Welririx.CDR.Building.ReviewResult", base.CurrentUser);
                                oReviewResult.Code = groupLink.ReviewResult.Code;

                                result += oReviewResult.LoadByKey();
                                
                                if (result.IsSuccess && !result.IsNoDataFound)
                                {
                                    IComponent compTemp = null;
                                    codeCollectionControlValues.FindByKey(oReviewResult.Code, ref compTemp);
                                    if (compTemp == null)
                                        codeCollectionControlValues.Add(oReviewResult);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no groups, field paths use sCollSuffix alone, so clauses apply to
                        // the code entity itself, and the code collection loads them without the
                        // link and per-code steps above.
                        if (sCode.Trim() != "")
                            operCollection.Add(new IDOperativeByCommonID("CDR.Building", sCollSuffix + ".Code", ComparisonOperator.Contains, sCode));
                        if (sDesc.Trim() != "")
                            operCollection.Add(new IDOperativeByCommonID("CDR.Building", sCollSuffix + ".Description", ComparisonOperator.Contains, sDesc));
                        string sEffectiveOnlyName = base.GetDecoratedName("cbEffectiveOnly");
                        if (sEffectiveOnlyName == null || (bool)base.GetControlValue(sEffectiveOnlyName))
                        {
                            // Get active only
                            DBOperativeCollection innerCollection1 = new DBOperativeCollection();
                            innerCollection1.Add(new IDOperativeByCommonID("CDR.Building", sCollSuffix + ".EffectiveDate", ComparisonOperator.Equals, "null"));
                            innerCollection1.Add(new IDOperativeByCommonID("CDR.Building", sCollSuffix + ".EffectiveDate", ComparisonOperator.LessThanEquals, ServerApplication.GetDateToday()));
                            operCollection.Add(new IDOpNestCollection(innerCollection1, Concatinator.Or, Concatinator.And));
                            DBOperativeCollection innerCollection2 = new DBOperativeCollection();
                            innerCollection2.Add(new IDOperativeByCommonID("CDR.Building", sCollSuffix + ".ExpireDate", ComparisonOperator.Equals, "null"));
                            innerCollection2.Add(new IDOperativeByCommonID("CDR.Building", sCollSuffix + ".ExpireDate", ComparisonOperator.GreaterThan, ServerApplication.GetDateToday()));
                            operCollection.Add(new IDOpNestCollection(innerCollection2, Concatinator.Or, Concatinator.And));
                        }

                        result = codeCollectionControlValues.Load(operCollection);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reloads the codes from the current edit boxes, then refreshes the grid with true. A
        /// missing grid only skips the refresh, and the load result is still returned.
        /// </summary>
        private Result RefreshCodeGrid()
        {
            Result result = Result.Success;

            result = LoadFilterCode(false);

            GridState theGrid = (GridState)base.GetControlValue("gFilterCodePopup");
            if (theGrid != null)
                result += theGrid.Refresh(true);

            return result;
        }

        /// <summary>
        /// Saves a new code from the grid's first added row. The entity class follows the group
        /// type, the matching Validate method copies the row onto it, and Add runs only when that
        /// returns true. When validation fails, Add is skipped and result stays Success, so the
        /// grid still accepts its edits and reloads.
        /// </summary>
        public Result OnRowAdd()
        {
            Result result = Result.Success;

            if (this.FilterCodeGroupType == CDRFilterCodeGroupType.WorkType)
            {
                IWorkType oCode = (IWorkType)base.NewComponent("Welririx.CDR.Building.WorkType", base.CurrentUser.UserInfo);

                if (ValidateWorkType(oCode))
                    result = oCode.Add();
            }
            else if ((this.FilterCodeGroupType == CDRFilterCodeGroupType.OccupancyType) || (this.FilterCodeGroupType == CDRFilterCodeGroupType.LegalOccupancyType))
            {
                IOccupancyType oCode = (IOccupancyType)base.NewComponent("Welririx.CDR.Building.OccupancyType", base.CurrentUser.UserInfo);

                if (ValidateOccupancyType(oCode))
                    result = oCode.Add();
            }
            else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.ReviewResult)
            {
                IReviewResult oCode = (IReviewResult)base.NewComponent("Welririx.CDR.Building.ReviewResult", base.CurrentUser.UserInfo);

                if (ValidateReviewResult(oCode))
                    result = oCode.Add();
            }
            else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.InspectionResult)
            {
                IInspectionResult oCode = (IInspectionResult)base.NewComponent("Welririx.CDR.Building.InspectionResult", base.CurrentUser.UserInfo);

                if (ValidateInspectionResult(oCode))
                    result = oCode.Add();
            }

            if (result.IsSuccess)
            {
                GridState theGrid = (GridState)base.GetControlValue("gFilterCodePopup");
                if (theGrid != null)
                {
                    // AcceptEdits is called only after the save succeeded, and the codes are
                    // reloaded only if AcceptEdits also succeeds.
                    result = theGrid.AcceptEdits();
                    if (result.IsSuccess)
                        RefreshCodeGrid();
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow as OnRowAdd, but with Update. The Validate method loads the stored record by
        /// the row's code and overwrites its description and dates. Here the reload's result
        /// becomes the method's result.
        /// </summary>
        public Result OnRowChange()
        {
            Result result = Result.Success;

            if (this.FilterCodeGroupType == CDRFilterCodeGroupType.WorkType)
            {
                IWorkType oCode = (IWorkType)base.NewComponent("Welririx.CDR.Building.WorkType", base.CurrentUser.UserInfo);

                if (ValidateWorkType(oCode))
                    result = oCode.Update();
            }
            else if ((this.FilterCodeGroupType == CDRFilterCodeGroupType.OccupancyType) || (this.FilterCodeGroupType == CDRFilterCodeGroupType.LegalOccupancyType))
            {
                IOccupancyType oCode = (IOccupancyType)base.NewComponent("Welririx.CDR.Building.OccupancyType", base.CurrentUser.UserInfo);

                if (ValidateOccupancyType(oCode))
                    result = oCode.Update();
            }
            else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.ReviewResult)
            {
                IReviewResult oCode = (IReviewResult)base.NewComponent("Welririx.CDR.Building.ReviewResult", base.CurrentUser.UserInfo);

                if (ValidateReviewResult(oCode))
                    result = oCode.Update();
            }
            else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.InspectionResult)
            {
                IInspectionResult oCode = (IInspectionResult)base.NewComponent("Welririx.CDR.Building.InspectionResult", base.CurrentUser.UserInfo);

                if (ValidateInspectionResult(oCode))
                    result = oCode.Update();
            }

            if (result.IsSuccess)
            {
                GridState theGrid = (GridState)base.GetControlValue("gFilterCodePopup");
                if (theGrid != null)
                {
                    result = theGrid.AcceptEdits();
                    if (result.IsSuccess)
                        result = RefreshCodeGrid();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the code named by the grid's first DeletedKeys entry, after loading it by that
        /// key; a code that is not found is skipped. The grid is reloaded whenever result is a
        /// success, including when there is no grid or nothing to delete.
        /// </summary>
        public Result OnRowDelete()
        {
            Result result = Result.Success;

            GridState theGrid = (GridState)base.GetControlValue("gFilterCodePopup");

            if ((theGrid != null) && (theGrid.DeletedKeys.Count > 0))
            {
                if (this.FilterCodeGroupType == CDRFilterCodeGroupType.WorkType)
                {
                    IWorkType oCode = (IWorkType)base.NewComponent("Welririx.CDR.Building.WorkType", base.CurrentUser.UserInfo);
                    // Only the first deleted key is handled, so one call removes at most one code.
                    oCode.Code = theGrid.DeletedKeys[0].ToString();
                    result = oCode.LoadByKey();
                    if (result.IsSuccess && !result.IsNoDataFound)
                        result = oCode.Delete();
                }
                else if ((this.FilterCodeGroupType == CDRFilterCodeGroupType.OccupancyType) || (this.FilterCodeGroupType == CDRFilterCodeGroupType.LegalOccupancyType))
                {
                    IOccupancyType oCode = (IOccupancyType)base.NewComponent("Welririx.CDR.Building.OccupancyType", base.CurrentUser.UserInfo);
                    oCode.Code = theGrid.DeletedKeys[0].ToString();
                    result = oCode.LoadByKey();
                    if (result.IsSuccess && !result.IsNoDataFound)
                        result = oCode.Delete();
                }
                else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.ReviewResult)
                {
                    IReviewResult oCode = (IReviewResult)base.NewComponent("Welririx.CDR.Building.ReviewResult", base.CurrentUser.UserInfo);
                    oCode.Code = theGrid.DeletedKeys[0].ToString();
                    result = oCode.LoadByKey();
                    if (result.IsSuccess && !result.IsNoDataFound)
                        result = oCode.Delete();
                }
                else if (this.FilterCodeGroupType == CDRFilterCodeGroupType.InspectionResult)
                {
                    IInspectionResult oCode = (IInspectionResult)base.NewComponent("Welririx.CDR.Building.InspectionResult", base.CurrentUser.UserInfo);
                    oCode.Code = theGrid.DeletedKeys[0].ToString();
                    result = oCode.LoadByKey();
                    if (result.IsSuccess && !result.IsNoDataFound)
                        result = oCode.Delete();
                }
            }

            if (result.IsSuccess)
                result = RefreshCodeGrid();

            return result;
        }

        /// <summary>
        /// Copies the grid's first added row, or when there is none, its first updated row, onto
        /// oCode, and reports whether it may be saved. An added row needs a non-blank code. An
        /// updated row must match a stored record by its code cell. No grid means invalid. A grid
        /// with neither kind of row returns true without touching oCode. Failures set a message on
        /// grid!gcCode.
        /// </summary>
        private bool ValidateWorkType(IWorkType oCode)
        {
            Result result = Result.Success;

            bool bIsValid = true;
            GridState theGrid = (GridState)base.GetControlValue("gFilterCodePopup");
            if (theGrid != null)
            {
                if (oCode == null)
                    oCode = (IWorkType)base.NewComponent("Welririx.CDR.Building.WorkType", base.CurrentUser.UserInfo);

                // Added rows are checked first, so the updated-row path runs only when no row has
                // been added.
                if (theGrid.AddedRows.Count > 0)
                {
                    String sCode = theGrid.AddedRows[0].Cells["gcCode"].Value.ToString();
                    String sDesc = theGrid.AddedRows[0].Cells["gcDescription"].Value.ToString();
                    String sEffDate = theGrid.AddedRows[0].Cells["gcEffectiveDate"].Value.ToString();
                    String sExpDate = theGrid.AddedRows[0].Cells["gcExpireDate"].Value.ToString();

                    // A blank or whitespace-only code fails with a message on the code column, and
                    // nothing is copied to oCode.
                    if (sCode.Trim() == "")
                    {
                        bIsValid = false;
                        base.SetValidationMessage("grid!gcCode", "Enter a code.");
                    }
                    else
                    {
                        oCode.Code = sCode;
                        oCode.Description = sDesc;
                        // An empty date cell means no date (DateTime.MinValue); DateTime.Parse throws
                        // on an unparsable cell.
                        oCode.EffectiveDate = sEffDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sEffDate);
                        oCode.ExpireDate = sExpDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sExpDate);
                    }
                }
                else if (theGrid.UpdatedRows.Count > 0)
                {
                    String sCode = theGrid.UpdatedRows[0].Cells["gcCode"].Value.ToString();

                    // The code cell is the lookup key, so a row whose code was edited is looked up
                    // under its new value.
                    oCode.Code = sCode;
                    result = oCode.LoadByKey();

                    // Loading the stored work type first means fields not read from the grid keep
                    // their stored values, and only the description and dates are replaced.
                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        string sDesc = theGrid.UpdatedRows[0].Cells["gcDescription"].Value.ToString();
                        string sEffDate = theGrid.UpdatedRows[0].Cells["gcEffectiveDate"].Value.ToString();
                        string sExpDate = theGrid.UpdatedRows[0].Cells["gcExpireDate"].Value.ToString();

                        oCode.Code = sCode;
                        oCode.Description = sDesc;
                        oCode.EffectiveDate = sEffDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sEffDate);
                        oCode.ExpireDate = sExpDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sExpDate);
                    }
                    else
                    {
                        bIsValid = false;
                        base.SetValidationMessage("grid!gcCode", "Cannot find updating code.");
                    }
                }
            }
            else
                bIsValid = false;

            return bIsValid;
        }

        /// <summary>
        /// Same rules as ValidateWorkType, applied to an occupancy type entity, for both occupancy
        /// and legal occupancy.
        /// </summary>
        private bool ValidateOccupancyType(IOccupancyType oCode)
        {
            Result result = Result.Success;

            bool bIsValid = true;
            GridState theGrid = (GridState)base.GetControlValue("gFilterCodePopup");
            if (theGrid != null)
            {
                if (oCode == null)
                    oCode = (IOccupancyType)base.NewComponent("Welririx.CDR.Building.OccupancyType", base.CurrentUser.UserInfo);

                if (theGrid.AddedRows.Count > 0)
                {
                    String sCode = theGrid.AddedRows[0].Cells["gcCode"].Value.ToString();
                    String sDesc = theGrid.AddedRows[0].Cells["gcDescription"].Value.ToString();
                    String sEffDate = theGrid.AddedRows[0].Cells["gcEffectiveDate"].Value.ToString();
                    String sExpDate = theGrid.AddedRows[0].Cells["gcExpireDate"].Value.ToString();

                    // A blank or whitespace-only code fails with a message on the code column, and
                    // nothing is copied to oCode.
                    if (sCode.Trim() == "")
                    {
                        bIsValid = false;
                        base.SetValidationMessage("grid!gcCode", "Enter a code.");
                    }
                    else
                    {
                        oCode.Code = sCode;
                        oCode.Description = sDesc;
                        oCode.EffectiveDate = sEffDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sEffDate);
                        oCode.ExpireDate = sExpDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sExpDate);
                    }
                }
                else if (theGrid.UpdatedRows.Count > 0)
                {
                    String sCode = theGrid.UpdatedRows[0].Cells["gcCode"].Value.ToString();

                    oCode.Code = sCode;
                    result = oCode.LoadByKey();

                    // A code cell that matches no stored occupancy type fails with a message. When
                    // it matches, only the description and dates are replaced.
                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        string sDesc = theGrid.UpdatedRows[0].Cells["gcDescription"].Value.ToString();
                        string sEffDate = theGrid.UpdatedRows[0].Cells["gcEffectiveDate"].Value.ToString();
                        string sExpDate = theGrid.UpdatedRows[0].Cells["gcExpireDate"].Value.ToString();

                        oCode.Code = sCode;
                        oCode.Description = sDesc;
                        oCode.EffectiveDate = sEffDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sEffDate);
                        oCode.ExpireDate = sExpDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sExpDate);
                    }
                    else
                    {
                        bIsValid = false;
                        base.SetValidationMessage("grid!gcCode", "Cannot find updating code.");
                    }
                }
            }
            else
                bIsValid = false;

            return bIsValid;
        }

        /// <summary>
        /// Same rules as ValidateWorkType, applied to a review result entity.
        /// </summary>
        private bool ValidateReviewResult(IReviewResult oCode)
        {
            Result result = Result.Success;

            bool bIsValid = true;
            GridState theGrid = (GridState)base.GetControlValue("gFilterCodePopup");
            if (theGrid != null)
            {
                if (oCode == null)
                    oCode = (IReviewResult)base.NewComponent("Welririx.CDR.Building.ReviewResult", base.CurrentUser.UserInfo);

                if (theGrid.AddedRows.Count > 0)
                {
                    String sCode = theGrid.AddedRows[0].Cells["gcCode"].Value.ToString();
                    String sDesc = theGrid.AddedRows[0].Cells["gcDescription"].Value.ToString();
                    String sEffDate = theGrid.AddedRows[0].Cells["gcEffectiveDate"].Value.ToString();
                    String sExpDate = theGrid.AddedRows[0].Cells["gcExpireDate"].Value.ToString();

                    if (sCode.Trim() == "")
                    {
                        bIsValid = false;
                        base.SetValidationMessage("grid!gcCode", "Enter a code.");
                    }
                    else
                    {
                        oCode.Code = sCode;
                        oCode.Description = sDesc;
                        oCode.EffectiveDate = sEffDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sEffDate);
                        oCode.ExpireDate = sExpDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sExpDate);
                    }
                }
                else if (theGrid.UpdatedRows.Count > 0)
                {
                    String sCode = theGrid.UpdatedRows[0].Cells["gcCode"].Value.ToString();

                    oCode.Code = sCode;
                    result = oCode.LoadByKey();

                    // A code cell that matches no stored review result fails with a message. When
                    // it matches, only the description and dates are replaced.
                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        string sDesc = theGrid.UpdatedRows[0].Cells["gcDescription"].Value.ToString();
                        string sEffDate = theGrid.UpdatedRows[0].Cells["gcEffectiveDate"].Value.ToString();
                        string sExpDate = theGrid.UpdatedRows[0].Cells["gcExpireDate"].Value.ToString();

                        oCode.Code = sCode;
                        oCode.Description = sDesc;
                        oCode.EffectiveDate = sEffDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sEffDate);
                        oCode.ExpireDate = sExpDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sExpDate);
                    }
                    else
                    {
                        bIsValid = false;
                        base.SetValidationMessage("grid!gcCode", "Cannot find updating code.");
                    }
                }
            }
            else
                bIsValid = false;

            return bIsValid;
        }

        /// <summary>
        /// Same rules as ValidateWorkType, applied to an inspection result entity.
        /// </summary>
        private bool ValidateInspectionResult(IInspectionResult oCode)
        {
            Result result = Result.Success;

            bool bIsValid = true;
            GridState theGrid = (GridState)base.GetControlValue("gFilterCodePopup");
            if (theGrid != null)
            {
                if (oCode == null)
                    oCode = (IInspectionResult)base.NewComponent("Welririx.CDR.Building.InspectionResult", base.CurrentUser.UserInfo);

                if (theGrid.AddedRows.Count > 0)
                {
                    String sCode = theGrid.AddedRows[0].Cells["gcCode"].Value.ToString();
                    String sDesc = theGrid.AddedRows[0].Cells["gcDescription"].Value.ToString();
                    String sEffDate = theGrid.AddedRows[0].Cells["gcEffectiveDate"].Value.ToString();
                    String sExpDate = theGrid.AddedRows[0].Cells["gcExpireDate"].Value.ToString();

                    if (sCode.Trim() == "")
                    {
                        bIsValid = false;
                        base.SetValidationMessage("grid!gcCode", "Enter a code.");
                    }
                    else
                    {
                        oCode.Code = sCode;
                        oCode.Description = sDesc;
                        oCode.EffectiveDate = sEffDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sEffDate);
                        oCode.ExpireDate = sExpDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sExpDate);
                    }
                }
                else if (theGrid.UpdatedRows.Count > 0)
                {
                    String sCode = theGrid.UpdatedRows[0].Cells["gcCode"].Value.ToString();

                    oCode.Code = sCode;
                    result = oCode.LoadByKey();

                    // A code cell that matches no stored inspection result fails with a message.
                    // When it matches, only the description and dates are replaced.
                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        string sDesc = theGrid.UpdatedRows[0].Cells["gcDescription"].Value.ToString();
                        string sEffDate = theGrid.UpdatedRows[0].Cells["gcEffectiveDate"].Value.ToString();
                        string sExpDate = theGrid.UpdatedRows[0].Cells["gcExpireDate"].Value.ToString();

                        oCode.Code = sCode;
                        oCode.Description = sDesc;
                        oCode.EffectiveDate = sEffDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sEffDate);
                        oCode.ExpireDate = sExpDate.Trim() == "" ? DateTime.MinValue : DateTime.Parse(sExpDate);
                    }
                    else
                    {
                        bIsValid = false;
                        base.SetValidationMessage("grid!gcCode", "Cannot find updating code.");
                    }
                }
            }
            else
                bIsValid = false;

            return bIsValid;
        }

        #endregion Private/Protected Methods
    }
}
