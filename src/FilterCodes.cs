using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// A code a filter group can list: its code is the key.
	/// </summary>
	public interface IFilterCode : IComponent
	{
		string Code { get; set; }
		string Description { get; set; }
		DateTime EffectiveDate { get; set; }
		DateTime ExpireDate { get; set; }
	}

	public interface IWorkType : IFilterCode { }
	public interface IOccupancyType : IFilterCode { }
	public interface IInspectionResult : IFilterCode { }
	public interface IReviewResult : IFilterCode { }

	public interface IWorkTypeCollection : IComponentCollection { }
	public interface IOccupancyTypeCollection : IComponentCollection { }
	public interface IInspectionResultCollection : IComponentCollection { }
	public interface IReviewResultCollection : IComponentCollection { }

	/// <summary>
	/// Base of the code lookups: code, description and the dates it is in effect. A code that
	/// exists is not added again.
	/// </summary>
	public abstract class FilterCode : BldgComponent, IFilterCode
	{
		protected override string[] KeyFields => new[] { "Code" };

		/// <summary>An unset code reads as "" (a status check's result is optional, and its rules take the code's Length).</summary>
		public string Code { get => Text("Code"); set => Set("Code", value); }
		public string Description { get => Get<string>("Description"); set => Set("Description", value); }
		/// <summary>DateTime.MinValue means no date (stored empty).</summary>
		public DateTime EffectiveDate { get => Get<DateTime>("EffectiveDate"); set => Set("EffectiveDate", value == DateTime.MinValue ? (object)null : value); }
		public DateTime ExpireDate { get => Get<DateTime>("ExpireDate"); set => Set("ExpireDate", value == DateTime.MinValue ? (object)null : value); }

		public override Result Add()
		{
			Result result = CheckInDatabase();
			if (result.IsSuccess && !result.IsNoDataFound)
				return new Result(21, ResultSeverity.Error, "Code " + Code + " already exists.");
			return base.Add();
		}

		/// <summary>The group links that list this code.</summary>
		protected abstract IComponentCollection GroupLinks { get; }

		/// <summary>A deleted code leaves the groups that listed it.</summary>
		public override Result Delete()
		{
			Result result = base.Delete();
			if (result.IsSuccess && !result.IsNoDataFound)
				result += GroupLinks.Delete();
			return result;
		}
	}

	/// <summary>A kind of building work (new building, addition, demolition, ...).</summary>
	public class WorkType : FilterCode, IWorkType
	{
		protected override IComponentCollection GroupLinks => Collection<WorkTypeGroupLinkCollection>("GroupLinks", "WorkType");
	}

	/// <summary>A use a building is put to (occupancy classification).</summary>
	public class OccupancyType : FilterCode, IOccupancyType
	{
		protected override IComponentCollection GroupLinks => Collection<OccupancyTypeGroupLinkCollection>("GroupLinks", "OccupancyType");
	}

	/// <summary>An outcome an inspection can record.</summary>
	public class InspectionResult : FilterCode, IInspectionResult
	{
		protected override IComponentCollection GroupLinks => Collection<InspectionResultGroupLinkCollection>("GroupLinks", "InspectionResult");
	}

	/// <summary>An outcome a plan review can record.</summary>
	public class ReviewResult : FilterCode, IReviewResult
	{
		protected override IComponentCollection GroupLinks => Collection<ReviewResultGroupLinkCollection>("GroupLinks", "ReviewResult");
	}

	public class WorkTypeCollection : ComponentCollection<WorkType>, IWorkTypeCollection { }
	public class OccupancyTypeCollection : ComponentCollection<OccupancyType>, IOccupancyTypeCollection { }
	public class InspectionResultCollection : ComponentCollection<InspectionResult>, IInspectionResultCollection { }
	public class ReviewResultCollection : ComponentCollection<ReviewResult>, IReviewResultCollection { }
}
