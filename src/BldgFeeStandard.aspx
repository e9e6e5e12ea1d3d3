<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgFeeStandard" %>
<!DOCTYPE html>
<html>
<head><title>Standard Fee Type</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmFeeStandard" runat="server">
  <wx:NavigationBar id="nbFeeSetup" runat="server" Buttons="Save|OnSaveFeeType|1107|v;Cancel|CloseModalView" />
  <wx:GroupBox id="Groupbox2" runat="server" Text="Standard Fee Type">
    <table>
      <tr><td>Fee code</td><td><wx:EditBox id="ebFeeCode" runat="server" Bind="FeeType.FeeLibraryType.FeeCode" Required="true" />
        <wx:Button id="btnFeeCode" runat="server" Text="..." Rule="OnFeeLibraryPopup" For="ebFeeCode" /></td></tr>
      <tr><td>Description</td><td><wx:EditBox id="ebFeeDescription" runat="server" Bind="FeeType.FeeLibraryType.FeeDescription" Required="true" Width="300px" /></td></tr>
      <tr><td>Fee group</td><td><wx:EditBox id="ebFeeGroup" runat="server" Bind="FeeType.FeeGroupCode" />
        <wx:Button id="btnFeeGroup" runat="server" Text="..." Rule="OnFeeGroupPopup" For="ebFeeGroup" /></td></tr>
      <tr><td>Milestone</td><td><wx:EditBox id="ebProcessState" runat="server" Bind="FeeType.AddOnProcessState.Code" />
        <wx:Button id="btnProcessState" runat="server" Text="..." Rule="OnProcessStateInitialFeePopup" For="ebProcessState" /></td></tr>
      <tr><td>Condition</td><td><wx:EditBox id="ebConditionFormula" runat="server" Bind="FeeType.AddOnConditionFormula.HandlerDisplayName" />
        <wx:Button id="btnConditionFormula" runat="server" Text="..." Rule="OnFeeConditionFormulaPopup" For="ebConditionFormula" /></td></tr>
      <tr><td>Quantity</td><td><wx:DropDownBox id="ddbFeeQty" runat="server" onchange="return wx('OnFeeQtySelect','ddbFeeQty');">
        <asp:ListItem Value="" Text="" /><asp:ListItem Value="QtyDecimalValue" Text="Value" /><asp:ListItem Value="QtyCalculationID" Text="Formula" /></wx:DropDownBox>
        <wx:UserControlContainer id="uccQtySwap" runat="server" /></td></tr>
      <tr><td>Value</td><td><wx:DropDownBox id="ddbFeeValue" runat="server" onchange="return wx('OnFeeValueSelect','ddbFeeValue');">
        <asp:ListItem Value="" Text="" /><asp:ListItem Value="ValDecimalValue" Text="Value" /><asp:ListItem Value="ValCalculationID" Text="Formula" /></wx:DropDownBox>
        <wx:UserControlContainer id="uccValueSwap" runat="server" /></td></tr>
    </table>
    <wx:EditBox id="ebPenaltyAssessmentCode" runat="server" Visible="false" />
    <wx:Button id="btnPenaltyAssessmentCode" runat="server" Text="..." Rule="OnPenaltyCodePopupOpen" Visible="false" />
    <wx:CheckBox id="cbDelinquencyExempt" runat="server" Text="Delinquency exempt" Visible="false" />
  </wx:GroupBox>
</form>
</body>
</html>
