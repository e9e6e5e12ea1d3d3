<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Value <wx:EditBox id="ebValue" runat="server" Bind="FeeType.Value" Format="Decimal" /></p>
