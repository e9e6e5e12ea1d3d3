<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbReviewTypes" runat="server" Text="Review Types">
  <wx:Button id="btnAddReviewType" runat="server" Text="Add Review Type" Rule="OnFeeReviewTypePopup" For="gridFeeTypeReview" />
  <wx:Grid id="gridFeeTypeReview" runat="server" Bind="FeeType.ReviewTypes" KeyColumn="gcKey" SortColumn="gcCode">
    <wx:GridColumn id="gcCode" runat="server" Caption="Review Type" Bind="ReviewType.Code" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ReviewType.Description" />
    <wx:GridColumn id="gcKey" runat="server" Bind="ReviewType.ReviewTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
