<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbReviewTypeGroupLink" runat="server" Text="Review Types">
  <wx:NavigationBar id="nbReviewTypeGroupLink" runat="server" Buttons="Add Review Types|OnReviewTypePopup" />
  <wx:Grid id="grReviewTypeGroupLink" runat="server" Bind="ReviewTypeGroupLinkCollection" KeyColumn="gcReviewTypeKey" AllowDelete="true" DeleteRule="OnDeleteReviewTypeGroupLink" SortColumn="gcReviewType">
    <wx:GridColumn id="gcReviewType" runat="server" Caption="Review Type" Bind="ReviewTypeGroupLink.ReviewType.Code" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ReviewTypeGroupLink.ReviewType.Description" />
    <wx:GridColumn id="gcApplicationType" runat="server" Caption="Application Type" Bind="ReviewTypeGroupLink.ReviewType.ApplicationType.ApplicationType" />
    <wx:GridColumn id="gcReviewTypeKey" runat="server" Bind="ReviewTypeGroupLink.ReviewType.ReviewTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
