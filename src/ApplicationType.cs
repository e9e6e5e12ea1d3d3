using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Base of the module's records: unset texts read as "" (the callers take .Length of them), and
	/// helpers that look at the store's rows.
	/// </summary>
	public abstract class BldgComponent : Component
	{
		protected string Text(string name) => Get<string>(name) ?? NullDefault.StringDefault;

		protected static bool NoKey(object key) => key == null || key is DBNull || key is int && (int)key <= 0 || key is string && ((string)key).Trim().Length == 0;

		protected static object Field(Dictionary<string, object> row, string field)
		{
			object v;
			return row.TryGetValue(field, out v) ? v : null;
		}

		/// <summary>The first table of the "Table.Field" pairs that has a row holding the key in that field, or null.</summary>
		protected static string UsedIn(object key, params string[] tableFields)
		{
			foreach (string tf in tableFields)
				foreach (Dictionary<string, object> row in Store.Table(tf.Split('.')[0]))
					if (IDOperativeByCommonID.Same(Field(row, tf.Split('.')[1]), key)) return tf.Split('.')[0];
			return null;
		}
	}

	/// <summary>
	/// Holds the name property of an application type: C# forbids a member named like its own class,
	/// so ApplicationType inherits it (grid binds and SetProperty find it by reflection).
	/// </summary>
	public abstract class ApplicationTypeBase : BldgComponent
	{
		public string ApplicationType { get => Text("ApplicationType"); set => Set("ApplicationType", value); }
	}

	public interface IApplicationType : IComponent
	{
		int ApplicationTypeKey { get; set; }
		string ApplicationType { get; set; }
		string Description { get; set; }
		DateTime EffectiveDate { get; set; }
		int BillTypeKey { get; set; }
		bool AutoFill { get; set; }
		bool UseEstimation { get; set; }
		CDRRespAccountHolder RespAccountHolder { get; set; }
		CDRAccountTypeConfiguration AccountTypeConfiguration { get; set; }
		IApplicationTypeCategory ApplicationTypeCategory { get; }
		IEventHandler ExpirationDateFormula { get; }
		IApplicationProcessStateCollection ApplicationProcessStates { get; }
		IFeeTypeCollection FeeTypes { get; }
		IInspectionTypeCollection InspectionTypes { get; }
		IReviewTypeCollection ReviewTypes { get; }
		ILicenseGroupCollection LicenseGroups { get; }
		IStatusCodeLinkCollection StatusCodes { get; }
		Result AddStatusCodes();
		Result AddConstraints();
		Result ValidateStatusCode(IStatusCode statusCode);
		bool CheckInitialState(ref string initialStateCode);
	}

	public interface IApplicationTypeCollection : IComponentCollection
	{
		int ApplicationTypeCategory { get; set; }
	}

	/// <summary>
	/// An application (permit) type. Key 1 is the generic type: it holds no category (so the tree
	/// does not show it) and carries the status codes a new type starts with.
	/// </summary>
	public class ApplicationType : ApplicationTypeBase, IApplicationType
	{
		protected override string[] KeyFields => new[] { "ApplicationTypeKey" };
		protected override string[] IDFields => new[] { "ApplicationType" };

		public int ApplicationTypeKey { get => Get<int>("ApplicationTypeKey"); set => Set("ApplicationTypeKey", value); }
		public string Description { get => Text("Description"); set => Set("Description", value); }
		public DateTime EffectiveDate { get => Get<DateTime>("EffectiveDate"); set => Set("EffectiveDate", value); }
		public int BillTypeKey { get => Get<int>("BillTypeKey"); set => Set("BillTypeKey", value); }
		public bool AutoFill { get => Get<bool>("AutoFill"); set => Set("AutoFill", value); }
		public bool UseEstimation { get => Get<bool>("UseEstimation"); set => Set("UseEstimation", value); }
		public CDRRespAccountHolder RespAccountHolder { get => Get<CDRRespAccountHolder>("RespAccountHolder"); set => Set("RespAccountHolder", value); }
		public CDRAccountTypeConfiguration AccountTypeConfiguration { get => Get<CDRAccountTypeConfiguration>("AccountTypeConfiguration"); set => Set("AccountTypeConfiguration", value); }
		public IApplicationTypeCategory ApplicationTypeCategory => Child<ApplicationTypeCategory>("ApplicationTypeCategory");
		public IEventHandler ExpirationDateFormula => Child<WelririxEventHandler>("ExpirationDateFormula");

		public IApplicationProcessStateCollection ApplicationProcessStates => Collection<ApplicationProcessStateCollection>("ApplicationProcessStates", "ApplicationType");
		public IFeeTypeCollection FeeTypes => Collection<FeeTypeCollection>("FeeTypes", "ApplicationType");
		public IInspectionTypeCollection InspectionTypes => Collection<InspectionTypeCollection>("InspectionTypes", "ApplicationType");
		public IReviewTypeCollection ReviewTypes => Collection<ReviewTypeCollection>("ReviewTypes", "ApplicationType");
		public ILicenseGroupCollection LicenseGroups => Collection<LicenseGroupCollection>("LicenseGroups", "ApplicationType");
		public IStatusCodeLinkCollection StatusCodes => Collection<StatusCodeLinkCollection>("StatusCodes", "BuildingTypeKey");
		ConstraintCollection Constraints => Collection<ConstraintCollection>("Constraints", "ApplicationTypeKey");

		/// <summary>Links the generic type's status codes to this type; they are stored with it by Add().</summary>
		public Result AddStatusCodes()
		{
			Result result = Result.Success;
			StatusCodeLinkCollection templates = new StatusCodeLinkCollection { BuildingTypeKey = 1 };
			templates.Load();
			foreach (IStatusCodeLink t in templates)
			{
				bool linked = false;
				foreach (IStatusCodeLink l in StatusCodes)
					if (IDOperativeByCommonID.Same(l.StatusCode.PrimaryKey, t.StatusCode.PrimaryKey))
					{
						linked = true;
						break;
					}
				if (linked) continue;
				StatusCodeLink link = new StatusCodeLink();
				link.StatusCode.PrimaryKey = t.StatusCode.PrimaryKey;
				result += StatusCodes.Add(link);
			}
			return result;
		}

		/// <summary>Gives the type the template constraints (application-type level); stored with it by Add().</summary>
		public Result AddConstraints() => Constraint.CopyTemplates(Constraints, false);

		/// <summary>A status code is valid for this type when the type links it.</summary>
		public Result ValidateStatusCode(IStatusCode statusCode)
		{
			foreach (IStatusCodeLink link in StatusCodes)
				if (IDOperativeByCommonID.Same(link.StatusCode.Code, statusCode.Code)) return Result.Success;
			return new Result(ResultCodes.BusinessRulesFailure, ResultSeverity.Error, "Status code " + statusCode.Code + " is not valid for application type " + ApplicationType + ".");
		}

		/// <summary>True when one of the type's milestones is its initial milestone; gives that milestone's code.</summary>
		public bool CheckInitialState(ref string initialStateCode)
		{
			foreach (IApplicationProcessState ps in ApplicationProcessStates)
				if (ps.IsInitialProcessState)
				{
					initialStateCode = ps.Code;
					return true;
				}
			return false;
		}

		/// <summary>Deletes the type with its status-code links and constraints; refused while other records use it.</summary>
		public override Result Delete()
		{
			string user = UsedIn(ApplicationTypeKey, "ApplicationProcessState.ApplicationType", "InspectionType.ApplicationType", "ReviewType.ApplicationType",
				"ConditionType.ApplicationType", "FeeType.ApplicationType", "LicenseGroup.ApplicationType", "ApplicationDetailType.ApplicationType", "ApplTypeGroupLink.ApplicationType", "BuildingApplication.ApplicationType");
			if (user != null) return new Result(6007, ResultSeverity.Error, "Application type " + ApplicationType + " is in use by " + user + ".");
			Result result = StatusCodes.Delete() + Constraints.Delete();
			return result.HasFailed ? result : base.Delete();
		}
	}

	/// <summary>
	/// The application types of one category.
	/// </summary>
	public class ApplicationTypeCollection : ComponentCollection<ApplicationType>, IApplicationTypeCollection
	{
		public int ApplicationTypeCategory { get => GetFilter("ApplicationTypeCategory"); set => SetFilter("ApplicationTypeCategory", value); }
	}

	public interface IBuildingApplication : IComponent
	{
		int BuildingApplicationKey { get; set; }
		IApplicationType ApplicationType { get; }
	}

	public interface IBuildingApplicationCollection : IComponentCollection
	{
		int ApplicationType { get; set; }
	}

	/// <summary>
	/// A building application (permit) of an application type; here only what tells whether a type is in use.
	/// </summary>
	public class BuildingApplication : BldgComponent, IBuildingApplication
	{
		protected override string[] KeyFields => new[] { "BuildingApplicationKey" };

		public int BuildingApplicationKey { get => Get<int>("BuildingApplicationKey"); set => Set("BuildingApplicationKey", value); }
		public IApplicationType ApplicationType => Child<ApplicationType>("ApplicationType");
	}

	public class BuildingApplicationCollection : ComponentCollection<BuildingApplication>, IBuildingApplicationCollection
	{
		public int ApplicationType { get => GetFilter("ApplicationType"); set => SetFilter("ApplicationType", value); }
	}
}
