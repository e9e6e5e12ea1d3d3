<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%-- The status of a code enforcement case that must not be open for the application. --%>
<wx:Grid id="gOpenCheckTypeStatus" runat="server" Bind="ProcessStateStatusCheck.ProcessStateCaseStatusChecks" KeyColumn="gcKey" AllowAdd="true" AllowEdit="true" AllowDelete="true"
  DeleteRule="OnCheckTypeGridDelete">
  <wx:GridColumn id="gcStatus" runat="server" Caption="Case Status" Bind="CaseInfoStatus" MaxSize="10" LookupRule="OnCaseStatusCodePopup" />
  <wx:GridColumn id="gcKey" runat="server" Bind="ProcessStateCaseStatusCheckKey" HideAlways="true" />
</wx:Grid>
