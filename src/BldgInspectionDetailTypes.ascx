<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbInspectionDetails" runat="server" Text="Inspection Details">
  <wx:Button id="btnCreateDetailType" runat="server" Text="Create Detail Type" Rule="OnCreateInspectionDetailType" />
  <wx:Grid id="gridInspectionDetails" runat="server" Bind="InspectionDetailTypes" KeyColumn="gcKey" AllowDelete="true" DeleteRule="OnDeleteInspectionDetailType" OnDoubleClickRuleId="OnEditInspectionDetailType" SortColumn="gcOrder">
    <wx:GridColumn id="gcInspectionType" runat="server" Caption="Inspection Type" Bind="InspectionDetailType.InspectionType.Code" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="InspectionDetailType.Description" />
    <wx:GridColumn id="gcOrder" runat="server" Caption="Order" Bind="InspectionDetailType.DisplayOrder" />
    <wx:GridColumn id="gcStartup" runat="server" Caption="Start-up" Bind="InspectionDetailType.IsShownInStartApplication" />
    <wx:GridColumn id="gcEffectiveDate" runat="server" Caption="Effective" Bind="InspectionDetailType.EffectiveDate" Format="DateTime" />
    <wx:GridColumn id="gcExpireDate" runat="server" Caption="Expires" Bind="InspectionDetailType.ExpireDate" Format="DateTime" />
    <wx:GridColumn id="gcCondition" runat="server" Caption="Condition" Bind="InspectionDetailType.AddOnConditionFormula.HandlerDisplayName" />
    <wx:GridColumn id="gridColumn5" runat="server" Caption="Add-on Milestone" Bind="InspectionDetailType.AddOnProcessState.Code" Visible="false" />
    <wx:GridColumn id="gcClassName" runat="server" Caption="Page Class" Bind="InspectionDetailType.ClassName" />
    <wx:GridColumn id="gcKey" runat="server" Bind="InspectionDetailType.InspectionDetailTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
