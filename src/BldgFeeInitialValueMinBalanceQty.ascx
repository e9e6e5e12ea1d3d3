<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Minimum balance <wx:EditBox id="ebMinimumBalance" runat="server" Bind="FeeType.MinimumBalance" Format="Decimal" /></p>
