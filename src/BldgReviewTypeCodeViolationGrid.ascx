<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbReviewTypeCVGrps" runat="server" Text="Review Type Code Violation Groups">
  <wx:Grid id="grReviewTypeCVGrps" runat="server" Bind="ReviewTypeCodeViolationGroup" KeyColumn="gcKey" SortColumn="gcReviewType" AllowAdd="true" AllowEdit="true"
    AddRule="ReviewCVGrpAdd" UpdateRule="ReviewCVGrpUpdate">
    <wx:GridColumn id="gcReviewType" runat="server" Caption="Review Type" Bind="ReviewType.Code" MaxSize="10" LookupRule="CVReviewTypePopup" />
    <wx:GridColumn id="gcCVGrp" runat="server" Caption="Code Violation Group" Bind="CodeViolationGroup.Code" MaxSize="10" />
    <wx:GridColumn id="gcEffDate" runat="server" Caption="Effective" Bind="EffectiveDate" Format="DateTime" />
    <wx:GridColumn id="gcExpDate" runat="server" Caption="Expire" Bind="ExpireDate" Format="DateTime" />
    <wx:GridColumn id="gcKey" runat="server" Bind="ReviewTypeCodeViolationGroupKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
