<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbInspTypeCVGrps" runat="server" Text="Inspection Type Code Violation Groups">
  <wx:Grid id="grInspTypeCVGrps" runat="server" Bind="InspectionTypeCodeViolationGroup" KeyColumn="gcKey" SortColumn="gcInspType" AllowAdd="true" AllowEdit="true"
    AddRule="InspCVGrpAdd" UpdateRule="InspCVGrpUpdate">
    <wx:GridColumn id="gcInspType" runat="server" Caption="Inspection Type" Bind="InspectionType.Code" MaxSize="10" LookupRule="CVInspTypePopup" />
    <wx:GridColumn id="gcCVGrp" runat="server" Caption="Code Violation Group" Bind="CodeViolationGroup.Code" MaxSize="10" />
    <wx:GridColumn id="gcEffDate" runat="server" Caption="Effective" Bind="EffectiveDate" Format="DateTime" />
    <wx:GridColumn id="gcExpDate" runat="server" Caption="Expire" Bind="ExpireDate" Format="DateTime" />
    <wx:GridColumn id="gcKey" runat="server" Bind="InspectionTypeCodeViolationGroupKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
