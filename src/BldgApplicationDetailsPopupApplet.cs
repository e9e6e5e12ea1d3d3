/*
 * Shows a modal grid of application detail types that are currently in effect and returns the
 * chosen one's class, split into namespace and class name, together with its key. SetDefaultValues
 * registers an ApplicationDetailType component, and InitView(key) sets that component's
 * application type key before opening the window. InitialLoad then runs LoadDetailType to fill the
 * grid and disables the Select button until OnRowSelected sees a selection. The RestrictResults,
 * StatusCodeAccess and ApplStatusCode state values are set through the InitView overloads and
 * decide whether rows the user may not add are dropped. OnSelect and OnGridSelect close the window
 * with the result.
 */
using System;
using System.Collections;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Logging;
using Welririx.UI.Web;
using Welririx.UI.Web.AppletUtil;
using Welririx.UI.Web.Controls;
using Welririx.User.Management;
using System.Collections.Generic;

namespace Welririx.CDR.Building
{
    public class BldgApplicationDetailsPopupApplet : ChildVisualApplet
    {
        private const String POPUPTITLE = "Application Detail Types";
        private const String m_DETAIL = "ApplicationDetailType";
        private const String DetailTypeGridID = "DetailTypeGrid";
        private const String NavigationBarSelectButtonID = "NavBarSelectButton";

        public BldgApplicationDetailsPopupApplet()
        {
        }

        /// <summary>
        /// Both InitView overloads open this URL in a 625 by 296 modal window.
        /// </summary>
        protected override String PageUrl
        {
            get
            {
                return (PagePath + "/BldgApplicationDetailsPopup.aspx");
            }
        }

        /// <summary>
        /// The getter returns false while the key is unset; only LoadDetailType reads it, to decide
        /// whether rows are filtered by the user's access.
        /// </summary>
        protected bool RestrictResults
        {
            get
            {
                return   (GetStateValue("RestrictResults") != null && (bool)GetStateValue("RestrictResults") == true) ? true : false;
            }

            set
            {
                SaveStateValue("RestrictResults", value);
            }
        }

        /// <summary>
        /// Consulted only inside the RestrictResults filter, so it has no effect unless
        /// RestrictResults is also true.
        /// </summary>
        protected bool StatusCodeAccess
        {
            get
            {
                return (GetStateValue("StatusCodeAccess") != null && (bool)GetStateValue("StatusCodeAccess") == true) ? true : false;
            }

            set
            {
                SaveStateValue("StatusCodeAccess", value);
            }
        }

        /// <summary>
        /// Mirrors the disabled flag sent to the navigation bar's Select button by InitialLoad and
        /// OnRowSelected.
        /// </summary>
        protected bool SelectBtnDisabled
        {
            get
            {
                return   (GetStateValue("SelectBtnDisabled") != null && (bool)GetStateValue("SelectBtnDisabled") == true) ? true : false;
            }

            set
            {
                SaveStateValue("SelectBtnDisabled", value);
            }
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue("RestrictResults");
            ClearStateValue("StatusCodeAccess");
            ClearStateValue("ApplStatusCode");
            ClearStateValue("SelectBtnDisabled");
        }

        protected override Result SetDefaultValues()
        {
            Result res = base.SetDefaultValues();
            // The component is registered under m_DETAIL, and InitView(object) and InitialLoad
            // fetch it back by that ID.
            if (res.IsSuccess)
            {
                //set up our components being used in the class
                //Component name. component type
                CompList.Add(typeof(ApplicationDetailType).FullName, m_DETAIL);
            }
            return res;
        }

