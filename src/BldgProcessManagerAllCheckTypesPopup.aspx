<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgProcessManagerCheckTypePopup" %>
<!DOCTYPE html>
<html>
<head><title>Check Types</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmCheckTypes" runat="server">
  <wx:NavigationBar id="nbCheckType" runat="server" Buttons="Search|OnCheckTypeSearch;Clear|OnClearSearchCriteria;Select|OnCheckTypeSelect;Close|OnCheckTypeClose" />
  <p>Code: <wx:EditBox id="ebCode" runat="server" MaxLength="10" /></p>
  <wx:Grid id="gAllCheckTypes" runat="server" />
</form>
</body>
</html>
