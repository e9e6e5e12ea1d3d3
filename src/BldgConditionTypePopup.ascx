<%@ Control Language="C#" %>
<p>Condition Type: <wx:EditBox id="ebCode" runat="server" SearchId="ConditionType.Code" MaxLength="10" />
  <wx:CheckBox id="cbEffectiveOnly" runat="server" Text="Effective only" Checked="true" /></p>
<wx:Grid id="gConditionTypes" runat="server" SearchFamily="CDR.Building" KeyColumn="gcKey">
  <wx:GridColumn runat="server" Caption="Condition Type" Bind="ConditionType.Code" />
  <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="ConditionType.Description" />
  <wx:GridColumn id="gcApplicationType" runat="server" Caption="Application Type" Bind="ConditionType.ApplicationType.ApplicationType" />
  <wx:GridColumn id="gcEffDate" runat="server" Caption="Effective" Bind="ConditionType.EffectiveDate" Format="DateTime" />
  <wx:GridColumn id="gcExpDate" runat="server" Caption="Expire" Bind="ConditionType.ExpireDate" Format="DateTime" />
  <wx:GridColumn id="gcKey" runat="server" Bind="ConditionType.ConditionTypeKey" HideAlways="true" />
</wx:Grid>
