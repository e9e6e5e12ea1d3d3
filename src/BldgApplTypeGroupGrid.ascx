<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbApplTypeGroupLink" runat="server" Text="Application Types">
  <wx:Grid id="grApplTypeGroupLink" runat="server" Bind="ApplTypeGroupLinkCollection" KeyColumn="gcApplTypeKey" AllowAdd="true" AllowDelete="true" DeleteRule="OnDeleteApplTypeGroupLink" SortColumn="gcApplType">
    <wx:GridColumn id="gcApplType" runat="server" Caption="Application Type" Bind="ApplTypeGroupLink.ApplicationType.ApplicationType" MaxSize="50" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ApplTypeGroupLink.ApplicationType.Description" ReadOnly="true" />
    <wx:GridColumn id="gcApplTypeKey" runat="server" Bind="ApplTypeGroupLink.ApplicationType.ApplicationTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
