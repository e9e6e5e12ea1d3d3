/*
 * Placeholder user control with a single edit box, ebEmpty, and an empty Load handler wired in
 * OnInit; no data or events pass through it.
 */
namespace Welririx.CDR.Building 
{
	using System;
	using Welririx.UI.Web.Controls;
	using System.Web.UI.WebControls;
	using Welririx.UI.Web;
	
	public abstract class BldgProcessManagerCheckTypeGridEmpty : System.Web.UI.UserControl 
	{
		protected Welririx.UI.Web.Controls.EditBox ebEmpty;
		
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
