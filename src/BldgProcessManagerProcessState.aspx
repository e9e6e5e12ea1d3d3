<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgProcessManagerProcessState" %>
<!DOCTYPE html>
<html>
<head><title>Milestone</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmProcessState" runat="server">
  <wx:NavigationBar id="nbBldgProcessManagerProcessState" runat="server" Buttons="Save|OnProcessStateSave||v;Cancel|OnProcessStateCancel" />
  <%-- The flags and the codes are bound; the rules read the status, the formula and the default next milestone boxes themselves. --%>
  <wx:GroupBox id="GroupBox1" runat="server" Text="Milestone">
    <table>
      <tr><td>Milestone</td><td><wx:EditBox id="ebProcessState" runat="server" Bind="ApplicationProcessState.Code" Required="true" MaxLength="10" /></td></tr>
      <tr><td>Application status</td><td><wx:EditBox id="ebApplicationStatus" runat="server" Bind="ApplicationProcessState.BuildingApplicationStatus.Code" MaxLength="10" />
        <wx:Button id="btnApplicationStatus" runat="server" Text="..." Rule="OnRuleStatusSearch" For="ebApplicationStatus" /></td></tr>
      <tr><td>Display order</td><td><wx:EditBox id="ebDisplayOrder" runat="server" Bind="ApplicationProcessState.DisplayOrder" Format="Integer" /></td></tr>
    </table>
  </wx:GroupBox>
  <wx:GroupBox id="Groupbox2" runat="server" Text="Next milestone">
    <table>
      <tr><td>Next state formula</td><td><wx:EditBox id="ebNextStateFormula" runat="server" Bind="ApplicationProcessState.NextStateFormula.HandlerDisplayName" Width="250px" />
        <wx:Button id="btnNextStateFormula" runat="server" Text="..." Rule="OnNextStateFormulaPopup" For="ebNextStateFormula" /></td></tr>
      <tr><td>Default next milestone</td><td><wx:EditBox id="ebDefaultNextState" runat="server" Bind="ApplicationProcessState.DefaultNextState.Code" MaxLength="10" />
        <wx:Button id="btnDefaultNextState" runat="server" Text="..." Rule="OnProcessDefultMileStone" For="ebDefaultNextState" /></td></tr>
    </table>
  </wx:GroupBox>
  <wx:GroupBox id="Groupbox3" runat="server" Text="Flags">
    <wx:CheckBox id="cbInitialProcessState" runat="server" Bind="ApplicationProcessState.IsInitialProcessState" Text="Initial milestone" />
    <wx:CheckBox id="cbCompletedProcessState" runat="server" Bind="ApplicationProcessState.IsCompletedProcessState" Text="Completed milestone" />
  </wx:GroupBox>
</form>
</body>
</html>
