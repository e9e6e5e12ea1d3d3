<%@ Control Language="C#" Inherits="Welririx.CDR.Building.BldgProcessManagerStatusCheckConditionApproval" %>
<%-- The first column takes the key of the type picked in the condition type pick-list; every column is copied into the row's check by its Bind. --%>
<wx:Grid id="gCheckTypeCond" runat="server" Bind="ProcessStateStatusCheck.ProcessStateConditionStatusChecks" KeyColumn="gcKey" AllowAdd="true" AllowEdit="true" AllowDelete="true"
  DeleteRule="OnCheckTypeGridDelete">
  <wx:GridColumn id="gridColumn1" runat="server" Bind="ConditionType.ConditionTypeKey" HideAlways="true" />
  <wx:GridColumn id="gcConditionType" runat="server" Caption="Condition Type" Bind="ConditionType.Code" MaxSize="10" LookupRule="OnBuildingProcessStateCheckTypesPopup" />
  <wx:GridColumn id="gcApproval" runat="server" Caption="Approval Code" Bind="ApprovalCode.Code" MaxSize="10" />
  <wx:GridColumn id="gcKey" runat="server" Bind="ProcessStateConditionStatusCheckKey" HideAlways="true" />
</wx:Grid>
