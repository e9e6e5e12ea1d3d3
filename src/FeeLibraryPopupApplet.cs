/*
 * Runs a modal search popup over the fee type library. Either InitView overload opens the popup
 * control, prefiltered by a Like match on description or code when text is supplied; the
 * four-argument overload also stores a product family and fee class in state. PerformSearch adds
 * those two as equality filters when they are non-zero, adds effective-date filters when the
 * effective-only check box is set, and then runs the search. CleanUpStateSettings removes the
 * stored values and the session entry.
 */
using System;
using Welririx.CDR;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Search;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// FeeLibraryPopup is the visual applet containing the FeeLibraryPopup user controls 
	/// </summary>
	public class FeeLibraryPopupApplet : SearchApplet
	{
		#region Constructor

		public FeeLibraryPopupApplet()
		{
			DefaultTitle = "Fee Library Popup";
		}

		#endregion

		/// <summary>
		/// Session key scoped to this view instance, so separate popups keep separate entries.
		/// </summary>
		protected string SessionPopupSource
		{
			get { return VContext.InstanceId.ToString() + "_SOURCE"; }
		}

		protected CDRProductFamily CdrProductFamily
		{
			get{return (CDRProductFamily) GetStateValue("CDRProductFamily");}
			set{SaveStateValue("CDRProductFamily", value);}
		}

		protected ApplicationFeeType FeeClass
		{
			get{return (ApplicationFeeType) GetStateValue("FeeClass");}
			set{SaveStateValue("FeeClass", value);}		
		}


		#region Abstract Methods Implementation

		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			result = base.InitialLoad();
			return result;
		}
		#endregion

		#region Init View

		public override Result InitView()
		{
			// The source ID is looked up among the context's control values; a non-blank value
			// found there becomes a Like filter on fee description, so "permit" lists only fees
			// whose description matches it.
			string source = this.VContext.SourceID;
			DBOperativeCollection dboCollection = new DBOperativeCollection();

			if(source != null && source.Length > 0 && source != " ")
			{
				foreach(System.Collections.DictionaryEntry dic in this.VContext.ControlValues)
				{
					if(dic.Key.ToString()==source)
					{
						string sVal = dic.Value.ToString();

						if(sVal.Trim().Length>0)
						{
							dboCollection.Add(new IDOperativeByCommonID("CDR", "FeeType.FeeDescription", ComparisonOperator.Like, sVal));
						}
						break;
					}
				}
			}
			// This overload opens the control under FeeApplet/FeeLibraryApplet, while the
			// four-argument overload uses the one directly under PagePath.
			if(dboCollection.Count>0)
				return InitView( true, true , PagePath + "/FeeApplet/FeeLibraryApplet/FeeLibraryPopupPage.ascx", dboCollection);
			else
				return InitView( true, true , PagePath + "/FeeApplet/FeeLibraryApplet/FeeLibraryPopupPage.ascx");				
		}

		public Result InitView(CDRProductFamily CdrProductFamily, ApplicationFeeType FeeClass, string FeeCode, string FeeDescription) 
		{
		    // Saved in state so PerformSearch adds them on every later search in this popup.
		    this.CdrProductFamily = CdrProductFamily;
			this.FeeClass = FeeClass;
			
			DBOperativeCollection dboCollection = new DBOperativeCollection();
			// Both strings are read through Length, so callers pass empty strings, not null, to
			// skip a filter.
			if ( FeeCode.Length > 0 )
			{
				dboCollection.Add( new IDOperativeByCommonID( "CDR", "FeeType.FeeCode", ComparisonOperator.Like, FeeCode ) );
			}
			if ( FeeDescription.Length > 0 )
			{
				dboCollection.Add( new IDOperativeByCommonID( "CDR", "FeeType.FeeDescription", ComparisonOperator.Like, FeeDescription ) );
			}

			if ( dboCollection.Count > 0 )
				return InitView( true, true , PagePath + "/FeeLibraryPopupPage.ascx", dboCollection);
			else
				return InitView( true, true , PagePath + "/FeeLibraryPopupPage.ascx");
		}

		#endregion

		#region Clean Up State Setting

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			VContext.Session.Remove(SessionPopupSource);
			this.ClearStateValue("CDRProductFamily");
			this.ClearStateValue("FeeClass");
		}
		#endregion

		#region Abstract methods

		protected override Result PerformSearch(DBOperativeCollection oWhere, bool substitute)
		{
			Result result = Result.Success;            
			bool effectiveOnly = true; 
			UseDistinctSelect = true;
			SqlBuilder builder = new SqlBuilder(Context.CurrentUser.UsersDefaultProvider);

			if ( oWhere == null )
				oWhere = new DBOperativeCollection();
			else if ( oWhere.Count > 0 && oWhere[0].Value != null)
				if(oWhere[0].Value.ToString().Length == 0)
					oWhere.RemoveAt(0);

			if (CdrProductFamily != 0 )
				oWhere.Add( new IDOperativeByCommonID("CDR", "FeeType.CDRProductFamily", ComparisonOperator.Equals,  CdrProductFamily));
			if (FeeClass != 0 )
				oWhere.Add( new IDOperativeByCommonID("CDR", "FeeType.FeeClass", ComparisonOperator.Equals,  FeeClass));

			// Based on the Effective Date set the where conditions for when not to hide the inactive fees

			System.Collections.IDictionaryEnumerator cntrls = VContext.ControlValues.GetEnumerator();   
			if( cntrls != null )
			{
				while(cntrls.MoveNext())
				{
					string cntrlname = cntrls.Key.ToString();
					// Date filters depend on a control whose key ends with cbEffectiveOnly_Search;
					// if the form has no such control, no date filter is added even though
					// effectiveOnly starts true.
					if(cntrlname.EndsWith("cbEffectiveOnly_Search"))
					{
						effectiveOnly = (bool) GetControlValueContaining("cbEffectiveOnly_Search");
						if(oWhere != null)
						{
							if(effectiveOnly)
							{
								DBOperativeCollection whereEffectiveDate1 = new DBOperativeCollection();
								whereEffectiveDate1.Add(new IDOperativeByCommonID("CDR", "FeeType.EffectiveDate", ComparisonOperator.Is,"null") );
								whereEffectiveDate1.Add(new IDOperativeByCommonID("CDR", "FeeType.EffectiveDate", ComparisonOperator.LesserThanOrEquals,  ServerApplication.GetDateToday()));
								// Each nest is Or inside and And outside, so a fee is listed only
								// if it has started by today or has no effective date, and expires
								// after today or has no expire date.
								oWhere.Add(new IDOpNestCollection(whereEffectiveDate1, Concatinator.Or, Concatinator.And));
 
								DBOperativeCollection whereEffectiveDate2 = new DBOperativeCollection();
								whereEffectiveDate2.Add(new IDOperativeByCommonID("CDR", "FeeType.ExpireDate", ComparisonOperator.Is,"null"));
								whereEffectiveDate2.Add(new IDOperativeByCommonID("CDR", "FeeType.ExpireDate", ComparisonOperator.GreaterThan,  ServerApplication.GetDateToday()));
								oWhere.Add(new IDOpNestCollection(whereEffectiveDate2, Concatinator.Or, Concatinator.And));
							}
						}
					}
				}
			}

			if( oWhere != null )
			{
				// Hands off to the three-argument PerformSearch with a builder for the current
				// user's default provider.
				result = PerformSearch(oWhere, substitute, builder);
			}
			return result;		
		}
		#endregion

		#region Form Interface
		public Result OnClickClear()
		{
			Result temp = Result.Success;
			temp += ForcedClearForm();
			return temp;
		}

		protected override bool OnClearingControlValue(string sControlID, object objCurrentValue)
		{
			// Returns true only for the grid-name search box and the effective-only check box,
			// matched by substring of the control ID, and false for every other control, so
			// clearing the form handles these two apart from the rest.
			if(sControlID.IndexOf("searchEditBoxGridName")>-1)
				return true;
			if(sControlID.IndexOf("cbEffectiveOnly_Search")>-1)
				return true;
			return false;
		}		

		#endregion
	}
}
