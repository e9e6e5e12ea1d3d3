using System;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Search;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Base of the module's code pick-lists: a search over the rows of one class, shown by the view
	/// named after the applet (BldgInspectionTypePopupApplet: BldgInspectionTypePopup.ascx), whose
	/// results grid hands its KeyColumn to the opener as SelectedKey. The rows are limited to one
	/// application type where the opener names one (a key of 1 or less names none), and to those in
	/// effect today while the view's cbEffectiveOnly box is ticked.
	/// </summary>
	public abstract class BldgCodePopupApplet : SearchApplet
	{
		/// <summary>The class searched: the first part of the view's common ids.</summary>
		protected abstract string ClassName { get; }

		/// <summary>The path of the EffectiveDate and ExpireDate the effective-only search tests.</summary>
		protected virtual string DatePath => ClassName + ".";

		protected string ViewUrl => PagePath + "/" + GetType().Name.Replace("Applet", ".ascx");

		public override Result InitView()
		{
			return InitView(true, true, ViewUrl);
		}

		/// <summary>Opens the pick-list on the rows of an application type (of every type for a key of 1 or less).</summary>
		public Result InitView(bool modal, int nApplTypeKey)
		{
			SaveStateValue("ApplTypeKey", nApplTypeKey);
			return InitView(modal, true, ViewUrl);
		}

		/// <summary>Opens the pick-list with the search box of commonId preset to the value (when there is one).</summary>
		protected Result OpenPreset(int nApplTypeKey, string commonId, string value)
		{
			SaveStateValue("ApplTypeKey", nApplTypeKey);
			DBOperativeCollection preset = new DBOperativeCollection();
			if (!String.IsNullOrEmpty(value))
				preset.Add(new IDOperativeByCommonID("CDR.Building", commonId, ComparisonOperator.Like, value));
			return InitView(true, true, ViewUrl, preset);
		}

		/// <summary>
		/// A results column the view gives no id is known by its Bind, as the opener looks it up
		/// (the type lists' code column: "InspectionType.Code", a name markup cannot give).
		/// </summary>
		protected override Result InitialLoad()
		{
			GridState grid = ResultsGrid();
			if (grid != null)
				foreach (GridState.GridColumn column in grid.Columns)
					if (String.IsNullOrEmpty(column.ID))
						column.ID = column.Bind;
			return base.InitialLoad();
		}

		protected override Result PerformSearch(DBOperativeCollection wheres, bool substitute)
		{
			int nApplTypeKey = Converter.CastToInt(GetStateValue("ApplTypeKey"));
			if (nApplTypeKey > 1)
				wheres.Add(new IDOperativeByCommonID("CDR.Building", ClassName + ".ApplicationType.ApplicationTypeKey", ComparisonOperator.Equals, nApplTypeKey));

			string effectiveOnly = GetDecoratedName("cbEffectiveOnly");
			object bEffective = effectiveOnly == null ? null : GetControlValue(effectiveOnly);
			if (bEffective is bool && (bool)bEffective)
			{
				// In effect: no effective date or one on or before today, and no expire date or one after today.
				wheres.Add(EitherNullOr(DatePath + "EffectiveDate", ComparisonOperator.LesserThanOrEquals));
				wheres.Add(EitherNullOr(DatePath + "ExpireDate", ComparisonOperator.GreaterThan));
			}
			return base.PerformSearch(wheres, substitute);
		}

		static IDOpNestCollection EitherNullOr(string commonId, ComparisonOperator op)
		{
			DBOperativeCollection either = new DBOperativeCollection();
			either.Add(new IDOperativeByCommonID("CDR.Building", commonId, ComparisonOperator.Is, "null"));
			either.Add(new IDOperativeByCommonID("CDR.Building", commonId, op, ServerApplication.GetDateToday()));
			return new IDOpNestCollection(either, Concatinator.Or, Concatinator.And);
		}
	}

	/// <summary>The inspection types of an application type (the filter manager asks for those of every type).</summary>
	public class BldgInspectionTypePopupApplet : BldgCodePopupApplet
	{
		protected override string ClassName => "InspectionType";
	}

	/// <summary>The review types of an application type.</summary>
	public class BldgReviewTypePopupApplet : BldgCodePopupApplet
	{
		protected override string ClassName => "ReviewType";
	}

	/// <summary>The condition types of an application type.</summary>
	public class BldgConditionTypePopupApplet : BldgCodePopupApplet
	{
		protected override string ClassName => "ConditionType";
	}

	/// <summary>The milestones of an application type; the pick's key is the milestone code.</summary>
	public class BldgProcessStatePopupApplet : BldgCodePopupApplet
	{
		protected override string ClassName => "ApplicationProcessState";
	}

	/// <summary>
	/// The fee types of the given fee type's application type, searched by the library fee's code
	/// and description (preset to the given fee's description); the pick's key is the library fee.
	/// </summary>
	public class BldgFeeDescPopupApplet : BldgCodePopupApplet
	{
		protected override string ClassName => "FeeType";
		protected override string DatePath => "FeeType.FeeLibraryType.";

		public Result InitView(IFeeType oFeeType)
		{
			return OpenPreset(oFeeType.ApplicationType.ApplicationTypeKey, "FeeType.FeeLibraryType.FeeDescription", oFeeType.FeeDescription);
		}
	}

	/// <summary>The inspection result codes, searched from the code the opener's cell holds.</summary>
	public class BldgInspectionResultCodePopupApplet : BldgCodePopupApplet
	{
		protected override string ClassName => "InspectionResult";

		public Result InitView(IInspectionResult oResult)
		{
			return OpenPreset(1, "InspectionResult.Code", oResult.Code);
		}
	}

	/// <summary>The review result codes, searched from the code the opener's cell holds.</summary>
	public class BldgReviewResultCodePopupApplet : BldgCodePopupApplet
	{
		protected override string ClassName => "ReviewResult";

		public Result InitView(IReviewResult oResult)
		{
			return OpenPreset(1, "ReviewResult.Code", oResult.Code);
		}
	}
}
