<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbContractorLicenses" runat="server" Text="Required Licenses">
  <wx:Button id="btnAddLicenseGroup" runat="server" Text="Add License Group" Rule="OnContractorLicensesAdd" />
  <wx:Grid id="gContractorLicenseGrid" runat="server" Bind="LicenseGroups" KeyColumn="gcKey" AllowDelete="true"
    DeleteRule="OnContractorLicensesDelete" OnDoubleClickRuleId="OnContractorLicensesChange" SortColumn="gcDescription">
    <wx:GridColumn id="gcDescription" runat="server" Caption="License Group" Bind="LicenseGroup.Description" />
    <wx:GridColumn id="gcEffectiveDate" runat="server" Caption="Effective" Bind="LicenseGroup.EffectiveDate" Format="DateTime" />
    <wx:GridColumn id="gcExpireDate" runat="server" Caption="Expires" Bind="LicenseGroup.ExpireDate" Format="DateTime" />
    <wx:GridColumn id="gcCondition" runat="server" Caption="Condition" Bind="LicenseGroup.AddOnConditionFormula.HandlerDisplayName" />
    <wx:GridColumn id="gcKey" runat="server" Bind="LicenseGroup.LicenseGroupKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
