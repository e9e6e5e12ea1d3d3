<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head><title>Application Details</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmBldgDetail1" runat="server">
  <wx:GroupBox id="gbBldgDetail1" runat="server" Text="Detail page">
    <wx:RadioButtonList id="rbaBldgDetail1" runat="server">
      <asp:ListItem Value="1" Text="Create a new page" />
      <asp:ListItem Value="2" Text="Edit the page" />
      <asp:ListItem Value="3" Text="Use an existing page" />
      <asp:ListItem Value="4" Text="Remove the page" />
    </wx:RadioButtonList>
  </wx:GroupBox>
  <wx:NavigationBar id="nbBldgDetail1" runat="server" Buttons="Next|OnNext;Cancel|CloseModalView" />
</form>
</body>
</html>
