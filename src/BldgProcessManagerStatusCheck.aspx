<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgProcessManagerStatusCheck" %>
<!DOCTYPE html>
<html>
<head><title>Status Check</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmStatusCheck" runat="server">
  <wx:NavigationBar id="nbBldgProcessStateStatusCheck" runat="server" Buttons="Save|OnProcessStateStatusCheckSave||v;Close|OnStatusCheckClose" />
  <%-- The kinds by their EnumerationUtil display texts (the name the runtime gives a value with two names): InitialLoad removes the code
       enforcement kind by its display text without that licence, and the bound kind shows by that text. A change shows the kind's rows. --%>
  <wx:GroupBox id="GroupBox1" runat="server" Text="Status Check">
    Kind of check
    <wx:DropDownBox id="ddbStatusChecks" runat="server" Bind="ProcessStateStatusCheck.CheckType" onchange="return wx('OnStatusCheckOptionSelect','ddbStatusChecks');">
      <asp:ListItem Value="NoneSelected" Text="NoneSelected" />
      <asp:ListItem Value="ConditionApproval" Text="ConditionApproval" />
      <asp:ListItem Value="ConditionUnApproved" Text="ConditionUnApproved" />
      <asp:ListItem Value="Fee" Text="Fee" />
      <asp:ListItem Value="Inspections" Text="Inspections" />
      <asp:ListItem Value="Reviews" Text="Reviews" />
      <asp:ListItem Value="ContractorLicense" Text="ContractorLicense" />
      <asp:ListItem Value="OpenCase" Text="OpenCase" />
      <asp:ListItem Value="Formula" Text="Formula" />
    </wx:DropDownBox>
  </wx:GroupBox>
  <wx:GroupBox id="GroupBox2" runat="server" Text="Checks">
    <wx:UserControlContainer id="uccCheckTypeGridSwap" runat="server" />
  </wx:GroupBox>
</form>
</body>
</html>
