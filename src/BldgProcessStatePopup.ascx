<%@ Control Language="C#" %>
<p>Milestone: <wx:EditBox id="ebCode" runat="server" SearchId="ApplicationProcessState.Code" MaxLength="10" /></p>
<wx:Grid id="gMilestones" runat="server" SearchFamily="CDR.Building" KeyColumn="gcCode">
  <wx:GridColumn id="gcOrder" runat="server" Caption="Order" Bind="ApplicationProcessState.DisplayOrder" />
  <wx:GridColumn id="gcCode" runat="server" Caption="Milestone" Bind="ApplicationProcessState.Code" />
  <wx:GridColumn id="gcStatus" runat="server" Caption="Application Status" Bind="ApplicationProcessState.BuildingApplicationStatus.Code" />
  <wx:GridColumn id="gcKey" runat="server" Bind="ApplicationProcessState.ProcessStateKey" HideAlways="true" />
</wx:Grid>
