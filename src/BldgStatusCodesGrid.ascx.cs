using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.CDR;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Summary description for BldgStatusCodesGrid.
	/// </summary>
	public class BldgStatusCodesGrid : System.Web.UI.UserControl
	{
		/// <summary>
		/// Designer-declared grid controls; the names must match the IDs in the markup.
		/// </summary>
		protected Welririx.UI.Web.Controls.GridColumn gcCode;
		protected Welririx.UI.Web.Controls.GridColumn gcDescription;
		protected Welririx.UI.Web.Controls.Grid gStatusCodes;

		#region Page_Load

		private void Page_Load(object sender, EventArgs e)
		{
		}
		#endregion

		#region Web Form Interitance Support

		/// <summary>
		/// InitializeComponent runs before the base OnInit so Page_Load is attached before the Load
		/// event can fire.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(Page_Load);
		}
		#endregion
	}
}
