<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head><title>Application Type Category</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmApplicationTypeCat" runat="server">
  <wx:NavigationBar id="nbApplicationTypeCat" runat="server" Buttons="Save|OnSaveCategory||v;Cancel|CloseModalView" />
  <wx:GroupBox id="gbCategory" runat="server" Text="Category">
    Name <wx:EditBox id="ebCatName" runat="server" Bind="ApplicationTypeCategory.CategoryName" Required="true" MaxLength="50" />
  </wx:GroupBox>
</form>
</body>
</html>
