<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbInspectionTypes" runat="server" Text="Inspection Types">
  <wx:Button id="btnAddInspectionType" runat="server" Text="Add Inspection Type" Rule="OnFeeInspectionTypePopup" For="gridFeeTypeInspection" />
  <wx:Grid id="gridFeeTypeInspection" runat="server" Bind="FeeType.InspectionTypes" KeyColumn="gcKey" SortColumn="gcCode">
    <wx:GridColumn id="gcCode" runat="server" Caption="Inspection Type" Bind="InspectionType.Code" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="InspectionType.Description" />
    <wx:GridColumn id="gcKey" runat="server" Bind="InspectionType.InspectionTypeKey" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
