// Stand-in for the Welririx platform (not the real platform): a list of radio buttons (items written
// as <asp:ListItem Value=".." Text=".." /> in the markup); its value is the chosen item's value.
using WC = System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
	public class RadioButtonList : WC.RadioButtonList, IValueControl
	{
		public string Bind { get; set; }
		public object Value
		{
			get => SelectedValue;
			set { string v = System.Convert.ToString(value); if (Items.FindByValue(v) != null) SelectedValue = v; }
		}
	}
}
