<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:HTMLComments id="hcNoneSelected" runat="server" Text="Choose the kind of check." />
