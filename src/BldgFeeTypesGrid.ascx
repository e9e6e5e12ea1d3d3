<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbFeeTypes" runat="server" Text="Fee Types">
  <p>Select a kind of fee below the Fees node to create, open or delete its fee types.</p>
  <wx:Grid id="gridFeeTypes" runat="server" Bind="ApplType.FeeTypes" KeyColumn="gcKey" SortColumn="gcFeeCode">
    <wx:GridColumn id="gcFeeCode" runat="server" Caption="Fee Code" Bind="FeeType.FeeCode" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="FeeType.FeeDescription" />
    <wx:GridColumn id="gcFeeGroup" runat="server" Caption="Fee Group" Bind="FeeType.FeeGroup.Code" />
    <wx:GridColumn id="gcKey" runat="server" Bind="FeeType.FeeTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
