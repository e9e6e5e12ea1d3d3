<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head><title>Occupancy Types</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmFilterCodePopup" runat="server">
  <wx:NavigationBar id="nbFilterCodePopup" runat="server" Buttons="Search|OnSearch;Select|OnSelect;Clear|OnClear;Close|CloseModalView" />
  <wx:GroupBox id="gbSearch" runat="server" Text="Search Occupancy Types">
    <p>Code: <wx:EditBox id="ebCode" runat="server" MaxLength="10" />
      Description: <wx:EditBox id="ebDesc" runat="server" />
      <wx:CheckBox id="cbEffectiveOnly" runat="server" Checked="true" Text="Effective only" /></p>
  </wx:GroupBox>
  <wx:Grid id="gFilterCodePopup" runat="server" Bind="FilterCodeCollection" KeyColumn="gcCode" SortColumn="gcCode"
     AllowAdd="true" AllowEdit="true" AllowDelete="true" AddRule="OnRowAdd" UpdateRule="OnRowChange" DeleteRule="OnRowDelete" OnDoubleClickRuleId="OnSelect">
    <wx:GridColumn id="gcCode" runat="server" Caption="Occupancy Type" Bind="OccupancyType.Code" MaxSize="10" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="OccupancyType.Description" MaxSize="100" />
    <wx:GridColumn id="gcEffectiveDate" runat="server" Caption="Effective" Bind="OccupancyType.EffectiveDate" Format="DateTime" />
    <wx:GridColumn id="gcExpireDate" runat="server" Caption="Expires" Bind="OccupancyType.ExpireDate" Format="DateTime" />
  </wx:Grid>
</form>
</body>
</html>
