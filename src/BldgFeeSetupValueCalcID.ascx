<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Value formula <wx:EditBox id="ebValueCalcID" runat="server" Bind="FeeType.ValueFormula.HandlerDisplayName" ReadOnly="true" />
  <wx:Button id="btnValueCalcID" runat="server" Text="..." Rule="OnFeeValueCalcIDPopup" For="ebValueCalcID" /></p>
