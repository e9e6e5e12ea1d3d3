<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbReviewDetails" runat="server" Text="Review Details">
  <wx:Button id="btnCreateDetailType" runat="server" Text="Create Detail Type" Rule="OnCreateReviewDetailType" />
  <wx:Grid id="gridReviewDetails" runat="server" Bind="ReviewDetailTypes" KeyColumn="gcKey" AllowDelete="true" DeleteRule="OnDeleteReviewDetailType" OnDoubleClickRuleId="OnEditReviewDetailType" SortColumn="gcOrder">
    <wx:GridColumn id="gcReviewType" runat="server" Caption="Review Type" Bind="ReviewDetailType.ReviewType.Code" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ReviewDetailType.Description" />
    <wx:GridColumn id="gcOrder" runat="server" Caption="Order" Bind="ReviewDetailType.DisplayOrder" />
    <wx:GridColumn id="gcStartup" runat="server" Caption="Start-up" Bind="ReviewDetailType.IsShownInStartApplication" />
    <wx:GridColumn id="gcEffectiveDate" runat="server" Caption="Effective" Bind="ReviewDetailType.EffectiveDate" Format="DateTime" />
    <wx:GridColumn id="gcExpireDate" runat="server" Caption="Expires" Bind="ReviewDetailType.ExpireDate" Format="DateTime" />
    <wx:GridColumn id="gcCondition" runat="server" Caption="Condition" Bind="ReviewDetailType.AddOnConditionFormula.HandlerDisplayName" />
    <wx:GridColumn id="gridColumn5" runat="server" Caption="Add-on Milestone" Bind="ReviewDetailType.AddOnProcessState.Code" Visible="true" />
    <wx:GridColumn id="gcClassName" runat="server" Caption="Page Class" Bind="ReviewDetailType.ClassName" />
    <wx:GridColumn id="gcKey" runat="server" Bind="ReviewDetailType.ReviewDetailTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
