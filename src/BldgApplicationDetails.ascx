<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbApplicationDetails" runat="server" Text="Application Details">
  <wx:Button id="btnCreateDetailType" runat="server" Text="Create Detail Type" Rule="OnCreateApplicationDetailType" />
  <wx:Grid id="gridApplicationDetails" runat="server" Bind="ApplicationDetailTypes" KeyColumn="gcKey" AllowDelete="true" DeleteRule="OnDeleteApplicationDetailType" OnDoubleClickRuleId="OnEditApplicationDetailType" SortColumn="gcOrder">
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ApplicationDetailType.Description" />
    <wx:GridColumn id="gcOrder" runat="server" Caption="Order" Bind="ApplicationDetailType.DisplayOrder" />
    <wx:GridColumn id="gcStartup" runat="server" Caption="Start-up" Bind="ApplicationDetailType.IsShownInStartApplication" />
    <wx:GridColumn id="gcEffectiveDate" runat="server" Caption="Effective" Bind="ApplicationDetailType.EffectiveDate" Format="DateTime" />
    <wx:GridColumn id="gcExpireDate" runat="server" Caption="Expires" Bind="ApplicationDetailType.ExpireDate" Format="DateTime" />
    <wx:GridColumn id="gcCondition" runat="server" Caption="Condition" Bind="ApplicationDetailType.AddOnConditionFormula.HandlerDisplayName" />
    <wx:GridColumn id="gridColumn5" runat="server" Caption="Add-on Milestone" Bind="ApplicationDetailType.AddOnProcessState.Code" Visible="false" />
    <wx:GridColumn id="gcClassName" runat="server" Caption="Page Class" Bind="ApplicationDetailType.ClassName" />
    <wx:GridColumn id="gcKey" runat="server" Bind="ApplicationDetailType.ApplicationDetailTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
