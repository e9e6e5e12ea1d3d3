using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// The members of an application type category that a look-up reads.
	/// </summary>
	public interface IApplicationTypeCategoryBase
	{
		int ApplicationTypeCategoryKey { get; set; }
		string CategoryName { get; set; }
	}

	public interface IApplicationTypeCategory : IApplicationTypeCategoryBase, IComponent
	{
		IApplicationTypeCategory ParentCategory { get; }
	}

	public interface IApplicationTypeCategoryCollection : IComponentCollection
	{
		int ParentCategory { get; set; }
	}

	/// <summary>
	/// A category of application types. Key 1 is the root; the name is the natural ID.
	/// </summary>
	public class ApplicationTypeCategory : Component, IApplicationTypeCategory
	{
		protected override string[] KeyFields => new[] { "ApplicationTypeCategoryKey" };
		protected override string[] IDFields => new[] { "CategoryName" };

		public int ApplicationTypeCategoryKey { get => Get<int>("ApplicationTypeCategoryKey"); set => Set("ApplicationTypeCategoryKey", value); }
		public string CategoryName { get => Get<string>("CategoryName"); set => Set("CategoryName", value); }
		public IApplicationTypeCategory ParentCategory => Child<ApplicationTypeCategory>("ParentCategory");
	}

	/// <summary>
	/// The categories whose parent is ParentCategory.
	/// </summary>
	public class ApplicationTypeCategoryCollection : ComponentCollection<ApplicationTypeCategory>, IApplicationTypeCategoryCollection
	{
		public int ParentCategory { get => GetFilter("ParentCategory"); set => SetFilter("ParentCategory", value); }
	}
}
