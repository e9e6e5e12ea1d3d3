/*
 * Code-behind for the add-on detail editor page. It declares the edit boxes, check box, navigation
 * bar and group box supplied by the markup: condition formula and its key, process state,
 * description, order number, startup flag, class name, path, and effective and expire dates.
 * Page_Load is empty, so the page holds no logic of its own beyond wiring that handler.
 */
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
    public class BldgApplicationDetailsAddOnEditor : Welririx.UI.Web.Controls.InfoViewerPage
	{
		protected Welririx.UI.Web.Controls.EditBox ebConditionFormula;
		protected Welririx.UI.Web.Controls.EditBox ebConditionFormulaKey;
		protected Welririx.UI.Web.Controls.EditBox ebProcessState;
		protected Welririx.UI.Web.Controls.EditBox ebDescription;
		protected Welririx.UI.Web.Controls.EditBox ebOrderNo;
		protected Welririx.UI.Web.Controls.CheckBox cbStartup;
		protected Welririx.UI.Web.Controls.NavigationBar nbDetail;
		protected Welririx.UI.Web.Controls.EditBox ClassName;
		protected Welririx.UI.Web.Controls.EditBox Path;
		protected Welririx.UI.Web.Controls.EditBox ebExpireDate;
		protected Welririx.UI.Web.Controls.EditBox ebEffectiveDate;
		protected Welririx.UI.Web.Controls.GroupBox Groupbox2;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so the Load handler is attached before base.OnInit
			// continues the page initialisation.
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
