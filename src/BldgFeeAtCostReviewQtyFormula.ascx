<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Quantity formula <wx:EditBox id="ebReviewQtyCalcID" runat="server" Bind="FeeType.QuantityFormula.HandlerDisplayName" ReadOnly="true" />
  <wx:Button id="btnReviewQtyCalcID" runat="server" Text="..." Rule="OnFeeReviewQtyCalcIDPopup" For="ebReviewQtyCalcID" /></p>
