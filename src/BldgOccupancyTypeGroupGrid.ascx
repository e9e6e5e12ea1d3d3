<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbOccupancyTypeGroupLink" runat="server" Text="Occupancy Types">
  <wx:Grid id="grOccupancyTypeGroupLink" runat="server" Bind="OccupancyTypeGroupLinkCollection" KeyColumn="gcOccupancyType" AllowAdd="true" AllowDelete="true" DeleteRule="OnDeleteOccupancyTypeGroupLink" SortColumn="gcOccupancyType">
    <wx:GridColumn id="gcOccupancyType" runat="server" Caption="Occupancy Type" Bind="OccupancyTypeGroupLink.OccupancyType.Code" MaxSize="10" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="OccupancyTypeGroupLink.OccupancyType.Description" ReadOnly="true" />
  </wx:Grid>
</wx:GroupBox>
