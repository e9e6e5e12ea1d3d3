/*
 * Popup page code-behind holding a grid and a navigation bar. SelectionGrid returns the
 * gCheckTypes field so other code can reach the grid, and OnInit hooks an empty Load handler.
 */
namespace Welririx.CDR.Building 
{
	using Welririx.UI.Web;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Billing;
	using Welririx.Common.Constants;
	using Welririx.UI.Web.Controls;

	public class BldgProcessManagerCheckTypePopup : Welririx.UI.Web.Controls.Page 
	{
		protected Welririx.UI.Web.Controls.Grid gCheckTypes;
		protected Welririx.UI.Web.Controls.NavigationBar nbCheckType;
		
		public Grid SelectionGrid
		{
			get
			{
				return (this.gCheckTypes);
			}
		}

		private void Page_Load(object sender, System.EventArgs e) 
		{
		}
		
		override protected void OnInit(System.EventArgs e) 
		{			
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() 
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
