<%@ Control Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.FeeLibraryPopupPage" %>
<p>Fee code: <wx:EditBox id="ebFeeCodeSearch" runat="server" SearchId="FeeType.FeeCode" />
  Description: <wx:EditBox id="ebFeeDescriptionSearch" runat="server" SearchId="FeeType.FeeDescription" />
  <wx:CheckBox id="cbEffectiveOnly_Search" runat="server" Text="Effective only" Checked="true" /></p>
<wx:Grid id="gFeeLibrary" runat="server" SearchFamily="CDR" KeyColumn="gcFeeTypeKey">
  <wx:GridColumn id="gcFeeCode" runat="server" Caption="Fee Code" Bind="FeeType.FeeCode" />
  <wx:GridColumn id="gcFeeDescription" runat="server" Caption="Description" Bind="FeeType.FeeDescription" />
  <wx:GridColumn id="gcFeeClass" runat="server" Caption="Class" Bind="FeeType.FeeClass" />
  <wx:GridColumn id="gcEffDate" runat="server" Caption="Effective" Bind="FeeType.EffectiveDate" Format="DateTime" />
  <wx:GridColumn id="gcExpDate" runat="server" Caption="Expire" Bind="FeeType.ExpireDate" Format="DateTime" />
  <wx:GridColumn id="gcFeeTypeKey" runat="server" Bind="FeeType.FeeTypeKey" HideAlways="true" />
</wx:Grid>
