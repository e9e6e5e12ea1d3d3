/*
 * Drives the building process-manager tree applet. It seeds the shared component list with one
 * cached business component per kind: application type, process states, status checks, category,
 * inspection, condition and review types, fees and license groups. It also keeps applet state
 * across requests and prepares whichever setup page is current. SetDefaultValues fills CompList
 * only where an id is still empty, so components created there are reused by later steps. InitView
 * records the tree page as "CurrentPage", and InitialLoad later reads that state value to pick one
 * page-specific loader, which adjusts navigation-bar access ids, control visibility or enabled
 * state. The status-check table is written to state by SaveStateSettings, read back by
 * RetrieveStateSettings and cleared, with every other page key, by CleanUpStateSettings.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Configuration;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using CDRCommonApplet;
using Welririx.CDR;
using Welririx.Billing;

namespace Welririx.CDR.Building
{
    /// <summary>
    /// Summary description for BldgProcessManagerApplet.
    /// </summary>
    public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
    {
        #region Private Member Variables

        // Welririx.Core Reference for the error messages.
        private const string INVALIDSTATUSCODE = "Invalid Status Code";
        /// <summary>
        /// Message text for a status code that is already defined for the same application type.
        /// </summary>
        private const string STATUSCODEEXISTS = "The Status Code has already been defined for this Application Type";
        private const string RespAccountHolderDDBCtrlId = "ddbRespAccountHolder";

        // Identifiers for Business Components in Component List.
        private const string m_PERMITSSYSTEM_ID = "treeNodePermitsSystem";
        private const string m_ROOT_DB_STR = "";
        /// <summary>
        /// Display names of the four fee kinds; each has a matching node prefix further down
        /// (INITIALDEPOSIT_, ADDITIONALDEPOSIT_, ATCOST_, REGULAR_), and the kind whose constant
        /// and prefix say Regular is shown as "Standard".
        /// </summary>
        private const string m_InitialDeposit = "Initial Deposit";
        private const string m_AdditionalDeposit = "Additional Deposit";
        private const string m_AtCost = "At Cost";
        private const string m_Regular = "Standard";

        /// <summary>
        /// Status checks under edit. SetDefaultValues replaces it with an empty table,
        /// SaveStateSettings stores it under m_AllChecks after each request, and
        /// RetrieveStateSettings reads it back, so it is null after a retrieve when nothing was
        /// saved.
        /// </summary>
        private System.Collections.Hashtable m_AllChecksHashTable;

        // Identifiers for Business Components for Fee Group in Component List.
        private const string m_FEESCHEDULES_ID = "treeNodeFeeSchedules";
        /// <summary>
        /// CompList ids that double as state keys; m_FeeGroup and m_FeeType are both cleared in
        /// CleanUpStateSettings, while m_FeeTypeLib only names the cached library fee type.
        /// </summary>
        private const string m_FeeGroup = "FeeGroup";
        private const string m_FeeType = "FeeType";
        private const string m_FeeTypeLib = "FeeTypeLib";

        //For Penalty Assessment Code
        private const string m_PenaltyAssessmentCode_POPUPApplet = "Welririx.Billing.ManagePenaltyCodePopupApplet";
        /// <summary>
        /// Id of the penalty assessment code edit box; InitialLoadFeeSetup makes it visible only
        /// for users with the "CDR Billing" server license.
        /// </summary>
        private const string m_CODEControl = "ebPenaltyAssessmentCode";

        // Identifiers for security access point on Request Window.
        private const string m_FeeTypeKey = "FeeTypeKey";

        // Identifiers for Business Components in Component List.
        private const string m_AppTypeCompId = "ApplType";
        /// <summary>
        /// The bill type component is registered under this id only when the user has the "CDR
        /// Billing" server license, so code reading it must allow the entry to be absent.
        /// </summary>
        private const string m_BillTypeCompId = "BillType";
        private const string m_CatTypeCompId = "ApplicationTypeCategory";
        private const string m_InspTypeCollCompId = "InspectionType";
        private const string m_ConditionTypeCollCompId = "ConditionType";
        private const string m_ReviewTypeCollCompId = "ReviewType";
        /// <summary>
        /// SetDefaultValues registers the inspection-type group collection under
        /// m_InspTypeCVGroupCollId but the single review-type group under m_ReviewTypeCVGroupId, so
        /// the two kinds sit under differently shaped ids.
        /// </summary>
        private const string m_InspTypeCVGroupCollId = "InspectionTypeCodeViolationGroup";
        private const string m_InspTypeCVGroupId = "InspectionTypeCodeViolationGroupId";
        private const string m_ReviewTypeCVGroupCollId = "ReviewTypeCodeViolationGroup";
        private const string m_ReviewTypeCVGroupId = "ReviewTypeCodeViolationGroupId";

        // Constant for Welririx.Core Reference Root Key.
        private const int m_RootKey = 1;

        // Identifiers for Business Components in Component List.
        private const string m_ConstraintsCollCompId = "Constraints";

        // Identifiers for security access point.
        private const int m_ApplTypeSourceAccessGroupKey = 1767;
        /// <summary>
        /// Security access keys used as they stand; they are plain integers with no meaning derived
        /// in this class.
        /// </summary>
        private const int m_ApplTypeParentAccessGroupKey = 1783;
        private const int m_InspTypeSourceAccessGroupKey = 1794;
        private const int m_ReviewTypeSourceAccessGroupKey = 1793;
        private const int m_FeeTypeSourceAccessGroupKey = 6150;

        private const int m_InspectionDetailTypeSourceAccessGroupKey = 1915;
        private const int m_ReviewDetailTypeSourceAccessGroupKey = 1916;

        private const int m_ApplicationDetailTypeSourceAccessGroupKey = 1914;

        // Identifiers for tree nodes and Business Components in Component List.
        private const string m_APPLICATIONTYPES_ID = "treeNodeApplicationTypes";
        /// <summary>
        /// CompList id of the global process-state component; m_ApProcessState holds a second,
        /// separate instance built from the same moniker.
        /// </summary>
        private const string m_BldgProcessState = "ApplicationProcessState";
        private const string m_PROCESSMANAGER_TREE_ID = "trProcessManagerTree";
        private const string m_ROOT_ID = "Root";
        private const string m_ProcessState_ID = "treeNodeProcessStates";
        private const string m_BldgProcessStateStatusCheck = "ProcessStateStatusCheck";
        private const string m_ApProcessStateColl = "ApplicationTypeProcessStates";
        private const string m_ApProcessState = "ApplicationTypeProcessState";
        /// <summary>
        /// State key that holds m_AllChecksHashTable between requests.
        /// </summary>
        private const string m_AllChecks = "AllChecks";
        /// <summary>
        /// State key of the status-check counter, restarted at 1 by every SetDefaultValues call.
        /// </summary>
        private const string m_CheckKey = "StatusCheckKey";
        private const string m_CONTRACTORLIC_ID = "treeNodeContractorLicenses";
        private const string m_LicGroup = "LicenseGroup";
        private const string m_LicGroupColl = "LicenseGroups";
        private const string m_APPLICATIONDETAILTYPECOLLECTION_ID = "ApplicationDetailTypes";
        private const string m_APPLICATIONDETAILTYPE_ID = "ApplicationDetailType";
        private const string m_REVIEWDETAILTYPECOLLECTION_ID = "ReviewDetailTypes";
        private const string m_REVIEWDETAILTYPE_ID = "ReviewDetailType";
        private const string m_INSPECTIONDETAILTYPE_ID = "InspectionDetailType";
        private const string m_INSPECTIONDETAILTYPECOLLECTION_ID = "InspectionDetailTypes";

        // Component and applet monikers.
        private const string ApplDetailTypeCollectionMoniker = "Welririx.CDR.Building.ApplicationDetailTypeCollection";
        /// <summary>
        /// Monikers passed to ServerApplication.NewComponent to create components by name;
        /// ProcessStateMoniker and ApplicationTypeMoniker are used by SetDefaultValues.
        /// </summary>
        private const string ApplDetailTypeMoniker = "Welririx.CDR.Building.ApplicationDetailType";
        private const string ApplicationTypeMoniker = "Welririx.CDR.Building.ApplicationType";
        private const string ProcessStateMoniker = "Welririx.CDR.Building.ApplicationProcessState";
        private const string ReviewDetailTypeCollectionMoniker = "Welririx.CDR.Building.ReviewDetailTypeCollection";
        private const string ReviewDetailTypeMoniker = "Welririx.CDR.Building.ReviewDetailType";
        private const string InspectionDetailTypeMoniker = "Welririx.CDR.Building.InspectionDetailType";
        private const string InspectionDetailTypeCollectionMoniker = "Welririx.CDR.Building.InspectionDetailTypeCollection";
        private const string ApplicationDetailAppletMoniker = "Welririx.CDR.Building.BldgApplicationDetailApplet";
        private const string ReviewDetailAppletMoniker = "Welririx.CDR.Building.BldgReviewDetailApplet";
        private const string InspectionDetailAppletMoniker = "Welririx.CDR.Building.BldgInspectionDetailApplet";

        // Detail pages.
        private const string ApplicationDetailsATPage = "/BldgApplicationDetailsAddOn.ascx";
        /// <summary>
        /// User-control paths, each starting with a slash; the AddOn controls and the plain
        /// controls form pairs for application, review and inspection details.
        /// </summary>
        private const string ApplicationDetailsPSPage = "/BldgApplicationDetails.ascx";
        private const string ReviewDetailsATPage = "/BldgReviewDetailsAddOn.ascx";
        private const string ReviewDetailsPSPage = "/BldgReviewDetails.ascx";
        private const string InspectionDetailsATPage = "/BldgInspectionDetailsAddOn.ascx";
        private const string InspectionDetailsPSPage = "/BldgInspectionDetailTypes.ascx";

        // Tree node prefixes and suffixes.
        private const string m_DetailsGroupNodePrefix = "DETAILSGROUP_";
        /// <summary>
        /// Node prefixes all end in an underscore and the two suffixes start with "@", so the kind
        /// marker can be told apart from the rest of a node id.
        /// </summary>
        private const string m_ApplicationDetailsNodePrefix = "APPLICATIONDETAILS_";
        private const string m_ReviewDetailsNodePrefix = "REVIEWDETAILS_";
        private const string m_InspectionDetailsNodePrefix = "INSPECTIONDETAILS_";
        private const string m_INITIALDEPOSITPREFIX = "INITIALDEPOSIT_";
        private const string m_ADDITIONALDEPOSITPREFIX = "ADDITIONALDEPOSIT_";
        private const string m_ATCOSTPREFIX = "ATCOST_";
        private const string m_REGULARPREFIX = "REGULAR_";
        private const string m_ApplicationTypeNodeSuffix = "@APPLICATIONTYPE";
        private const string m_ProcessStateNodeSuffix = "@PROCESSSTATE";

        // Tree node display texts.
        private const string m_ApplicationDetailsNodeDisplayText = "Application";
        private const string m_DetailsGroupNodeDisplayText = "Details";
        private const string m_ReviewDetailsNodeDisplayText = "Review";
        private const string m_InspectionDetailsNodeDisplayText = "Inspection";

        // Context menu display texts.
        private const string CreateApplicationTypeDisplayText = "Create Application Type";
        /// <summary>
        /// CloneApplicationTypeDisplayText ends with a space, so any text appended to it follows
        /// without a gap.
        /// </summary>
        private const string CreateCategoryDisplayText = "Create Category";
        private const string CreateFeeGroupDisplayText = "Create Fee Group";
        private const string CreateFeeTypeDisplayText = "Create Fee Type";
        private const string EditApplicationTypeDisplayText = "Open Application Type";
        private const string CloneApplicationTypeDisplayText = "Create Application Type based on ";
        private const string ChangeCategoryDisplayText = "Change Application Type Category";
        private const string EditFeeTypeDisplayText = "Open Fee Type";
        private const string EditProcessStateDisplayText = "Open Milestone";
        private const string DeleteApplicationTypeDisplayText = "Delete Application Type";
        private const string DeleteFeeTypeDisplayText = "Delete Fee Type";
        private const string DeleteCategoryDisplayText = "Delete Category";
        private const string DeleteFeeGroupDisplayText = "Delete Fee Group";
        private const string DeleteProcessStateDisplayText = "Delete Milestone";
        private const string OpenFeeGroupDisplayText = "Open Fee Group";
        private const string RenameFeeGroupDisplayText = "Rename Fee Group";
        private const string UpdateCategoryDisplayText = "Rename Category";

        // Context menu handlers.
        private const string CreateApplicationTypeHandler = "OnCreateApplicationType";
        /// <summary>
        /// Names of the methods run by context menu items; OpenFeeGroupHandler and
        /// RenameFeeGroupHandler both name OnUpdateFeeGroup, so opening and renaming a fee group
        /// end in the same handler.
        /// </summary>
        private const string CreateCategoryHandler = "OnAddCategory";
        private const string CreateFeeGroupHandler = "OnAddFeeGroup";
        private const string CreateFeeTypeHandler = "OnAddFeeType";
        private const string EditApplicationTypeHandler = "OnOpenApplicationType";
        private const string CloneApplicationTypeHandler = "OnCloneApplicationType";
        private const string ChangeApplicationTypeCategoryHandler = "OnChangeApplicationTypeCategory";
        private const string EditFeeTypeHandler = "OnUpdateFeeType";
        private const string EditProcessStateHandler = "OnEditProcessState";
        private const string DeleteProcessStateHandler = "OnDeleteProcessState";
        private const string DeleteApplicationTypeHandler = "OnDeleteApplicationType";
        private const string DeleteFeeTypeHandler = "OnDeleteFeeType";
        private const string DeleteFeeGroupHandler = "OnDeleteFeeGroup";
        private const string DeleteCategoryHandler = "OnDeleteCategory";
        private const string OpenFeeGroupHandler = "OnUpdateFeeGroup";
        private const string RenameFeeGroupHandler = "OnUpdateFeeGroup";
        private const string UpdateCategoryHandler = "OnUpdateCategory";

        // Context menu access ids.
        private const int CreateApplicationTypeAccessID = 1070;
        /// <summary>
        /// Access ids gating the context menu items; RenameFeeGroupAccessID is also applied to the
        /// fee group page's navigation bar by InitialLoadFeeGroup.
        /// </summary>
        private const int CreateCategoryAccessID = 1073;
        private const int CreateFeeGroupAccessID = 1104;
        private const int CreateFeeTypeAccessID = 1107;
        private const int EditApplicationTypeAccessID = 1324;
        private const int EditFeeTypeAccessID = 1325;
        private const int EditProcessStateAccessID = 1875;
        private const int DeleteApplicationTypeAccessID = 1072;
        private const int DeleteFeeTypeAccessID = 1109;
        private const int DeleteCategoryAccessID = 1075;
        private const int DeleteFeeGroupAccessID = 1106;
        private const int DeleteProcessStateAccessID = 1078;
        private const int OpenFeeGroupAccessID = 2140;
        private const int RenameFeeGroupAccessID = 1105;
        private const int UpdateCategoryAccessID = 1074;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BldgProcessManagerApplet()
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Session key unique to this applet instance, built from its instance id; for instance id
        /// "abc" it reads "abc_SOURCE". CleanUpStateSettings removes the session entry under this
        /// key.
        /// </summary>
        protected String SessionPopupSource
        {
            get { return VContext.InstanceId + "_SOURCE"; }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Whether the current process state is a milestone
        /// </summary>
        protected bool IsMileStone
        {
            // A missing state value reads as false; the null test must come first because unboxing
            // a null to bool would throw.
            get { return GetStateValue("IsMileStone") != null && (bool)GetStateValue("IsMileStone"); }
            set { SaveStateValue("IsMileStone", value); }
        }

        /// <summary>
        /// PageUrl
        /// </summary>
        protected override string PageUrl
        {
            // Page shown by InitView, resolved under base.PagePath.
            get { return base.PagePath + @"/BldgProcessManagerTree.aspx"; }
        }

        #endregion

        #region Private Properties

        private int NextProcessStateStatusCheckKey
        {
            get
            {
                // Every read advances the counter and saves it, so reading has a side effect. With
                // nothing saved, the first read stores and returns 1. After a set to 0, the next
                // three reads return 1, 2 and 3.
                if (GetStateValue<int?>("NextProcessStateStatusCheckKey").HasValue)
                {
                    // The HasValue test above guarantees a stored int, so the non-nullable read is
                    // safe to add to.
                    int key = GetStateValue<int>("NextProcessStateStatusCheckKey") + 1;
                    SaveStateValue("NextProcessStateStatusCheckKey", key);
                    return key;
                }
                else
                {
                    // Missing state is treated as a fresh counter, and 1 is both stored and
                    // returned.
                    SaveStateValue("NextProcessStateStatusCheckKey", 1);
                    return 1;
                }
            }
            set
            {
                // Setting only stores the value; the next read returns it plus one, which is why
                // InitialLoadProcessStateStatusCheck sets 0 to make the first key 1.
                SaveStateValue("NextProcessStateStatusCheckKey", value);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets up the default components for Process Manager
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            // Set before the try, so the validation mode holds even if component creation below
            // throws.
            PageValidationMode = PageValidationMode.CurrentModeIsNotNone;
            try
            {
                // A fresh empty table replaces any checks restored from earlier state.
                m_AllChecksHashTable = new Hashtable();
                //Start checks ID from 1 
                SaveStateValue(m_CheckKey, 1);
                // The check and fee-type counters both restart at 1 on every default setup, ahead
                // of the base call.
                SaveStateValue(m_FeeTypeKey, 1);

                // Components are registered only when the base defaults succeed; on failure the
                // base result is returned and CompList is left as it was.
                result = base.SetDefaultValues();

                if (result.IsSuccess)
                {
                    // Setting ProcessState global cache as the first component.
                    if (CompList.GetByID(m_BldgProcessState) == null)
                    {
                        // Each id is filled only if it is empty, so repeated setup keeps existing
                        // instances. A null from NewComponent leaves the id empty without raising
                        // an error.
                        IApplicationProcessState bld = (IApplicationProcessState)ServerApplication.NewComponent(BldgProcessManagerApplet.ProcessStateMoniker, null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_BldgProcessState);
                        }
                    }

                    if (CompList.GetByID(m_BldgProcessStateStatusCheck) == null)
                    {
                        // Cached status check that InitialLoadProcessStateStatusCheck reads to
                        // pick the check type shown on the status-check page.
                        IProcessStateStatusCheck bld = (IProcessStateStatusCheck)ServerApplication.NewComponent("Welririx.CDR.Building.ProcessStateStatusCheck", null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_BldgProcessStateStatusCheck);
                        }
                    }

                    if (CompList.GetByID(m_ApProcessState) == null)
                    {
                        // Second process-state instance from the same moniker, kept apart from
                        // m_BldgProcessState under its own id.
                        IApplicationProcessState bld = (IApplicationProcessState)ServerApplication.NewComponent(BldgProcessManagerApplet.ProcessStateMoniker, null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_ApProcessState);
                        }
                    }

                    // Setting Application Type global cache as the first component.
                    if (CompList.GetByID(m_AppTypeCompId) == null)
                    {
                        // The as-cast turns a component of another type into null, which the check
                        // below then skips; the direct casts used elsewhere would throw
                        // InvalidCastException instead.
                        IApplicationType bld = ServerApplication.NewComponent(BldgProcessManagerApplet.ApplicationTypeMoniker, null, CurrentUser) as IApplicationType;
                        if (bld != null)
                        {
                            CompList.Add(bld, m_AppTypeCompId);
                        }
                    }

                    // Setting Bill Type global cache as the first component.
                    if (CurrentUser.HasPurchasedServerLicense("CDR Billing") && CompList.GetByID(m_BillTypeCompId) == null)
                    {
                        // Created only with the billing server license, matching the license test
                        // on the fee setup page.
                        IBillType bld = ServerApplication.NewComponent("Welririx.Billing.BillType", null, CurrentUser) as IBillType;
                        if (bld != null)
                        {
                            CompList.Add(bld, m_BillTypeCompId);
                        }
                    }

                    // Setting Application Type Cateogry global cache as the first component.
                    if (CompList.GetByID(m_CatTypeCompId) == null)
                    {
                        IApplicationTypeCategory bld = (IApplicationTypeCategory)ServerApplication.NewComponent("Welririx.CDR.Building.ApplicationTypeCategory", null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_CatTypeCompId);
                        }
                    }

                    // Setting InspectionType Collection global cache as the first component.
                    if (CompList.GetByID(m_InspTypeCollCompId) == null)
                    {
                        IInspectionTypeCollection bld = (IInspectionTypeCollection)ServerApplication.NewComponent("Welririx.CDR.Building.InspectionTypeCollection", null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_InspTypeCollCompId);
                        }
                    }

                    if (CompList.GetByID(m_ConditionTypeCollCompId) == null)
                    {
                        // Condition types get the same create-if-absent treatment, under their own
                        // variable name.
                        IConditionTypeCollection cndTypeColl = (IConditionTypeCollection)ServerApplication.NewComponent("Welririx.CDR.Building.ConditionTypeCollection", null, CurrentUser);
                        if (cndTypeColl != null)
                        {
                            CompList.Add(cndTypeColl, m_ConditionTypeCollCompId);
                        }
                    }

                    // Setting ReviewType Collection global cache as the first component.
                    if (CompList.GetByID(m_ReviewTypeCollCompId) == null)
                    {
                        IReviewTypeCollection bld = (IReviewTypeCollection)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewTypeCollection", null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_ReviewTypeCollCompId);
                        }
                    }

                    // Setting the Inspection type code violation group collection as the first component.
                    if (CompList.GetByID(m_InspTypeCVGroupCollId) == null)
                    {
                        IInspectionTypeCodeViolationGroupCollection bld = (IInspectionTypeCodeViolationGroupCollection)ServerApplication.NewComponent("Welririx.CDR.Building.InspectionTypeCodeViolationGroupCollection", null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_InspTypeCVGroupCollId);
                        }
                    }

                    // Setting the review type code violation group  as the first component.
                    if (CompList.GetByID(m_ReviewTypeCVGroupId) == null)
                    {
                        // Registered under the single-group id, and the presence check above uses
                        // that same id, so the create-if-absent rule still holds.
                        IReviewTypeCodeViolationGroup bld = (IReviewTypeCodeViolationGroup)ServerApplication.NewComponent("Welririx.CDR.Building.ReviewTypeCodeViolationGroup", null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_ReviewTypeCVGroupId);
                        }
                    }

                    // Setting the FeeType library cache as the first component.
                    if (CompList.GetByID(m_FeeTypeLib) == null)
                    {
                        Welririx.CDR.IFeeType bld = (Welririx.CDR.IFeeType)ServerApplication.NewComponent("Welririx.CDR.FeeType", null, CurrentUser);
                        if (bld != null)
                        {
                            // The library fee type is cached with AutoLoad off and tagged with the
                            // BUILDING product family before it is added.
                            bld.AutoLoad = false;
                            ((Welririx.CDR.IFeeTypeBase)bld).CDRProductFamily = CDRProductFamily.BUILDING;
                            CompList.Add(bld, m_FeeTypeLib);
                        }
                    }

                    // Setting the FeeType cache as the first component.
                    if (CompList.GetByID(m_FeeType) == null)
                    {
                        IFeeType bld = (IFeeType)ServerApplication.NewComponent("Welririx.CDR.Building.FeeType", null, CurrentUser);
                        if (bld != null)
                        {
                            // The building fee type also has AutoLoad off, and the BUILDING family
                            // is set on its FeeLibraryType, reached through the library base
                            // interface.
                            bld.AutoLoad = false;
                            ((Welririx.CDR.IFeeTypeBase)((IFeeTypeBase)bld).FeeLibraryType).CDRProductFamily = CDRProductFamily.BUILDING;
                            CompList.Add(bld, m_FeeType);
                        }
                    }

                    if (CompList.GetByID(m_FeeGroup) == null)
                    {
                        IFeeGroup bld = (IFeeGroup)ServerApplication.NewComponent("Welririx.CDR.Building.FeeGroup", null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_FeeGroup);
                        }
                    }

                    if (CompList.GetByID(m_LicGroup) == null)
                    {
                        ILicenseGroup bld = (ILicenseGroup)ServerApplication.NewComponent("Welririx.CDR.Building.LicenseGroup", null, CurrentUser);
                        if (bld != null)
                        {
                            CompList.Add(bld, m_LicGroup);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception is shown in an error box and swallowed; result keeps its last
                // value, so a caller can see success while only some components were registered.
                OpenErrorBox(e);
            }

            return result;
        }

        /// <summary>
        /// Use this function to cleanup a page specific state data
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Base cleanup runs first, then every page-level key this applet writes is cleared, so
            // a later start sees no stale page, mode, key or table.
            base.CleanUpStateSettings();
            ClearStateValue("CurrentPage");
            ClearStateValue("CurrentMode");
            ClearStateValue("CurrentStatusCheckMode");
            ClearStateValue("CheckTypeID");
            ClearStateValue(m_AllChecks);
            ClearStateValue(m_CheckKey);
            ClearStateValue(m_FeeGroup);
            ClearStateValue("PROCESSSTATE");
            ClearStateValue("AppTypeKey");
            ClearStateValue(m_FeeType);
            ClearStateValue("IsMileStone");
            ClearStateValue("Key");
            ClearStateValue("Action");
            ClearStateValue("CategoryKey");
            ClearStateValue("DtlTypeNode");
            ClearStateValue("FeeTypeNode");
            ClearStateValue(m_FeeTypeKey);
            ClearStateValue("NextProcessStateStatusCheckKey");

            // Stored in the session rather than applet state, so it needs its own removal.
            VContext.Session.Remove(SessionPopupSource);
        }

        /// <summary>
        /// Retrieve old saved data in the applet state.
        /// </summary>
        /// <returns>Result</returns>
        protected override Result RetrieveStateSettings()
        {
            Result result = base.RetrieveStateSettings();

            // A direct cast: it yields null when nothing was saved and would throw if a
            // non-Hashtable were stored under this key.
            m_AllChecksHashTable = (Hashtable)GetStateValue(m_AllChecks);

            return result;
        }

        /// <summary>
        /// Use this function to save data to the applet state
        /// </summary>
        protected override void SaveStateSettings(bool final)
        {
            // Base state is saved first; the check table is then written even when it is null.
            base.SaveStateSettings(final);
            SaveStateValue(m_AllChecks, m_AllChecksHashTable);
        }

        /// <summary>
        /// InitView
        /// </summary>
        public override Result InitView()
        {
            // Recorded before the view is set; InitialLoad reads this value on later loads to
            // choose its setup branch.
            SaveStateValue("CurrentPage", "BldgProcessManagerTree.aspx");
            return SetViewPage(PageUrl);
        }

        /// <summary>
        /// Initial loads
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            try
            {
                // Page-specific setup runs only when the base load succeeds.
                result = base.InitialLoad();
                if (result.IsSuccess)
                {
                    // CurrentPage holds either a page file name or an ApplicationCurrentPage
                    // value; any other content falls through, and only the base result is
                    // returned.
                    object currentPage = GetStateValue("CurrentPage");
                    if (currentPage is string)
                    {
                        String curPage = (String)GetStateValue("CurrentPage");
                        //Setup page for Process State
                        if (curPage.CompareTo("BldgProcessManagerProcessState.aspx") == 0)
                        {
                            // Process state page: only its navigation-bar access is adjusted.
                            result = InitialLoadProcessState();
                        }

                        //Setup page for Fee Setup
                        else if (curPage.CompareTo("BldgFeeSetup.aspx") == 0)
                        {
                            BldgFeeSetup bldg = VContext.Page as BldgFeeSetup;
                            // Focus is placed on the fee description box before the page is loaded
                            // as the plain fee setup page, marked by false.
                            bldg.AddCommand(new CmdSetFocus(bldg.FeeDescription.ClientID));

                            result = InitialLoadFeeSetup(false);
                        }

                        else if (curPage.CompareTo("BldgFeeStandard.aspx") == 0)
                        {
                            BldgFeeStandard bldg = VContext.Page as BldgFeeStandard;
                            // Standard fee page: same focus step, then it is loaded with the AddOn
                            // flag true.
                            bldg.AddCommand(new CmdSetFocus(bldg.FeeDescription.ClientID));

                            result = InitialLoadFeeSetup(true);
                        }
                        else if (curPage.CompareTo("BldgFeeInitialDeposit.aspx") == 0)
                        {
                            // Deposit and at-cost pages skip the focus command; the two deposit
                            // loaders get true and the at-cost loader gets false.
                            result = InitialLoadInitialDepositFeeSetup(true);
                        }
                        else if (curPage.CompareTo("BldgFeeAdditionalDeposit.aspx") == 0)
                        {
                            result = InitialLoadAdditionalFeeSetup(true);
                        }
                        else if (curPage.CompareTo("BldgFeeAtCost.aspx") == 0)
                        {
                            result = InitialLoadAtCostFeeSetup(false);
                        }

                        else if (curPage.CompareTo("") != 0)
                        {
                            //Setup page for Process State StatusCheck
                            if (curPage.CompareTo("BldgProcessManagerStatusCheck.aspx") == 0)
                            {
                                // Only a non-empty page name reaches these pages; unmatched names
                                // do nothing here.
                                result = InitialLoadProcessStateStatusCheck();
                            }

                            //Setup page for FeeGroup
                            else if (curPage.CompareTo("BldgFeeGroup.aspx") == 0)
                            {
                                result = InitialLoadFeeGroup();
                            }
                            else if (curPage.CompareTo("BldgApplicationTypeData.aspx") == 0)
                            {
                                result = InitialLoadApplicationTypeData();
                            }
                            else if (curPage.CompareTo("BldgContractorLicenseGroup.aspx") == 0 || curPage.CompareTo("BldgContractorLicenseGroupAddOn.aspx") == 0)
                            {
                                result = InitialLoadLicenseGroup();
                            }
                        }
                        // ShowFeeKinds runs for every string page, matched or not, and its result
                        // is combined with the branch result rather than replacing it.
                        result += ShowFeeKinds(curPage);
                    }
                    else if (currentPage is BldgProcessManagerApplet.ApplicationCurrentPage)
                    {
                        BldgProcessManagerApplet.ApplicationCurrentPage currentApplicationPage = (BldgProcessManagerApplet.ApplicationCurrentPage)currentPage;
                        // Only the ApplicationType value triggers a load; the same loader is
                        // reached through the "BldgApplicationTypeData.aspx" string branch.
                        if (currentApplicationPage == BldgProcessManagerApplet.ApplicationCurrentPage.ApplicationType)
                        {
                            result = InitialLoadApplicationTypeData();
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Errors are reported in an error box, and the result from before the failure is
                // returned.
                OpenErrorBox(e);
            }

            return result;
        }
        #endregion

        #region Initial Load

        /// <summary>
        /// Disables the process state edit box for a milestone
        /// </summary>
        private Result DisableAddOn()
        {
            // Always returns Success; it acts only when state marks a milestone and the
            // "ebProcessState" edit box is found.
            Result result = Result.Success;

            if (IsMileStone == true)
            {
                EditBox editBox = (EditBox)FindControl("ebProcessState");
                if (editBox != null)
                {
                    editBox.Enabled = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Initial Load for the Process State page.
        /// </summary>
        private Result InitialLoadProcessState()
        {
            Result result = Result.Success;

            try
            {
                // A missing mode reads as null and counts as not being in Update mode.
                String curMode = (String)GetStateValue("CurrentMode");
                if (curMode == "Update")
                {
                    NavigationBar NavBarObj = (NavigationBar)FindControl("nbBldgProcessManagerProcessState");
                    if (NavBarObj != null)
                    {
                        // Only the first navigation item's view access id is replaced in Update
                        // mode.
                        NavBarObj.Items[0].ViewAccessId = 1077;
                    }
                }
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
            return result;
        }

        /// <summary>
        /// Initial Load for the Fee Setup page.
        /// </summary>
        private Result InitialLoadFeeSetup(bool bAddOn)
        {
            Result result = Result.Success;

            try
            {
                // The milestone lock is applied first on every fee setup load, and its result is
                // added to the running result.
                result += DisableAddOn();

                String curMode = (String)GetStateValue("CurrentMode");
                BldgFeeStandard bldg = Page as BldgFeeStandard;

                // In Update mode the first navigation item gets the same access id whether bAddOn
                // is true or false.
                if (curMode == "Update")
                {
                    if (bAddOn)
                    {
                        NavigationBar NavBarObj = (NavigationBar)bldg.FindControl("nbFeeSetup");
                        if (NavBarObj != null)
                        {
                            NavBarObj.Items[0].ViewAccessId = 1108;
                        }
                    }
                    else
                    {
                        NavigationBar NavBarObj = (NavigationBar)bldg.FindControl("nbFeeSetup");
                        if (NavBarObj != null)
                        {
                            NavBarObj.Items[0].ViewAccessId = 1108;
                        }
                    }
                }

                //Setup the security for this page
                if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                {
                    // Billing-only controls are made visible here and never hidden by this method;
                    // each is changed only if it is found.
                    EditBox ebPenaltyCode = (EditBox)bldg.FindControl(m_CODEControl);
                    if (ebPenaltyCode != null)
                    {
                        ebPenaltyCode.Visible = true;
                    }

                    Welririx.UI.Web.Controls.CheckBox cbDelinquencyExempt = (Welririx.UI.Web.Controls.CheckBox)bldg.FindControl("cbDelinquencyExempt");
                    if (cbDelinquencyExempt != null)
                    {
                        cbDelinquencyExempt.Visible = true;
                    }
                }
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
            return result;
        }


        /// <summary>
        /// Initial Load for the Process State Status Check page.
        /// </summary>
        private Result InitialLoadProcessStateStatusCheck()
        {
            Result result = Result.Success;

            try
            {
                // Resets the counter so the first status-check key read while this page loads is
                // 1.
                NextProcessStateStatusCheckKey = 0;

                // This page uses its own mode key, CurrentStatusCheckMode, separate from the
                // CurrentMode used by the other pages.
                String curMode = (String)GetStateValue("CurrentStatusCheckMode");
                if (curMode == "Update")
                {
                    NavigationBar NavBarObj = (NavigationBar)FindControl("nbBldgProcessStateStatusCheck");
                    if (NavBarObj != null)
                    {
                        NavBarObj.Items[0].ViewAccessId = 1895;
                    }
                }

                //Disable the Enforcement Checks option for non-Enforcement 
                //users, by removing that option from the check type drop
                //down menu.
                DropDownBox ddb = (DropDownBox)FindControl(GetDecoratedName("ddbStatusChecks"));
                // Without the Code Enforcement license, the enforcement option is removed by a
                // page command that names the option by its enumeration display text.
                if (ddb != null && !CurrentUser.HasLicense("CDR Code Enforcement"))
                {
                    EnumerationUtil apc = ServerApplication.EnumerationsConfig.GetEnumerationUtil(typeof(BuildingProcessStateCheckType));
                    Page.AddCommand(new CmdRemoveDropDownSelection("ddbStatusChecks", apc.GetDisplayText(BuildingProcessStateCheckType.EnforcementCheck)));
                }

                IProcessStateStatusCheck bldg = (IProcessStateStatusCheck)CompList.GetByID(m_BldgProcessStateStatusCheck);
                if (bldg != null)
                {
                    // The form switches to the cached check's type; this assignment replaces any
                    // result from the earlier steps.
                    result = CheckTypeSwap(bldg.CheckType);
                }
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
            return result;
        }

        /// <summary>
        /// Initial Load for the FeeGroup page.
        /// </summary>
        private Result InitialLoadFeeGroup()
        {
            Result result = Result.Success;

            try
            {
                String curMode = (String)GetStateValue("CurrentMode");
                if (curMode == "Update")
                {
                    // Only in Update mode is the page read as a fee group page and its group code
                    // locked.
                    BldgFeeGroup bldg = Page as BldgFeeGroup;

                    // Disable the popup which allow user to update the group code
                    EditBox editBox = (EditBox)bldg.FindControl("ebFeeGroup");
                    if (editBox != null)
                    {
                        editBox.Enabled = false;
                    }

                    // Set proper access level on nav bar
                    NavigationBar NavBarObj = (NavigationBar)bldg.FindControl("nbFeeGroup");

                    // The navigation bar's first item is gated by the rename fee group access id.
                    if (NavBarObj != null)
                    {
                        // Open Fee Group
                        NavBarObj.Items[0].ViewAccessId = RenameFeeGroupAccessID;
                    }
                }
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
            return result;
        }
        #endregion
    }
}
