<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head><title>Formulas</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmFormulas" runat="server">
  <wx:NavigationBar id="nbFormulas" runat="server" Buttons="Select|OnSelect;Close|OnClose" />
  <wx:Grid id="gFormulas" runat="server" KeyColumn="gcKey" OnDoubleClickRuleId="OnSelect">
    <wx:GridColumn id="FormulaName" runat="server" Caption="Name" Bind="dispName" />
    <wx:GridColumn id="gcKey" runat="server" HideAlways="true" />
  </wx:Grid>
</form>
</body>
</html>
