<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head><title>Filter Group</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmFilterGroup" runat="server">
  <wx:NavigationBar id="nbFilterGroup" runat="server" Buttons="Save|OnCreateGroupSave;Cancel|CloseModalView" />
  <wx:GroupBox id="gbFilterGroup" runat="server" Text="Filter Group">
    <p>Group name: <wx:EditBox id="ebGroupName" runat="server" Bind="FilterGroup.Name" Required="true" MaxLength="50" /></p>
    <p><wx:CheckBox id="cbShowAllCode" runat="server" Bind="FilterGroup.ShowAllCode" Text="Show all codes (the group does not limit the codes offered)" /></p>
  </wx:GroupBox>
</form>
</body>
</html>
