<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%-- gcKey and gcProcessStateKey are bound with the class name in front: the grid shows them, while the rules' SetProperty
     leaves them alone (an empty key on a new row, or the stored milestone on an edited one, would hide the milestone picked by code). --%>
<wx:GroupBox id="gbInspectionTypes" runat="server" Text="Inspection Types">
  <wx:Grid id="gridInspectionTypes" runat="server" Bind="InspectionType" KeyColumn="gcKey" SortColumn="gcType" AllowAdd="true" AllowEdit="true" AllowDelete="true"
    AddRule="OnCreateInspectionType" UpdateRule="OnEditInspectionType" DeleteRule="OnDeleteInspectionType">
    <wx:GridColumn id="gcType" runat="server" Caption="Code" Bind="Code" MaxSize="10" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="Description" />
    <wx:GridColumn id="gcProcessState" runat="server" Caption="Add-On Milestone" Bind="AddOnProcessState.Code" LookupRule="ProcessStatePopup" />
    <wx:GridColumn id="gcCondition" runat="server" Caption="Add-On Condition" Bind="AddOnConditionFormula.HandlerDisplayName" LookupRule="OnInspectionConditionRule" />
    <wx:GridColumn id="gcMaxInspFormula" runat="server" Caption="Maximum Inspections" Bind="MaximumInspectionFormula.HandlerDisplayName" LookupRule="OnMaxInspConditionPopup" />
    <wx:GridColumn id="gcFeeCode" runat="server" Caption="Fee Code" Bind="MaximumInspectionFee.FeeCode" ReadOnly="true" />
    <wx:GridColumn id="gcMaxInspFee" runat="server" Caption="Maximum Inspection Fee" Bind="MaximumInspectionFee.FeeDescription" LookupRule="OnMaxInspFeePopup" />
    <wx:GridColumn id="gcAssignGroupFormula" runat="server" Caption="Assignment Group" Bind="AssignmentGroupFormula.HandlerDisplayName" LookupRule="OnAssignmentGroupFormulaPopup" />
    <wx:GridColumn id="gcScheduleCondition" runat="server" Caption="Schedule Condition" Bind="ScheduleConditionFormula.HandlerDisplayName" LookupRule="OnScheduleConditionFormulaPopup" />
    <wx:GridColumn id="gcKey" runat="server" Bind="InspectionType.InspectionTypeKey" HideAlways="true" />
    <wx:GridColumn id="gcProcessStateKey" runat="server" Bind="InspectionType.AddOnProcessState" HideAlways="true" />
    <wx:GridColumn id="gcConditionKey" runat="server" Bind="AddOnConditionFormula.HandlerKey" HideAlways="true" />
    <wx:GridColumn id="gcMaxInspFormulaKey" runat="server" Bind="MaximumInspectionFormula.HandlerKey" HideAlways="true" />
    <wx:GridColumn id="gcFeeTypeKey" runat="server" Bind="MaximumInspectionFee.FeeTypeKey" HideAlways="true" />
    <wx:GridColumn id="gcAssignGroupFormulaKey" runat="server" Bind="AssignmentGroupFormula.HandlerKey" HideAlways="true" />
    <wx:GridColumn id="gcScheduleConditionKey" runat="server" Bind="ScheduleConditionFormula.HandlerKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
