<%@ Control Language="C#" Inherits="Welririx.CDR.Building.BldgProcessManagerStatusCheckConditionApproval" %>
<%-- As the approval grid; an unapproved-condition check names no approval code, so that column is hidden (the rules still read it). --%>
<wx:Grid id="gCheckTypeCond" runat="server" Bind="ProcessStateStatusCheck.ProcessStateConditionStatusChecks" KeyColumn="gcKey" AllowAdd="true" AllowEdit="true" AllowDelete="true"
  DeleteRule="OnCheckTypeGridDelete">
  <wx:GridColumn id="gridColumn1" runat="server" Bind="ConditionType.ConditionTypeKey" HideAlways="true" />
  <wx:GridColumn id="gcConditionType" runat="server" Caption="Condition Type" Bind="ConditionType.Code" MaxSize="10" LookupRule="OnBuildingProcessStateCheckTypesPopup" />
  <wx:GridColumn id="gcApproval" runat="server" Bind="ApprovalCode.Code" HideAlways="true" />
  <wx:GridColumn id="gcKey" runat="server" Bind="ProcessStateConditionStatusCheckKey" HideAlways="true" />
</wx:Grid>
