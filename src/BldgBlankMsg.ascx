<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbBlankMsg" runat="server" Text="Codes">
  <p>This group shows all codes: it has no list to keep.</p>
</wx:GroupBox>
