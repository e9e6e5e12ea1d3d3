<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Value formula <wx:EditBox id="ebReviewValueCalcID" runat="server" Bind="FeeType.ValueFormula.HandlerDisplayName" ReadOnly="true" />
  <wx:Button id="btnReviewValueCalcID" runat="server" Text="..." Rule="OnFeeReviewValueCalcIDPopup" For="ebReviewValueCalcID" /></p>
