<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%-- Add opens the status-check window; a double-click opens the check; a row's delete deletes the check. --%>
<wx:GroupBox id="gbStatusChecks" runat="server" Text="Status Checks">
  <wx:NavigationBar id="nbStatusChecks" runat="server" Buttons="Add Status Check|OnBldgStatusCheckAdd" />
  <wx:Grid id="gBldgStatusChecks" runat="server" Bind="ApplicationProcessState.ProcessStateStatusChecks" KeyColumn="gcKey" AllowDelete="true"
    DeleteRule="OnBldgStatusCheckDelete" OnDoubleClickRuleId="OnBldgStatusCheckChange" SortColumn="gcKey">
    <wx:GridColumn id="gcCheckType" runat="server" Caption="Kind of check" Bind="CheckType" />
    <wx:GridColumn id="gcFormula" runat="server" Caption="Formula" Bind="CheckFormula.HandlerDisplayName" />
    <wx:GridColumn id="gcAddedBy" runat="server" Caption="Added by" Bind="AddedBy" />
    <wx:GridColumn id="gcAddedDateTime" runat="server" Caption="Added" Bind="AddedDateTime" Format="DateTime" />
    <wx:GridColumn id="gcKey" runat="server" Bind="ProcessStateStatusCheckKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
