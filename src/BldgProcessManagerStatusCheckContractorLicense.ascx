<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:HTMLComments id="hcContractorLicense" runat="server" Text="The application's contractors must hold the licenses its milestone requires. This check has no rows." />
