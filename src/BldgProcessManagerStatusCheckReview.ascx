<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%-- The first column takes the key of the type picked in the review type pick-list. --%>
<wx:Grid id="gCheckTypeReview" runat="server" Bind="ProcessStateStatusCheck.ProcessStateReviewStatusChecks" KeyColumn="gcKey" AllowAdd="true" AllowEdit="true" AllowDelete="true"
  DeleteRule="OnCheckTypeGridDelete">
  <wx:GridColumn id="gcReviewTypeKey" runat="server" Bind="ReviewType.ReviewTypeKey" HideAlways="true" />
  <wx:GridColumn id="gcReviewType" runat="server" Caption="Review Type" Bind="ReviewType.Code" MaxSize="10" LookupRule="OnBuildingProcessStateCheckTypesPopup" />
  <wx:GridColumn id="gcReviewResult" runat="server" Caption="Review Result" Bind="ReviewResult.Code" MaxSize="10" />
  <wx:GridColumn id="gcKey" runat="server" Bind="ProcessStateReviewStatusCheckKey" HideAlways="true" />
</wx:Grid>
