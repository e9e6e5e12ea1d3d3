<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgApplicationTypeData" %>
<!DOCTYPE html>
<html>
<head><title>Application Type</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmApplicationType" runat="server">
  <wx:NavigationBar id="nbCreateBldgApplType" runat="server" Buttons="Save|OnSaveApplicationType||v;Cancel|CloseModalView" />
  <wx:GroupBox id="gbApplicationType" runat="server" Text="Application Type">
    <table>
      <tr><td>Name</td><td><wx:EditBox id="ebApplicationType" runat="server" Bind="ApplType.ApplicationType" Required="true" MaxLength="50" /></td></tr>
      <tr><td>Description</td><td><wx:EditBox id="ebDescription" runat="server" Bind="ApplType.Description" MaxLength="100" Width="300px" /></td></tr>
      <tr><td>Category</td><td><wx:EditBox id="ebCategory" runat="server" Bind="ApplType.ApplicationTypeCategory.CategoryName" ReadOnly="true" Visible="false" />
        <wx:Button id="btnCategoryLookup" runat="server" Text="..." Rule="OnCategoryPopup" /></td></tr>
      <tr><td>Effective date</td><td><wx:EditBox id="ebEffectiveDate" runat="server" Bind="ApplType.EffectiveDate" Format="DateTime" /></td></tr>
      <tr><td>Expiration date formula</td><td><wx:EditBox id="ebExpireDateFormula" runat="server" Bind="ApplType.ExpirationDateFormula.HandlerDisplayName" ReadOnly="true" />
        <wx:Button id="btnExpireDateFormula" runat="server" Text="..." Rule="OnExpireDateFormulaPopup" For="ebExpireDateFormula" /></td></tr>
      <tr><td>Auto fill</td><td><wx:CheckBox id="cbAutoFill" runat="server" Bind="ApplType.AutoFill" /></td></tr>
      <tr><td>Use estimation</td><td><wx:CheckBox id="cbUseEstimation" runat="server" Bind="ApplType.UseEstimation" /></td></tr>
      <tr><td>Responsible account holder</td><td><wx:DropDownBox id="ddbRespAccountHolder" runat="server" Bind="ApplType.RespAccountHolder" Visible="false" /></td></tr>
      <tr><td>Bill type</td><td><wx:EditBox id="ebBillType" runat="server" Visible="false" />
        <wx:Button id="btnBillTypeLookup" runat="server" Text="..." Rule="OnBillTypePopup" /></td></tr>
      <tr><td>Account type</td><td><wx:DropDownBox id="ddbAccountType" runat="server" Bind="ApplType.AccountTypeConfiguration" Visible="false">
        <asp:ListItem Value="" Text="" /><asp:ListItem Value="Contractor" Text="Contractor" /></wx:DropDownBox></td></tr>
    </table>
  </wx:GroupBox>
</form>
</body>
</html>
