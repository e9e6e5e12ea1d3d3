using System;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Code-behind of the standard fee page; fields bind to markup control IDs.
	/// </summary>
	public class BldgFeeStandard : BldgFeeSetup
	{
		protected Welririx.UI.Web.Controls.EditBox ebFeeGroup;
	}
}
