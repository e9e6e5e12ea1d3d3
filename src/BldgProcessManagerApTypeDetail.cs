/*
 * Code-behind for a detail page with effective and expire dates, initial-state and completed
 * flags, a description and a type code. It sets the header title and wires an empty Load handler.
 */
namespace Welririx.CDR.Building
{
	using System;
	using System.Web.UI.WebControls;
	using Welririx.Common.Constants;
	using Welririx.CDR.Building.Constants;
	using Welririx.UI.Web;
	using Welririx.Core;
	using Welririx.UI.Web.Controls;
	using Welririx.CDR.CodeEnforcement;

	public class BldgProcessManagerApTypeDetail 
		: Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.EditBox ebEffectiveDate;
		protected Welririx.UI.Web.Controls.EditBox ebExpireDate;
		protected Welririx.UI.Web.Controls.CheckBox cbIsInitialState;
		protected Welririx.UI.Web.Controls.CheckBox cbIsCompleted;
		protected Welririx.UI.Web.Controls.NavigationBar nbBldgProcessManagerApTypeDetail;
		protected Welririx.UI.Web.Controls.EditBox ebApplTypeDesc;
		protected Welririx.UI.Web.Controls.EditBox ebApType;
		
		private void Page_Load(object sender, System.EventArgs e) 
		{
		}
		
		override protected void OnInit(EventArgs e) 
		{			
			// InitializeComponent runs first, so HeaderTitle and the Load subscription are set
			// before the base page's OnInit executes.
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() 
		{
            base.HeaderTitle = "Application Type Milestone";
			this.Load += new System.EventHandler(this.Page_Load);
		}

	}
}
