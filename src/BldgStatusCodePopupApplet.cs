/*
 * Runs a modal search popup that lists status codes linked to one building application type.
 * InitView(modal, key) first builds an application process state component and registers it in
 * CompList as BldgTypeProcessStates. It then opens the BldgStatusCodePopup control and saves the
 * type key in state as BldgTypeKey. InitialLoad later reads that key to load the process state,
 * and PerformSearch reads it to restrict every search to that type. CleanUpStateSettings drops the
 * saved key when the popup is torn down.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.Search;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// BldgStatusCodePopupApplet is the visual applet containing the BldgStatusCodePopupApplet user controls 
	/// </summary>
	public class BldgStatusCodePopupApplet : SearchApplet
	{
		#region Constructor

		public BldgStatusCodePopupApplet()
		{

		}

		#endregion

		protected string SessionApplTypeKey
		{
			get { return VContext.InstanceId.ToString() + "_APPLTYPEKEY"; }
		}

		#region Init View

		public override Result InitView()
		{
			return base.InitView(true, PagePath + "/BldgStatusCodePopup.ascx");
		}

		public Result InitView( bool modal )
		{
			// The component is registered only when creation succeeds; InitialLoad looks it up by
			// the same ID and skips loading if it is missing.
			IApplicationProcessState oBldgApplTypeProcessState = (IApplicationProcessState)ServerApplication.NewComponent("Welririx.CDR.Building.ApplicationProcessState", (IComponent) null, CurrentUser);
			if (oBldgApplTypeProcessState != null)
				CompList.Add( oBldgApplTypeProcessState, "BldgTypeProcessStates" );
			return InitView( modal, true, PagePath + "/BldgStatusCodePopup.ascx");
		}

		public Result InitView(bool modal, int nBldgApplTypeKey)
		{
			Result resultFunction = InitView( modal );
			SaveStateValue("BldgTypeKey",nBldgApplTypeKey);
			return resultFunction;
		}		

		#endregion

		#region Abstract Methods Implementation

		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			result += base.InitialLoad();
			if( result.IsSuccess == true )
			{
				result = Result.Success;
				// Reads the type key saved by InitView(modal, key).
				int nBldgApplTypeKey = Converter.CastToInt(GetStateValue("BldgTypeKey"));
				IApplicationProcessState oBldgApplTypeProcessState = (IApplicationProcessState)CompList.GetByID("BldgTypeProcessStates");
				if (oBldgApplTypeProcessState != null) 
				{
					oBldgApplTypeProcessState.ApplicationType.ApplicationTypeKey = nBldgApplTypeKey;
					//set the primary key values before being able to invoke Load()
					oBldgApplTypeProcessState.LoadByKey();
				}
			}


			return result;
		}


		protected override Result PerformSearch(DBOperativeCollection wheres, bool substitute)
		{
			Result result = Result.Success;

			int nBldgApplTypeKey = Converter.CastToInt(GetStateValue("BldgTypeKey"));

			if (wheres == null)
				wheres = new DBOperativeCollection();
			else
				if (wheres.Count > 0)
			{
				// The first condition from the search form is taken as the status code text and
				// replaced by a Like match on the linked status code's Code.
				string strStatusCode = (string)wheres[0].Value;
				wheres.RemoveAt(0);
				wheres.Add( new IDOperativeByCommonID("CDR.Building", "StatusCodeLink.StatusCode.Code", ComparisonOperator.Like, strStatusCode));
			}

			// wheres is never null here, so the type restriction always applies.
			if (wheres != null)
			{
				//add restricting condition
				wheres.Add(new IDOperativeByCommonID("CDR.Building", "StatusCodeLink.BuildingTypeKey.ApplicationTypeKey",
					ComparisonOperator.Equals,
					nBldgApplTypeKey));

				// Hide status codes that are inactive
				string ctlEffectiveOnlyKey = GetDecoratedName("cbEffectiveOnly");
				// If the form has no effective-only check box, the date filters still apply; they
				// are skipped only when the box exists and is cleared.
				if (ctlEffectiveOnlyKey == null || (bool)this.GetControlValue(ctlEffectiveOnlyKey))
				{
					DBOperativeCollection wheres1 = new DBOperativeCollection();
					wheres1.Add(new IDOperativeByCommonID("CDR.Building", "StatusCodeLink.StatusCode.EffectiveDate",
						ComparisonOperator.Is,"null"));
					wheres1.Add(new IDOperativeByCommonID("CDR.Building", "StatusCodeLink.StatusCode.EffectiveDate",
						ComparisonOperator.LesserThanOrEquals,
						ServerApplication.GetDateToday()));

					// Each nest joins its two tests with Or and attaches to the outer list with
					// And, so a code shows only if (it has no effective date or takes effect on or
					// before today) and (it has no expire date or expires after today); a code
					// expiring today is hidden, and one starting today is shown.
					wheres.Add(new IDOpNestCollection(wheres1, Concatinator.Or, Concatinator.And));


					DBOperativeCollection wheres2 = new DBOperativeCollection();
					wheres2.Add(new IDOperativeByCommonID("CDR.Building", "StatusCodeLink.StatusCode.ExpireDate",
						ComparisonOperator.Is,"null"));
					wheres2.Add(new IDOperativeByCommonID("CDR.Building", "StatusCodeLink.StatusCode.ExpireDate",
						ComparisonOperator.GreaterThan,
						ServerApplication.GetDateToday()));
					wheres.Add(new IDOpNestCollection(wheres2, Concatinator.Or, Concatinator.And));
				}

				result = base.PerformSearch( wheres, substitute );
			}
			return result;
		}


		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue("BldgTypeKey");
			ClearStateValue("InitLoad");
		}

		#endregion
	}
}
