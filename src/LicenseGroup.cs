using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.Building
{
	public interface ILicenseGroup : IComponent
	{
		int LicenseGroupKey { get; set; }
		string Description { get; set; }
		IApplicationType ApplicationType { get; set; }
		IApplicationProcessState AddOnProcessState { get; }
		IEventHandler AddOnConditionFormula { get; }
		ILicenseGroupTypeCollection LicenseGroupTypes { get; }
	}

	public interface ILicenseGroupCollection : IComponentCollection
	{
		int ApplicationType { get; set; }
		int AddOnProcessState { get; set; }
	}

	public interface ILicenseGroupType : IComponent
	{
		int LicenseGroupTypeKey { get; set; }
		short GroupNumber { get; set; }
		IContractorLicenseType ContractorLicenseType { get; }
		ILicenseGroup LicenseGroup { get; }
	}

	public interface ILicenseGroupTypeCollection : IComponentCollection { }

	public interface IContractorLicenseType : IComponent
	{
		string Code { get; set; }
	}

	/// <summary>
	/// A group of contractor licences an application (or one of its milestones) requires. The
	/// description is unique within the application type.
	/// </summary>
	public class LicenseGroup : BldgComponent, ILicenseGroup
	{
		protected override string[] KeyFields => new[] { "LicenseGroupKey" };
		protected override string[] IDFields => new[] { "Description", "ApplicationType" };

		public int LicenseGroupKey { get => Get<int>("LicenseGroupKey"); set => Set("LicenseGroupKey", value); }
		public string Description { get => Text("Description"); set => Set("Description", value); }
		public IApplicationType ApplicationType { get => Child<ApplicationType>("ApplicationType"); set => SetChild("ApplicationType", value); }
		public DateTime EffectiveDate { get => Get<DateTime>("EffectiveDate"); set => Set("EffectiveDate", value); }
		public DateTime ExpireDate { get => Get<DateTime>("ExpireDate"); set => Set("ExpireDate", value); }
		public IApplicationProcessState AddOnProcessState => Child<ApplicationProcessState>("AddOnProcessState");
		public IEventHandler AddOnConditionFormula => Child<WelririxEventHandler>("AddOnConditionFormula");
		public ILicenseGroupTypeCollection LicenseGroupTypes => Collection<LicenseGroupTypeCollection>("LicenseGroupTypes", "LicenseGroup");

		/// <summary>
		/// Adds the group with the licence types entered before it had a key.
		/// </summary>
		public override Result Add()
		{
			ProcessCollectionsRecursively = true;
			return base.Add();
		}

		/// <summary>
		/// Removes the group with its licence types.
		/// </summary>
		public override Result Delete()
		{
			Result result = LoadByKey();
			if (result.HasFailed || result.IsNoDataFound)
				return result;
			result += LicenseGroupTypes.Delete();
			return result.IsSuccess ? base.Delete() : result;
		}
	}

	/// <summary>
	/// The licence groups of an application type, optionally of one milestone.
	/// </summary>
	public class LicenseGroupCollection : ComponentCollection<LicenseGroup>, ILicenseGroupCollection
	{
		public int ApplicationType { get => GetFilter("ApplicationType"); set => SetFilter("ApplicationType", value); }
		public int AddOnProcessState { get => GetFilter("AddOnProcessState"); set => SetFilter("AddOnProcessState", value); }
	}

	/// <summary>
	/// A contractor licence type within a licence group; licence types of one group number are
	/// alternatives.
	/// </summary>
	public class LicenseGroupType : Component, ILicenseGroupType
	{
		protected override string[] KeyFields => new[] { "LicenseGroupTypeKey" };

		public int LicenseGroupTypeKey { get => Get<int>("LicenseGroupTypeKey"); set => Set("LicenseGroupTypeKey", value); }
		public short GroupNumber { get => Get<short>("GroupNumber"); set => Set("GroupNumber", value); }
		public IContractorLicenseType ContractorLicenseType => Child<ContractorLicenseType>("ContractorLicenseType");
		public ILicenseGroup LicenseGroup => Child<LicenseGroup>("LicenseGroup");
	}

	public class LicenseGroupTypeCollection : ComponentCollection<LicenseGroupType>, ILicenseGroupTypeCollection { }

	/// <summary>
	/// A kind of contractor licence, known by its code.
	/// </summary>
	public class ContractorLicenseType : Component, IContractorLicenseType
	{
		protected override string[] KeyFields => new[] { "Code" };

		public string Code { get => Get<string>("Code"); set => Set("Code", value); }
	}
}
