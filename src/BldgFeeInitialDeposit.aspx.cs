/*
 * Code-behind for a fee page that declares its server controls and runs no logic, since Page_Load
 * is empty. Besides the fee fields it shares with the additional deposit page, it carries two
 * milestone boxes.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.CDR;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Summary description for BldgFeeInitialDeposit.
	/// </summary>
	public class BldgFeeInitialDeposit : Welririx.UI.Web.Controls.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected Welririx.UI.Web.Controls.NavigationBar Navigationbar1;
		protected Welririx.UI.Web.Controls.GroupBox Groupbox2;
		protected Welririx.UI.Web.Controls.EditBox ebFeeCode;
		protected Welririx.UI.Web.Controls.EditBox ebFeeDescription;
		protected Welririx.UI.Web.Controls.EditBox ebFeeGroup;
		protected Welririx.UI.Web.Controls.EditBox ebProcessState;
		protected Welririx.UI.Web.Controls.EditBox ebConditionFormula;
		/// <summary>
		/// The field name, ed prefix included, has to match the control ID in the markup, since
		/// ASP.NET binds declared controls to protected fields by name.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox edAdditionalMilestone;
		protected Welririx.UI.Web.Controls.EditBox ebPayFeeMilestone;
		protected Welririx.UI.Web.Controls.EditBox ebEffectiveDate;
		protected Welririx.UI.Web.Controls.EditBox ebExpireDate;
		protected Welririx.UI.Web.Controls.CheckBox cbDelinquencyExempt;
		protected Welririx.UI.Web.Controls.EditBox ebConditionFormulaKey;

		protected void Page_Load(object sender, EventArgs e)
		{
		}
	}
}
