<%@ Control Language="C#" %>
<p>Review or inspection type (code): <wx:EditBox id="ebCheckType" runat="server" MaxLength="10" /></p>
