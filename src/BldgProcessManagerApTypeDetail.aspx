<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgProcessManagerApTypeDetail" %>
<!DOCTYPE html>
<html>
<head><title>Application Type Milestone</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmApTypeDetail" runat="server">
  <wx:NavigationBar id="nbBldgProcessManagerApTypeDetail" runat="server" Buttons="Save|OnBldgApTypeProcessStateSave|1077|v;Cancel|OnBldgApTypeProcessStateCancel" />
  <wx:GroupBox id="gbApTypeDetail" runat="server" Text="Application Type Milestone">
    <table>
      <tr><td>Application type</td><td><wx:EditBox id="ebApType" runat="server" Bind="ApplicationTypeProcessState.ApplicationType.ApplicationType" ReadOnly="true" /></td></tr>
      <tr><td>Description</td><td><wx:EditBox id="ebApplTypeDesc" runat="server" Bind="ApplicationTypeProcessState.ApplicationType.Description" ReadOnly="true" Width="300px" /></td></tr>
      <tr><td></td><td><wx:CheckBox id="cbIsInitialState" runat="server" Bind="ApplicationTypeProcessState.IsInitialProcessState" Text="Initial milestone" /></td></tr>
      <tr><td></td><td><wx:CheckBox id="cbIsCompleted" runat="server" Bind="ApplicationTypeProcessState.IsCompletedProcessState" Text="Completed milestone" /></td></tr>
    </table>
  </wx:GroupBox>
</form>
</body>
</html>
