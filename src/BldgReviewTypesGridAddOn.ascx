<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%-- gcKey and gcProcessStateKey are bound with the class name in front: the grid shows them, while the rules' SetProperty
     leaves them alone (an empty key on a new row, or the stored milestone on an edited one, would hide the milestone picked by code). --%>
<wx:GroupBox id="gbReviewTypes" runat="server" Text="Review Types">
  <wx:Grid id="gridReviewTypes" runat="server" Bind="ReviewType" KeyColumn="gcKey" SortColumn="gcType" AllowAdd="true" AllowEdit="true" AllowDelete="true"
    AddRule="OnCreateReviewType" UpdateRule="OnEditReviewType" DeleteRule="OnDeleteReviewType">
    <wx:GridColumn id="gcType" runat="server" Caption="Code" Bind="Code" MaxSize="10" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="Description" />
    <wx:GridColumn id="gcProcessState" runat="server" Caption="Add-On Milestone" Bind="AddOnProcessState.Code" LookupRule="ProcessStatePopup" />
    <wx:GridColumn id="gcDepartment" runat="server" Caption="Department" Bind="Department.Code" MaxSize="10" />
    <wx:GridColumn id="gcCondition" runat="server" Caption="Add-On Condition" Bind="AddOnConditionFormula.HandlerDisplayName" LookupRule="OnReviewConditionRule" />
    <wx:GridColumn id="gcAssignGroupFormula" runat="server" Caption="Assignment Group" Bind="AssignmentGroupFormula.HandlerDisplayName" LookupRule="OnAssignmentGroupFormulaPopup" />
    <wx:GridColumn id="gcKey" runat="server" Bind="ReviewType.ReviewTypeKey" HideAlways="true" />
    <wx:GridColumn id="gcProcessStateKey" runat="server" Bind="ReviewType.AddOnProcessState" HideAlways="true" />
    <wx:GridColumn id="gcConditionKey" runat="server" Bind="AddOnConditionFormula.HandlerKey" HideAlways="true" />
    <wx:GridColumn id="gcAssignGroupFormulaKey" runat="server" Bind="AssignmentGroupFormula.HandlerKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
