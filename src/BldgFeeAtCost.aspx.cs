/*
 * Code-behind for a fee page, class BldgFeeAtcost, that declares its server controls and runs no
 * logic because Page_Load is empty. Unlike the deposit pages it has no delinquency exemption check
 * box, and it adds a used-for edit box and a user control container.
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
	/// Summary description for BldgFeeAtCost.
	/// </summary>
	public class BldgFeeAtcost : Welririx.UI.Web.Controls.Page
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
		protected Welririx.UI.Web.Controls.EditBox ebConditionFormulaKey;
		protected Welririx.UI.Web.Controls.EditBox ebUsedFor;
		/// <summary>
		/// Container that hosts a separately loaded user control; nothing in this class assigns its
		/// content.
		/// </summary>
		protected Welririx.UI.Web.Controls.UserControlContainer uccSwapInspectionReview;

		protected void Page_Load(object sender, EventArgs e)
		{
		}
	}
}
