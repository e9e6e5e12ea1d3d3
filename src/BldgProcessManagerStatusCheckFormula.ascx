<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%-- The formula comes from the formula picker, or from a typed name of one. --%>
<p>Formula
  <wx:EditBox id="ebBldgCheckFormula" runat="server" Bind="ProcessStateStatusCheck.CheckFormula.HandlerDisplayName" Width="250px"
    onchange="return wx('OnFormulaTextChange','ebBldgCheckFormula');" />
  <wx:Button id="btnBldgCheckFormula" runat="server" Text="..." Rule="OnNextStateFormulaPopup" For="ebBldgCheckFormula" /></p>
