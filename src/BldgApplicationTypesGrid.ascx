<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbApplicationTypes" runat="server" Text="Application Types">
  <p>Expand the tree to the list you want to keep and select it.</p>
</wx:GroupBox>
