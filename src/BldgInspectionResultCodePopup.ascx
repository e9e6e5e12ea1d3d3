<%@ Control Language="C#" %>
<p>Inspection Result: <wx:EditBox id="ebCode" runat="server" SearchId="InspectionResult.Code" MaxLength="10" />
  <wx:CheckBox id="cbEffectiveOnly" runat="server" Text="Effective only" Checked="true" /></p>
<wx:Grid id="gInspectionResults" runat="server" SearchFamily="CDR.Building" KeyColumn="gcCode">
  <wx:GridColumn id="gcCode" runat="server" Caption="Inspection Result" Bind="InspectionResult.Code" />
  <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="InspectionResult.Description" />
  <wx:GridColumn id="gcEffDate" runat="server" Caption="Effective" Bind="InspectionResult.EffectiveDate" Format="DateTime" />
  <wx:GridColumn id="gcExpDate" runat="server" Caption="Expire" Bind="InspectionResult.ExpireDate" Format="DateTime" />
</wx:Grid>
