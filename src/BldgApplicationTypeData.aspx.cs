using System;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Code-behind of the application type page; fields bind to markup control IDs.
	/// </summary>
	public class BldgApplicationTypeData : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.EditBox ebCategory;
		protected Welririx.UI.Web.Controls.EditBox ebBillType;
		protected Welririx.UI.Web.Controls.Button btnCategoryLookup;
		protected Welririx.UI.Web.Controls.Button btnBillTypeLookup;

		/// <summary>A look-up is offered only beside the field it fills, which the applet shows or hides.</summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			btnCategoryLookup.Visible = ebCategory.Visible;
			btnBillTypeLookup.Visible = ebBillType.Visible;
		}
	}
}
