<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgFeeGroup" %>
<!DOCTYPE html>
<html>
<head><title>Fee Group</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmFeeGroup" runat="server">
  <wx:NavigationBar id="nbFeeGroup" runat="server" Buttons="Save|OnSaveFeeGroup|1104|v;Cancel|CloseModalView" />
  <wx:GroupBox id="gbFeeGroup" runat="server" Text="Fee Group">
    <table>
      <tr><td>Code</td><td><wx:EditBox id="ebFeeGroup" runat="server" Bind="FeeGroup.Code" Required="true" /></td></tr>
      <tr><td>Description</td><td><wx:EditBox id="ebDescription" runat="server" Bind="FeeGroup.Description" Width="300px" /></td></tr>
    </table>
  </wx:GroupBox>
</form>
</body>
</html>
