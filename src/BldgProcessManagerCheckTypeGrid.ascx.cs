/*
 * Code-behind for a user control that exposes the gCheckType grid to its markup; OnInit wires an
 * empty Load handler before calling the base, and the control has no other behaviour.
 */
namespace Welririx.CDR.Building 
{
	using System;
	using Welririx.Common.Constants;
	using Welririx.UI.Web.Controls;
	using System.Web.UI.WebControls;
	using Welririx.UI.Web;
	using Welririx.CDR.Building.Constants;
	using System.Resources;
	using Welririx.CDR.CodeEnforcement;
	
	public abstract class BldgProcessManagerCheckTypeGrid : System.Web.UI.UserControl 
	{
		protected Welririx.UI.Web.Controls.Grid gCheckType;
		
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
