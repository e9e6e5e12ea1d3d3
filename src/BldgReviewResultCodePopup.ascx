<%@ Control Language="C#" %>
<p>Review Result: <wx:EditBox id="ebCode" runat="server" SearchId="ReviewResult.Code" MaxLength="10" />
  <wx:CheckBox id="cbEffectiveOnly" runat="server" Text="Effective only" Checked="true" /></p>
<wx:Grid id="gReviewResults" runat="server" SearchFamily="CDR.Building" KeyColumn="gcCode">
  <wx:GridColumn id="gcCode" runat="server" Caption="Review Result" Bind="ReviewResult.Code" />
  <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ReviewResult.Description" />
  <wx:GridColumn id="gcEffDate" runat="server" Caption="Effective" Bind="ReviewResult.EffectiveDate" Format="DateTime" />
  <wx:GridColumn id="gcExpDate" runat="server" Caption="Expire" Bind="ReviewResult.ExpireDate" Format="DateTime" />
</wx:Grid>
