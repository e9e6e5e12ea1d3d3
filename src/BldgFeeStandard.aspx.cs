using System;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Code-behind of the standard fee page; fields bind to markup control IDs.
	/// </summary>
	public class BldgFeeStandard : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar nbFeeSetup;
		protected Welririx.UI.Web.Controls.EditBox ebFeeCode;
		protected Welririx.UI.Web.Controls.EditBox ebFeeDescription;
		protected Welririx.UI.Web.Controls.EditBox ebFeeGroup;
		protected Welririx.UI.Web.Controls.EditBox ebProcessState;
		protected Welririx.UI.Web.Controls.EditBox ebConditionFormula;
		protected Welririx.UI.Web.Controls.EditBox ebPenaltyAssessmentCode;
		protected Welririx.UI.Web.Controls.CheckBox cbDelinquencyExempt;
		protected Welririx.UI.Web.Controls.DropDownBox ddbFeeQty;
		protected Welririx.UI.Web.Controls.DropDownBox ddbFeeValue;
		protected Welririx.UI.Web.Controls.UserControlContainer uccQtySwap;
		protected Welririx.UI.Web.Controls.UserControlContainer uccValueSwap;

		/// <summary>The fee description field, which gets the focus when the page opens.</summary>
		public Welririx.UI.Web.Controls.EditBox FeeDescription
		{
			get { return ebFeeDescription; }
		}
	}
}
