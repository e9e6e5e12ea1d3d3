using System;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.CDR.Building
{
	public interface IApplicationDetailType : IComponent
	{
		int ApplicationDetailTypeKey { get; set; }
		string ClassName { get; set; }
		string Description { get; set; }
		IApplicationType ApplicationType { get; }
		IApplicationProcessState AddOnProcessState { get; }
		IAccessItem AccessItem { get; }
	}

	public interface IApplicationDetailTypeCollection : IComponentCollection
	{
		int ApplicationType { get; set; }
		int AddOnProcessState { get; set; }
	}

	public interface IReviewDetailType : IComponent
	{
		int ReviewDetailTypeKey { get; set; }
		IReviewType ReviewType { get; }
		IAccessItem AccessItem { get; }
	}

	public interface IReviewDetailTypeCollection : IComponentCollection { }

	public interface IInspectionDetailType : IComponent
	{
		int InspectionDetailTypeKey { get; set; }
		IInspectionType InspectionType { get; }
		IAccessItem AccessItem { get; }
	}

	public interface IInspectionDetailTypeCollection : IComponentCollection { }

	/// <summary>
	/// An add-on page of an application type (or of one of its milestones): the page class, where
	/// it is shown, its access item, and the dates and condition that make it available.
	/// </summary>
	public class ApplicationDetailType : Component, IApplicationDetailType
	{
		protected override string[] KeyFields => new[] { "ApplicationDetailTypeKey" };

		public int ApplicationDetailTypeKey { get => Get<int>("ApplicationDetailTypeKey"); set => Set("ApplicationDetailTypeKey", value); }
		public string ClassName { get => Get<string>("ClassName") ?? NullDefault.StringDefault; set => Set("ClassName", value); }
		public string Description { get => Get<string>("Description") ?? NullDefault.StringDefault; set => Set("Description", value); }
		public string PagePath { get => Get<string>("PagePath"); set => Set("PagePath", value); }
		public int DisplayOrder { get => Get<int>("DisplayOrder"); set => Set("DisplayOrder", value); }
		public bool IsShownInStartApplication { get => Get<bool>("IsShownInStartApplication"); set => Set("IsShownInStartApplication", value); }
		public DateTime EffectiveDate { get => Get<DateTime>("EffectiveDate"); set => Set("EffectiveDate", value); }
		public DateTime ExpireDate { get => Get<DateTime>("ExpireDate"); set => Set("ExpireDate", value); }
		public IApplicationType ApplicationType => Child<ApplicationType>("ApplicationType");
		public IApplicationProcessState AddOnProcessState => Child<ApplicationProcessState>("AddOnProcessState");
		public IEventHandler AddOnConditionFormula => Child<WelririxEventHandler>("AddOnConditionFormula");
		public IAccessItem AccessItem => Child<AccessItem>("AccessItem");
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
	public class ReviewDetailType : Component, IReviewDetailType
	{
		protected override string[] KeyFields => new[] { "ReviewDetailTypeKey" };

		public int ReviewDetailTypeKey { get => Get<int>("ReviewDetailTypeKey"); set => Set("ReviewDetailTypeKey", value); }
		public IReviewType ReviewType => Child<ReviewType>("ReviewType");
		public IAccessItem AccessItem => Child<AccessItem>("AccessItem");
	}

	public class ReviewDetailTypeCollection : ComponentCollection<ReviewDetailType>, IReviewDetailTypeCollection { }

	/// <summary>
	/// An add-on page of an inspection type.
	/// </summary>
	public class InspectionDetailType : Component, IInspectionDetailType
	{
		protected override string[] KeyFields => new[] { "InspectionDetailTypeKey" };

		public int InspectionDetailTypeKey { get => Get<int>("InspectionDetailTypeKey"); set => Set("InspectionDetailTypeKey", value); }
		public IInspectionType InspectionType => Child<InspectionType>("InspectionType");
		public IAccessItem AccessItem => Child<AccessItem>("AccessItem");
	}

	public class InspectionDetailTypeCollection : ComponentCollection<InspectionDetailType>, IInspectionDetailTypeCollection { }
}
