using System;
using System.ComponentModel.DataAnnotations.Schema;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// What every detail type (an add-on page of an application type, review type or inspection type)
	/// holds: the page class and path, its order and dates, whether the start application shows it,
	/// the condition and milestone that add it on, and its access item.
	/// </summary>
	public interface IDetailType : IComponent
	{
		string ClassName { get; set; }
		string Description { get; set; }
		string PagePath { get; set; }
		int DisplayOrder { get; set; }
		bool IsShownInStartApplication { get; set; }
		DateTime EffectiveDate { get; set; }
		DateTime ExpireDate { get; set; }
		IEventHandler AddOnConditionFormula { get; }
		IApplicationProcessState AddOnProcessState { get; }
		IAccessItem AccessItem { get; }
	}

	public interface IApplicationDetailType : IDetailType
	{
		int ApplicationDetailTypeKey { get; set; }
		IApplicationType ApplicationType { get; }
	}

	public interface IApplicationDetailTypeCollection : IComponentCollection
	{
		int ApplicationType { get; set; }
		int AddOnProcessState { get; set; }
	}

	public interface IReviewDetailType : IDetailType
	{
		int ReviewDetailTypeKey { get; set; }
		IReviewType ReviewType { get; }
	}

	public interface IReviewDetailTypeCollection : IComponentCollection { }

	public interface IInspectionDetailType : IDetailType
	{
		int InspectionDetailTypeKey { get; set; }
		IInspectionType InspectionType { get; }
	}

	public interface IInspectionDetailTypeCollection : IComponentCollection { }

	/// <summary>The fields the three detail types share (see IDetailType).</summary>
	public abstract class DetailTypeBase : BldgComponent, IDetailType
	{
		public string ClassName { get => Text("ClassName"); set => Set("ClassName", value); }
		public string Description { get => Text("Description"); set => Set("Description", value); }
		public string PagePath { get => Text("PagePath"); set => Set("PagePath", value); }
		public int DisplayOrder { get => Get<int>("DisplayOrder"); set => Set("DisplayOrder", value); }
		public bool IsShownInStartApplication { get => Get<bool>("IsShownInStartApplication"); set => Set("IsShownInStartApplication", value); }
		public DateTime EffectiveDate { get => Get<DateTime>("EffectiveDate"); set => Set("EffectiveDate", value); }
		public DateTime ExpireDate { get => Get<DateTime>("ExpireDate"); set => Set("ExpireDate", value); }
		public IEventHandler AddOnConditionFormula => Child<WelririxEventHandler>("AddOnConditionFormula");
		public IApplicationProcessState AddOnProcessState => Child<ApplicationProcessState>("AddOnProcessState");
		[Column("ACCESSID")]
		public IAccessItem AccessItem => Child<AccessItem>("AccessItem");
	}

	/// <summary>
	/// An add-on page of an application type (or of one of its milestones).
	/// </summary>
	public class ApplicationDetailType : DetailTypeBase, IApplicationDetailType
	{
		protected override string[] KeyFields => new[] { "ApplicationDetailTypeKey" };

		[Column("APBLDGAPPLDTLTYPEKEY")]
		public int ApplicationDetailTypeKey { get => Get<int>("ApplicationDetailTypeKey"); set => Set("ApplicationDetailTypeKey", value); }
		public IApplicationType ApplicationType => Child<ApplicationType>("ApplicationType");
	}

	/// <summary>
	/// The detail types of an application type or of a milestone; unfiltered, all of them.
	/// </summary>
	public class ApplicationDetailTypeCollection : ComponentCollection<ApplicationDetailType>, IApplicationDetailTypeCollection
	{
		public int ApplicationType { get => GetFilter("ApplicationType"); set => SetFilter("ApplicationType", value); }
		public int AddOnProcessState { get => GetFilter("AddOnProcessState"); set => SetFilter("AddOnProcessState", value); }
	}

	/// <summary>
	/// An add-on page of a review type.
	/// </summary>
	public class ReviewDetailType : DetailTypeBase, IReviewDetailType
	{
		protected override string[] KeyFields => new[] { "ReviewDetailTypeKey" };

		public int ReviewDetailTypeKey { get => Get<int>("ReviewDetailTypeKey"); set => Set("ReviewDetailTypeKey", value); }
		public IReviewType ReviewType => Child<ReviewType>("ReviewType");
	}

	public class ReviewDetailTypeCollection : ComponentCollection<ReviewDetailType>, IReviewDetailTypeCollection { }

	/// <summary>
	/// An add-on page of an inspection type.
	/// </summary>
	public class InspectionDetailType : DetailTypeBase, IInspectionDetailType
	{
		protected override string[] KeyFields => new[] { "InspectionDetailTypeKey" };

		public int InspectionDetailTypeKey { get => Get<int>("InspectionDetailTypeKey"); set => Set("InspectionDetailTypeKey", value); }
		public IInspectionType InspectionType => Child<InspectionType>("InspectionType");
	}

	public class InspectionDetailTypeCollection : ComponentCollection<InspectionDetailType>, IInspectionDetailTypeCollection { }
}
