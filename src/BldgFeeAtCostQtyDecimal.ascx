<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Quantity <wx:EditBox id="ebQuantity" runat="server" Bind="FeeType.Quantity" Format="Decimal" /></p>
