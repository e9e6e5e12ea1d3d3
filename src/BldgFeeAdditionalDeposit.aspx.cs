/*
 * Code-behind for a fee edit page that only declares its server controls: fee code, description,
 * group, process state, condition formula and its key, effective and expire dates, and a
 * delinquency exemption check box. Page_Load is empty, so this class sets no values and runs no
 * logic of its own.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Summary description for BldgFeeAdditionalDeposit.
	/// </summary>
	public class BldgFeeAdditionalDeposit : Welririx.UI.Web.Controls.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected Welririx.UI.Web.Controls.NavigationBar Navigationbar1;
		protected Welririx.UI.Web.Controls.GroupBox Groupbox2;
		protected Welririx.UI.Web.Controls.EditBox ebFeeCode;
		protected Welririx.UI.Web.Controls.EditBox ebFeeDescription;
		protected Welririx.UI.Web.Controls.EditBox ebFeeGroup;
		protected Welririx.UI.Web.Controls.EditBox ebProcessState;
		protected Welririx.UI.Web.Controls.EditBox ebConditionFormula;
		protected Welririx.UI.Web.Controls.EditBox ebEffectiveDate;
		protected Welririx.UI.Web.Controls.EditBox ebExpireDate;
		protected Welririx.UI.Web.Controls.CheckBox cbDelinquencyExempt;
		protected Welririx.UI.Web.Controls.EditBox ebConditionFormulaKey;


		/// <summary>
		/// Does nothing, so no control is filled or read in this class.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
		}
	}
}
