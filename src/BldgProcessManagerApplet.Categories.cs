/*
 * Adds, renames and deletes application type categories and application types shown in the process
 * manager tree, and keeps a security access group in step with each application type. Tree
 * handlers read the selected node, prepare a component kept in CompList under m_CatTypeCompId or
 * m_AppTypeCompId, save "Key", "CurrentPage" and "CurrentMode" to state, and then open either a
 * modal page or a Yes/No box. The modal's save handlers check for duplicate names and close the
 * modal with an action name such as "SaveCategory", which matches the write methods here; the
 * confirm handlers call the private delete methods. Each write runs inside a Begin/Commit/RollBack
 * transaction on the component, and afterwards the tree is reloaded at the parent level. Category
 * node ids have the form "<key>@AT", and category key 1 stands for the root node
 * m_APPLICATIONTYPES_ID.
 */
#region "Using directives"

using System;
using System.Data;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.AccessControl;

using Welririx.CDR;
using Welririx.Billing;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

using Welririx.CDR.Building;
using CDRCommonApplet;
using EnumerationUtil = Welririx.Core.Configuration.EnumerationUtil;

#endregion

namespace Welririx.CDR.Building
{
    /// <summary>
    /// Class for Building Process Manager
    /// </summary>
    public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
    {
        #region Private Methods for Code reuse
        /// <summary>Deletes the application type.</summary>
        private Result DeleteApplicationType()
        {
            // Starts as Success, so the method returns Success without deleting anything when the
            // component is missing from CompList or no key was saved.
            Result result = Result.Success;

            // Any exception is shown in an error box, and the method returns whatever result was
            // last assigned before the throw.
            try
            {
                // Create the object to delete.
                IApplicationType myApplType = (IApplicationType)this.CompList.GetByID(m_AppTypeCompId);
                // The component is looked up in CompList rather than created, so it must already
                // have been registered under m_AppTypeCompId.
                if (myApplType != null)
                {
                    // Clearing first stops fields left from an earlier load from carrying into the
                    // key lookup and the delete.
                    myApplType.Clear();

                    // if the selected key is null return
                    if (this.GetStateValue("Key") == null) 
                    {
                        // No key in state means nothing was selected, so the method leaves quietly
                        // without showing a message.
                        return Result.Success;
                    }

                    // set the application type key while we have the component
                    myApplType.ApplicationTypeKey = Converter.CastToInt(this.GetStateValue("Key"));

                    // get the record so that we can audit it.
                    result = myApplType.LoadByKey();

                    // A load that finds no row still reports IsSuccess, so NoDataFound has to be
                    // excluded explicitly; either case falls to the "Couldn't find" message.
                    if (result.IsSuccess && result != Result.NoDataFound)
                    {
                        //get the catagorykey so we can return to the same level in the tree after the delete
                        int nTypeKey = myApplType.ApplicationTypeCategory.ApplicationTypeCategoryKey;

                        if (result.IsSuccess)
                        {
                            // The name is captured before the delete and before Clear, because the
                            // security group path is built from it after the record is gone.
                            string sApplType = myApplType.ApplicationType;

                            // begin the transaction
                            myApplType.BeginTransaction(DeleteApplicationTypeHandler);
                            // The delete runs inside the transaction opened with
                            // DeleteApplicationTypeHandler, and the same handler is passed to the
                            // commit or rollback below.
                            result = myApplType.Delete();
                            if (result.IsSuccess)
                            {
                                // Delete Application Type security group component
                                string sGroupName = "CDR/Building/Application Types/" + sApplType;
                                // The group path is built from the type name, so a type "Permit"
                                // gives "CDR/Building/Application Types/Permit". GetGroupId
                                // reports failure through the ref result, and that failure skips
                                // the group delete and leads to a rollback of the type delete.
                                int groupId = this.CurrentUser.GetGroupId(sGroupName, ref result);
                                if(result.IsSuccess)
                                {
                                    // A fresh AccessGroup component is created by moniker just to
                                    // delete the group id found above.
                                    IAccessGroup myAccessGroup = (IAccessGroup)this.NewComponent("Welririx.Core.AccessControl.AccessGroup");
                                    result = myAccessGroup.DeleteAccessGrp(groupId);
                                }

                                // The commit happens only when the type delete, the group lookup
                                // and the group delete all succeeded.
                                if (result.IsSuccess)
                                {
                                    // Commit the transaction ...
                                    myApplType.CommitTransaction(DeleteApplicationTypeHandler);
                                    // After the commit the component is cleared, and the tree
                                    // reloads the children of the category the type belonged to.
                                    // Parent key 1 maps to the root id; any other key k maps to
                                    // "k@AT", so a parent key of 12 reloads "12@AT".
                                    myApplType.Clear();

                                    // open the parent member the tree if there are no other child nodes
                                    if (nTypeKey == 1)
                                        result = this.PopulateApplicationTypesChildNodes(m_APPLICATIONTYPES_ID);
                                    else
                                        result = this.PopulateApplicationTypesChildNodes(nTypeKey.ToString() + "@AT");
                                }
                                else
                                {
                                    // Reached when the group lookup or group delete failed. The
                                    // type delete is undone, and result keeps the group failure
                                    // for the caller.
                                    myApplType.RollBackTransaction(DeleteApplicationTypeHandler);
                                    this.OpenMessageBox("Failed to delete the selected application type.");
                                }
                            }
                            else
                            {
                                // Reached when the delete itself failed. The transaction is rolled
                                // back and no group work was attempted.
                                myApplType.RollBackTransaction(DeleteApplicationTypeHandler);
                                this.OpenMessageBox("Failed to delete the selected application type.");
                            }
                        }               
                    }
                    else
                    {
                        // Covers both a failed load and a load that found no row for the saved
                        // key.
                        this.OpenMessageBox("Couldn't find the selected application type in the system.");
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch does not change result, so the caller can see Success even though an
                // error box was shown.
                this.OpenErrorBox(ex);
            }

            return result;
        }
        #endregion

        #region Applet Events
        /// <summary>
        /// Raise the confirm delete application type event, Application Type
        /// </summary>
        public Result OnConfirmDeleteApplicationType(params object[] obj)
        {
            // This is the callback of a Yes/No box. Its first argument is the button the user
            // clicked.
            Result result = Result.Success;

            // Only the exact text "Yes" deletes; "No", any other text or an empty argument list
            // returns Success and changes nothing.
            if (obj.Length > 0 && Converter.CastToString(obj[0]).Equals("Yes"))
            {
                // Using += folds the delete result into the starting Success.
                result += DeleteApplicationType();
            }

            return result;
        }
        #endregion

        #region Applet Events
        /// <summary>
        /// Raise the delete category event(when clicked on delete button)
        /// </summary>
        public Result OnDeleteCategory()
        {
            // Every early exit below returns Success, so the caller cannot tell from the result
            // that nothing happened.
            Result result=Result.Success;
            try
            {
                // The tree control's value is cast to TreeSelectionState; if nothing is selected
                // or the cast fails, this is null and the method stops.
                TreeSelectionState nodeState = this.GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

                if (nodeState == null)
                {
                    return result;
                }

                // ActionNodeId is the node the action was raised on, which is not necessarily the
                // highlighted node.
                string sNodeId = nodeState.ActionNodeId;
                // Strips the "@AT" suffix: "15@AT" gives Substring(0, 2), which is "15", so the
                // key is 15. An id without "@AT" makes LastIndexOf return -1 and Substring throw,
                // and the catch below shows that error.
                int nCategoryKey = int.Parse(sNodeId.Substring(0, sNodeId.LastIndexOf("@AT")));

                // The key is saved before the Yes/No round trip, because DeleteCategory runs later
                // from OnConfirmDeleteCategory and reads it back from state.
                this.SaveStateValue("Key", nCategoryKey);

                // When CategoryHasChildNodes reports children, the user is told to remove them and
                // no confirmation opens; the key stays in state.
                if (CategoryHasChildNodes(nCategoryKey))
                {
                    this.OpenMessageBox("Remove child nodes before deleting this category.");
                    return result;
                }

                // The confirmation text comes from local strings under "DeleteCategory". If that
                // load fails, no box opens and the failed result is returned.
                string message = NullDefault.StringDefault;
                result += this.LoadLocalString(ref message, "DeleteCategory");
                if (result.IsSuccess)
                {
                    // The Yes/No box has No as its default button and sends the answer to
                    // OnConfirmDeleteCategory, which then calls DeleteCategory.
                    result += this.OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.YesNo,
                        new EventDelegate(this.OnConfirmDeleteCategory), CmdShowMessageBox.MessageBoxButton.No);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing the node id or reading state land here.
                this.OpenErrorBox(ex);
            }

            return result;
        }
        #endregion

        #region Private Methods for Code reuse
        /// <summary>Deletes the category.</summary>
        private Result DeleteCategory()
        {
            // Returns Success without any action when the category component is missing or no key
            // is in state.
            Result result = Result.Success;

            try
            {
                // Create the object to delete.
                IApplicationTypeCategory myApplType = (IApplicationTypeCategory)this.CompList.GetByID(m_CatTypeCompId);
                // The component must already be in CompList under m_CatTypeCompId; OnAddCategory
                // and OnUpdateCategory are the handlers here that register it.
                if (myApplType != null)
                {
                    // if the selected key is null return
                    if (this.GetStateValue("Key") == null)
                    {
                        // The key is read from state, where OnDeleteCategory saved it before the
                        // confirmation round trip.
                        return Result.Success;
                    }

                    // set the category key while we have the component
                    myApplType.Clear();
                    // The component is cleared before the key is set, so only the key drives the
                    // load below.
                    myApplType.ApplicationTypeCategoryKey = Converter.CastToInt(this.GetStateValue("Key"));

                    // get the record so that we can audit it.
                    result = myApplType.Load();

                    // NoDataFound counts as success in Result, so it is excluded here and leads to
                    // the "Couldn't find" message.
                    if (result.IsSuccess && result != Result.NoDataFound)
                    {
                        //get the key so we can return to the same level in the tree after the delete
                        int nTypeKey = myApplType.ParentCategory.ApplicationTypeCategoryKey;

                        // begin the transaction
                        myApplType.BeginTransaction();
                        // The parent key was read above, before the delete and Clear, because it
                        // is needed afterwards to pick the tree level to reload.
                        result = myApplType.Delete();
                        if (result.IsSuccess)
                        {
                            // Commit the transaction ...
                            myApplType.CommitTransaction();
                            // The reload follows the same rule as for application types: parent
                            // key 1 reloads the root, and any other key k reloads "k@AT".
                            myApplType.Clear();

                            // open the parent member the tree if there are no other child nodes
                            if (nTypeKey == 1)
                                result = this.PopulateApplicationTypesChildNodes(m_APPLICATIONTYPES_ID);
                            else
                                result = this.PopulateApplicationTypesChildNodes(nTypeKey.ToString() + "@AT");
                        }
                        else
                        {
                            // The rollback undoes the failed delete, and result carries the
                            // failure back through OnConfirmDeleteCategory.
                            myApplType.RollBackTransaction();
                            this.OpenMessageBox("Failed to delete the selected application type.");
                        }
                    }
                    else
                    {
                        // Reached when the saved key no longer matches a stored category.
                        this.OpenMessageBox("Couldn't find the selected application type category in the system.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown without changing result, so the last assigned value is
                // returned.
                this.OpenErrorBox(ex);
            }

            return result;
        }
        #endregion

        #region Applet Events
        /// <summary>
        /// Raise the confirm delete category event, CategoryType
        /// </summary>
        public Result OnConfirmDeleteCategory(params object[] obj)
        {
            // Same contract as OnConfirmDeleteApplicationType: only a first argument of "Yes" runs
            // the delete.
            Result result = Result.Success;

            if (obj.Length > 0 && Converter.CastToString(obj[0]).Equals("Yes"))
            {
                // The delete result is folded into Success, so a failed delete comes back as a
                // failure.
                result += DeleteCategory();    
            }

            // The result is returned as is, so a cancelled confirmation returns Success.
            return result;
        }
        #endregion

        #region Applet Events
        /// <summary>
        /// Updates the application type category.
        /// </summary>
        public Result UpdateCategory()
        {
            // This is the write step for an edited category. It saves whatever the component in
            // CompList holds, which OnUpdateCategory loaded by key.
            Result result = Result.Success;

            try
            {
                // Create the object to update based upon form data
                IApplicationTypeCategory myApplType = (IApplicationTypeCategory)this.CompList.GetByID(m_CatTypeCompId);
                // With no component registered, nothing is written, but CurrentPage is still reset
                // below.
                if (myApplType != null)
                {
                    // Call the begin trans functions (init the trans)
                    myApplType.BeginTransaction();
                    // The inner try lets an exception during the update roll back the open
                    // transaction before the error is shown; the outer catch handles failures
                    // outside the transaction.
                    try
                    {
                        // update the record
                        result = myApplType.Update();
                        // The tree is reloaded only after a successful commit, so a failed update
                        // leaves the tree as it was.
                        if (result.IsSuccess)
                        {
                            // Commit the transaction
                            myApplType.CommitTransaction();

                            // get the key so we can return to the same level in the tree after the update
                            int nTypeKey = myApplType.ParentCategory.ApplicationTypeCategoryKey;
                            // The parent node id is built from the parent key, so parent 9 gives
                            // "9@AT". Key 1 is the root and uses m_APPLICATIONTYPES_ID instead.
                            string sPrntId = nTypeKey.ToString() + "@AT";// this is the ParentNode
                            // now re load the tree w/ the new child members and return
                            if (nTypeKey == 1)
                                result = this.PopulateApplicationTypesChildNodes(m_APPLICATIONTYPES_ID);
                            else
                                result = this.PopulateApplicationTypesChildNodes(sPrntId);
                        }
                        else
                        {
                            // rollback the transaction
                            myApplType.RollBackTransaction();
                            // Returns the failed update result after rolling back.
                            this.OpenMessageBox("Failed to update the application type category.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The rollback is done here because the transaction was opened before the
                        // inner try.
                        myApplType.RollBackTransaction();
                        this.OpenErrorBox(ex);
                    }
                }

                //reset the current page
                this.SaveStateValue("CurrentPage", "ApplicationTypeCat.aspx");
            }
            catch (Exception ex)
            {
                // Errors raised before the component lookup, or while saving state, are reported
                // here.
                this.OpenErrorBox(ex);
            }

            return result;
        }
        #endregion

        #region Applet Events
        /// <summary>
        /// Raise the update category event(when in the tree, update button clicked)
        /// </summary>
        public Result OnUpdateCategory()
        {
            // Loads the category on the acted-on node into the shared component and opens the
            // category page in Update mode.
            Result result = Result.Success;

            try
            {
                // The node comes from the tree selection, and a null selection returns Success
                // with no window opened.
                TreeSelectionState    nodeState = this.GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;
                if (nodeState == null)
                {
                    // Returning before the component lookup leaves CompList untouched.
                    return result;
                }

                // Create the object to update
                IApplicationTypeCategory myApplTypeCategory = (IApplicationTypeCategory)this.CompList.GetByID(m_CatTypeCompId);
                // An existing component is reused and cleared so fields from another category
                // don't leak into this load.
                if (myApplTypeCategory != null)
                {
                    // Clear resets the component so the key set below is the only input to the
                    // load.
                    myApplTypeCategory.Clear();
                }
                else
                {
                    // If no component exists, a new one is created for the current user and
                    // registered under m_CatTypeCompId, so UpdateCategory and OnSaveCategory can
                    // find it later.
                    myApplTypeCategory = (IApplicationTypeCategory)ServerApplication.NewComponent("Welririx.CDR.Building.ApplicationTypeCategory", null, this.CurrentUser);
                    this.CompList.Add(myApplTypeCategory, m_CatTypeCompId);
                }

                // Unlike SaveCategory, there is no root check here, so the acted-on node must be a
                // "<key>@AT" category node or the parse throws.
                string sNodeId = nodeState.ActionNodeId; //ParentNode - Parent Id
                // Parses the key the same way as in OnDeleteCategory: "15@AT" becomes 15.
                int nCategoryKey = int.Parse(sNodeId.Substring(0, sNodeId.LastIndexOf("@AT")));

                // This check only fails if NewComponent returned null above.
                if (myApplTypeCategory != null)
                {
                    myApplTypeCategory.ApplicationTypeCategoryKey = nCategoryKey;

                    // load the data
                    result = myApplTypeCategory.LoadByKey();

                    // On a found record, CurrentMode is set to Update; OnSaveCategory reads it to
                    // choose "UpdateCategory" over "SaveCategory".
                    if (result.IsSuccess && result != Result.NoDataFound)
                    {
                        // Set the state variable for current page
                        this.SaveStateValue("CurrentPage", ApplicationCurrentPage.Category);
                        // Set the state variable for current mode
                        this.SaveStateValue("CurrentMode", ApplicationPageMode.Update);
                        // Open the modal window
                        result = this.OpenModalWindow(this.PagePath + "/BldgApplicationTypeCat.aspx", 450, 236, "Application Type Category");
                    }
                    else
                    {
                        // Shown when the load fails or finds no category for the key.
                        this.OpenMessageBox("Failed to open the selected application type category.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors from a node id that is not a category end up here.
                this.OpenErrorBox(ex);
            }

            return result;
        }
        #endregion

        #region Save Category
        /// <summary>
        /// SaveCategory function will save (add) application type category
        /// </summary>
        public Result SaveCategory()
        {
            // This is the write step for a new category. It adds the contents of the shared
            // component as a child of the acted-on node.
            Result result = Result.Success;

            try
            {
                // If there is no tree selection, nothing is added and Success is returned.
                TreeSelectionState nodeState = this.GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

                if (nodeState == null)
                {
                    return result;
                }

                string sNodeId = nodeState.ActionNodeId;
                int nCategoryKey;
                // The root node has no "@AT" suffix, so it maps to category key 1, the same key
                // the reload code treats as the root.
                if (sNodeId == m_APPLICATIONTYPES_ID)
                {
                    nCategoryKey = 1;
                }
                else
                {
                    // Any other node is parsed: "22@AT" gives 22 as the parent key.
                    nCategoryKey = int.Parse(sNodeId.Substring(0, sNodeId.LastIndexOf("@AT")));
                }

                // Create the object to update based upon form data
                IApplicationTypeCategory myApplType = (IApplicationTypeCategory)this.CompList.GetByID(m_CatTypeCompId);
                // The component was prepared by OnAddCategory; if it is missing, nothing is added,
                // but CurrentPage is still reset below.
                if (myApplType != null)
                {
                    // Setting the parent key before Add makes the new category a child of the
                    // selected node.
                    myApplType.ParentCategory.ApplicationTypeCategoryKey = nCategoryKey;

                    // Call the function to add a record
                    myApplType.BeginTransaction();
                    // Add runs inside the transaction, and a failure rolls back below.
                    result = myApplType.Add();
                    // Only a successful add is committed and followed by a tree reload.
                    if (result.IsSuccess)
                    {
                        // Commit the transaction
                        myApplType.CommitTransaction();

                        // Re load the tree control with the new member added!
                        result = this.PopulateChildNodes(sNodeId);
                    }
                    else
                    {
                        // The failed add result is returned after the rollback.
                        myApplType.RollBackTransaction();
                        // The message is shown after the rollback.
                        this.OpenMessageBox("Failed to add a new application type category.");
                    }
                }

                //reset the current page
                this.SaveStateValue("CurrentPage", "ApplicationTypeCat.aspx");
            }
            catch (Exception ex)
            {
                // The tree reload runs inside the try, so its exceptions are also shown here.
                this.OpenErrorBox(ex);
            }

            // This returns either the reload result or the add failure.
            return result;
        }
        #endregion
         
        /// <summary>Raise the save category event.</summary>
        public Result OnSaveCategory()
        {
            // Handles the save button on the category page. It blocks duplicate names and
            // otherwise closes the modal with the action name for the current mode.
            Result result = Result.Success;

            try
            {
                //validate if the category exists
                IApplicationTypeCategory myApplTypeCategory = (IApplicationTypeCategory)ServerApplication.NewComponent("Welririx.CDR.Building.ApplicationTypeCategory", null, this.CurrentUser);

                // The name is read from the ebCatName edit box; a null value makes Trim throw, and
                // the error box below reports it.
                string strCatName = (string)this.GetControlValue("ebCatName");
                strCatName = strCatName.Trim();
                // A separate component is used for the name lookup, so the shared edit component
                // keeps the user's values.
                if (myApplTypeCategory != null)
                {
                    // Setting only the name makes Load look the category up by name.
                    myApplTypeCategory.CategoryName = strCatName;

                    // The lookup result is kept in result, so it is also what the method returns
                    // when the duplicate check passes in Add mode.
                    result = myApplTypeCategory.Load();

                    // A name counts as a duplicate only when a stored category has it and its key
                    // differs from the component being edited. So keeping the name of category 5
                    // finds key 5 and passes, while picking a name used by key 8 is blocked.
                    if (result.IsSuccess && result != Result.NoDataFound && myApplTypeCategory.ApplicationTypeCategoryKey != ((IApplicationTypeCategory)this.CompList.GetByID(m_CatTypeCompId)).ApplicationTypeCategoryKey)
                    {
                        // The modal stays open with this message and the lookup result is
                        // returned.
                        this.OpenMessageBox("Category " + strCatName + " already exists.");
                        return result;
                    }
                }

                // CurrentMode was saved by OnAddCategory or OnUpdateCategory; the cast throws if
                // state holds nothing there.
                ApplicationPageMode nMode = (ApplicationPageMode)this.GetStateValue("CurrentMode");
                
                if (nMode == ApplicationPageMode.Update)
                {
                    // In Update mode the modal closes with "UpdateCategory", matching
                    // UpdateCategory above.
                    return this.CloseModalView("UpdateCategory");
                }
                else
                {
                    // In Add mode the modal closes with "SaveCategory", matching SaveCategory
                    // above.
                    result = this.CloseModalView("SaveCategory");
                }
            }
            catch (Exception ex)
            {
                this.OpenErrorBox(ex);
            }

            return result;
        }

        /// <summary>Raises the on add category event.</summary>
        public Result OnAddCategory()
        {
            // Prepares an empty category component and opens the category page in Add mode.
            Result result = Result.Success;

            try
            {
                // An existing component is reused and cleared, so the page starts empty for a new
                // category.
                IApplicationTypeCategory myType = (IApplicationTypeCategory)this.CompList.GetByID(m_CatTypeCompId);
                if (myType != null)
                {
                    //Clear the component so that we can add
                    myType.Clear();  
                }
                else
                {
                    // If none exists, one is created for the current user.
                    myType = (IApplicationTypeCategory)ServerApplication.NewComponent("Welririx.CDR.Building.ApplicationTypeCategory", null, this.CurrentUser);
                    if (myType != null)
                    {
                        // It is registered under m_CatTypeCompId only if creation succeeded.
                        this.CompList.Add(myType, m_CatTypeCompId);
                    }
                }

                // Set the state variable for current page
                this.SaveStateValue("CurrentPage", ApplicationCurrentPage.Category);
                // Set the state variable for current mode
                this.SaveStateValue("CurrentMode", ApplicationPageMode.Add);
                // open the modal
                result = this.OpenModalWindow(this.PagePath + "/BldgApplicationTypeCat.aspx", 450, 236, "Application Type Category");
            }
            catch (Exception ex)
            {
                // Exceptions from creating the component or opening the window are reported here.
                this.OpenErrorBox(ex);
            }

            return result;
        }
        #region SaveApplicationType
        /// <summary>
        /// SaveApplicationType function will save (add) application type
        /// </summary>
        public Result SaveApplicationType()
        {
            // This is the write step for a new application type. It adds the type, its status
            // codes and constraints, and its access group in one named transaction.
            Result result = Result.Success;

            try
            {
                // If there is no tree selection, nothing is added and Success is returned.
                TreeSelectionState nodeState = this.GetControlValue(m_PROCESSMANAGER_TREE_ID) as TreeSelectionState;

                if (nodeState == null)
                {
                    return result;
                }

                string sNodeId = nodeState.ActionNodeId;
                int nCategoryKey;
                // The root node maps to category key 1; any other node is parsed from "<key>@AT".
                if (sNodeId == m_APPLICATIONTYPES_ID)
                {
                    nCategoryKey = 1;
                }
                else
                {
                    // "4@AT" gives parent category 4.
                    nCategoryKey = int.Parse(sNodeId.Substring(0, sNodeId.LastIndexOf("@AT")));
                }

                // Create the object to update based upon form data
                IApplicationType myApplType = (IApplicationType)this.CompList.GetByID(m_AppTypeCompId);
                // The component was registered under m_AppTypeCompId before the modal opened; if
                // it is missing, the else branch below reports it.
                if (myApplType != null)
                {
                    // The new type is placed under the category of the acted-on node.
                    myApplType.ApplicationTypeCategory.ApplicationTypeCategoryKey = nCategoryKey;
                    // new DateTime(1, 1, 1) equals DateTime.MinValue, the default of a DateTime
                    // that was never set.
                    DateTime nMinDate = new DateTime(1, 1, 1);
                    
                    // An unset effective date is replaced with today's server date before the add.
                    if (myApplType.EffectiveDate.CompareTo(nMinDate) == 0)
                    {
                        myApplType.EffectiveDate = ServerApplication.GetDateToday();
                    }

                    // Call the function to add a record            
                    myApplType.BeginTransaction("SaveApplicationType");
                    // The flag is set before any of the adds below run.
                    myApplType.ProcessCollectionsRecursively = true;

                    // Make sure the collection is empty
                    if (myApplType.FeeTypes.Count > 0) 
                    {
                        // The fee type collection is emptied, so the new type is added with no fee
                        // types.
                        myApplType.FeeTypes.Clear();
                    }

                    // Status codes are added first.
                    result = myApplType.AddStatusCodes();

                    if (result.IsSuccess)
                    {
                        // Constraints are added only if the status codes succeeded.
                        result = myApplType.AddConstraints();
                    }

                    if (result.IsSuccess)
                    {
                        // The type record itself is added only after the status codes and
                        // constraints succeeded; the first failure skips the remaining steps and
                        // goes to the rollback.
                        result = myApplType.Add();
                    }

                    if (result.IsSuccess)
                    {
                        // Creates an access group named after the new type, under
                        // m_ApplTypeParentAccessGroupKey, with members copied from
                        // m_ApplTypeSourceAccessGroupKey. If this fails, the whole type add is
                        // rolled back.
                        result += this.AddTypeAccessGroup(m_ApplTypeParentAccessGroupKey, m_ApplTypeSourceAccessGroupKey, myApplType.ApplicationType);

                        if (result.IsSuccess)
                        {// Commit the transaction ...
                            // The same transaction name "SaveApplicationType" is used to begin,
                            // commit and roll back.
                            myApplType.CommitTransaction("SaveApplicationType");

                            // Re load the tree control with the new member added!
                            result = this.PopulateChildNodes(sNodeId);
                        } 
                        else
                        {
                            // Rollback the transaction ...
                            myApplType.RollBackTransaction("SaveApplicationType");
                            // Reached when the type was added but its access group could not be
                            // created.
                            this.OpenMessageBox("Failed to create the specified application type.");
                        }
                    }
                    else
                    {
                        // Rollback the transaction ...
                        myApplType.RollBackTransaction("SaveApplicationType");
                        // Reached when the status codes, constraints or type add failed.
                        this.OpenMessageBox("Failed to create the specified application type.");
                    }
                }
                else
                {
                    // Shown when no application type component is registered in CompList.
                    this.OpenMessageBox("Failed to find Application Type Component in List");
                }

                // CurrentPage is set to ApplicationType on every path that reaches here, whether
                // the add succeeded or failed.
                this.SaveStateValue("CurrentPage", ApplicationCurrentPage.ApplicationType);
            }
            catch (Exception ex)
            {
                this.OpenErrorBox(ex);
            }

            return result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Creates a displayed access group named sGroupName under nParentGroupKey and copies group
        /// entries from nSourceGroupKey into it. When the parent does not load, no group is created
        /// and the parent load result is returned.
        /// </summary>
        private Result AddTypeAccessGroup(int nParentGroupKey, int nSourceGroupKey, string sGroupName)
        {
            Result result = Result.Success;
            try
            {
                // add the access group
                IAccessGroup myAccessGroup = (IAccessGroup)NewComponent("Welririx.Core.AccessControl.AccessGroup");
                if (myAccessGroup != null)
                {
                    // This id is filled by addAccessGrp through ref.
                    int AccessGroupId = 0;
                    myAccessGroup.AccessGroupParent.AccessGroupKey = nParentGroupKey;
                    // make sure the parent exists
                    result += myAccessGroup.AccessGroupParent.LoadByKey();
                    // A parent that loads but finds no row stops the work here and is not treated
                    // as a failure by this method.
                    if(result.IsSuccess && !result.IsNoDataFound)
                    {
                        // attach the new instance to the parent
                        myAccessGroup.AccessGroupName = sGroupName;
                        // The source key is recorded on the new group, and the same key drives the
                        // copy below.
                        myAccessGroup.SourceGroupKey = nSourceGroupKey;
                        // Add Display attribute true
                        myAccessGroup.Display = true;
                        // The group is added before the copy, so its AccessGroupKey is available
                        // as the copy target.
                        result += myAccessGroup.addAccessGrp(ref AccessGroupId);

                        if (result.IsSuccess)
                        {
                            //add the access members to the new group
                            IAccessGroupCollection myAccessGroupCollection = (IAccessGroupCollection)NewComponent("Welririx.Core.AccessControl.AccessGroupCollection");
                            if (myAccessGroupCollection != null)
                            {
                                int rowsAffected = 0;
                                // Copies entries from the source group into the new group;
                                // rowsAffected receives the count.
                                result += myAccessGroupCollection.CopyGroups(nSourceGroupKey, myAccessGroup.AccessGroupKey, ref rowsAffected);        
                            }
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown, and the result collected so far is returned.
                OpenErrorBox(ex);
            }
            return result;
        }

        /// <summary>
        /// Renames an access item and its access group to sNewName within the transaction
        /// "UpdateTypeAccessItem", committing only when both renames succeed.
        /// </summary>
        private Result UpdateTypeAccessGroup(int nAccessId, string sNewName)
        {
            Result result = Result.Success;
            try
            {
                // create a new access item component
                IAccessItem myAccessItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");
 
                // Nothing is renamed if the component cannot be created.
                if (myAccessItem != null)
                {
                    myAccessItem.AccessId = nAccessId;
                    // The item is loaded by id and then its group by key, so both records are
                    // present before they are changed.
                    myAccessItem.LoadByKey();
                    myAccessItem.AccessGroup.LoadByKey();
                    // Begin the transaction
                    myAccessItem.BeginTransaction("UpdateTypeAccessItem");
                    // change the nodes name
                    myAccessItem.AccessName = sNewName;
                    // The item is renamed first.
                    result += myAccessItem.Update();
                    if (result.IsSuccess)
                    {
                        // now rename the group to the new application type
                        myAccessItem.AccessGroup.AccessGroupName = sNewName;
                        // The group is renamed only after the item update succeeded.
                        result += myAccessItem.AccessGroup.UpdateAccessGroup();
                    }

                    if (result.IsSuccess)
                    {
                        // The commit covers both renames; any failure rolls back both.
                        myAccessItem.CommitTransaction("UpdateTypeAccessItem");
                    }
                    else
                    {
                        myAccessItem.RollBackTransaction("UpdateTypeAccessItem");
                    }
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            return result;
        }

        /// <summary>
        /// Renames the access group of an application type after its name is edited, or creates a
        /// group when the lookup fails with the code checked below.
        /// </summary>
        private Result UpdateApplicationTypeAccessGroup(ref IApplicationType ApplicationType)
        {
            Result result = Result.Success;
            try
            {
                if (ApplicationType != null)
                {
                    // Failures of the access id lookup go into hr rather than result, so only the
                    // create branch below can change what is returned.
                    Result hr = Result.Success;
                    // If the fresh component cannot be created, the id stays 0 and hr stays
                    // Success, so nothing is changed.
                    int applicationTypeAccessId = 0;
                    // Get a instance of the application type with its keys intact
                    IApplicationType myType = (IApplicationType)NewComponent(ApplicationTypeMoniker);
                    if (myType != null)
                    {
                        myType.ApplicationTypeKey = ApplicationType.ApplicationTypeKey;
                        myType.LoadByKey();
                        // load the access Id for the application type we are updating
                        applicationTypeAccessId = this.CurrentUser.GetAccessId("CDR/Building/Application Types/"
                                                                              + myType.ApplicationType + "/" + myType.ApplicationType, ref hr);
                    }

                    // The rename happens only when the lookup succeeded and returned a positive
                    // id.
                    if (hr.IsSuccess)
                    {
                        if(applicationTypeAccessId > 0)
                        {
                            // Example: a stored type "Permit" renamed to "Permits" looks up
                            // "CDR/Building/Application Types/Permit/Permit" and renames that item
                            // and its group to "Permits".
                            result += this.UpdateTypeAccessGroup(applicationTypeAccessId, ApplicationType.ApplicationType);
                        }                        
                    }
                    else
                    {
                        // if the application type cant be found, try the copy of the auto insert child type
                        if (hr.Code == 2934001L)
                        {
                            // try to add the new default access by copying the default type group
                            result += this.AddTypeAccessGroup(m_ApplTypeParentAccessGroupKey, m_ApplTypeSourceAccessGroupKey, ApplicationType.ApplicationType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown, and the result collected so far is returned.
                OpenErrorBox(ex);
            }
            return result;
        }
        #endregion

        #region Methods
        /// <summary>Deletes the type access group.</summary>
        private Result DeleteTypeAccessGroup(int accessId)
        {
            // Deletes the access group that an access item belongs to; the item itself is not
            // deleted here.
            Result result = Result.Success;

            try
            {
                // Ids of 1 or below, including 0, are skipped and Success is returned.
                if (accessId > 1)
                {
                    // delete the group of the access item
                    IAccessItem myItem = (IAccessItem)NewComponent("Welririx.Core.AccessControl.AccessItem");
                    if (myItem != null)
                    {
                        myItem.AccessId = accessId;
                        // Loads the item and then its group, so the group's key is known before
                        // the delete.
                        myItem.LoadByKey();
                        myItem.AccessGroup.LoadByKey();
                        // Only the group delete's result is added to the returned result.
                        result += myItem.AccessGroup.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown, and the result collected so far is returned.
                OpenErrorBox(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns false when the bill type is unknown, expired or from billing family 1, or when a
        /// change is blocked by existing fee types; on success it may also set the BillTypeKey of
        /// the shared application type.
        /// </summary>
        private bool ValidateBillType(string sBillType)
        {
            // Validation messages are added to result, but only bRet is returned to the caller.
            Result result = Result.Success;

            // bRet starts true, so it stays true if the BillType component cannot be created.
            bool bRet = true;

            // validate if the bill type exists
            IBillType myBillType = (IBillType)ServerApplication.NewComponent("Welririx.Billing.BillType", null, this.CurrentUser);
            if (myBillType != null)
            {
                // The query requires a matching name AND family not 1 AND (no expiry date OR
                // expiry after now).
                DBOperativeCollection DboCollAnd = new DBOperativeCollection();
                DBOperativeCollection DboCollOr = new DBOperativeCollection();
                // First set of AND conditions
                DboCollAnd.Add(new IDOperativeByCommonID("Billing",
                    "BillType.BillType", ComparisonOperator.Equals, sBillType));

                // Family Code should not be Zero Invoice or CCF(Billing.BillingFamily != 1)
                DboCollAnd.Add(new IDOperativeByCommonID("Billing",
                "BillType.BillingFamily", ComparisonOperator.NotEquals, 1));

                // 1st OR condition
                DboCollOr.Add(new IDOperativeByCommonID("Billing",
                    "BillType.ExpireDate", ComparisonOperator.GreaterThan, ServerApplication.GetDateNow()));

                // 2nd OR condition
                DboCollOr.Add(new IDOperativeByCommonID("Billing",
                    "BillType.ExpireDate", ComparisonOperator.IsNull, DBNull.Value));

                // Addd the ANDs and ORs individually
                DboCollAnd.Add(new IDOpNestCollection(DboCollOr, Concatinator.And, Concatinator.Or));
                // The two expiry conditions are nested as one OR group inside the AND list.
                result = myBillType.Load(DboCollAnd);

                if (result.IsSuccess)
                {
                    // A successful load with no matching row is treated as an invalid bill type
                    // below.
                    if (!result.IsNoDataFound)
                    {
                        //update bill type key
                        IApplicationType myApplType = (IApplicationType)this.CompList.GetByID(m_AppTypeCompId);
                        // With no application type component in CompList, a valid bill type passes
                        // without any key being stored.
                        if (myApplType != null)
                        {
                            // A key above 1 counts as an assigned bill type; 1 or less takes the
                            // found key directly.
                            if (myApplType.BillTypeKey > 1)
                            {
                                // Nothing changes when the found key equals the current one.
                                if (myApplType.BillTypeKey != myBillType.BillTypeKey)
                                {
                                    //Dont allow billtype changes when the fee types exists- since the fee types would have come from a different billtype
                                    if(myApplType.FeeTypes.Count > 0 && !this.IsCloningApplication )
                                    {
                                        // The change is refused while fee types exist, unless the
                                        // type is being cloned.
                                        this.OpenMessageBox("Cannot change bill type. Fee types are associated with this application type.");
                                        bRet = false;
                                    }
                                    else
                                        myApplType.BillTypeKey = myBillType.BillTypeKey;
                                }
                            }
                            else
                            {
                                // A type with no bill type assigned takes the found key.
                                myApplType.BillTypeKey = myBillType.BillTypeKey;
                            }
                        }
                    }
                    else
                    {
                        // Reached when the query finds no bill type that matches all the
                        // conditions.
                        bRet = false;
                        // The message is shown against the ebBillType field.
                        result += this.SetValidationMessage("ebBillType", "Invalid bill type");
                    }
                }
                else
                {
                    // Reached when the bill type query itself fails.
                    bRet = false;
                    result += this.SetValidationMessage("ebBillType", "Invalid bill type");
                }
            }
            return bRet;
        }
        #endregion
        #region OnSaveApplicationType
        /// <summary>
        /// Save Application Type
        /// </summary>
        public Result OnSaveApplicationType()
        {
            // Handles the save button on the application type page. It validates the bill type and
            // name, then closes the modal with the action name for add, update or clone.
            Result result = Result.Success;

            try
            {
                // When the expiry formula box is empty, the formula is cleared on the shared
                // component so no old formula is kept.
                if (GetFormulaString("ebExpireDateFormula") == "")
                {
                    IApplicationType myAppType = (IApplicationType)this.CompList.GetByID(m_AppTypeCompId);
                    if (myAppType != null)
                    {
                        myAppType.ExpirationDateFormula.Clear();
                    }
                
                }
                // The bill type is checked only when the "CDR Billing" server license is
                // purchased.
                if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                {
                    string strBillType = (string)this.GetControlValue("ebBillType");
                    strBillType = strBillType.Trim();
                    if (!ValidateBillType(strBillType))
                    {
                        // If validation fails, the method returns Success with the modal still
                        // open and the message already shown.
                        return result;
                    }
                }
                
                // A null value from ebApplicationType makes Trim throw, and the catch below
                // reports it.
                string strAppType = (string)this.GetControlValue("ebApplicationType");
                strAppType = strAppType.Trim();

                // A separate component is used for the name lookup, so the edited component is
                // left alone.
                IApplicationType myType = (IApplicationType)ServerApplication.NewComponent(ApplicationTypeMoniker, null, this.CurrentUser);
                if (myType != null)
                {
                    // CurrentMode was saved when the page was opened and chooses between the
                    // update or clone path and the add path.
                    ApplicationPageMode nMode = (ApplicationPageMode)this.GetStateValue("CurrentMode");
                    if (nMode == ApplicationPageMode.Update)
                    {
                        // If the edited component is missing, nothing happens and Success is
                        // returned.
                        IApplicationType updateType = (IApplicationType)this.CompList.GetByID(m_AppTypeCompId);
                        if (updateType != null)
                        {
                            myType.ApplicationType = strAppType;
                            // The type is looked up by the new name; the result decides both
                            // duplicate checks below.
                            result = myType.Load();
                            //check if cloning
                            if (this.GetStateValue("Action") != null)
                            {
                                //make sure that the appliation type does not exist get null
                                if (result != Result.NoDataFound)
                                {
                                    this.OpenMessageBox("Application type " + strAppType + " already exists.");
                                    return result;
                                }

                                //this will add the new app type and then call a new function
                                //in the updateapptype applet to clone all the existing record info
                                //to thew neww app type
                                //clear the action, since the multiple modal roundtrips will over write it
                                String sAction = Converter.CastToString(this.GetStateValue("Action"));
                                this.SaveStateValue("Action", null);
                                // Only "Clone" closes the modal; any other Action value falls
                                // through and returns the lookup result with the modal still open.
                                if (sAction.Equals("Clone"))
                                    return this.CloseModalView("CloneApplicationType");
                            }
                            else
                            {
                                // make sure no other application type already uses this name
                                if (result != Result.NoDataFound && myType.ApplicationTypeKey != updateType.ApplicationTypeKey)
                                {
                                    this.OpenMessageBox("Application type " + strAppType + " already exists.");
                                    return result;
                                }
                                // The responsible account holder from the drop-down is parsed into
                                // CDRRespAccountHolder and stored on the edited component before
                                // the modal closes.
                                updateType.RespAccountHolder = EnumerationUtil.GetValue<CDRRespAccountHolder>((string)this.GetControlValue(RespAccountHolderDDBCtrlId));
                                // The modal closes with "UpdateApplicationType" after the name
                                // check passes.
                                return this.CloseModalView("UpdateApplicationType");
                            }
                        }
                    }
                    else
                    {
                        // In Add mode any stored type with the same name counts as a duplicate.
                        myType.ApplicationType = strAppType;
                        result = myType.Load();

                        // IsSuccess and not NoDataFound together mean a stored type already has
                        // this name.
                        if (result.IsSuccess && result != Result.NoDataFound)
                        {
                            this.OpenMessageBox("Application type " + strAppType + " already exists.");
                            return result;
                        }
                        ((IApplicationType)this.CompList.GetByID(m_AppTypeCompId)).RespAccountHolder = EnumerationUtil.GetValue<CDRRespAccountHolder>((string)this.GetControlValue(RespAccountHolderDDBCtrlId));
                        // Before closing, the account holder is written to the component that
                        // SaveApplicationType will add; the modal then closes with
                        // "SaveApplicationType".
                        result = this.CloseModalView("SaveApplicationType");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from reading the controls or state are reported here, and the result
                // so far is returned.
                this.OpenErrorBox(ex);
            }

            return result;
        }
        #endregion
    }
}
