/*
 * Defines the checks a milestone makes and the five kinds of sub-check each check can own, plus
 * the approval codes that condition sub-checks refer to. Each ProcessStateStatusCheck exposes its
 * sub-checks as child collections, each tied to the parent through the link field named in its
 * Collection call. Adding a check clears the sub-checks' keys and saves them together with the
 * parent. Deleting a check deletes its sub-checks first. The sub-check classes only map their
 * fields onto stored values; the fee and condition sub-check collections can also be filtered by a
 * type key.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.Building
{
	public interface IProcessStateStatusCheck : IComponent
	{
		int ProcessStateStatusCheckKey { get; set; }
		IApplicationProcessState ProcessState { get; }
		BuildingProcessStateCheckType CheckType { get; set; }
		IEventHandler CheckFormula { get; }
		string AddedBy { get; set; }
		DateTime AddedDateTime { get; set; }
		IProcessStateCaseStatusCheckCollection ProcessStateCaseStatusChecks { get; }
		IProcessStateConditionStatusCheckCollection ProcessStateConditionStatusChecks { get; }
		IProcessStateFeeStatusCheckCollection ProcessStateFeeStatusChecks { get; }
		IProcessStateInspectionStatusCheckCollection ProcessStateInspStatusChecks { get; }
		IProcessStateReviewStatusCheckCollection ProcessStateReviewStatusChecks { get; }
	}

	public interface IProcessStateStatusCheckCollection : IComponentCollection { }

	/// <summary>
	/// A check a milestone makes before an application may leave it: a formula or a list of sub-checks
	/// of one kind (conditions, fees, inspections, reviews, open code-enforcement cases).
	/// </summary>
	public class ProcessStateStatusCheck : BldgComponent, IProcessStateStatusCheck
	{
		/// <summary>
		/// Only the check's own key is declared; no IDFields are given, unlike milestones, whose
		/// code and application type identify them.
		/// </summary>
		protected override string[] KeyFields => new[] { "ProcessStateStatusCheckKey" };

		public int ProcessStateStatusCheckKey { get => Get<int>("ProcessStateStatusCheckKey"); set => Set("ProcessStateStatusCheckKey", value); }
		public IApplicationProcessState ProcessState => Child<ApplicationProcessState>("ProcessState");
		public BuildingProcessStateCheckType CheckType { get => Get<BuildingProcessStateCheckType>("CheckType"); set => Set("CheckType", value); }
		public IEventHandler CheckFormula => Child<WelririxEventHandler>("CheckFormula");
		public string AddedBy { get => Text("AddedBy"); set => Set("AddedBy", value); }
		public DateTime AddedDateTime { get => Get<DateTime>("AddedDateTime"); set => Set("AddedDateTime", value); }

		/// <summary>
		/// The second argument names the link field on the child type. Case sub-checks link through
		/// a field called ProcessStateStatusCheckKey, while the other four use
		/// ProcessStateStatusCheck, so each name must match its child class.
		/// </summary>
		public IProcessStateCaseStatusCheckCollection ProcessStateCaseStatusChecks => Collection<ProcessStateCaseStatusCheckCollection>("ProcessStateCaseStatusChecks", "ProcessStateStatusCheckKey");
		public IProcessStateConditionStatusCheckCollection ProcessStateConditionStatusChecks => Collection<ProcessStateConditionStatusCheckCollection>("ProcessStateConditionStatusChecks", "ProcessStateStatusCheck");
		public IProcessStateFeeStatusCheckCollection ProcessStateFeeStatusChecks => Collection<ProcessStateFeeStatusCheckCollection>("ProcessStateFeeStatusChecks", "ProcessStateStatusCheck");
		public IProcessStateInspectionStatusCheckCollection ProcessStateInspStatusChecks => Collection<ProcessStateInspectionStatusCheckCollection>("ProcessStateInspStatusChecks", "ProcessStateStatusCheck");
		public IProcessStateReviewStatusCheckCollection ProcessStateReviewStatusChecks => Collection<ProcessStateReviewStatusCheckCollection>("ProcessStateReviewStatusChecks", "ProcessStateStatusCheck");
		/// <summary>
		/// A new array is built on every read from the five collection properties. Add and Delete
		/// both walk it in this order (case, condition, fee, inspection, review), so a sub-check
		/// kind left out of this list is neither saved nor deleted with its parent.
		/// </summary>
		IComponentCollection[] SubChecks => new IComponentCollection[] { ProcessStateCaseStatusChecks, ProcessStateConditionStatusChecks, ProcessStateFeeStatusChecks, ProcessStateInspStatusChecks, ProcessStateReviewStatusChecks };

		/// <summary>
		/// Adds the check with the sub-checks gathered while it was unsaved: their in-memory keys
		/// (from the applet's counter) are replaced by stored ones.
		/// </summary>
		public override Result Add()
		{
			// The keys are zeroed before base.Add, so the recursive save below sees none of the
			// temporary keys. An empty collection contributes nothing.
			foreach (IComponentCollection c in SubChecks)
				foreach (IComponent item in c) item.PrimaryKey = 0;
			// Without this flag, base.Add would store only the check itself and leave the gathered
			// sub-checks unsaved. LicenseGroup.Add does the same.
			ProcessCollectionsRecursively = true;
			return base.Add();
		}

		/// <summary>Deletes the check with its sub-checks.</summary>
		public override Result Delete()
		{
			// The results are added up so that every collection's Delete runs, even after an
			// earlier one has failed.
			Result result = Result.Success;
			foreach (IComponentCollection c in SubChecks) result += c.Delete();
			// The check itself is removed only if no sub-check delete failed. For example, if the
			// fee sub-checks fail, the inspection and review deletes still run, and the combined
			// failure is returned without calling base.Delete.
			return result.HasFailed ? result : base.Delete();
		}
	}

	/// <summary>
	/// ApplicationProcessState.ProcessStateStatusChecks loads these items through their
	/// ProcessState link. While any of them points at a milestone, that milestone's Delete throws
	/// the 6007 reference conflict.
	/// </summary>
	public class ProcessStateStatusCheckCollection : ComponentCollection<ProcessStateStatusCheck>, IProcessStateStatusCheckCollection { }

	public interface IProcessStateCaseStatusCheck : IComponent
	{
		int ProcessStateCaseStatusCheckKey { get; set; }
		string CaseInfoStatus { get; set; }
		IProcessStateStatusCheck ProcessStateStatusCheckKey { get; }
	}

	public interface IProcessStateCaseStatusCheckCollection : IComponentCollection { }

	/// <summary>
	/// Sub-check: no open code-enforcement case with this status. The parent link is named
	/// ProcessStateStatusCheckKey, as its callers name it.
	/// </summary>
	public class ProcessStateCaseStatusCheck : BldgComponent, IProcessStateCaseStatusCheck
	{
		protected override string[] KeyFields => new[] { "ProcessStateCaseStatusCheckKey" };

		public int ProcessStateCaseStatusCheckKey { get => Get<int>("ProcessStateCaseStatusCheckKey"); set => Set("ProcessStateCaseStatusCheckKey", value); }
		public string CaseInfoStatus { get => Text("CaseInfoStatus"); set => Set("CaseInfoStatus", value); }
		/// <summary>
		/// This property returns the parent check object, not an int, despite its name. It is the
		/// link that ProcessStateStatusCheck.ProcessStateCaseStatusChecks filters on.
		/// </summary>
		public IProcessStateStatusCheck ProcessStateStatusCheckKey => Child<ProcessStateStatusCheck>("ProcessStateStatusCheckKey");
	}

	public class ProcessStateCaseStatusCheckCollection : ComponentCollection<ProcessStateCaseStatusCheck>, IProcessStateCaseStatusCheckCollection { }

	public interface IApprovalCode : IComponent
	{
		string Code { get; set; }
		string Description { get; set; }
	}

	/// <summary>
	/// A code a condition can be approved with (the key is the code).
	/// </summary>
	public class ApprovalCode : BldgComponent, IApprovalCode
	{
		/// <summary>
		/// The string code is the whole primary key, so two approval codes cannot share a code.
		/// </summary>
		protected override string[] KeyFields => new[] { "Code" };

		public string Code { get => Text("Code"); set => Set("Code", value); }
		public string Description { get => Text("Description"); set => Set("Description", value); }
	}

	public interface IProcessStateConditionStatusCheck : IComponent
	{
		int ProcessStateConditionStatusCheckKey { get; set; }
		IConditionType ConditionType { get; set; }
		IApprovalCode ApprovalCode { get; }
		IProcessStateStatusCheck ProcessStateStatusCheck { get; }
	}

	public interface IProcessStateConditionStatusCheckCollection : IComponentCollection
	{
		/// <summary>
		/// The filter holds the condition type's int key, while the item's ConditionType property
		/// returns the object itself.
		/// </summary>
		int ConditionType { get; set; }
	}

	/// <summary>
	/// Sub-check: the application's condition of this type is approved (with this code) or not.
	/// </summary>
	public class ProcessStateConditionStatusCheck : BldgComponent, IProcessStateConditionStatusCheck
	{
		protected override string[] KeyFields => new[] { "ProcessStateConditionStatusCheckKey" };

		public int ProcessStateConditionStatusCheckKey { get => Get<int>("ProcessStateConditionStatusCheckKey"); set => Set("ProcessStateConditionStatusCheckKey", value); }
		public IConditionType ConditionType { get => Child<ConditionType>("ConditionType"); set => SetChild("ConditionType", value); }
		public IApprovalCode ApprovalCode => Child<ApprovalCode>("ApprovalCode");
		public IProcessStateStatusCheck ProcessStateStatusCheck => Child<ProcessStateStatusCheck>("ProcessStateStatusCheck");
	}

	/// <summary>
	/// The condition sub-checks, e.g. those that use a condition type.
	/// </summary>
	public class ProcessStateConditionStatusCheckCollection : ComponentCollection<ProcessStateConditionStatusCheck>, IProcessStateConditionStatusCheckCollection
	{
		/// <summary>
		/// Set this before Load to restrict the collection to sub-checks of one condition type, the
		/// same way ApplicationProcessStateCollection.OfCode sets a filter and then loads.
		/// </summary>
		public int ConditionType { get => GetFilter("ConditionType"); set => SetFilter("ConditionType", value); }
	}

	public interface IProcessStateFeeStatusCheck : IComponent
	{
		int ProcessStateFeeStatusCheckKey { get; set; }
		IFeeType FeeType { get; }
		/// <summary>
		/// The status is read and written as the FeeStatus enum through Get and Set, not as a child
		/// component.
		/// </summary>
		FeeStatus FeeStatus { get; set; }
		IProcessStateStatusCheck ProcessStateStatusCheck { get; }
	}

	public interface IProcessStateFeeStatusCheckCollection : IComponentCollection
	{
		int FeeType { get; set; }
	}

	/// <summary>
	/// Sub-check: the application's fees of this type have this status.
	/// </summary>
	public class ProcessStateFeeStatusCheck : BldgComponent, IProcessStateFeeStatusCheck
	{
		protected override string[] KeyFields => new[] { "ProcessStateFeeStatusCheckKey" };

		public int ProcessStateFeeStatusCheckKey { get => Get<int>("ProcessStateFeeStatusCheckKey"); set => Set("ProcessStateFeeStatusCheckKey", value); }
		public IFeeType FeeType => Child<FeeType>("FeeType");
		public FeeStatus FeeStatus { get => Get<FeeStatus>("FeeStatus"); set => Set("FeeStatus", value); }
		public IProcessStateStatusCheck ProcessStateStatusCheck => Child<ProcessStateStatusCheck>("ProcessStateStatusCheck");
	}

	/// <summary>
	/// The fee sub-checks, e.g. those that use a fee type.
	/// </summary>
	public class ProcessStateFeeStatusCheckCollection : ComponentCollection<ProcessStateFeeStatusCheck>, IProcessStateFeeStatusCheckCollection
	{
		/// <summary>
		/// Like the condition filter, this takes the fee type's int key. Setting it before Load
		/// finds the fee sub-checks that use that type.
		/// </summary>
		public int FeeType { get => GetFilter("FeeType"); set => SetFilter("FeeType", value); }
	}

	public interface IProcessStateInspectionStatusCheck : IComponent
	{
		int ProcessStateInspectionStatusCheckKey { get; set; }
		IInspectionType InspectionType { get; set; }
		IInspectionResult InspectionResult { get; }
		IProcessStateStatusCheck ProcessStateStatusCheck { get; }
	}

	public interface IProcessStateInspectionStatusCheckCollection : IComponentCollection { }

	/// <summary>
	/// Sub-check: the application's inspection of this type has this result.
	/// </summary>
	public class ProcessStateInspectionStatusCheck : BldgComponent, IProcessStateInspectionStatusCheck
	{
		protected override string[] KeyFields => new[] { "ProcessStateInspectionStatusCheckKey" };

		public int ProcessStateInspectionStatusCheckKey { get => Get<int>("ProcessStateInspectionStatusCheckKey"); set => Set("ProcessStateInspectionStatusCheckKey", value); }
		public IInspectionType InspectionType { get => Child<InspectionType>("InspectionType"); set => SetChild("InspectionType", value); }
		public IInspectionResult InspectionResult => Child<InspectionResult>("InspectionResult");
		public IProcessStateStatusCheck ProcessStateStatusCheck => Child<ProcessStateStatusCheck>("ProcessStateStatusCheck");
	}

	/// <summary>
	/// This collection declares no filters, so items are reached through the parent check's
	/// ProcessStateInspStatusChecks collection.
	/// </summary>
	public class ProcessStateInspectionStatusCheckCollection : ComponentCollection<ProcessStateInspectionStatusCheck>, IProcessStateInspectionStatusCheckCollection { }

	public interface IProcessStateReviewStatusCheck : IComponent
	{
		int ProcessStateReviewStatusCheckKey { get; set; }
		IReviewType ReviewType { get; set; }
		IReviewResult ReviewResult { get; }
		IProcessStateStatusCheck ProcessStateStatusCheck { get; }
	}

	public interface IProcessStateReviewStatusCheckCollection : IComponentCollection { }

	/// <summary>
	/// Sub-check: the application's plan review of this type has this result.
	/// </summary>
	public class ProcessStateReviewStatusCheck : BldgComponent, IProcessStateReviewStatusCheck
	{
		protected override string[] KeyFields => new[] { "ProcessStateReviewStatusCheckKey" };

		public int ProcessStateReviewStatusCheckKey { get => Get<int>("ProcessStateReviewStatusCheckKey"); set => Set("ProcessStateReviewStatusCheckKey", value); }
		public IReviewType ReviewType { get => Child<ReviewType>("ReviewType"); set => SetChild("ReviewType", value); }
		public IReviewResult ReviewResult => Child<ReviewResult>("ReviewResult");
		public IProcessStateStatusCheck ProcessStateStatusCheck => Child<ProcessStateStatusCheck>("ProcessStateStatusCheck");
	}

	/// <summary>
	/// Like the inspection collection, this has no filters and is reached through
	/// ProcessStateStatusCheck.ProcessStateReviewStatusChecks.
	/// </summary>
	public class ProcessStateReviewStatusCheckCollection : ComponentCollection<ProcessStateReviewStatusCheck>, IProcessStateReviewStatusCheckCollection { }
}