        /// <summary>
        /// Opens the grid without touching the component's application type key.
        /// </summary>
        public override Result InitView()
        {
            Result res = Result.Success;

            try
            {
                res = OpenModalWindow(PageUrl, 625, 296, POPUPTITLE);
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            return res;
        }

        public override Result InitView(object key)
        {
            Result res = Result.Success;

            try
            {
                // key must be a boxed int; a key above 1 later restricts the grid to that
                // application type. Exceptions go to an error box and Success is still returned.
                IApplicationDetailType dtlType = (IApplicationDetailType)CompList.GetByID(m_DETAIL);
                if (dtlType != null)
                {
                    dtlType.ApplicationType.ApplicationTypeKey = (int)key;
                }
                res = OpenModalWindow(PageUrl, 625, 296, POPUPTITLE);
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            return res;
        }

        public Result InitView(object key, bool restrictResults)
        {
            // Saved before delegating so the flag is already in state when LoadDetailType reads
            // it.
            RestrictResults = restrictResults;

            return InitView(key);
        }

        public Result InitView(object key, string statusCode, bool restrictResults)
        {
            // Enables the status check; the saved code becomes the last node of the status-code
            // access path tested in LoadDetailType.
            StatusCodeAccess = true;
            SaveStateValue("ApplStatusCode", statusCode);

            return this.InitView(key, restrictResults);
        }
        /// <summary>
        /// The Select button starts disabled and is enabled only once OnRowSelected sees a
        /// selected row.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result res = Result.Success;

            // res += accumulates results, so a failure in the base load or in LoadDetailType skips
            // disabling the button.
            res += base.InitialLoad();

            IApplicationDetailType appDtlType = (IApplicationDetailType)CompList.GetByID(m_DETAIL);
            if (appDtlType != null)
            {
                //search new
                res += LoadDetailType(appDtlType);
            }

            if (res.IsSuccess)
            {

                // set the select button to be disabled by default
                SelectBtnDisabled = true;

                res += Page.AddCommand(new CmdSetInternalButtonDisabled(NavigationBarSelectButtonID, true));
            }
            return res;
        }

        public Result OnSelect()
        {
            // These defaults are returned when no row is selected. The wizard's callbacks act only
            // when the first two values are both non-empty.
            object[] retValues = new Object[] { "", "", 1 };
            GridState myGridState = (GridState)GetControlValue(DetailTypeGridID);

            if (myGridState.SelectedRows.Count > 0)
            {
                String className = myGridState.SelectedRows[0].Cells["ApplicationDetailType.ClassName"].Value.ToString();
                if (className.Length > 0)
                {
                    // Splits at the last dot: "Ns.Sub.Page" gives "Ns.Sub" and "Page". A non-empty
                    // class name needs at least one dot, since LastIndexOf returning -1 makes
                    // Substring(0, -1) throw.
                    retValues[0] = className.Substring(0,className.LastIndexOf('.'));
                    retValues[1] = className.Substring(className.LastIndexOf('.') + 1);
                }
                // The grid's selected key replaces the default 1, even when the class name is
                // empty.
                retValues[2] = myGridState.SelectedKey;
            }

            return CloseModalView(retValues);
        }

        public Result OnGridSelect()
        {
            // Builds the same result as OnSelect from the same grid state.
            object[] retValues = new Object[] { "", "", 1 };
            GridState myGridState = (GridState)GetControlValue(DetailTypeGridID);

            if (myGridState.SelectedRows.Count > 0)
            {
                String className = myGridState.SelectedRows[0].Cells["ApplicationDetailType.ClassName"].Value.ToString();
                if (className.Length > 0)
                {
                    retValues[0] = className.Substring(0, className.LastIndexOf('.'));
                    retValues[1] = className.Substring(className.LastIndexOf('.') + 1);
                }
                retValues[2] = myGridState.SelectedKey;
            }
            
            return CloseModalView(retValues);
        }

        private Result LoadDetailType(IApplicationDetailType dtlType)
        {
            Result res = Result.Success;

            // The query starts on the user's default provider. whereOps is kept so the access
            // filter further down can extend it and run the query again.
            SqlBuilder sql = new SqlBuilder(dtlType.UserInfo.UsersDefaultProvider);
            sql.InitializeQuery();

            DBOperativeCollection whereOps = new DBOperativeCollection();
            //do not show AOCFs, show all valid detail type
            if (dtlType.ApplicationType.ApplicationTypeKey > 1)
                whereOps.Add(new IDOperativeByCommonID("CDR.Building", "ApplicationDetailType.ApplicationType", ComparisonOperator.Equals, dtlType.ApplicationType.ApplicationTypeKey));
            else
                whereOps.Add(new IDOperativeByCommonID("CDR.Building", "ApplicationDetailType.ClassName", ComparisonOperator.IsNot, "null"));

            DBOperativeCollection operatives = new DBOperativeCollection();

            //check effective date
            operatives.Add(new IDOperativeByCommonID("CDR.Building", "ApplicationDetailType.EffectiveDate", ComparisonOperator.Is, "null"));
            // Effective date is compared with GetDateNow while expiry uses GetDateToday. Each pair
            // is nested with the Or and And concatenators, so a row passes when the date is null
            // or in range. Example with key 5: type = 5 AND (effective null OR <= now) AND (expire
            // null OR > today).
            operatives.Add(new IDOperativeByCommonID("CDR.Building", "ApplicationDetailType.EffectiveDate", ComparisonOperator.LessThanOrEqual, ServerApplication.GetDateNow()));
            whereOps.Add(new IDOpNestCollection(operatives, Concatinator.Or, Concatinator.And));

            //check expire date
            operatives = new DBOperativeCollection();
            operatives.Add(new IDOperativeByCommonID("CDR.Building", "ApplicationDetailType.ExpireDate", ComparisonOperator.Is, "null"));
            operatives.Add(new IDOperativeByCommonID("CDR.Building", "ApplicationDetailType.ExpireDate", ComparisonOperator.GreaterThan, ServerApplication.GetDateToday()));
            whereOps.Add(new IDOpNestCollection(operatives, Concatinator.Or, Concatinator.And));


            if (whereOps.Count > 0)
                sql.SetAllWhereOperatives(whereOps);

            // The joined tables supply the application type link, the formula handler name and the
            // process state code that are selected below.
            sql.AddTableToQuery("CDR.Building", m_DETAIL);
            sql.AddTableToQuery("CDR.Building", "ApplicationDetailType.ApplicationType");
            sql.AddTableToQuery("CDR.Building", "ApplicationDetailType.AddOnConditionFormula");
            sql.AddTableToQuery("CDR.Building", "ApplicationDetailType.AddOnProcessState");

            sql.AddSelectColumn("CDR.Building", "ApplicationDetailType.ApplicationDetailTypeKey");
            sql.AddSelectColumn("CDR.Building", "ApplicationDetailType.Description");
            sql.AddSelectColumn("CDR.Building", "ApplicationDetailType.AddOnConditionFormula.HandlerDisplayName");
            sql.AddSelectColumn("CDR.Building", "ApplicationDetailType.AddOnProcessState.Code");
            sql.AddSelectColumn("CDR.Building", "ApplicationDetailType.IsShownInStartApplication");
            sql.AddSelectColumn("CDR.Building", "ApplicationDetailType.DisplayOrder");
            sql.AddSelectColumn("CDR.Building", "ApplicationDetailType.PagePath");
            sql.AddSelectColumn("CDR.Building", "ApplicationDetailType.ClassName");
            sql.AddSelectColumn("CDR.Building", "ApplicationDetailType.AccessItem");

            sql.AddOrderBy("CDR.Building", "ApplicationDetailType.Description");

            DataSetPager pgr;
            res = sql.ExecuteSql(out pgr);

            // The first result is scanned row by row to collect the keys the user may not add, and
            // the query then runs again without them.
            if (res.IsSuccess && RestrictResults)
            {
                ArrayList denied = new ArrayList();
                DataTablePager RetrievedData = pgr.Tables[0];
                foreach (DataRow dr in RetrievedData.Rows)
                {
                    int pageKey = Converter.CastToInt(dr["APBLDGAPPLDTLTYPEKEY"]);
                    int access = CurrentUser.GetProvider().GetInt(dr["ACCESSID"]);
                    // Access IDs 0 and 1 are always denied here, as is any row whose access path
                    // cannot be retrieved.
                    if (access != 0 && access != 1)
                    {
                        System.Collections.Generic.IList<string> accessPath = null;
                        Result r = CurrentUser.GetAccessPath(access, ref accessPath);
                        if (r.IsSuccess)
                        {
                            // Example: the path ["A", "B", "C"] becomes ["A", "B", "Add"].
                            int i = accessPath.Count - 1;
                            accessPath.RemoveAt(i); //remove the 'Record Name' node
                            accessPath.Add("Add"); //the new access items for the page are all 'Add'
                            bool userHasAccess = true;

                            // With status access, both the page's Add path and the status-specific
                            // path must pass; if no status was saved, the row is denied.
                            if (StatusCodeAccess)
                            {
                                if (GetStateValue("ApplStatusCode") != null)
                                {
                                    string status = GetStateValue("ApplStatusCode").ToString();
                                    userHasAccess = CurrentUser.HasAccess(accessPath) && CurrentUser.HasAccess(new String[] { "CDR", "Building", "Status Codes", "Application Detail", "Add", "Status", status });
                                }
                                else
                                {
                                    userHasAccess = false;
                                }

                            }
                            else
                            {
                                userHasAccess = CurrentUser.HasAccess(accessPath);
                            }

                            if (!userHasAccess)
                            {
                                denied.Add(pageKey);
                            }
                        }
                        else
                        {
                            //could not retreive access path, but restricting 
                            //results so to be safe deny unseen pages by default.
                            denied.Add(pageKey);
                        }
                    }
                    else
                    {
                        denied.Add(pageKey);
                    }
                }

                if (res.IsSuccess && denied.Count > 0)
                {
                    // The NotIn test is added to the same whereOps, so the type and date filters
                    // still apply. If every row was denied, the grid receives no rows.
                    whereOps.Add(new IDOperativeByCommonID("CDR.Building", "ApplicationDetailType.ApplicationDetailTypeKey", ComparisonOperator.NotIn, denied));
                    sql.SetAllWhereOperatives(whereOps);

                    res = sql.ExecuteSql(out pgr);
                }
            }

            if (res.IsSuccess)
            {
                // Prefers the posted grid state; when there is none, the data goes straight to the
                // Grid control found by ID.
                GridState myGridState = (GridState)GetControlValue(DetailTypeGridID);
                if (pgr.Tables.Count > 0)
                {
                    DataTablePager dt = pgr.Tables[0];
                    if (myGridState != null)
                    {
                        myGridState.AddData(dt);
                    }
                    else if (myGridState == null)
                    {
                        Grid DetailGrid = (Grid)FindControl(DetailTypeGridID);
                        if (DetailGrid != null)
                        {
                            DetailGrid.AddData(dt);
                        }
                    }
                }
            }

            return res;
        }

        public Result OnRowSelected()
        {
            Result res = Result.Success;

            bool bDisable = false;

            // If no grid state is found, bDisable stays false and the Select button is enabled.
            GridState myGridState = (GridState)GetControlValueContaining(DetailTypeGridID);
            if (myGridState != null)
            {
                bDisable = (myGridState.SelectedRows.Count > 0) ? false : true;
            }

            SelectBtnDisabled = bDisable;

            res += Page.AddCommand(new CmdSetInternalButtonDisabled(NavigationBarSelectButtonID, bDisable));

            return res;
        }
    }
}
