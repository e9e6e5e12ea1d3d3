<%@ Control Language="C#" %>
<p>Inspection Type: <wx:EditBox id="ebCode" runat="server" SearchId="InspectionType.Code" MaxLength="10" />
  <wx:CheckBox id="cbEffectiveOnly" runat="server" Text="Effective only" Checked="true" /></p>
<wx:Grid id="gInspectionTypes" runat="server" SearchFamily="CDR.Building" KeyColumn="gcKey">
  <wx:GridColumn runat="server" Caption="Inspection Type" Bind="InspectionType.Code" />
  <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="InspectionType.Description" />
  <wx:GridColumn id="gcApplicationType" runat="server" Caption="Application Type" Bind="InspectionType.ApplicationType.ApplicationType" />
  <wx:GridColumn id="gcEffDate" runat="server" Caption="Effective" Bind="InspectionType.EffectiveDate" Format="DateTime" />
  <wx:GridColumn id="gcExpDate" runat="server" Caption="Expire" Bind="InspectionType.ExpireDate" Format="DateTime" />
  <wx:GridColumn id="gcKey" runat="server" Bind="InspectionType.InspectionTypeKey" HideAlways="true" />
</wx:Grid>
