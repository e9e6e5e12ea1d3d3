using System;
using System.ComponentModel;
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
	/// <summary>
	/// Code-behind for the contractor license group page; fields bind by ID to controls in the
	/// markup.
	/// </summary>
	public class BldgContractorLicenseGroup : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.GridColumn GDColContractorLicenseType;
		protected Welririx.UI.Web.Controls.GridColumn GDColGroupNumber;
		protected Welririx.UI.Web.Controls.NavigationBar NBBldgContractorLicenseGroup;
		protected Welririx.UI.Web.Controls.EditBox EBAddOnConditionFormula;
		protected Welririx.UI.Web.Controls.EditBox EBAddOnProcessState;
		protected Welririx.UI.Web.Controls.EditBox EBDescription;
		protected Welririx.UI.Web.Controls.EditBox EBEffectiveDate;
		protected Welririx.UI.Web.Controls.EditBox EBExpireDate;
		protected Welririx.UI.Web.Controls.EditBox ebAddOnCondHidden;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.Grid gLicenseGroupTypes;
		protected Welririx.UI.Web.Controls.HTMLComments HTMLCComments;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			// page header is set to the applet name so that developers can know which code they are working with at all times.

			HeaderTitle = "BuildingApplicationWorkflowApplet";

		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must attach Page_Load before base.OnInit raises the lifecycle.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
