/*
 * Filter groups and the links that decide which codes a group offers. A group's name must be
 * unique: Add and Update check it through a separate lookup by name. Delete loads the group by key
 * and refuses while work-occupancy links point at it from either side. Otherwise it removes all
 * seven kinds of code link and then the group. Each link class has a composite key made of the
 * group and the linked item, and inherits GroupLink.Add: the optional name-to-key resolution runs
 * first, then the duplicate check, then the insert.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.Building
{
	public interface IFilterGroup : IComponent
	{
		int FilterGroupKey { get; set; }
		string Name { get; set; }
		CDRFilterCodeGroupType GroupType { get; set; }
		bool ShowAllCode { get; set; }
		/// <summary>
		/// Both relationship properties load the same link type but filter it on opposite columns:
		/// one on WorkOccGroup, the other on ApplWorkGroup (see FilterGroup).
		/// </summary>
		IApplWorkGroupLinkCollection ApplWorkRelationships { get; }
		IApplWorkGroupLinkCollection WorkOccRelationships { get; }
	}

	public interface IFilterGroupCollection : IComponentCollection { }

	public interface IApplTypeGroupLink : IComponent
	{
		IFilterGroup FilterGroup { get; }
		IApplicationType ApplicationType { get; }
	}

	public interface IApplWorkGroupLink : IComponent
	{
		IFilterGroup WorkOccGroup { get; }
		IFilterGroup ApplWorkGroup { get; }
	}

	public interface IWorkTypeGroupLink : IComponent
	{
		IFilterGroup FilterGroup { get; }
		IWorkType WorkType { get; }
	}

	public interface IOccupancyTypeGroupLink : IComponent
	{
		IFilterGroup FilterGroup { get; }
		IOccupancyType OccupancyType { get; }
	}

	public interface IInspectionTypeGroupLink : IComponent
	{
		IFilterGroup FilterGroup { get; }
		IInspectionType InspectionType { get; }
	}

	public interface IInspectionResultGroupLink : IComponent
	{
		IFilterGroup FilterGroup { get; }
		IInspectionResult InspectionResult { get; }
	}

	public interface IReviewTypeGroupLink : IComponent
	{
		IFilterGroup FilterGroup { get; }
		IReviewType ReviewType { get; }
	}

	public interface IReviewResultGroupLink : IComponent
	{
		IFilterGroup FilterGroup { get; }
		IReviewResult ReviewResult { get; }
	}

	/// <summary>The links of one group (FilterGroup = the group's key).</summary>
	public interface IGroupLinkCollection : IComponentCollection
	{
		int FilterGroup { get; set; }
	}

	public interface IApplTypeGroupLinkCollection : IGroupLinkCollection { }
	public interface IWorkTypeGroupLinkCollection : IGroupLinkCollection { }
	public interface IOccupancyTypeGroupLinkCollection : IGroupLinkCollection { }
	public interface IInspectionTypeGroupLinkCollection : IGroupLinkCollection { }
	public interface IInspectionResultGroupLinkCollection : IGroupLinkCollection { }
	public interface IReviewTypeGroupLinkCollection : IGroupLinkCollection { }
	public interface IReviewResultGroupLinkCollection : IGroupLinkCollection { }

	public interface IApplWorkGroupLinkCollection : IComponentCollection
	{
		/// <summary>
		/// The key of the occupancy group whose work-group links are loaded; ApplWorkGroupLink
		/// carries no FilterGroup column to filter on.
		/// </summary>
		int WorkOccGroup { get; set; }
	}

	/// <summary>
	/// A named group that limits which codes a code popup offers: work groups (application types
	/// and work types), occupancy groups (work groups and occupancy types), inspection-result and
	/// review-result groups (types and results). ShowAllCode means the group does not limit its
	/// codes. The name is unique.
	/// </summary>
	public class FilterGroup : Component, IFilterGroup
	{
		protected override string[] KeyFields => new[] { "FilterGroupKey" };
		/// <summary>
		/// Name is the natural ID, so LoadByID on a group with only Name set finds the stored group
		/// of that name; KeyOfName relies on this.
		/// </summary>
		protected override string[] IDFields => new[] { "Name" };

		public int FilterGroupKey { get => Get<int>("FilterGroupKey"); set => Set("FilterGroupKey", value); }
		public string Name { get => Get<string>("Name"); set => Set("Name", value); }
		public CDRFilterCodeGroupType GroupType { get => Get<CDRFilterCodeGroupType>("GroupType"); set => Set("GroupType", value); }
		public bool ShowAllCode { get => Get<bool>("ShowAllCode"); set => Set("ShowAllCode", value); }

		/// <summary>An occupancy group's links to work groups.</summary>
		public IApplWorkGroupLinkCollection ApplWorkRelationships => Collection<ApplWorkGroupLinkCollection>("ApplWorkRelationships", "WorkOccGroup");
		/// <summary>The occupancy groups' links to this work group.</summary>
		public IApplWorkGroupLinkCollection WorkOccRelationships => Collection<ApplWorkGroupLinkCollection>("WorkOccRelationships", "ApplWorkGroup");
		/// <summary>
		/// Each of these link collections is filtered on its FilterGroup column by this group's
		/// key; Delete walks all seven.
		/// </summary>
		public IApplTypeGroupLinkCollection ApplicationTypeLinks => Collection<ApplTypeGroupLinkCollection>("ApplicationTypeLinks", "FilterGroup");
		public IWorkTypeGroupLinkCollection WorkTypeLinks => Collection<WorkTypeGroupLinkCollection>("WorkTypeLinks", "FilterGroup");
		public IOccupancyTypeGroupLinkCollection OccupancyTypeLinks => Collection<OccupancyTypeGroupLinkCollection>("OccupancyTypeLinks", "FilterGroup");
		public IInspectionTypeGroupLinkCollection InspectionTypeLinks => Collection<InspectionTypeGroupLinkCollection>("InspectionTypeLinks", "FilterGroup");
		public IInspectionResultGroupLinkCollection InspectionResultLinks => Collection<InspectionResultGroupLinkCollection>("InspectionResultLinks", "FilterGroup");
		public IReviewTypeGroupLinkCollection ReviewTypeLinks => Collection<ReviewTypeGroupLinkCollection>("ReviewTypeLinks", "FilterGroup");
		public IReviewResultGroupLinkCollection ReviewResultLinks => Collection<ReviewResultGroupLinkCollection>("ReviewResultLinks", "FilterGroup");

		/// <summary>The key of the group that has this name, or 0.</summary>
		int KeyOfName()
		{
			// A separate instance is used so the lookup does not overwrite this group's own fields
			// before they are saved.
			FilterGroup other = new FilterGroup { Name = Name };
			return other.LoadByID().IsNoDataFound ? 0 : other.FilterGroupKey;
		}

		public override Result Add()
		{
			// A new group has no key of its own yet, so any existing holder of the name counts as
			// a duplicate.
			if (KeyOfName() > 0)
				return new Result(21, ResultSeverity.Error, "Duplicate group name found.");
			return base.Add();
		}

		public override Result Update()
		{
			// Only another group holding the name blocks the update. For example, renaming group 5
			// to a name held by group 7 gives key 7, which is not 5, so it is refused; saving
			// group 5 under its own name gives key 5 and goes through.
			int key = KeyOfName();
			if (key > 0 && key != FilterGroupKey)
				return new Result(21, ResultSeverity.Error, "Duplicate group name found.");
			return base.Update();
		}

		/// <summary>
		/// A group still linked between work and occupancy groups is not deleted; otherwise its
		/// code links go with it.
		/// </summary>
		public override Result Delete()
		{
			// The group is loaded first so the relationship collections below are filtered by the
			// stored key. A failed or empty load returns before anything is deleted.
			Result result = LoadByKey();
			if (result.HasFailed || result.IsNoDataFound)
				return result;
			// Both relationship checks run before any link is deleted, so a refused delete leaves
			// every link in place.
			if (WorkOccRelationships.Count > 0)
				return new Result(6007, ResultSeverity.Error, "This group is being used by Work-Occupancy Type. Remove it before deleting this group.");
			if (ApplWorkRelationships.Count > 0)
				return new Result(6007, ResultSeverity.Error, "Remove ApplicationType-WorkType Group link before deleting this group.");
			// The loop does not stop at a failing collection: each Delete result is added into
			// result. A non-success total keeps the group row, while the collections already
			// processed stay deleted.
			foreach (IComponentCollection links in new IComponentCollection[] { ApplicationTypeLinks, WorkTypeLinks, OccupancyTypeLinks,
				InspectionTypeLinks, InspectionResultLinks, ReviewTypeLinks, ReviewResultLinks })
				result += links.Delete();
			return result.IsSuccess ? base.Delete() : result;
		}
	}

	public class FilterGroupCollection : ComponentCollection<FilterGroup>, IFilterGroupCollection { }

	/// <summary>
	/// A link of a filter group; the group and the linked item together are the key. Adding a link
	/// that exists is refused.
	/// </summary>
	public abstract class GroupLink : Component
	{
		/// <summary>Finds the key of a linked item given by its natural ID.</summary>
		protected virtual Result ResolveLinked() => Result.Success;

		public override Result Add()
		{
			// The linked item is resolved first so a subclass can fill in its key from a name. The
			// duplicate check that follows compares on the key fields, which must be set by then.
			Result result = ResolveLinked();
			if (result.HasFailed)
				return result;
			// NoDataFound here means a name was given but no stored item has it.
			if (result.IsNoDataFound)
				return new Result(100, ResultSeverity.Error, "The linked item does not exist.");
			result = CheckInDatabase();
			// A successful check that found data means a link with the same group and item pair is
			// already stored.
			if (result.IsSuccess && !result.IsNoDataFound)
				return new Result(21, ResultSeverity.Error, "Duplicate found.");
			return base.Add();
		}
	}

	/// <summary>The links of one group (FilterGroup filter).</summary>
	public abstract class GroupLinkCollection<T> : ComponentCollection<T>, IGroupLinkCollection where T : GroupLink
	{
		/// <summary>
		/// The key of the group whose links are loaded; the generic constraint lets only GroupLink
		/// subclasses be collected this way.
		/// </summary>
		public int FilterGroup { get => GetFilter("FilterGroup"); set => SetFilter("FilterGroup", value); }
	}

	/// <summary>An application type of a work group; may be given by its name.</summary>
	public class ApplTypeGroupLink : GroupLink, IApplTypeGroupLink
	{
		/// <summary>
		/// The group and the application type together form the key; the link has no key field of
		/// its own.
		/// </summary>
		protected override string[] KeyFields => new[] { "FilterGroup", "ApplicationType" };
		public IFilterGroup FilterGroup => Child<FilterGroup>("FilterGroup");
		public IApplicationType ApplicationType => Child<ApplicationType>("ApplicationType");

		/// <summary>
		/// The lookup by name runs only when the key is 1 or less and a name is given. Key 5 skips
		/// the lookup. Key 0 with a name loads the type by name, and NoDataFound then stops Add.
		/// Key 0 with no name returns Success, and Add goes on with the key as it is.
		/// </summary>
		protected override Result ResolveLinked() =>
			ApplicationType.ApplicationTypeKey > 1 || string.IsNullOrEmpty(ApplicationType.ApplicationType) ? Result.Success : ApplicationType.LoadByID();
	}

	public class ApplTypeGroupLinkCollection : GroupLinkCollection<ApplTypeGroupLink>, IApplTypeGroupLinkCollection { }

	/// <summary>A work group an occupancy group applies to; the work group may be given by its name.</summary>
	public class ApplWorkGroupLink : GroupLink, IApplWorkGroupLink
	{
		/// <summary>
		/// This pair is what FilterGroup.Delete checks from both sides, as ApplWorkRelationships
		/// and WorkOccRelationships.
		/// </summary>
		protected override string[] KeyFields => new[] { "WorkOccGroup", "ApplWorkGroup" };
		public IFilterGroup WorkOccGroup => Child<FilterGroup>("WorkOccGroup");
		public IFilterGroup ApplWorkGroup => Child<FilterGroup>("ApplWorkGroup");

		/// <summary>
		/// The same rule as ApplTypeGroupLink, applied to the work group's Name: keys of 1 or less
		/// with a name set are looked up.
		/// </summary>
		protected override Result ResolveLinked() =>
			ApplWorkGroup.FilterGroupKey > 1 || string.IsNullOrEmpty(ApplWorkGroup.Name) ? Result.Success : ApplWorkGroup.LoadByID();
	}

	/// <summary>The work-group links of an occupancy group (WorkOccGroup filter).</summary>
	public class ApplWorkGroupLinkCollection : ComponentCollection<ApplWorkGroupLink>, IApplWorkGroupLinkCollection
	{
		/// <summary>
		/// The filter is the occupancy side; the work-group side is reached through
		/// FilterGroup.WorkOccRelationships, which filters on ApplWorkGroup.
		/// </summary>
		public int WorkOccGroup { get => GetFilter("WorkOccGroup"); set => SetFilter("WorkOccGroup", value); }
	}

	/// <summary>
	/// This link and the ones below keep the base ResolveLinked, which always succeeds, so the
	/// linked item must already carry its key when added.
	/// </summary>
	public class WorkTypeGroupLink : GroupLink, IWorkTypeGroupLink
	{
		protected override string[] KeyFields => new[] { "FilterGroup", "WorkType" };
		public IFilterGroup FilterGroup => Child<FilterGroup>("FilterGroup");
		public IWorkType WorkType => Child<WorkType>("WorkType");
	}

	/// <summary>
	/// WorkType.Delete reaches this collection through its GroupLinks, filtered on WorkType, so a
	/// deleted work type leaves every group that listed it.
	/// </summary>
	public class WorkTypeGroupLinkCollection : GroupLinkCollection<WorkTypeGroupLink>, IWorkTypeGroupLinkCollection { }

	public class OccupancyTypeGroupLink : GroupLink, IOccupancyTypeGroupLink
	{
		protected override string[] KeyFields => new[] { "FilterGroup", "OccupancyType" };
		public IFilterGroup FilterGroup => Child<FilterGroup>("FilterGroup");
		public IOccupancyType OccupancyType => Child<OccupancyType>("OccupancyType");
	}

	public class OccupancyTypeGroupLinkCollection : GroupLinkCollection<OccupancyTypeGroupLink>, IOccupancyTypeGroupLinkCollection { }

	public class InspectionTypeGroupLink : GroupLink, IInspectionTypeGroupLink
	{
		protected override string[] KeyFields => new[] { "FilterGroup", "InspectionType" };
		public IFilterGroup FilterGroup => Child<FilterGroup>("FilterGroup");
		public IInspectionType InspectionType => Child<InspectionType>("InspectionType");
	}

	/// <summary>
	/// An InspectionType is also reported in use while a row here points at it:
	/// InspectionTypeGroupLink.InspectionType is among the fields CheckCollectionConstraints scans.
	/// </summary>
	public class InspectionTypeGroupLinkCollection : GroupLinkCollection<InspectionTypeGroupLink>, IInspectionTypeGroupLinkCollection { }

	public class InspectionResultGroupLink : GroupLink, IInspectionResultGroupLink
	{
		protected override string[] KeyFields => new[] { "FilterGroup", "InspectionResult" };
		public IFilterGroup FilterGroup => Child<FilterGroup>("FilterGroup");
		public IInspectionResult InspectionResult => Child<InspectionResult>("InspectionResult");
	}

	public class InspectionResultGroupLinkCollection : GroupLinkCollection<InspectionResultGroupLink>, IInspectionResultGroupLinkCollection { }

	public class ReviewTypeGroupLink : GroupLink, IReviewTypeGroupLink
	{
		protected override string[] KeyFields => new[] { "FilterGroup", "ReviewType" };
		public IFilterGroup FilterGroup => Child<FilterGroup>("FilterGroup");
		public IReviewType ReviewType => Child<ReviewType>("ReviewType");
	}

	/// <summary>
	/// ReviewType.CheckCollectionConstraints likewise scans ReviewTypeGroupLink.ReviewType, so a
	/// review type still linked to a group is reported as in use.
	/// </summary>
	public class ReviewTypeGroupLinkCollection : GroupLinkCollection<ReviewTypeGroupLink>, IReviewTypeGroupLinkCollection { }

	public class ReviewResultGroupLink : GroupLink, IReviewResultGroupLink
	{
		protected override string[] KeyFields => new[] { "FilterGroup", "ReviewResult" };
		public IFilterGroup FilterGroup => Child<FilterGroup>("FilterGroup");
		public IReviewResult ReviewResult => Child<ReviewResult>("ReviewResult");
	}

	/// <summary>
	/// ReviewResult.Delete clears its links here through GroupLinks filtered on ReviewResult, but
	/// only after its own delete succeeded and found a row.
	/// </summary>
	public class ReviewResultGroupLinkCollection : GroupLinkCollection<ReviewResultGroupLink>, IReviewResultGroupLinkCollection { }
}
