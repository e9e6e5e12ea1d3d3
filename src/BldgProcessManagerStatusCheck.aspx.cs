/*
 * Code-behind for the status check page. It declares title, date, drop-down, comment and group-box
 * controls, plus a UserControlContainer field, uccCheckTypeGridSwap. OnInit wires an empty Load
 * handler, and the class reads or sets no values.
 */
namespace Welririx.CDR.Building 
{
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.CDR.ApplicationUtilities;
	
	public class BldgProcessManagerStatusCheck : Welririx.UI.Web.Controls.Page 
	{
      	protected Welririx.UI.Web.Controls.EditBox ebBldgCheckTitle;
        protected Welririx.UI.Web.Controls.EditBox ebEffectiveDate;
        protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
        protected Welririx.UI.Web.Controls.NavigationBar nbBldgProcessStateStatusCheck;
        protected Welririx.UI.Web.Controls.DropDownBox ddbStatusChecks;
        protected Welririx.UI.Web.Controls.UserControlContainer uccCheckTypeGridSwap;
        protected Welririx.UI.Web.Controls.GroupBox GroupBox4;
        protected Welririx.UI.Web.Controls.GroupBox GroupBox3;
        protected Welririx.UI.Web.Controls.HTMLComments HTMLComments1;
        protected Welririx.UI.Web.Controls.GroupBox GroupBox2;
        protected Welririx.UI.Web.Controls.EditBox ebExpireDate;
		private void Page_Load(object sender, System.EventArgs e) 
		{
		}
		
		override protected void OnInit(System.EventArgs e) 
		{			
			// As on the other pages, InitializeComponent runs before base.OnInit so the Load
			// handler is attached first.
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() 
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
