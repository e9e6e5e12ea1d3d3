using System;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Code-behind of the fee group page; fields bind to markup control IDs.
	/// </summary>
	public class BldgFeeGroup : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar nbFeeGroup;
		protected Welririx.UI.Web.Controls.EditBox ebFeeGroup;
	}
}
