using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// A status a building application can have. The code is the natural ID; rows are stored by an
	/// int key so that links and milestones hold it like any other reference.
	/// </summary>
	public class StatusCode : BldgComponent, IStatusCode
	{
		protected override string[] KeyFields => new[] { "StatusCodeKey" };
		protected override string[] IDFields => new[] { "Code" };

		public int StatusCodeKey { get => Get<int>("StatusCodeKey"); set => Set("StatusCodeKey", value); }
		/// <summary>A changed code makes the status unloaded again, so that the callers' "if (!IsLoaded) Load()" finds the new one.</summary>
		public string Code
		{
			get => Text("Code");
			set
			{
				if (IsLoaded && !IDOperativeByCommonID.Same(Text("Code"), value)) IsLoaded = false;
				Set("Code", value);
			}
		}
		public string Description { get => Text("Description"); set => Set("Description", value); }
		public DateTime EffectiveDate { get => Get<DateTime>("EffectiveDate"); set => Set("EffectiveDate", value); }
		public DateTime ExpireDate { get => Get<DateTime>("ExpireDate"); set => Set("ExpireDate", value); }
	}

	public interface IStatusCodeLink : IComponent
	{
		IApplicationType BuildingTypeKey { get; }
		IStatusCode StatusCode { get; }
		Result AddStatusLink();
		Result DeleteStatusLink();
	}

	public interface IStatusCodeLinkCollection : IComponentCollection { }

	/// <summary>
	/// Links a status code to an application type (BuildingTypeKey, named so by its callers, holds
	/// the type). The pair is the key.
	/// </summary>
	public class StatusCodeLink : BldgComponent, IStatusCodeLink
	{
		protected override string[] KeyFields => new[] { "BuildingTypeKey", "StatusCode" };

		public IApplicationType BuildingTypeKey => Child<ApplicationType>("BuildingTypeKey");
		public IStatusCode StatusCode => Child<StatusCode>("StatusCode");

		/// <summary>Stores the link; refused for an unknown code or type and for a code the type already links.</summary>
		public Result AddStatusLink()
		{
			if (NoKey(BuildingTypeKey.PrimaryKey) || NoKey(StatusCode.PrimaryKey))
				return new Result(ResultCodes.BusinessRulesFailure, ResultSeverity.Error, "Unknown status code " + StatusCode.Code + ".");
			if (!CheckInDatabase().IsNoDataFound)
				return new Result(21, ResultSeverity.Error, "Status code " + StatusCode.Code + " is already linked to application type " + BuildingTypeKey.ApplicationType + ".");
			return Add();
		}

		public Result DeleteStatusLink() => Delete();
	}

	/// <summary>
	/// The status codes linked to an application type.
	/// </summary>
	public class StatusCodeLinkCollection : ComponentCollection<StatusCodeLink>, IStatusCodeLinkCollection
	{
		public int BuildingTypeKey { get => GetFilter("BuildingTypeKey"); set => SetFilter("BuildingTypeKey", value); }
	}
}
