<%@ Control Language="C#" %>
<p>Fee code: <wx:EditBox id="ebFeeCode" runat="server" SearchId="FeeType.FeeLibraryType.FeeCode" />
  Description: <wx:EditBox id="ebFeeDescription" runat="server" SearchId="FeeType.FeeLibraryType.FeeDescription" />
  <wx:CheckBox id="cbEffectiveOnly" runat="server" Text="Effective only" Checked="true" /></p>
<wx:Grid id="gFees" runat="server" SearchFamily="CDR.Building" KeyColumn="gcLibraryKey">
  <wx:GridColumn id="gcFeeCode" runat="server" Caption="Fee Code" Bind="FeeType.FeeLibraryType.FeeCode" />
  <wx:GridColumn id="ebFeeDesc" runat="server" Caption="Description" Bind="FeeType.FeeLibraryType.FeeDescription" />
  <wx:GridColumn id="gcMilestone" runat="server" Caption="Milestone" Bind="FeeType.AddOnProcessState.Code" />
  <wx:GridColumn id="gcFeeTypeKey" runat="server" Bind="FeeType.FeeTypeKey" HideAlways="true" />
  <wx:GridColumn id="gcLibraryKey" runat="server" Bind="FeeType.FeeLibraryType.FeeTypeKey" HideAlways="true" />
</wx:Grid>
