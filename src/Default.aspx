<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.Default" %>
<!DOCTYPE html>
<html>
<head><title>Building process manager</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<h1>Building permits: process manager</h1>
<form id="frmStart" runat="server">
  <asp:Literal id="litReturn" runat="server" />
  <asp:Literal id="litEntries" runat="server" />
</form>
</body>
</html>
