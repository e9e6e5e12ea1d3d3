/*
 * Code-behind for the category popup page that CategoryLookupApplet opens; it only declares a
 * form, navigation bar, group box and tree, and has an empty Page_Load.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core.Business;
using Welririx.CDR;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Summary description for CategoryLookup.
	/// </summary>
	public class CategoryLookup : Welririx.UI.Web.Controls.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm RequestTypeSearch;
		protected Welririx.UI.Web.Controls.NavigationBar nbNavigationBar;
		protected Welririx.UI.Web.Controls.GroupBox gbCategory;
		/// <summary>
		/// The field name matches the tree ID that the applet sends its tree commands to.
		/// </summary>
		protected Welririx.UI.Web.Controls.Tree trCategoryTree;

		#region Page_Load
		protected void Page_Load(object sender, EventArgs e)
		{
		}	
		#endregion
						
	}
}
