<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbInspectionTypeGroupLink" runat="server" Text="Inspection Types">
  <wx:NavigationBar id="nbInspectionTypeGroupLink" runat="server" Buttons="Add Inspection Types|OnInspectionTypePopup" />
  <wx:Grid id="grInspectionTypeGroupLink" runat="server" Bind="InspectionTypeGroupLinkCollection" KeyColumn="gcInspectionTypeKey" AllowDelete="true" DeleteRule="OnDeleteInspectionTypeGroupLink" SortColumn="gcInspectionType">
    <wx:GridColumn id="gcInspectionType" runat="server" Caption="Inspection Type" Bind="InspectionTypeGroupLink.InspectionType.Code" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="InspectionTypeGroupLink.InspectionType.Description" />
    <wx:GridColumn id="gcApplicationType" runat="server" Caption="Application Type" Bind="InspectionTypeGroupLink.InspectionType.ApplicationType.ApplicationType" />
    <wx:GridColumn id="gcInspectionTypeKey" runat="server" Bind="InspectionTypeGroupLink.InspectionType.InspectionTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
