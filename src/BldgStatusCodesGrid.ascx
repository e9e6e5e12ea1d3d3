<%@ Control Language="C#" Inherits="Welririx.CDR.Building.BldgStatusCodesGrid" %>
<%-- The key is the code: the add rule reads it from the new row, the delete rule gets it as the deleted key. --%>
<wx:GroupBox id="gbStatusCodes" runat="server" Text="Status Codes">
  <wx:Grid id="gStatusCodes" runat="server" Bind="ApplType.StatusCodes" KeyColumn="gcCode" SortColumn="gcCode" AllowAdd="true" AllowDelete="true"
    AddRule="OnAddStatusCode" DeleteRule="OnDeleteStatusCode">
    <wx:GridColumn id="gcCode" runat="server" Caption="Status Code" Bind="StatusCode.Code" MaxSize="10" LookupRule="OnStatusCodePopup" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="StatusCode.Description" ReadOnly="true" />
  </wx:Grid>
</wx:GroupBox>
