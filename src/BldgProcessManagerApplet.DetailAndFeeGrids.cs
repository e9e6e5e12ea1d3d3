/*
 * Responds to tree-node selections in the process manager by building review, inspection and fee
 * data and swapping the matching grid control into the "uccTypes" area. It also adds the four
 * fee-category child nodes under application-type and process-state nodes. Each handler recovers
 * numeric keys from the selected node's ID string, so the ID layouts written by the Add*Node
 * methods must match the parsing done by the Load*FeeGrid methods. Detail collections are
 * registered in CompList, and the application-type component is fetched from CompList under
 * m_AppTypeCompId; this is how the swapped-in grids and the popup handlers share state. The
 * remaining handlers react to fee setup page events: choosing a minimum-balance editor, showing
 * billing-only controls, picking the at-cost grid, and opening inspection or review type popups.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Collections;
using Welririx.Core.Validations;
using Welririx.CDR;
using Welririx.CDR.Building;
using Welririx.CDR.Building.Addon;
using Welririx.CDR.Building.Attributes;

using Welririx.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Views;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Security;

using CDRCommonApplet;

namespace Welririx.CDR.Building
{
    /// <summary>
    /// Summary description for BldgProcessManagerApplet.
    /// </summary>
    public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
    {
        /// <summary>
        /// Populated the detail grid and displayed the AddOn page for the poup page.
        /// </summary>
        /// <param name="nodeID">The ID of the selected node in the tree.</param>
        /// <param name="bHandled">State that determines if the controls need to be loaded.</param>
        private void LoadReviewDetailsGrid(string nodeID, out bool bHandled)
        {
            // Set before the try, so the caller sees the node as handled even when loading throws.
            // It is also true when the ID has neither known suffix and nothing is loaded.
            bHandled = true;

            try
            {
                IReviewDetailTypeCollection iReviewDetailTypeCol = null;

                // Node IDs here are the review-details prefix, a numeric key, then a suffix that
                // says whether the key is an application type or a process state. The suffix picks
                // the branch and the page that is swapped in.
                if (nodeID.EndsWith(m_ApplicationTypeNodeSuffix))
                {
                    if (iReviewDetailTypeCol == null)
                    {
                        // A new collection is created on each selection and registered in CompList
                        // under m_REVIEWDETAILTYPECOLLECTION_ID, so components that look it up by
                        // that ID can find the rows to show.
                        iReviewDetailTypeCol = (IReviewDetailTypeCollection)NewComponent(ReviewDetailTypeCollectionMoniker);
                        if (iReviewDetailTypeCol != null)
                        {
                            CompList.Add(iReviewDetailTypeCol, m_REVIEWDETAILTYPECOLLECTION_ID);
                        }
                    }

                    // Cleared before filling, so only the detail types of the selected node end up
                    // in the collection.
                    iReviewDetailTypeCol.Clear();

                    // The key is the text between prefix and suffix. For a 3-character prefix, a
                    // 3-character suffix and an ID of length 9, Substring(3, 9 - 3 - 3) reads the
                    // 3 characters at positions 3 to 5. A non-numeric middle makes int.Parse
                    // throw, which the catch turns into an error box.
                    int iApplicationTypeKey = int.Parse(nodeID.Substring(m_ReviewDetailsNodePrefix.Length, nodeID.Length - m_ReviewDetailsNodePrefix.Length - m_ApplicationTypeNodeSuffix.Length));

                    IApplicationType iApplType = (IApplicationType)NewComponent(ApplicationTypeMoniker);
                    iApplType.PrimaryKey = iApplicationTypeKey;
                    // LoadByKey fills the application type from the key just set, so its
                    // ReviewTypes can be walked below.
                    iApplType.LoadByKey();
                    
                    // Flattens the detail types of every review type on the application type into
                    // one list, so the grid shows them all without grouping by review type.
                    foreach (IReviewType iReviewType in iApplType.ReviewTypes)
                    {
                        foreach(IReviewDetailType iReviewDetailsType in iReviewType.ReviewDetailTypes)
                            iReviewDetailTypeCol.Add(iReviewDetailsType);
                    }

                    CmdSwapView swap;
                    // The application-type branch shows the ReviewDetailsATPage control in the
                    // "uccTypes" area.
                    SwapView("uccTypes", this.PagePath + ReviewDetailsATPage, out swap);
                }
                else if (nodeID.EndsWith(m_ProcessStateNodeSuffix))
                {
                    // Records the details group display text under the PROCESSSTATE key before the
                    // view swap.
                    this.SaveStateValue("PROCESSSTATE", m_DetailsGroupNodeDisplayText);
                    if (iReviewDetailTypeCol == null)
                    {
                        iReviewDetailTypeCol = (IReviewDetailTypeCollection)NewComponent(ReviewDetailTypeCollectionMoniker);
                        if (iReviewDetailTypeCol != null)
                        {
                            CompList.Add(iReviewDetailTypeCol, m_REVIEWDETAILTYPECOLLECTION_ID);
                        }
                    }

                    iReviewDetailTypeCol.Clear();

                    // Same key extraction as the application-type branch, but the process-state
                    // suffix length is subtracted instead.
                    int iProcessStateKey = int.Parse(nodeID.Substring(m_ReviewDetailsNodePrefix.Length, nodeID.Length - m_ReviewDetailsNodePrefix.Length - m_ProcessStateNodeSuffix.Length));

                    IApplicationProcessState iProcState = (IApplicationProcessState)NewComponent(ProcessStateMoniker);
                    iProcState.PrimaryKey = iProcessStateKey;
                    iProcState.LoadByKey();

                    // Same flattening as the application-type branch, but over the review types
                    // attached to the loaded process state.
                    foreach (IReviewType iReviewType in iProcState.ReviewTypes)
                    {
                        foreach (IReviewDetailType iReviewDetailsType in iReviewType.ReviewDetailTypes)
                            iReviewDetailTypeCol.Add(iReviewDetailsType);
                    }

                    CmdSwapView swap;
                    // The process-state branch swaps in ReviewDetailsPSPage, while both branches
                    // fill the collection registered under the same ID.
                    SwapView("uccTypes", this.PagePath + ReviewDetailsPSPage, out swap);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user rather than rethrown; bHandled is already true at
                // this point.
                OpenErrorBox(ex);
            }

        }

        /// <summary>
        /// Populated the detail grid and displayed the AddOn page for the poup page.
        /// </summary>
        /// <param name="nodeID">The ID of the selected node in the tree.</param>
        /// <param name="bHandled">State that determines if the controls need to be loaded.</param>
        private void LoadInspectionDetailsGrid(string nodeID, out bool bHandled)
        {
            // Mirrors LoadReviewDetailsGrid step for step, using the inspection prefix, collection
            // ID, inspection types and inspection detail pages instead.
            bHandled = true;

            try
            {
                IInspectionDetailTypeCollection iInspectionDetailTypeCol = null;

                if (nodeID.EndsWith(m_ApplicationTypeNodeSuffix))
                {
                    if (iInspectionDetailTypeCol == null)
                    {
                        // Registered under m_INSPECTIONDETAILTYPECOLLECTION_ID, separately from
                        // the review collection, so the two detail lists do not overwrite each
                        // other in CompList.
                        iInspectionDetailTypeCol = (IInspectionDetailTypeCollection)NewComponent(InspectionDetailTypeCollectionMoniker);
                        if (iInspectionDetailTypeCol != null)
                        {
                            CompList.Add(iInspectionDetailTypeCol, m_INSPECTIONDETAILTYPECOLLECTION_ID);
                        }
                    }

                    iInspectionDetailTypeCol.Clear();

                    // Parsed with the inspection-details prefix length. An ID built with a
                    // different prefix would give a wrong substring or a parse error.
                    int iApplicationTypeKey = int.Parse(nodeID.Substring(m_InspectionDetailsNodePrefix.Length, nodeID.Length - m_InspectionDetailsNodePrefix.Length - m_ApplicationTypeNodeSuffix.Length));

                    IApplicationType iApplType = (IApplicationType)NewComponent(ApplicationTypeMoniker);
                    iApplType.PrimaryKey = iApplicationTypeKey;
                    iApplType.LoadByKey();

                    // Collects the detail types of every inspection type on the application type
                    // into one flat list.
                    foreach (IInspectionType iInspectionType in iApplType.InspectionTypes)
                    {
                        foreach(IInspectionDetailType iInspectionDetailType in iInspectionType.InspectionDetailTypes)
                            iInspectionDetailTypeCol.Add(iInspectionDetailType);
                    }

                    CmdSwapView swap;
                    SwapView("uccTypes", this.PagePath + InspectionDetailsATPage, out swap);
                }
                else if (nodeID.EndsWith(m_ProcessStateNodeSuffix))
                {
                    // Uses the same PROCESSSTATE key as the review branch, so the stored value
                    // reflects the most recent process-state selection of either kind.
                    this.SaveStateValue("PROCESSSTATE", m_DetailsGroupNodeDisplayText);
                    if (iInspectionDetailTypeCol == null)
                    {
                        iInspectionDetailTypeCol = (IInspectionDetailTypeCollection)NewComponent(InspectionDetailTypeCollectionMoniker);
                        if (iInspectionDetailTypeCol != null)
                        {
                            CompList.Add(iInspectionDetailTypeCol, m_INSPECTIONDETAILTYPECOLLECTION_ID);
                        }
                    }

                    iInspectionDetailTypeCol.Clear();

                    int iProcessStateKey = int.Parse(nodeID.Substring(m_InspectionDetailsNodePrefix.Length, nodeID.Length - m_InspectionDetailsNodePrefix.Length - m_ProcessStateNodeSuffix.Length));

                    IApplicationProcessState iProcState = (IApplicationProcessState)NewComponent(ProcessStateMoniker);
                    iProcState.PrimaryKey = iProcessStateKey;
                    iProcState.LoadByKey();

                    // Same flattening as above, but over the inspection types attached to the
                    // process state.
                    foreach (IInspectionType iInspectionType in iProcState.InspectionTypes)
                    {
                        foreach (IInspectionDetailType iInspectionDetailType in iInspectionType.InspectionDetailTypes)
                            iInspectionDetailTypeCol.Add(iInspectionDetailType);
                    }

                    CmdSwapView swap;
                    SwapView("uccTypes", this.PagePath + InspectionDetailsPSPage, out swap);
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

        }

        /// <summary>
        /// Adds the inspection code-violation category node first, and the review one only if that
        /// succeeded. It returns the first failing result, or success when both succeed.
        /// </summary>
        private Result PopulateCodeViolationGroup(string nodeID)
        {
            Result res = Result.Success;
            res = AddInspCodeViolationCategoryNode(nodeID);
            if (res.IsSuccess)
                res = AddReviewCodeViolationCategoryNode(nodeID);
            return res;
        }

        /// <summary>
        /// Adds an Initial Deposit child under an application-type or process-state node, only for
        /// users holding the edit-fee-type access right. Without that right nothing is added and
        /// success is still returned.
        /// </summary>
        private Result AddInitialDepositNode(int parentNodeKey, DetailsParentNodeType parentNodeType, string parentNodeID)
        {
            Result res = Result.Success;

            try
            {
                if (CurrentUser.HasAccess(EditFeeTypeAccessID))
                {
                    string newNodeID = null;
                    if (parentNodeType == DetailsParentNodeType.ProcessStateNode)
                    {
                        // A process-state parent ID is read as three leading characters, the
                        // process-state key up to the first '*', then the application-type key up
                        // to the first '@'. For "ABC12*7@..." this gives Substring(3, 5 - 3) =
                        // "12" and, with the '*' at index 5, Substring(6, 7 - 6) = "7".
                        int processStateKey = int.Parse(parentNodeID.Substring(3, parentNodeID.IndexOf("*") - 3));
                        int firstIndexofDot = parentNodeID.IndexOf("*") + 1;
                        int setupAppliTypeKey = int.Parse(parentNodeID.Substring(firstIndexofDot, parentNodeID.IndexOf("@") - firstIndexofDot));
                        // The child keeps both keys as prefix + "12*7" + process-state suffix.
                        // LoadInitialDepositFeeGrid splits this back at the '*' and the following
                        // '@'.
                        newNodeID = m_INITIALDEPOSITPREFIX + processStateKey.ToString() + "*" + setupAppliTypeKey.ToString() + m_ProcessStateNodeSuffix;

                    }
                    else if (parentNodeType == DetailsParentNodeType.ApplicationTypeNode)
                    {
                        // An application-type parent needs only the key passed in, giving prefix +
                        // key + application-type suffix.
                        newNodeID = m_INITIALDEPOSITPREFIX + parentNodeKey.ToString() + m_ApplicationTypeNodeSuffix;
                    }

                    TreeNodeWeb tnw = new TreeNodeWeb(newNodeID, m_InitialDeposit);
                    tnw.IconUrl = "none"; 
                    // Both commands are queued on the page in this order: the node is first added
                    // under parentNodeID, and then a no-more-nodes command is issued naming the
                    // new node.
                    Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, parentNodeID, tnw, false));
                    Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, newNodeID));
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a parse failure on a malformed parent ID, is shown in
                // an error box, and the method still returns Success.
                OpenErrorBox(ex);
            }
            return res;
        }

        /// <summary>
        /// Same steps as AddInitialDepositNode with the additional-deposit prefix and label, so its
        /// ID has the layout LoadAdditionalDepositFeeGrid parses.
        /// </summary>
        private Result AddAdditionalDepositNode(int parentNodeKey, DetailsParentNodeType parentNodeType, string parentNodeID)
        {
            Result res = Result.Success;

            try
            {
                if (CurrentUser.HasAccess(EditFeeTypeAccessID))
                {
                    string newNodeID = null;
                    if (parentNodeType == DetailsParentNodeType.ProcessStateNode)
                    {
                        int processStateKey = int.Parse(parentNodeID.Substring(3, parentNodeID.IndexOf("*") - 3));
                        int firstIndexofDot = parentNodeID.IndexOf("*") + 1;
                        int setupAppliTypeKey = int.Parse(parentNodeID.Substring(firstIndexofDot, parentNodeID.IndexOf("@") - firstIndexofDot));
                        newNodeID = m_ADDITIONALDEPOSITPREFIX + processStateKey.ToString() + "*" + setupAppliTypeKey.ToString() + m_ProcessStateNodeSuffix;

                    }
                    else if (parentNodeType == DetailsParentNodeType.ApplicationTypeNode)
                    {
                        newNodeID = m_ADDITIONALDEPOSITPREFIX + parentNodeKey.ToString() + m_ApplicationTypeNodeSuffix;
                    }

                    TreeNodeWeb tnw = new TreeNodeWeb(newNodeID, m_AdditionalDeposit);
                    tnw.IconUrl = "none";
                    Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, parentNodeID, tnw, false));
                    Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, newNodeID));
                }

            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            return res;
        }

        /// <summary>
        /// Same steps as AddInitialDepositNode with the at-cost prefix and label, matching the
        /// parsing in LoadAtCostFeeGrid.
        /// </summary>
        private Result AddAtCostNode(int parentNodeKey, DetailsParentNodeType parentNodeType, string parentNodeID)
        {
            Result res = Result.Success;

            try
            {
                if (CurrentUser.HasAccess(EditFeeTypeAccessID))
                {
                    string newNodeID = null;
                    if (parentNodeType == DetailsParentNodeType.ProcessStateNode)
                    {
                        int processStateKey = int.Parse(parentNodeID.Substring(3, parentNodeID.IndexOf("*") - 3));
                        int firstIndexofDot = parentNodeID.IndexOf("*") + 1;
                        int setupAppliTypeKey = int.Parse(parentNodeID.Substring(firstIndexofDot, parentNodeID.IndexOf("@") - firstIndexofDot));
                        newNodeID = m_ATCOSTPREFIX + processStateKey.ToString() + "*" + setupAppliTypeKey.ToString() + m_ProcessStateNodeSuffix;

                    }
                    else if (parentNodeType == DetailsParentNodeType.ApplicationTypeNode)
                    {
                        newNodeID = m_ATCOSTPREFIX + parentNodeKey.ToString() + m_ApplicationTypeNodeSuffix;
                    }

                    TreeNodeWeb tnw = new TreeNodeWeb(newNodeID, m_AtCost);
                    tnw.IconUrl = "none";
                    Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, parentNodeID, tnw, false));
                    Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, newNodeID));
                }

            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            return res;
        }

        /// <summary>
        /// Same steps as AddInitialDepositNode with the regular prefix and label, matching the
        /// parsing in LoadRegularFeeGrid.
        /// </summary>
        private Result AddRegularNode(int parentNodeKey, DetailsParentNodeType parentNodeType, string parentNodeID)
        {
            Result res = Result.Success;

            try
            {
                if (CurrentUser.HasAccess(EditFeeTypeAccessID))
                {
                    string newNodeID = null;
                    if (parentNodeType == DetailsParentNodeType.ProcessStateNode)
                    {
                        int processStateKey = int.Parse(parentNodeID.Substring(3, parentNodeID.IndexOf("*") - 3));
                        int firstIndexofDot = parentNodeID.IndexOf("*") + 1;
                        int setupAppliTypeKey = int.Parse(parentNodeID.Substring(firstIndexofDot, parentNodeID.IndexOf("@") - firstIndexofDot));
                        newNodeID = m_REGULARPREFIX + processStateKey.ToString() + "*" + setupAppliTypeKey.ToString() + m_ProcessStateNodeSuffix;

                    }
                    else if (parentNodeType == DetailsParentNodeType.ApplicationTypeNode)
                    {
                        newNodeID = m_REGULARPREFIX + parentNodeKey.ToString() + m_ApplicationTypeNodeSuffix;
                    }

                    TreeNodeWeb tnw = new TreeNodeWeb(newNodeID, m_Regular);
                    tnw.IconUrl = "none";
                    Page.AddCommand(new CmdAddTreeNode(m_PROCESSMANAGER_TREE_ID, parentNodeID, tnw, false));
                    Page.AddCommand(new CmdNoMoreTreeNodes(m_PROCESSMANAGER_TREE_ID, newNodeID));
                }

            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            return res;
        }

        /// <summary>
        /// Populated the detail grid and displayed the Fee Detail Initial Deposit page.
        /// </summary>
        /// <param name="nodeID">The ID of the selected node in the tree.</param>
        /// <param name="bHandled">State that determines if the controls need to be loaded.</param>
        private void LoadInitialDepositFeeGrid(string nodeID, out bool bHandled)
        {
            // Works on the shared application-type component from CompList rather than a new one.
            // If that component is absent nothing loads, but bHandled is still set to true at the
            // end.
            try
            {
                IApplicationType iApplicationType = null;

                iApplicationType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                if (iApplicationType != null)
                {
                    // Cleared first so values from a previously selected node do not carry into
                    // this load.
                    iApplicationType.Clear();
                    if (nodeID.EndsWith(m_ApplicationTypeNodeSuffix))
                    {
                        // Application-type branch: the key sits between the initial-deposit prefix
                        // and the application-type suffix, and is parsed as in
                        // LoadReviewDetailsGrid.
                        int iApplTypeKey = int.Parse(nodeID.Substring(m_INITIALDEPOSITPREFIX.Length, nodeID.Length - m_INITIALDEPOSITPREFIX.Length - m_ApplicationTypeNodeSuffix.Length));

                        iApplicationType.ApplicationTypeKey = iApplTypeKey;
                        // LoadByKey runs after ApplicationTypeKey is set, and the fee types are
                        // loaded separately afterwards for the grid.
                        iApplicationType.LoadByKey();
                        iApplicationType.FeeTypes.Load();

                        CmdSwapView swap;
                        SwapView("uccTypes", this.PagePath + "/BldgInitialDepositTypesGrid.ascx", out swap);
                        bHandled = true;
                    }
                    else if (nodeID.EndsWith(m_ProcessStateNodeSuffix))
                    {
						// Process-state branch: the ID from AddInitialDepositNode is prefix,
						// process-state key, '*', application-type key, then the suffix. With a
						// 3-character prefix followed by "12*7@", the first key is Substring(3, 5
						// - 3) = "12", and the second runs from index 6 up to the '@', giving "7".
						int iprocessStateKey = int.Parse(nodeID.Substring(m_INITIALDEPOSITPREFIX.Length, nodeID.IndexOf("*") - m_INITIALDEPOSITPREFIX.Length));
                        
						int firstIndexofDot = nodeID.IndexOf("*") + 1;

						int applTypeKey = int.Parse(nodeID.Substring(firstIndexofDot, nodeID.IndexOf("@") - firstIndexofDot));
                       
						iApplicationType.ApplicationTypeKey = applTypeKey;
                        iApplicationType.Load();
                        // AddOnProcessState is set before FeeTypes.Load so the fee-type load
                        // carries this process state. This branch swaps in the milestone version
                        // of the grid.
                        iApplicationType.FeeTypes.AddOnProcessState = iprocessStateKey;
                        iApplicationType.FeeTypes.Load();
                        CmdSwapView swap;
                        SwapView("uccTypes", this.PagePath + "/BldgInitialDepositTypesGridMileStone.ascx", out swap);
                        bHandled = true;
                    } 
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            // Always true on exit, whichever branch ran and whether or not an exception was shown.
            bHandled = true;
        }

        /// <summary>
        /// Populated the detail grid and displayed the Fee Detail Additional Deposit page.
        /// </summary>
        /// <param name="nodeID">The ID of the selected node in the tree.</param>
        /// <param name="bHandled">State that determines if the controls need to be loaded.</param>
        private void LoadAdditionalDepositFeeGrid(string nodeID, out bool bHandled)
        {
            // Same flow as LoadInitialDepositFeeGrid, with the additional-deposit prefix and the
            // additional-deposit grid controls.
            try
            {
                IApplicationType iApplicationType = null;

                iApplicationType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                if (iApplicationType != null)
                {
                    iApplicationType.Clear();
                    if (nodeID.EndsWith(m_ApplicationTypeNodeSuffix))
                    {
                        int iApplTypeKey = int.Parse(nodeID.Substring(m_ADDITIONALDEPOSITPREFIX.Length, nodeID.Length - m_ADDITIONALDEPOSITPREFIX.Length - m_ApplicationTypeNodeSuffix.Length));

                        iApplicationType.ApplicationTypeKey = iApplTypeKey;
                        iApplicationType.LoadByKey();
                        iApplicationType.FeeTypes.Load();

                        CmdSwapView swap;
                        SwapView("uccTypes", this.PagePath + "/BldgAdditionalDepositFeeTypeGrid.ascx", out swap);
                        bHandled = true;
                    }
                    else if (nodeID.EndsWith(m_ProcessStateNodeSuffix))
                    {
						// Process-state key read between the additional-deposit prefix and the
						// first '*'; the application-type key follows, up to the first '@'.
						int iprocessStateKey = int.Parse(nodeID.Substring(m_ADDITIONALDEPOSITPREFIX.Length, nodeID.IndexOf("*") - m_ADDITIONALDEPOSITPREFIX.Length));

						int firstIndexofDot = nodeID.IndexOf("*") + 1;

						int applTypeKey = int.Parse(nodeID.Substring(firstIndexofDot, nodeID.IndexOf("@") - firstIndexofDot));

						iApplicationType.ApplicationTypeKey = applTypeKey;
                        iApplicationType.Load();
                        // Must come before FeeTypes.Load, as in the initial-deposit handler.
                        iApplicationType.FeeTypes.AddOnProcessState = iprocessStateKey;
                        iApplicationType.FeeTypes.Load();
                        CmdSwapView swap;
                        SwapView("uccTypes", this.PagePath + "/BldgAdditionalDepositFeeTypeGridMileStone.ascx", out swap);
                        bHandled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            bHandled = true;
        }

        /// <summary>
        /// Populated the detail grid and displayed the Fee Detail At Cost page.
        /// </summary>
        /// <param name="nodeID">The ID of the selected node in the tree.</param>
        /// <param name="bHandled">State that determines if the controls need to be loaded.</param>
        private void LoadAtCostFeeGrid(string nodeID, out bool bHandled)
        {
            // Same flow as LoadInitialDepositFeeGrid, with the at-cost prefix and the at-cost grid
            // controls.
            try
            {
                IApplicationType iApplicationType = null;

                iApplicationType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                if (iApplicationType != null)
                {
                    iApplicationType.Clear();
                    if (nodeID.EndsWith(m_ApplicationTypeNodeSuffix))
                    {
                        int iApplTypeKey = int.Parse(nodeID.Substring(m_ATCOSTPREFIX.Length, nodeID.Length - m_ATCOSTPREFIX.Length - m_ApplicationTypeNodeSuffix.Length));

                        iApplicationType.ApplicationTypeKey = iApplTypeKey;
                        iApplicationType.LoadByKey();
                        iApplicationType.FeeTypes.Load();

                        CmdSwapView swap;
                        SwapView("uccTypes", this.PagePath + "/BldgAtCostFeeTypeGrid.ascx", out swap);
                        bHandled = true;
                    }
                    else if (nodeID.EndsWith(m_ProcessStateNodeSuffix))
                    {
					// Process-state key read between the at-cost prefix and the first '*', in the
					// layout written by AddAtCostNode.
					int iprocessStateKey = int.Parse(nodeID.Substring(m_ATCOSTPREFIX.Length, nodeID.IndexOf("*") - m_ATCOSTPREFIX.Length));
                        
						int firstIndexofDot = nodeID.IndexOf("*") + 1;

						int applTypeKey = int.Parse(nodeID.Substring(firstIndexofDot, nodeID.IndexOf("@") - firstIndexofDot));
                       
						iApplicationType.ApplicationTypeKey = applTypeKey;
                        iApplicationType.Load();
                        iApplicationType.FeeTypes.AddOnProcessState = iprocessStateKey;
                        iApplicationType.FeeTypes.Load();
                        CmdSwapView swap;
                        SwapView("uccTypes", this.PagePath + "/BldgAtCostFeeTypeGridMileStone.ascx", out swap);
                        bHandled = true;
                    } 
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            bHandled = true;
        }

        /// <summary>
        /// Populated the detail grid and displayed the Fee Detail Regular page.
        /// </summary>
        /// <param name="nodeID">The ID of the selected node in the tree.</param>
        /// <param name="bHandled">State that determines if the controls need to be loaded.</param>
        private void LoadRegularFeeGrid(string nodeID, out bool bHandled)
        {
            // Same flow as LoadInitialDepositFeeGrid, with the regular prefix and the regular fee
            // grid controls.
            try
            {
                IApplicationType iApplicationType = null;

                iApplicationType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
                if (iApplicationType != null)
                {
                    iApplicationType.Clear();
                    if (nodeID.EndsWith(m_ApplicationTypeNodeSuffix))
                    {
                        int iApplTypeKey = int.Parse(nodeID.Substring(m_REGULARPREFIX.Length, nodeID.Length - m_REGULARPREFIX.Length - m_ApplicationTypeNodeSuffix.Length));

                        iApplicationType.ApplicationTypeKey = iApplTypeKey;
                        iApplicationType.LoadByKey();
                        iApplicationType.FeeTypes.Load();

                        CmdSwapView swap;
                        SwapView("uccTypes", this.PagePath + "/BldgRegularFeeTypeGrid.ascx", out swap);
                        bHandled = true;
                    }
                    else if (nodeID.EndsWith(m_ProcessStateNodeSuffix))
                    {
						// Process-state key read between the regular prefix and the first '*', in
						// the layout written by AddRegularNode.
						int iprocessStateKey = int.Parse(nodeID.Substring(m_REGULARPREFIX.Length, nodeID.IndexOf("*") - m_REGULARPREFIX.Length));

						int firstIndexofDot = nodeID.IndexOf("*") + 1;

						int applTypeKey = int.Parse(nodeID.Substring(firstIndexofDot, nodeID.IndexOf("@") - firstIndexofDot));

						iApplicationType.ApplicationTypeKey = applTypeKey;
                        iApplicationType.Load();
                        iApplicationType.FeeTypes.AddOnProcessState = iprocessStateKey;
						iApplicationType.FeeTypes.Load();
						CmdSwapView swap;
                        SwapView("uccTypes", this.PagePath + "/BldgRegularFeeTypeGridMileStone.ascx", out swap);
                        bHandled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            bHandled = true;
        }

        /// <summary>
        /// Handles a change of the minimum-balance choice by scanning the posted control values for
        /// the first key ending in ddMinBalance. The key is matched by its suffix, so any prefix
        /// the key carries does not matter.
        /// </summary>
        public void OnFeeMinBalanceSelect()
        {
            string strKey = null;
            string strMinBal = null;

            IDictionaryEnumerator hashEnum;
            hashEnum = VContext.ControlValues.GetEnumerator();

            if (hashEnum != null)
            {
                while (hashEnum.MoveNext())
                {
                    strKey = hashEnum.Key.ToString();
                    if (strKey.EndsWith("ddMinBalance"))
                    {
                        // QtyDecimalValue swaps in the quantity editor and QtyCalculationID swaps
                        // in the formula editor. Any other value leaves uccMinBal unchanged, and
                        // the scan stops at the first matching key either way.
                        strMinBal = hashEnum.Value.ToString();
                        if (strMinBal.CompareTo("QtyDecimalValue") == 0)
                        {
                            SwapView("uccMinBal", this.PagePath + "/BldgFeeInitialValueMinBalanceQty.ascx");
                            return;
                        }
                        else if (strMinBal.CompareTo("QtyCalculationID") == 0)
                        {
                            SwapView("uccMinBal", this.PagePath + "/BldgFeeInitialValueMinBalanceFormula.ascx");
                            return;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares the initial deposit fee page. The result of DisableAddOn is folded into res,
        /// then the delinquency-exempt checkbox is shown only when the CDR Billing server license
        /// has been purchased.
        /// </summary>
        private Result InitialLoadInitialDepositFeeSetup(bool bAddOn)
        {
            Result res = Result.Success;
            res += DisableAddOn();

            if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                // The current page is cast to BldgFeeInitialDeposit; if the checkbox is not found
                // it keeps its existing visibility.
                BldgFeeInitialDeposit iPage = Page as BldgFeeInitialDeposit;
                CheckBox iCheckBoxDelinquencyExempt = (CheckBox)iPage.FindControl("cbDelinquencyExempt");
                if (iCheckBoxDelinquencyExempt != null)
                {
                    iCheckBoxDelinquencyExempt.Visible = true;
                }

            }
            return res;

        }

        /// <summary>
        /// Same steps as InitialLoadInitialDepositFeeSetup, but for the additional deposit page
        /// type.
        /// </summary>
        private Result InitialLoadAdditionalFeeSetup(bool bAddOn)
        {
            Result res = Result.Success;
            res += DisableAddOn();

            if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                BldgFeeAdditionalDeposit iPage = Page as BldgFeeAdditionalDeposit;
                CheckBox iCheckBoxDelinquencyExempt = (CheckBox)iPage.FindControl("cbDelinquencyExempt");
                if (iCheckBoxDelinquencyExempt != null)
                {
                    iCheckBoxDelinquencyExempt.Visible = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Disables the add-on controls, then picks the at-cost sub-grid from the fee type,
        /// combining both results into res.
        /// </summary>
        private Result InitialLoadAtCostFeeSetup(bool bAddOn)
        {
            Result res = Result.Success;
            res += DisableAddOn();
            res += SwapAtCostSetup();
            return res;
        }
    
        /// <summary>
        /// Reads the fee type component registered under m_FeeType, copies its UsedFor into
        /// ebUsedFor, and swaps in the inspection or review at-cost grid accordingly. Any other
        /// UsedFor value, or a missing fee type, leaves the sub-view as it is.
        /// </summary>
        public Result SwapAtCostSetup()
        {
            Result res = Result.Success;

            IFeeType iFeeType = (IFeeType)CompList.GetByID(m_FeeType);

            if (iFeeType != null)
            {
                res += SetControlValue("ebUsedFor", iFeeType.UsedFor);

                if (iFeeType.UsedFor == FeeTypeUsedFor.Inspection)
                {
                    SwapView("uccSwapInspectionReview", this.PagePath + "/BldgFeeAtCostInspectionGrid.ascx");
                }
                else if (iFeeType.UsedFor == FeeTypeUsedFor.Review)
                {
                    SwapView("uccSwapInspectionReview", this.PagePath + "/BldgFeeAtCostReviewGrid.ascx");
                }
            }
            return res;
        }

        /// <summary>
        /// Opens the inspection type popup with the parameters {true, application type key}, where
        /// the key comes from reloading the shared application-type component. On close the popup
        /// calls OnFeeInspectionReviewPopupClose, the same handler the review popup uses.
        /// </summary>
        public Result OnFeeInspectionTypePopup()
        {
            Result res = Result.Success;
            object[] parms = new object[2];
            parms[0] = true;

            IApplicationType iApplicationType = null;

            iApplicationType = (IApplicationType)CompList.GetByID(m_AppTypeCompId);
            iApplicationType.Load();

            parms[1] = iApplicationType.ApplicationTypeKey;

            if (iApplicationType != null)
            {
                VContext.Session[SessionPopupSource] = VContext.SourceID; //Setting the Session so that the result of the popup applet comes back to the correct page.
                // res carries the result of CallChildApplet back to the caller.
                res = CallChildApplet("Welririx.CDR.Building.BldgInspectionTypePopupApplet", new EventDelegate(OnFeeInspectionReviewPopupClose), parms);

            }

            return res;
        }

        /// <summary>
        /// Counterpart of OnFeeInspectionTypePopup that opens the review type popup, with the same
        /// parameter layout and close handler.
        /// </summary>
        public Result OnFeeReviewTypePopup()
        {
            Result res = Result.Success;
            object[] parms = new object[2];
            parms[0] = true;

            IApplicationType iApplicationType = null;

            iApplicationType = (IApplicationType)CompList.GetByID(m_AppTypeCompId); 
            iApplicationType.Load();
          
            parms[1] = iApplicationType.ApplicationTypeKey;

            if (iApplicationType != null)
            {
                VContext.Session[SessionPopupSource] = VContext.SourceID; //Setting the Session so that the result of the popup applet comes back to the correct page.
                // Uses the same close delegate as the inspection popup, so that handler receives
                // results from both popups.
                res = CallChildApplet("Welririx.CDR.Building.BldgReviewTypePopupApplet", new EventDelegate(OnFeeInspectionReviewPopupClose), parms);

            }

            return res;

        }
    }
}
