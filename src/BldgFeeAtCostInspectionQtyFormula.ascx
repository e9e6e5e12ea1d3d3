<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Quantity formula <wx:EditBox id="ebInspectionQtyCalcID" runat="server" Bind="FeeType.QuantityFormula.HandlerDisplayName" ReadOnly="true" />
  <wx:Button id="btnInspectionQtyCalcID" runat="server" Text="..." Rule="OnFeeInspectionQtyCalcIDPopup" For="ebInspectionQtyCalcID" /></p>
