<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.CategoryLookup" %>
<!DOCTYPE html>
<html>
<head><title>Category Popup</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="RequestTypeSearch" runat="server">
  <wx:NavigationBar id="nbNavigationBar" runat="server" Buttons="Select|OnSelect;Close|OnCloseChildWin" />
  <wx:GroupBox id="gbCategory" runat="server" Text="Categories">
    <wx:Tree id="trCategoryTree" runat="server" ExpandRule="LoadChildNodes" FixedNodes="Root|Categories||open" />
  </wx:GroupBox>
</form>
</body>
</html>
