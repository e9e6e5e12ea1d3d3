<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%-- gcKey and gcProcessStateKey are bound with the class name in front: the grid shows them, while the rules' SetProperty
     leaves them alone (an empty key on a new row, or the stored milestone on an edited one, would hide the milestone picked by code). --%>
<wx:GroupBox id="gbConditionTypes" runat="server" Text="Condition Types of the Milestone">
  <wx:Grid id="gridConditionTypes" runat="server" Bind="ConditionType" KeyColumn="gcKey" SortColumn="gcType" AllowAdd="true" AllowEdit="true" AllowDelete="true"
    AddRule="OnCreateConditionType" UpdateRule="OnEditConditionType" DeleteRule="OnDeleteConditionType">
    <wx:GridColumn id="gcType" runat="server" Caption="Code" Bind="Code" MaxSize="10" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="Description" />
    <wx:GridColumn id="gcCondition" runat="server" Caption="Add-On Condition" Bind="AddOnConditionFormula.HandlerDisplayName" LookupRule="OnConditionFormulaRule" />
    <wx:GridColumn id="gcKey" runat="server" Bind="ConditionType.ConditionTypeKey" HideAlways="true" />
    <wx:GridColumn id="gcProcessStateKey" runat="server" Bind="ConditionType.AddOnProcessState" HideAlways="true" />
    <wx:GridColumn id="gcConditionKey" runat="server" Bind="AddOnConditionFormula.HandlerKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
