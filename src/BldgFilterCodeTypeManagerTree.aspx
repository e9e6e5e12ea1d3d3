<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head><title>Filter Group Manager</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmFilterCodeTypeManager" runat="server">
  <wx:NavigationBar id="nbFilterCodeTypeManager" runat="server" Buttons="Close|OnFilterSetupClosed" />
  <table><tr>
    <td style="vertical-align:top">
      <wx:GroupBox id="gbFilterGroups" runat="server" Text="Filter Groups">
        <wx:Tree id="trFilterGroupTree" runat="server" ExpandRule="MakeTree" ClickRule="LoadGrid" />
      </wx:GroupBox>
    </td>
    <td style="vertical-align:top">
      <wx:UserControlContainer id="uccFilterCodeType" runat="server" />
    </td>
  </tr></table>
</form>
</body>
</html>
