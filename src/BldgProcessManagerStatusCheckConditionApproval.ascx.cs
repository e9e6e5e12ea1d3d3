/*
 * User control code-behind declaring the gCheckTypeCond grid and two of its columns,
 * gcConditionType and gridColumn1, as fields so code can reach them; OnInit wires an empty Load
 * handler.
 */
namespace Welririx.CDR.Building 
{
	using System;
	using Welririx.Common.Constants;
	using Welririx.UI.Web.Controls;
	using System.Web.UI.WebControls;
	using Welririx.UI.Web;
	using Welririx.CDR.Building.Constants;
	
	public abstract class BldgProcessManagerStatusCheckConditionApproval : System.Web.UI.UserControl 
	{
		
		protected Welririx.UI.Web.Controls.GridColumn gcConditionType;
		protected Welririx.UI.Web.Controls.GridColumn gridColumn1;
		protected Welririx.UI.Web.Controls.Grid gCheckTypeCond;
		
		private void Page_Load(object sender, System.EventArgs e) 
		{
		}
		
		override protected void OnInit(EventArgs e) 
		{			
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
