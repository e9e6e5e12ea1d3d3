using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// The formula picker every formula field of the module opens: it lists the formulas (handlers)
	/// of one event of a business object and hands the grid of the pick to the opener, whose
	/// SelectedKey is the handler key and whose column FormulaName (bound as "dispName") holds the
	/// formula's name.
	/// </summary>
	public class BldgFeeSetupCalcIDPopupApplet : ChildVisualApplet
	{
		protected override string PageUrl
		{
			get { return PagePath + "/BldgFeeSetupCalcIDPopup.aspx"; }
		}

		/// <summary>
		/// The form with a leading modal flag: (modal, business object moniker, event name, current
		/// handler key, title, then three ids or column captions that this list does not need).
		/// </summary>
		public Result InitView(bool modal, string sBusinessObject, string sEventName, int nCurrentKey, string sTitle, object oFirst, object oSecond, object oThird)
		{
			SaveStateValue("BusinessObject", sBusinessObject);
			SaveStateValue("EventName", sEventName);
			if (modal)
				return OpenModalWindow(PageUrl, 480, 400, sTitle);
			return SetViewPage(PageUrl);
		}

		/// <summary>
		/// The form without the flag and the key: (business object moniker, event name, title, then
		/// three ids, captions or the product family, class and tracking table); always modal.
		/// </summary>
		public Result InitView(string sBusinessObject, string sEventName, string sTitle, object oFirst, object oSecond, object oThird)
		{
			return InitView(true, sBusinessObject, sEventName, -1, sTitle, oFirst, oSecond, oThird);
		}

		/// <summary>Fills the grid with the handlers of the event (none when the event does not exist).</summary>
		protected override Result InitialLoad()
		{
			Result result = base.InitialLoad();
			string sBusinessObject = (string)GetStateValue("BusinessObject");
			IWelririxEvent oEvent = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, CurrentUser);
			oEvent.ProductFamilyName = Moniker.GetFamilyName(sBusinessObject);
			oEvent.BusinessObjectName = Moniker.GetCompName(sBusinessObject);
			oEvent.Name = (string)GetStateValue("EventName");
			result += oEvent.Load();

			DataTable formulas = new DataTable();
			formulas.Columns.Add("gcKey", typeof(int));
			formulas.Columns.Add("dispName", typeof(string));
			if (result.IsSuccess && !result.IsNoDataFound)
			{
				result += oEvent.AssociatedEvents.Load();
				foreach (IEventHandler oHandler in oEvent.AssociatedEvents)
					formulas.Rows.Add(oHandler.HandlerKey, oHandler.HandlerDisplayName);
			}

			GridState grid = GetControlValue("gFormulas") as GridState;
			if (grid != null)
			{
				grid.ClearData();
				grid.AddData(new DataTablePager(formulas));
			}
			return result;
		}

		public Result OnSelect()
		{
			GridState grid = GetControlValue("gFormulas") as GridState;
			if (grid == null || grid.SelectedRows.Count == 0)
				return OpenMessageBox("Select a formula first.");
			return CloseModalView(grid);
		}

		public Result OnClose()
		{
			return CloseModalView();
		}
	}
}
