/*
 * Holds code violation groups and the link rows that make a group available to an inspection type
 * or a review type. Each link points to its type and its group as child components, and both link
 * collections load only through an application-type filter. The inspection and review halves
 * mirror each other field for field.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.CDR.Building
{
	public interface ICodeViolationGroup : IComponent
	{
		string Code { get; set; }
		string Description { get; set; }
	}

	/// <summary>
	/// A group of code violations an inspector or plan reviewer can cite (the key is the code).
	/// </summary>
	public class CodeViolationGroup : BldgComponent, ICodeViolationGroup
	{
		/// <summary>
		/// The string code is the only key field, so nothing but the code tells groups apart.
		/// </summary>
		protected override string[] KeyFields => new[] { "Code" };

		public string Code { get => Text("Code"); set => Set("Code", value); }
		public string Description { get => Text("Description"); set => Set("Description", value); }
	}

	public interface IInspectionTypeCodeViolationGroup : IComponent
	{
		int InspectionTypeCodeViolationGroupKey { get; set; }
		IInspectionType InspectionType { get; set; }
		ICodeViolationGroup CodeViolationGroup { get; set; }
	}

	/// <summary>
	/// Loading by application type is the only load this interface adds to the base collection
	/// interface.
	/// </summary>
	public interface IInspectionTypeCodeViolationGroupCollection : IComponentCollection
	{
		Result LoadByAppType(int appTypeKey);
	}

	/// <summary>
	/// Makes a code violation group available to an inspection type; the pair is the natural ID.
	/// </summary>
	public class InspectionTypeCodeViolationGroup : BldgComponent, IInspectionTypeCodeViolationGroup
	{
		protected override string[] KeyFields => new[] { "InspectionTypeCodeViolationGroupKey" };
		protected override string[] IDFields => new[] { "InspectionType", "CodeViolationGroup" };

		public int InspectionTypeCodeViolationGroupKey { get => Get<int>("InspectionTypeCodeViolationGroupKey"); set => Set("InspectionTypeCodeViolationGroupKey", value); }
		/// <summary>
		/// The effective and expire dates are not on the interface, so callers that hold an
		/// IInspectionTypeCodeViolationGroup must cast to the class to read or set them.
		/// </summary>
		public DateTime EffectiveDate { get => Get<DateTime>("EffectiveDate"); set => Set("EffectiveDate", value); }
		public DateTime ExpireDate { get => Get<DateTime>("ExpireDate"); set => Set("ExpireDate", value); }
		/// <summary>
		/// Child&lt;InspectionType&gt; builds the concrete type, but callers see it only through
		/// IInspectionType.
		/// </summary>
		public IInspectionType InspectionType { get => Child<InspectionType>("InspectionType"); set => SetChild("InspectionType", value); }
		public ICodeViolationGroup CodeViolationGroup { get => Child<CodeViolationGroup>("CodeViolationGroup"); set => SetChild("CodeViolationGroup", value); }
	}

	/// <summary>
	/// LoadByAppType filters on the path from the link through its inspection type to that type's
	/// ApplicationType. For example, appTypeKey 2 loads every link whose inspection type has
	/// application type 2. It compares nothing else, such as the link's dates.
	/// </summary>
	public class InspectionTypeCodeViolationGroupCollection : ComponentCollection<InspectionTypeCodeViolationGroup>, IInspectionTypeCodeViolationGroupCollection
	{
		/// <summary>The links of the inspection types of an application type.</summary>
		public Result LoadByAppType(int appTypeKey) => Load(new DBOperativeCollection
			{ new IDOperativeByCommonID("CDR.Building", "InspectionTypeCodeViolationGroup.InspectionType.ApplicationType", ComparisonOperator.Equals, appTypeKey) });
	}

	public interface IReviewTypeCodeViolationGroup : IComponent
	{
		int ReviewTypeCodeViolationGroupKey { get; set; }
		IReviewType ReviewType { get; set; }
		ICodeViolationGroup CodeViolationGroup { get; set; }
	}

	public interface IReviewTypeCodeViolationGroupCollection : IComponentCollection
	{
		Result LoadByAppType(int appTypeKey);
	}

	/// <summary>
	/// Makes a code violation group available to a review type; the pair is the natural ID.
	/// </summary>
	public class ReviewTypeCodeViolationGroup : BldgComponent, IReviewTypeCodeViolationGroup
	{
		protected override string[] KeyFields => new[] { "ReviewTypeCodeViolationGroupKey" };
		protected override string[] IDFields => new[] { "ReviewType", "CodeViolationGroup" };

		public int ReviewTypeCodeViolationGroupKey { get => Get<int>("ReviewTypeCodeViolationGroupKey"); set => Set("ReviewTypeCodeViolationGroupKey", value); }
		/// <summary>
		/// Like the inspection link, these dates are reachable only through the class, not through
		/// IReviewTypeCodeViolationGroup.
		/// </summary>
		public DateTime EffectiveDate { get => Get<DateTime>("EffectiveDate"); set => Set("EffectiveDate", value); }
		public DateTime ExpireDate { get => Get<DateTime>("ExpireDate"); set => Set("ExpireDate", value); }
		public IReviewType ReviewType { get => Child<ReviewType>("ReviewType"); set => SetChild("ReviewType", value); }
		public ICodeViolationGroup CodeViolationGroup { get => Child<CodeViolationGroup>("CodeViolationGroup"); set => SetChild("CodeViolationGroup", value); }
	}

	/// <summary>
	/// Same single-operative path filter as the inspection collection, starting from the review
	/// type instead.
	/// </summary>
	public class ReviewTypeCodeViolationGroupCollection : ComponentCollection<ReviewTypeCodeViolationGroup>, IReviewTypeCodeViolationGroupCollection
	{
		/// <summary>The links of the review types of an application type.</summary>
		public Result LoadByAppType(int appTypeKey) => Load(new DBOperativeCollection
			{ new IDOperativeByCommonID("CDR.Building", "ReviewTypeCodeViolationGroup.ReviewType.ApplicationType", ComparisonOperator.Equals, appTypeKey) });
	}
}
