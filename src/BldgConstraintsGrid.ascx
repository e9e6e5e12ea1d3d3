<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:GroupBox id="gbConstraints" runat="server" Text="Constraints">
  <wx:Grid id="gConstraintsGrid" runat="server" KeyColumn="gcConstraintKey" AllowEdit="true" UpdateRule="OnUpdateConstraint" SortColumn="gcConstraint">
    <wx:GridColumn id="gcConstraint" runat="server" Caption="Constraint" ReadOnly="true" />
    <wx:GridColumn id="gcSetting" runat="server" Caption="Setting" />
    <wx:GridColumn id="gcConstraintKey" runat="server" HideAlways="true" />
    <wx:GridColumn id="gcApplTypeKey" runat="server" HideAlways="true" />
    <wx:GridColumn id="gcMilestoneKey" runat="server" HideAlways="true" />
  </wx:Grid>
</wx:GroupBox>
