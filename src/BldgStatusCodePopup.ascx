<%@ Control Language="C#" %>
<p>Status Code: <wx:EditBox id="ebCode" runat="server" SearchId="StatusCodeLink.StatusCode.Code" MaxLength="10" />
  <wx:CheckBox id="cbEffectiveOnly" runat="server" Text="Effective only" Checked="true" /></p>
<wx:Grid id="gStatusCodes" runat="server" SearchFamily="CDR.Building" KeyColumn="gcCode">
  <wx:GridColumn id="gcCode" runat="server" Caption="Status Code" Bind="StatusCodeLink.StatusCode.Code" />
  <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="StatusCodeLink.StatusCode.Description" />
  <wx:GridColumn id="gcEffDate" runat="server" Caption="Effective" Bind="StatusCodeLink.StatusCode.EffectiveDate" Format="DateTime" />
  <wx:GridColumn id="gcExpDate" runat="server" Caption="Expire" Bind="StatusCodeLink.StatusCode.ExpireDate" Format="DateTime" />
</wx:Grid>
