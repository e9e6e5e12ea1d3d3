<%@ Page Language="C#" AutoEventWireup="true" Inherits="Welririx.CDR.Building.BldgApplicationDetailsAddOnEditor" %>
<!DOCTYPE html>
<html>
<head><title>Detail Type</title><link rel="stylesheet" href="Welririx.css" /></head>
<body>
<form id="frmDetailTypeEditor" runat="server">
  <wx:NavigationBar id="nbDetail" runat="server" Buttons="Save|OnSave;Cancel|OnCancel" />
  <wx:GroupBox id="Groupbox2" runat="server" Text="Detail Type">
    <p>Description: <wx:EditBox id="ebDescription" runat="server" Bind="Detail.Description" Required="true" MaxLength="50" /></p>
    <p>Display order: <wx:EditBox id="ebOrderNo" runat="server" Bind="Detail.DisplayOrder" Format="Integer" />
      <wx:CheckBox id="cbStartup" runat="server" Bind="Detail.IsShownInStartApplication" Text="Shown when an application is started" /></p>
    <p>Effective: <wx:EditBox id="ebEffectiveDate" runat="server" Bind="Detail.EffectiveDate" Format="DateTime" />
      Expires: <wx:EditBox id="ebExpireDate" runat="server" Bind="Detail.ExpireDate" Format="DateTime" /></p>
    <p>Condition formula: <wx:EditBox id="ebConditionFormula" runat="server" />
      <wx:Button id="btnConditionFormula" runat="server" Text="..." Rule="OnConditionFormulaPopup" /></p>
    <p>Add-on milestone: <wx:EditBox id="ebProcessState" runat="server" Bind="Detail.AddOnProcessState.Code" MaxLength="10" />
      <wx:Button id="btnProcessState" runat="server" Text="..." Rule="OnProcessStatePopup" /></p>
    <wx:UserControlContainer id="uccCheckType" runat="server" />
    <p>Page class: <wx:EditBox id="ClassName" runat="server" Bind="Detail.ClassName" ReadOnly="true" Columns="45" />
      <wx:Button id="btnPageClass" runat="server" Text="Page..." Rule="OnPageClass" /><br />
      Page: <wx:EditBox id="Path" runat="server" Bind="Detail.PagePath" ReadOnly="true" Columns="45" /></p>
  </wx:GroupBox>
</form>
</body>
</html>
