using System;
using System.Collections;
using Welririx.Core;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// The editor of a review detail type the process manager opens with { collection, detail type,
	/// "Add"/"Update" }; the detail type belongs to the review type whose code is entered.
	/// </summary>
	public class BldgReviewDetailApplet : BldgDetailTypeApplet
	{
		protected override string Title => "Review Detail Type";
		protected override string AccessGroupPath => "CDR/Building/Details/Review Details";
		protected override int SourceAccessGroupKey => 1916;
		protected override string CheckTypeName => "Review type";

		static IReviewType ReviewType(IDetailType detail) => ((IReviewDetailType)detail).ReviewType;

		/// <summary>A new one carries the application type of its node, or the milestone of it.</summary>
		protected override int ApplicationTypeKey(IDetailType detail)
		{
			IReviewType type = ReviewType(detail);
			return type.ApplicationType.ApplicationTypeKey > 1 ? type.ApplicationType.ApplicationTypeKey : type.AddOnProcessState.ApplicationType.ApplicationTypeKey;
		}

		protected override string CheckTypeCode(IDetailType detail) => ReviewType(detail).Code;

		protected override Result SetCheckType(IDetailType detail, int applTypeKey, string code)
		{
			IReviewType type = ReviewType(detail);
			type.Clear();
			type.Code = code;
			type.ApplicationType.ApplicationTypeKey = applTypeKey;
			return type.ValidateReviewType();
		}

		public Result InitView(ArrayList args)
		{
			return Open(args, false);
		}
	}
}
