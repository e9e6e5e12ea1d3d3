<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbApplWorkGroupLink" runat="server" Text="Work Groups">
  <wx:Grid id="grApplWorkGroupLink" runat="server" Bind="ApplWorkGroupLinkCollection" KeyColumn="gcApplWorkGroupKey" AllowAdd="true" AllowDelete="true" DeleteRule="OnDeleteApplWorkGroupLink" SortColumn="gcApplType">
    <wx:GridColumn id="gcApplType" runat="server" Caption="Work Group" Bind="ApplWorkGroupLink.ApplWorkGroup.Name" MaxSize="50" LookupRule="OnWorkGroupPopup" />
    <wx:GridColumn id="gcApplWorkGroupKey" runat="server" Bind="ApplWorkGroupLink.ApplWorkGroup.FilterGroupKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
