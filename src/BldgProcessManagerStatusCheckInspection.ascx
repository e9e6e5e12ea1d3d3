<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%-- The first column takes the key of the type picked in the inspection type pick-list. --%>
<wx:Grid id="gCheckTypeInspection" runat="server" Bind="ProcessStateStatusCheck.ProcessStateInspStatusChecks" KeyColumn="gcKey" AllowAdd="true" AllowEdit="true" AllowDelete="true"
  DeleteRule="OnCheckTypeGridDelete">
  <wx:GridColumn id="gcInspectionTypeKey" runat="server" Bind="InspectionType.InspectionTypeKey" HideAlways="true" />
  <wx:GridColumn id="gcInspectionType" runat="server" Caption="Inspection Type" Bind="InspectionType.Code" MaxSize="10" LookupRule="OnBuildingProcessStateCheckTypesPopup" />
  <wx:GridColumn id="gcInspectionResult" runat="server" Caption="Inspection Result" Bind="InspectionResult.Code" MaxSize="10" />
  <wx:GridColumn id="gcKey" runat="server" Bind="ProcessStateInspectionStatusCheckKey" HideAlways="true" />
</wx:Grid>
