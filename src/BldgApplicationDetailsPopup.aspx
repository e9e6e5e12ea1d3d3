<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgApplicationDetailsPopup" %>
<!DOCTYPE html>
<html>
<head><title>Application Detail Types</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmApplicationDetailsPopup" runat="server">
  <wx:NavigationBar id="PageNavBar" runat="server" Buttons="Select|OnSelect|||NavBarSelectButton;Cancel|CloseModalView" />
  <wx:Grid id="DetailTypeGrid" runat="server" KeyColumn="intName" SelectRule="OnRowSelected" OnDoubleClickRuleId="OnGridSelect">
    <wx:GridColumn id="intName" runat="server" Caption="Key" Bind="ApplicationDetailType.ApplicationDetailTypeKey" HideAlways="true" />
    <wx:GridColumn id="gridColumn1" runat="server" Caption="Description" Bind="ApplicationDetailType.Description" />
    <wx:GridColumn id="gridColumn2" runat="server" Caption="Page class" Bind="ApplicationDetailType.ClassName" />
    <wx:GridColumn id="gridColumn3" runat="server" Caption="Page" Bind="ApplicationDetailType.PagePath" />
    <wx:GridColumn id="gridColumn4" runat="server" Caption="Condition" Bind="ApplicationDetailType.AddOnConditionFormula.HandlerDisplayName" />
    <wx:GridColumn id="gridColumn5" runat="server" Caption="Milestone" Bind="ApplicationDetailType.AddOnProcessState.Code" />
    <wx:GridColumn id="gridColumn6" runat="server" Caption="Order" Bind="ApplicationDetailType.DisplayOrder" />
  </wx:Grid>
</form>
</body>
</html>
