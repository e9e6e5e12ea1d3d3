<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgChangeApplicationTypeCategory" %>
<!DOCTYPE html>
<html>
<head><title>Application Type Category</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmChangeCategory" runat="server">
  <wx:NavigationBar id="nbNavigationBar" runat="server" Buttons="Save|OnSaveChangeApplicationTypeCategory;Cancel|CloseModalView" />
  <wx:GroupBox id="gbCategory" runat="server" Text="Category">
    <wx:EditBox id="ebCatName" runat="server" Bind="ApplType.ApplicationTypeCategory.CategoryName" ReadOnly="true" />
    <wx:Button id="btnCategoryLookup" runat="server" Text="..." Rule="OnCategoryPopup" />
  </wx:GroupBox>
</form>
</body>
</html>
