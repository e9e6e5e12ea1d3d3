<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head><title>Building Process Manager</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmProcessManager" runat="server">
  <wx:NavigationBar id="nbProcessManager" runat="server" Buttons="Close|OnValidate" />
  <table><tr>
    <td style="vertical-align:top">
      <wx:GroupBox id="gbProcessManager" runat="server" Text="Process Manager">
        <wx:Tree id="trProcessManagerTree" runat="server" ExpandRule="LoadChildNodes" ClickRule="DisplayNodeGrid"
          FixedNodes="treeNodeApplicationTypes|Application Types||open|Create Application Type>OnCreateApplicationType>1070,Create Category>OnAddCategory>1073;treeNodeFeeSchedules|Fee Schedules|||Create Fee Group>OnAddFeeGroup>1104" />
      </wx:GroupBox>
    </td>
    <td style="vertical-align:top">
      <wx:UserControlContainer id="uccTypes" runat="server" />
    </td>
  </tr></table>
</form>
</body>
</html>
