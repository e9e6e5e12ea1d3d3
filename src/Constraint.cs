using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.CDR.Common;

namespace Welririx.CDR.Building
{
	public interface IConstraint : IComponent
	{
		int ConstraintKey { get; set; }
		string ConstraintName { get; set; }
		CDRConstraintControlEnum ConstraintControlType { get; set; }
		CDRConstraintsEnum Setting { get; set; }
		IApplicationType ApplicationTypeKey { get; }
		IApplicationProcessState Milestone { get; }
	}

	public interface IConstraintCollection : IComponentCollection
	{
		int ApplicationTypeKey { get; set; }
		int Milestone { get; set; }
	}

	/// <summary>
	/// How a control of the application pages behaves (required, display only, ...). A constraint of
	/// an application type has milestone 1; one of a milestone has application type 1 (the holders
	/// are named ApplicationTypeKey and Milestone by the callers). Rows with both 1 are the templates
	/// every new type and milestone starts with.
	/// </summary>
	public class Constraint : BldgComponent, IConstraint
	{
		protected override string[] KeyFields => new[] { "ConstraintKey" };

		public int ConstraintKey { get => Get<int>("ConstraintKey"); set => Set("ConstraintKey", value); }
		public string ConstraintName { get => Text("ConstraintName"); set => Set("ConstraintName", value); }
		public CDRConstraintControlEnum ConstraintControlType { get => Get<CDRConstraintControlEnum>("ConstraintControlType"); set => Set("ConstraintControlType", value); }
		public CDRConstraintsEnum Setting { get => Get<CDRConstraintsEnum>("Setting"); set => Set("Setting", value); }
		public IApplicationType ApplicationTypeKey => Child<ApplicationType>("ApplicationTypeKey");
		public IApplicationProcessState Milestone => Child<ApplicationProcessState>("Milestone");

		/// <summary>Adds copies of the templates to a new type's or milestone's constraints (the holder's side is filled when it is saved).</summary>
		internal static Result CopyTemplates(ConstraintCollection target, bool forMilestone)
		{
			Result result = Result.Success;
			ConstraintCollection templates = new ConstraintCollection { ApplicationTypeKey = 1, Milestone = (int)CommonKeys.ProcessState_NoKey };
			templates.Load();
			foreach (IConstraint t in templates)
			{
				Constraint c = new Constraint { ConstraintName = t.ConstraintName, ConstraintControlType = t.ConstraintControlType, Setting = t.Setting };
				if (forMilestone) c.ApplicationTypeKey.ApplicationTypeKey = 1;
				else c.Milestone.ProcessStateKey = (int)CommonKeys.ProcessState_NoKey;
				result += target.Add(c);
			}
			return result;
		}
	}

	/// <summary>
	/// The constraints of an application type (Milestone = 1) or of a milestone (ApplicationTypeKey = 1).
	/// </summary>
	public class ConstraintCollection : ComponentCollection<Constraint>, IConstraintCollection
	{
		public int ApplicationTypeKey { get => GetFilter("ApplicationTypeKey"); set => SetFilter("ApplicationTypeKey", value); }
		public int Milestone { get => GetFilter("Milestone"); set => SetFilter("Milestone", value); }
	}
}
