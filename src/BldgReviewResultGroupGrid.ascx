<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbReviewResultGroupLink" runat="server" Text="Review Results">
  <wx:Grid id="grReviewResultGroupLink" runat="server" Bind="ReviewResultGroupLinkCollection" KeyColumn="gcReviewResult" AllowAdd="true" AllowDelete="true" DeleteRule="OnDeleteReviewResultGroupLink" SortColumn="gcReviewResult">
    <wx:GridColumn id="gcReviewResult" runat="server" Caption="Result" Bind="ReviewResultGroupLink.ReviewResult.Code" MaxSize="10" LookupRule="OnReviewResPopup" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ReviewResultGroupLink.ReviewResult.Description" ReadOnly="true" />
  </wx:Grid>
</wx:GroupBox>
