<%@ Control Language="C#" %>
<p>Review Type: <wx:EditBox id="ebCode" runat="server" SearchId="ReviewType.Code" MaxLength="10" />
  <wx:CheckBox id="cbEffectiveOnly" runat="server" Text="Effective only" Checked="true" /></p>
<wx:Grid id="gReviewTypes" runat="server" SearchFamily="CDR.Building" KeyColumn="gcKey">
  <wx:GridColumn runat="server" Caption="Review Type" Bind="ReviewType.Code" />
  <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ReviewType.Description" />
  <wx:GridColumn id="gcApplicationType" runat="server" Caption="Application Type" Bind="ReviewType.ApplicationType.ApplicationType" />
  <wx:GridColumn id="gcEffDate" runat="server" Caption="Effective" Bind="ReviewType.EffectiveDate" Format="DateTime" />
  <wx:GridColumn id="gcExpDate" runat="server" Caption="Expire" Bind="ReviewType.ExpireDate" Format="DateTime" />
  <wx:GridColumn id="gcKey" runat="server" Bind="ReviewType.ReviewTypeKey" HideAlways="true" />
</wx:Grid>
