using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.Building
{
	public interface IApplicationProcessState : IComponent
	{
		int ProcessStateKey { get; set; }
		string Code { get; set; }
		IApplicationType ApplicationType { get; set; }
		IApplicationProcessState DefaultNextState { get; }
		IEventHandler NextStateFormula { get; }
		IStatusCode BuildingApplicationStatus { get; }
		bool IsInitialProcessState { get; set; }
		bool IsCompletedProcessState { get; set; }
		int DisplayOrder { get; set; }
		string AddedBy { get; set; }
		DateTime AddedDateTime { get; set; }
		IProcessStateStatusCheckCollection ProcessStateStatusChecks { get; }
		IApplicationProcessStateCollection ApplicationTypeProcessStates { get; }
		IReviewTypeCollection ReviewTypes { get; }
		IInspectionTypeCollection InspectionTypes { get; }
		Result AddConstraints();
	}

	public interface IApplicationProcessStateCollection : IComponentCollection
	{
		int ApplicationType { get; set; }
	}

	/// <summary>
	/// A milestone (process state) of an application type; the code is unique within the type. Key 1
	/// is the "none" milestone: types and fees at application-type level are added on at it.
	/// </summary>
	public class ApplicationProcessState : BldgComponent, IApplicationProcessState
	{
		protected override string[] KeyFields => new[] { "ProcessStateKey" };
		protected override string[] IDFields => new[] { "Code", "ApplicationType" };

		public int ProcessStateKey { get => Get<int>("ProcessStateKey"); set => Set("ProcessStateKey", value); }
		public string Code { get => Text("Code"); set => Set("Code", value); }
		public IApplicationType ApplicationType { get => Child<ApplicationType>("ApplicationType"); set => SetChild("ApplicationType", value); }
		public IApplicationProcessState DefaultNextState => Child<ApplicationProcessState>("DefaultNextState");
		public IEventHandler NextStateFormula => Child<WelririxEventHandler>("NextStateFormula");
		public IStatusCode BuildingApplicationStatus => Child<StatusCode>("BuildingApplicationStatus");
		public bool IsInitialProcessState { get => Get<bool>("IsInitialProcessState"); set => Set("IsInitialProcessState", value); }
		public bool IsCompletedProcessState { get => Get<bool>("IsCompletedProcessState"); set => Set("IsCompletedProcessState", value); }
		public int DisplayOrder { get => Get<int>("DisplayOrder"); set => Set("DisplayOrder", value); }
		public string AddedBy { get => Text("AddedBy"); set => Set("AddedBy", value); }
		public DateTime AddedDateTime { get => Get<DateTime>("AddedDateTime"); set => Set("AddedDateTime", value); }

		public IProcessStateStatusCheckCollection ProcessStateStatusChecks => Collection<ProcessStateStatusCheckCollection>("ProcessStateStatusChecks", "ProcessState");
		/// <summary>The milestones of this code, one per application type that has it (the milestone's Application Types list); read afresh each time.</summary>
		public IApplicationProcessStateCollection ApplicationTypeProcessStates => ApplicationProcessStateCollection.OfCode(Code);
		public IReviewTypeCollection ReviewTypes => Collection<ReviewTypeCollection>("ReviewTypes", "AddOnProcessState");
		public IInspectionTypeCollection InspectionTypes => Collection<InspectionTypeCollection>("InspectionTypes", "AddOnProcessState");
		ConstraintCollection Constraints => Collection<ConstraintCollection>("Constraints", "Milestone");

		/// <summary>Adds the milestone; refused when its application type already has one with this code.</summary>
		public override Result Add() => CheckInDatabase().IsNoDataFound ? base.Add() : new Result(21, ResultSeverity.Error, "Milestone " + Code + " already exists.");

		/// <summary>Gives the milestone the template constraints (milestone level); stored with it by Add().</summary>
		public Result AddConstraints() => Constraint.CopyTemplates(Constraints, true);

		/// <summary>
		/// Deletes the milestone with its constraints. Refused with code 6012 while another milestone
		/// has it as default next milestone; throws the store's reference conflict (6007) while
		/// status checks, types, fees or licence groups use it.
		/// </summary>
		public override Result Delete()
		{
			int key = ProcessStateKey;
			if (UsedIn(key, "ApplicationProcessState.DefaultNextState") != null)
				return new Result(6012, ResultSeverity.Error, "Milestone " + Code + " is used as a default milestone.");
			string user = UsedIn(key, "ProcessStateStatusCheck.ProcessState", "InspectionType.AddOnProcessState", "ReviewType.AddOnProcessState", "ConditionType.AddOnProcessState",
				"FeeType.AddOnProcessState", "FeeType.AdditionalDepositMilestone", "FeeType.PayFeeMilestone", "LicenseGroup.AddOnProcessState", "ApplicationDetailType.AddOnProcessState");
			if (user != null)
				throw new ResultException("DELETE statement conflicted with COLUMN REFERENCE constraint: milestone " + Code + " is used by " + user + ".",
					new Result(6007, ResultSeverity.Error, "Milestone " + Code + " is in use."));
			Result result = Constraints.Delete();
			return result.HasFailed ? result : base.Delete();
		}
	}

	/// <summary>
	/// The milestones of an application type (ordered by DisplayOrder where the caller asks).
	/// </summary>
	public class ApplicationProcessStateCollection : ComponentCollection<ApplicationProcessState>, IApplicationProcessStateCollection
	{
		public int ApplicationType { get => GetFilter("ApplicationType"); set => SetFilter("ApplicationType", value); }

		/// <summary>The milestones with the code, of every application type.</summary>
		public static ApplicationProcessStateCollection OfCode(string code)
		{
			ApplicationProcessStateCollection states = new ApplicationProcessStateCollection();
			states.SetFilter("Code", code);
			states.Load();
			return states;
		}
	}
}
