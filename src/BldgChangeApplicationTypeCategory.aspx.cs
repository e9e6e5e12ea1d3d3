/*
 * Code-behind for a page holding a navigation bar and a category group box with a single name edit
 * box; Page_Load is empty, so it adds no behavior.
 */
using System;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.User.Management;
using Welririx.Utility;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Util;
using Welririx.UI.Web.State;
using Welririx.UI.Web.Exceptions;

namespace Welririx.CDR.Building
{
	public class BldgChangeApplicationTypeCategory : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar nbNavigationBar;
		protected Welririx.UI.Web.Controls.GroupBox gbCategory;
		protected Welririx.UI.Web.Controls.EditBox ebCatName;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			
		}
	}
}
