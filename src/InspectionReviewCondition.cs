using System;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.CDR.Common;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// Common part of inspection, review and condition types: a code within an application type,
	/// added on either at application-type level (milestone 1) or at one milestone.
	/// </summary>
	public abstract class BldgTypeBase : BldgComponent, IBldgType
	{
		/// <summary>The key field, e.g. "InspectionTypeKey".</summary>
		protected abstract string Key { get; }
		protected override string[] KeyFields => new[] { Key };
		protected override string[] IDFields => new[] { "Code", "ApplicationType" };

		public string Code { get => Text("Code"); set => Set("Code", value); }
		public string Description { get => Text("Description"); set => Set("Description", value); }
		public DateTime EffectiveDate { get => Get<DateTime>("EffectiveDate"); set => Set("EffectiveDate", value); }
		public DateTime ExpireDate { get => Get<DateTime>("ExpireDate"); set => Set("ExpireDate", value); }
		public IApplicationType ApplicationType { get => Child<ApplicationType>("ApplicationType"); set => SetChild("ApplicationType", value); }
		public IApplicationProcessState AddOnProcessState => Child<ApplicationProcessState>("AddOnProcessState");
		public IEventHandler AddOnConditionFormula => Child<WelririxEventHandler>("AddOnConditionFormula");

		static bool InEffect(Dictionary<string, object> row, DateTime today)
		{
			object effective = Field(row, "EffectiveDate");
			if (effective is DateTime && (DateTime)effective != DateTime.MinValue && (DateTime)effective > today) return false;
			object expire = Field(row, "ExpireDate");
			return !(expire is DateTime && (DateTime)expire != DateTime.MinValue && (DateTime)expire <= today);
		}

		/// <summary>Finds the type in effect with this Code in this ApplicationType and fills the key; NoDataFound when there is none.</summary>
		protected Result Validate()
		{
			DateTime today = ServerApplication.GetDateToday();
			foreach (Dictionary<string, object> row in Store.Table(TableName))
				if (IDOperativeByCommonID.Same(Field(row, "ApplicationType"), ApplicationType.ApplicationTypeKey)
					&& IDOperativeByCommonID.Same(Field(row, "Code"), Code) && InEffect(row, today))
				{
					PrimaryKey = row[Key];
					return Result.Success;
				}
			return Result.NoDataFound;
		}

		/// <summary>
		/// The types of the milestone's application type whose code starts with codeFilter, one row per
		/// code: [0] code, [1] effective date, [2] expire date, [3] description, [4] key (DBNull when unset);
		/// an empty table and NoDataFound when none matches.
		/// </summary>
		protected Result Distinct(ref DataSet ds, string codeFilter, int processStateKey)
		{
			ApplicationProcessState state = new ApplicationProcessState { ProcessStateKey = processStateKey };
			Result result = state.LoadByKey();
			if (result.HasFailed) return result;
			int appType = result.IsNoDataFound ? -1 : state.ApplicationType.ApplicationTypeKey;
			string filter = (codeFilter ?? "").Replace("%", "").Replace("*", "").Trim();
			DataTable table = new DataTable(TableName);
			table.Columns.Add("Code", typeof(string));
			table.Columns.Add("EffectiveDate", typeof(DateTime));
			table.Columns.Add("ExpireDate", typeof(DateTime));
			table.Columns.Add("Description", typeof(string));
			table.Columns.Add(Key, typeof(int));
			HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (Dictionary<string, object> row in Store.Table(TableName))
			{
				if (!IDOperativeByCommonID.Same(Field(row, "ApplicationType"), appType)) continue;
				string code = Converter.CastToString(Field(row, "Code"));
				if (code.Length == 0 || !code.StartsWith(filter, StringComparison.OrdinalIgnoreCase) || !seen.Add(code)) continue;
				table.Rows.Add(code, Db(Field(row, "EffectiveDate")), Db(Field(row, "ExpireDate")), Db(Field(row, "Description")), Converter.CastToInt(row[Key]));
			}
			ds = new DataSet();
			ds.Tables.Add(table);
			return table.Rows.Count == 0 ? Result.NoDataFound : Result.Success;
		}

		static object Db(object v) => v == null || v is DateTime && (DateTime)v == DateTime.MinValue ? DBNull.Value : v;

		/// <summary>A message naming the first table whose rows use this type, or "" when none does.</summary>
		protected string InUse(string what, params string[] tableFields)
		{
			string user = UsedIn(PrimaryKey, tableFields);
			return user == null ? NullDefault.StringDefault : what + " " + Code + " is in use by " + user + " and cannot be deleted.";
		}

		/// <summary>
		/// A type not added on at a milestone is stored at milestone 1; a milestone code that matched
		/// nothing (key -1) cannot be stored.
		/// </summary>
		protected virtual Result BeforeSave()
		{
			int ps = AddOnProcessState.ProcessStateKey;
			if (ps < 0) return new Result(ResultCodes.BusinessRulesFailure, ResultSeverity.Error, "Milestone " + AddOnProcessState.Code + " does not exist.");
			if (ps <= (int)CommonKeys.ProcessState_NoKey) AddOnProcessState.ProcessStateKey = (int)CommonKeys.ProcessState_NoKey;
			return Result.Success;
		}

		/// <summary>Adds the type; refused when the application type already has one with this code.</summary>
		public override Result Add()
		{
			Result result = CheckInDatabase().IsNoDataFound ? BeforeSave() : new Result(21, ResultSeverity.Error, Code + " already exists for this application type.");
			return result.HasFailed ? result : base.Add();
		}

		public override Result Update()
		{
			Result result = BeforeSave();
			return result.HasFailed ? result : base.Update();
		}
	}

	/// <summary>What inspection, review and condition types share (see BldgTypeBase).</summary>
	public interface IBldgType : IComponent
	{
		string Code { get; set; }
		string Description { get; set; }
		DateTime EffectiveDate { get; set; }
		DateTime ExpireDate { get; set; }
		IApplicationType ApplicationType { get; set; }
		IApplicationProcessState AddOnProcessState { get; }
		IEventHandler AddOnConditionFormula { get; }
	}

	public interface IInspectionType : IBldgType
	{
		int InspectionTypeKey { get; set; }
		IEventHandler MaximumInspectionFormula { get; }
		IEventHandler AssignmentGroupFormula { get; }
		IEventHandler ScheduleConditionFormula { get; }
		IFeeType MaximumInspectionFee { get; }
		IInspectionDetailTypeCollection InspectionDetailTypes { get; }
		string CheckCollectionConstraints();
		Result ValidateInspectionType();
		Result GetDistinctInspectionTypes(ref DataSet ds, string codeFilter, int processStateKey);
	}

	public interface IInspectionTypeCollection : IComponentCollection
	{
		int ApplicationType { get; set; }
		int AddOnProcessState { get; set; }
		int MaximumInspectionFee { get; set; }
	}

	/// <summary>
	/// An inspection type of an application type.
	/// </summary>
	public class InspectionType : BldgTypeBase, IInspectionType
	{
		protected override string Key => "InspectionTypeKey";

		public int InspectionTypeKey { get => Get<int>("InspectionTypeKey"); set => Set("InspectionTypeKey", value); }
		public IEventHandler MaximumInspectionFormula => Child<WelririxEventHandler>("MaximumInspectionFormula");
		public IEventHandler AssignmentGroupFormula => Child<WelririxEventHandler>("AssignmentGroupFormula");
		public IEventHandler ScheduleConditionFormula => Child<WelririxEventHandler>("ScheduleConditionFormula");
		public IFeeType MaximumInspectionFee => Child<FeeType>("MaximumInspectionFee");
		public IInspectionDetailTypeCollection InspectionDetailTypes => Collection<InspectionDetailTypeCollection>("InspectionDetailTypes", "InspectionType");

		/// <summary>Why the type cannot be deleted ("" when nothing uses it).</summary>
		public string CheckCollectionConstraints() => InUse("Inspection type", "ProcessStateInspectionStatusCheck.InspectionType", "InspectionDetailType.InspectionType",
			"FeeInspectionTypeLink.InspectionType", "InspectionTypeCodeViolationGroup.InspectionType", "InspectionTypeGroupLink.InspectionType");

		public Result ValidateInspectionType() => Validate();

		public Result GetDistinctInspectionTypes(ref DataSet ds, string codeFilter, int processStateKey) => Distinct(ref ds, codeFilter, processStateKey);
	}

	/// <summary>
	/// The inspection types of an application type, of one milestone (1 = application-type level) or with a maximum-inspection fee.
	/// </summary>
	public class InspectionTypeCollection : ComponentCollection<InspectionType>, IInspectionTypeCollection
	{
		public int ApplicationType { get => GetFilter("ApplicationType"); set => SetFilter("ApplicationType", value); }
		public int AddOnProcessState { get => GetFilter("AddOnProcessState"); set => SetFilter("AddOnProcessState", value); }
		public int MaximumInspectionFee { get => GetFilter("MaximumInspectionFee"); set => SetFilter("MaximumInspectionFee", value); }
	}

	public interface IReviewType : IBldgType
	{
		int ReviewTypeKey { get; set; }
		IEventHandler AssignmentGroupFormula { get; }
		IDepartment Department { get; }
		IReviewDetailTypeCollection ReviewDetailTypes { get; }
		string CheckCollectionConstraints();
		Result ValidateReviewType();
		Result GetDistinctReviewTypes(ref DataSet ds, string codeFilter, int processStateKey);
	}

	public interface IReviewTypeCollection : IComponentCollection
	{
		int ApplicationType { get; set; }
		int AddOnProcessState { get; set; }
		string Department { get; set; }
	}

	/// <summary>
	/// A plan review type of an application type, done by a department.
	/// </summary>
	public class ReviewType : BldgTypeBase, IReviewType
	{
		protected override string Key => "ReviewTypeKey";

		public int ReviewTypeKey { get => Get<int>("ReviewTypeKey"); set => Set("ReviewTypeKey", value); }
		public IEventHandler AssignmentGroupFormula => Child<WelririxEventHandler>("AssignmentGroupFormula");
		public IDepartment Department => Child<Department>("Department");
		public IReviewDetailTypeCollection ReviewDetailTypes => Collection<ReviewDetailTypeCollection>("ReviewDetailTypes", "ReviewType");

		/// <summary>Why the type cannot be deleted ("" when nothing uses it).</summary>
		public string CheckCollectionConstraints() => InUse("Review type", "ProcessStateReviewStatusCheck.ReviewType", "ReviewDetailType.ReviewType",
			"FeeReviewTypeLink.ReviewType", "ReviewTypeCodeViolationGroup.ReviewType", "ReviewTypeGroupLink.ReviewType");

		public Result ValidateReviewType() => Validate();

		public Result GetDistinctReviewTypes(ref DataSet ds, string codeFilter, int processStateKey) => Distinct(ref ds, codeFilter, processStateKey);

		/// <summary>The department arrives as a code (grid bind Department.Code); it is stored by its key.</summary>
		protected override Result BeforeSave()
		{
			if (!string.IsNullOrWhiteSpace(Department.Code) && NoKey(Department.PrimaryKey)) Department.LoadByID();
			return base.BeforeSave();
		}
	}

	/// <summary>
	/// The review types of an application type or of one milestone (1 = application-type level).
	/// Department only carries the code being checked; it does not filter.
	/// </summary>
	public class ReviewTypeCollection : ComponentCollection<ReviewType>, IReviewTypeCollection
	{
		public int ApplicationType { get => GetFilter("ApplicationType"); set => SetFilter("ApplicationType", value); }
		public int AddOnProcessState { get => GetFilter("AddOnProcessState"); set => SetFilter("AddOnProcessState", value); }
		public string Department { get; set; }
	}

	public interface IConditionType : IBldgType
	{
		int ConditionTypeKey { get; set; }
		Result ValidateConditionType();
		Result GetDistinctConditionTypes(ref DataSet ds, string codeFilter, int processStateKey);
	}

	public interface IConditionTypeCollection : IComponentCollection
	{
		int ApplicationType { get; set; }
		int AddOnProcessState { get; set; }
	}

	/// <summary>
	/// A type of condition put on applications of an application type. Key 1 means "no condition type".
	/// </summary>
	public class ConditionType : BldgTypeBase, IConditionType
	{
		protected override string Key => "ConditionTypeKey";

		public int ConditionTypeKey { get => Get<int>("ConditionTypeKey"); set => Set("ConditionTypeKey", value); }

		public Result ValidateConditionType() => Validate();

		public Result GetDistinctConditionTypes(ref DataSet ds, string codeFilter, int processStateKey) => Distinct(ref ds, codeFilter, processStateKey);
	}

	public class ConditionTypeCollection : ComponentCollection<ConditionType>, IConditionTypeCollection
	{
		public int ApplicationType { get => GetFilter("ApplicationType"); set => SetFilter("ApplicationType", value); }
		public int AddOnProcessState { get => GetFilter("AddOnProcessState"); set => SetFilter("AddOnProcessState", value); }
	}

	public interface ICondition : IComponent
	{
		int ConditionKey { get; set; }
		IConditionType ConditionType { get; }
	}

	public interface IConditionCollection : IComponentCollection
	{
		int ConditionType { get; set; }
	}

	/// <summary>
	/// A condition put on a building application; here only what tells whether a condition type is in use.
	/// </summary>
	public class Condition : BldgComponent, ICondition
	{
		protected override string[] KeyFields => new[] { "ConditionKey" };

		public int ConditionKey { get => Get<int>("ConditionKey"); set => Set("ConditionKey", value); }
		public IConditionType ConditionType => Child<ConditionType>("ConditionType");
	}

	public class ConditionCollection : ComponentCollection<Condition>, IConditionCollection
	{
		public int ConditionType { get => GetFilter("ConditionType"); set => SetFilter("ConditionType", value); }
	}
}
