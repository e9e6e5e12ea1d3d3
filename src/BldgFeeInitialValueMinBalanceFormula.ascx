<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Minimum balance formula <wx:EditBox id="ebMinBalanceCalcID" runat="server" Bind="FeeType.MinimumBalanceFormula.HandlerDisplayName" ReadOnly="true" />
  <wx:Button id="btnMinBalanceCalcID" runat="server" Text="..." Rule="OnFeeMinBalanceValueCalcIDPopup" For="ebMinBalanceCalcID" /></p>
