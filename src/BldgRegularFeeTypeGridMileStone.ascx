<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbFeeTypes" runat="server" Text="Standard Fee Types">
  <wx:Button id="btnCreateFeeType" runat="server" Text="Create Fee Type" Rule="OnAddRegularFeeType" />
  <wx:Grid id="gridFeeTypes" runat="server" Bind="ApplType.FeeTypes.StandardFeeTypes" KeyColumn="gcKey" AllowDelete="true" DeleteRule="OnDeleteFeeType"
    OnDoubleClickRuleId="OnUpdateFeeType" SortColumn="gcFeeCode">
    <wx:GridColumn id="gcFeeCode" runat="server" Caption="Fee Code" Bind="FeeType.FeeCode" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="FeeType.FeeDescription" />
    <wx:GridColumn id="gcFeeGroup" runat="server" Caption="Fee Group" Bind="FeeType.FeeGroup.Code" />
    <wx:GridColumn id="gcProcess1" runat="server" Caption="Milestone" Bind="FeeType.AddOnProcessState.Code" Visible="false" />
    <wx:GridColumn id="gcKey" runat="server" Bind="FeeType.FeeTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
