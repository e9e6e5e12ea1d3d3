<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%-- The fee pick-list fills code, description and fee type key; the status is Paid or Unpaid. --%>
<wx:Grid id="gCheckTypeFee" runat="server" Bind="ProcessStateStatusCheck.ProcessStateFeeStatusChecks" KeyColumn="gcKey" AllowAdd="true" AllowEdit="true" AllowDelete="true"
  DeleteRule="OnCheckTypeGridDelete">
  <wx:GridColumn id="gcFeeCode" runat="server" Caption="Fee Code" Bind="FeeType.FeeLibraryType.FeeCode" MaxSize="10" />
  <wx:GridColumn id="gcFeeType" runat="server" Caption="Fee" Bind="FeeType.FeeLibraryType.FeeDescription" LookupRule="OnFeeTypePopup" />
  <wx:GridColumn id="gcFeeStatus" runat="server" Caption="Fee Status" Bind="FeeStatus" />
  <wx:GridColumn id="gcFeeTypeKey" runat="server" Bind="FeeType.FeeTypeKey" HideAlways="true" />
  <wx:GridColumn id="gcKey" runat="server" Bind="ProcessStateFeeStatusCheckKey" HideAlways="true" />
</wx:Grid>
