<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbInspectionResultGroupLink" runat="server" Text="Inspection Results">
  <wx:Grid id="grInspectionResultGroupLink" runat="server" Bind="InspectionResultGroupLinkCollection" KeyColumn="gcInspectionResult" AllowAdd="true" AllowDelete="true" DeleteRule="OnDeleteInspectionResultGroupLink" SortColumn="gcInspectionResult">
    <wx:GridColumn id="gcInspectionResult" runat="server" Caption="Result" Bind="InspectionResultGroupLink.InspectionResult.Code" MaxSize="10" LookupRule="OnInspectionResPopup" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="InspectionResultGroupLink.InspectionResult.Description" ReadOnly="true" />
  </wx:Grid>
</wx:GroupBox>
