<%@ Control Language="C#" Inherits="Welririx.CDR.Building.BldgProcessManagerCheckTypeGridEmpty" %>
<wx:GroupBox id="gbEmpty" runat="server" Text="Milestones">
  <wx:EditBox id="ebEmpty" runat="server" ReadOnly="true" Text="Expand the milestones to keep them." Width="300px" />
</wx:GroupBox>
