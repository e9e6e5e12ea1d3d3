/*
 * User control code-behind that only exposes the gApplicationTypes grid to its markup and hooks an
 * empty Load handler during OnInit.
 */
namespace Welririx.CDR.Building 
{
	using System;
	using Welririx.UI.Web.Controls;
	using System.Web.UI.WebControls;
	using Welririx.UI.Web;
	
	public abstract class BldgProcessManagerAppTypeGrid : System.Web.UI.UserControl 
	{		
		protected Welririx.UI.Web.Controls.Grid gApplicationTypes;
		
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
