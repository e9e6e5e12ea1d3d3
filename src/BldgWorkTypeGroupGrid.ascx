<%@ Control Language="C#" Inherits="Welririx.CDR.Building.BldgWorkTypeGroupGrid" %>
<wx:GroupBox id="gbWorkTypeGroupLink" runat="server" Text="Work Types">
  <wx:Grid id="grWorkTypeGroupLink" runat="server" Bind="WorkTypeGroupLinkCollection" KeyColumn="gcWorkType" AllowAdd="true" AllowDelete="true" DeleteRule="OnDeleteWorkTypeGroupLink" SortColumn="gcWorkType">
    <wx:GridColumn id="gcWorkType" runat="server" Caption="Work Type" Bind="WorkTypeGroupLink.WorkType.Code" MaxSize="10" />
    <wx:GridColumn id="gcDescription" runat="server" Caption="Description" Bind="WorkTypeGroupLink.WorkType.Description" ReadOnly="true" />
  </wx:Grid>
</wx:GroupBox>
