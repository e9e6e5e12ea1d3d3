using System;
using Welririx.Core;
using CDRCommonApplet;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// The opener of the application type milestone page, whose rules are OnBldgApTypeProcessStateSave,
	/// OnBldgApTypeProcessStateCancel and OnBldgApTypeRefreshGrid.
	/// </summary>
	public partial class BldgProcessManagerApplet : CDRProcessManagerAppletBase
	{
		/// <summary>
		/// A double-click on a row of a milestone's Application Types list (the row key is that
		/// type's milestone) opens it in the application type milestone page.
		/// </summary>
		public Result OnBldgApTypeProcessStateChange(Object key)
		{
			Result result = Result.Success;
			IApplicationProcessState apTypeState = (IApplicationProcessState)CompList.GetByID(m_ApProcessState);
			if (apTypeState != null && Converter.CastToInt(key) > 1)
			{
				apTypeState.Clear();
				apTypeState.ProcessStateKey = Converter.CastToInt(key);
				result = apTypeState.LoadByKey();
				if (result.IsSuccess && result != Result.NoDataFound)
				{
					SaveStateValue("CurrentPage", "BldgProcessManagerApTypeDetail.aspx");
					SaveStateValue("CurrentMode", "Update");
					result = OpenModalWindow(PagePath + "/BldgProcessManagerApTypeDetail.aspx", 500, 300, "Application Type Milestone");
				}
			}
			return result;
		}
	}
}
