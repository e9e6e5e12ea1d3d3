<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Quantity formula <wx:EditBox id="ebQtyCalcID" runat="server" Bind="FeeType.QuantityFormula.HandlerDisplayName" ReadOnly="true" />
  <wx:Button id="btnQtyCalcID" runat="server" Text="..." Rule="OnFeeQtyCalcIDPopup" For="ebQtyCalcID" /></p>
