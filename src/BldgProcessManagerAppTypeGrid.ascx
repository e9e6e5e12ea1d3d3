<%@ Control Language="C#" Inherits="Welririx.CDR.Building.BldgProcessManagerAppTypeGrid" %>
<%-- The application types that have this milestone (its code), one milestone each. A row added, edited or deleted here adds, changes
     or deletes that type's milestone; a double-click opens it. Every column is copied into the row's milestone by its Bind. --%>
<wx:GroupBox id="gbApplicationTypes" runat="server" Text="Application Types">
  <wx:Grid id="gApplicationTypes" runat="server" Bind="ApplicationProcessState.ApplicationTypeProcessStates" KeyColumn="gcKey" SortColumn="gcType"
    AllowAdd="true" AllowEdit="true" AllowDelete="true" DeleteRule="OnBldgApTypeProcessStateDelete" OnDoubleClickRuleId="OnBldgApTypeProcessStateChange">
    <wx:GridColumn id="gcType" runat="server" Caption="Application Type" Bind="ApplicationType.ApplicationType" MaxSize="50" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ApplicationType.Description" ReadOnly="true" />
    <wx:GridColumn id="gcInitial" runat="server" Caption="Initial" Bind="IsInitialProcessState" />
    <wx:GridColumn id="gcCompleted" runat="server" Caption="Completed" Bind="IsCompletedProcessState" />
    <wx:GridColumn id="gcKey" runat="server" Bind="ProcessStateKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
