<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgContractorLicenseGroup" %>
<!DOCTYPE html>
<html>
<head><title>Required Licenses</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmContractorLicenseGroupAddOn" runat="server">
  <wx:NavigationBar id="NBBldgContractorLicenseGroup" runat="server" Buttons="Save|OnSaveLicenseGroup||v;Close|OnLicenseGroupClose" />
  <wx:GroupBox id="GroupBox1" runat="server" Text="License Group">
    <table>
      <tr><td>Description</td><td><wx:EditBox id="EBDescription" runat="server" Bind="LicenseGroup.Description" Required="true" MaxLength="50" /></td></tr>
      <tr><td>Effective date</td><td><wx:EditBox id="EBEffectiveDate" runat="server" Bind="LicenseGroup.EffectiveDate" Format="DateTime" /></td></tr>
      <tr><td>Expiration date</td><td><wx:EditBox id="EBExpireDate" runat="server" Bind="LicenseGroup.ExpireDate" Format="DateTime" /></td></tr>
      <tr><td>Condition formula</td><td><wx:EditBox id="EBAddOnConditionFormula" runat="server" Bind="LicenseGroup.AddOnConditionFormula.HandlerDisplayName" ReadOnly="true" />
        <wx:Button id="btnAddOnConditionFormula" runat="server" Text="..." Rule="OnContractorLicenseConditionFormulaPopup" For="EBAddOnConditionFormula" /></td></tr>
      <tr><td>Add-on milestone</td><td><wx:EditBox id="EBAddOnProcessState" runat="server" Bind="LicenseGroup.AddOnProcessState.Code" MaxLength="10" />
        <wx:Button id="btnAddOnProcessState" runat="server" Text="..." Rule="OnApTypePopup" For="EBAddOnProcessState" /></td></tr>
    </table>
  </wx:GroupBox>
  <wx:Grid id="gLicenseGroupTypes" runat="server" Bind="LicenseGroup.LicenseGroupTypes" KeyColumn="gcKey" AllowAdd="true" AllowEdit="true" AllowDelete="true"
    AddRule="OnContractorLicenseTypeAdd" UpdateRule="OnContractorLicenseTypeChange" DeleteRule="OnContractorLicenseTypeDelete" SortColumn="GDColGroupNumber">
    <wx:GridColumn id="GDColContractorLicenseType" runat="server" Caption="License Type" Bind="ContractorLicenseType.Code" MaxSize="10" />
    <wx:GridColumn id="GDColGroupNumber" runat="server" Caption="Group" Bind="GroupNumber" Format="Integer" MaxSize="4" />
    <wx:GridColumn id="gcKey" runat="server" Bind="LicenseGroupTypeKey" HideAlways="true" />
  </wx:Grid>
  <wx:HTMLComments id="HTMLCComments" runat="server" Text="License types of one group number are alternatives; every group number is required." />
</form>
</body>
</html>
