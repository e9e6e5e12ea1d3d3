<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Value formula <wx:EditBox id="ebInspectionValueCalcID" runat="server" Bind="FeeType.ValueFormula.HandlerDisplayName" ReadOnly="true" />
  <wx:Button id="btnInspectionValueCalcID" runat="server" Text="..." Rule="OnFeeInspectionValueCalcIDPopup" For="ebInspectionValueCalcID" /></p>
