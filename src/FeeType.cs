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
	/// The library fee a building fee type charges.
	/// </summary>
	public interface IFeeTypeBase
	{
		Welririx.CDR.IFeeType FeeLibraryType { get; set; }
	}

	/// <summary>
	/// The formulas that compute a fee's quantity, minimum balance and value.
	/// </summary>
	public interface IFeeTypeCommon
	{
		IEventHandler QuantityFormula { get; }
		IEventHandler MinimumBalanceFormula { get; }
		IEventHandler ValueFormula { get; }
	}

	public interface IFeeType : IFeeTypeBase, IFeeTypeCommon, IComponent
	{
		int FeeTypeKey { get; set; }
		string FeeCode { get; set; }
		string FeeDescription { get; set; }
		ApplicationFeeType FeeClass { get; }
		FeeTypeUsedFor UsedFor { get; set; }
		IApplicationType ApplicationType { get; set; }
		IApplicationProcessState AddOnProcessState { get; }
		IApplicationProcessState AdditionalDepositMilestone { get; }
		IApplicationProcessState PayFeeMilestone { get; }
		Welririx.CDR.IFeeType InitialDepositFeeLibraryType { get; }
		IEventHandler AddOnConditionFormula { get; }
		IFeeInspectionTypeLinkCollection InspectionTypes { get; }
		IFeeReviewTypeLinkCollection ReviewTypes { get; }
	}

	public interface IFeeTypeCollection : IComponentCollection
	{
		int ApplicationType { get; set; }
		int AddOnProcessState { get; set; }
	}

	public interface IFeeGroup : IComponent
	{
		string Code { get; set; }
		string Description { get; set; }
		Result GetFeeGroupsByApplicationType(ref DataSet data, string groupCode);
	}

	public interface IFeeInspectionTypeLink : IComponent
	{
		IInspectionType InspectionType { get; }
	}

	public interface IFeeInspectionTypeLinkCollection : IComponentCollection { }

	public interface IFeeReviewTypeLink : IComponent
	{
		IReviewType ReviewType { get; }
	}

	public interface IFeeReviewTypeLinkCollection : IComponentCollection { }

	/// <summary>
	/// A fee an application type (or one of its milestones) charges: a library fee with the
	/// building setup around it. Its code, description and class are those of the library fee.
	/// The natural ID is application type + milestone + library fee.
	/// </summary>
	public class FeeType : Component, IFeeType
	{
		protected override string[] KeyFields => new[] { "FeeTypeKey" };

		public int FeeTypeKey { get => Get<int>("FeeTypeKey"); set => Set("FeeTypeKey", value); }
		public string FeeCode { get => FeeLibraryType.FeeCode ?? NullDefault.StringDefault; set => FeeLibraryType.FeeCode = value; }
		public string FeeDescription { get => FeeLibraryType.FeeDescription ?? NullDefault.StringDefault; set => FeeLibraryType.FeeDescription = value; }
		public ApplicationFeeType FeeClass => FeeLibraryType.FeeClass;
		public FeeTypeUsedFor UsedFor { get => Get<FeeTypeUsedFor>("UsedFor"); set => Set("UsedFor", value); }
		public IApplicationType ApplicationType { get => Child<ApplicationType>("ApplicationType"); set => SetChild("ApplicationType", value); }
		public IApplicationProcessState AddOnProcessState => Child<ApplicationProcessState>("AddOnProcessState");
		public IApplicationProcessState AdditionalDepositMilestone => Child<ApplicationProcessState>("AdditionalDepositMilestone");
		public IApplicationProcessState PayFeeMilestone => Child<ApplicationProcessState>("PayFeeMilestone");
		public Welririx.CDR.IFeeType FeeLibraryType { get => Child<Welririx.CDR.FeeType>("FeeLibraryType"); set => SetChild("FeeLibraryType", value); }
		public Welririx.CDR.IFeeType InitialDepositFeeLibraryType => Child<Welririx.CDR.FeeType>("InitialDepositFeeLibraryType");
		public IFeeGroup FeeGroup { get => Child<FeeGroup>("FeeGroup"); set => SetChild("FeeGroup", value); }
		/// <summary>The fee group by its code, as the fee forms' box gives it; a code no group has holds none.</summary>
		public string FeeGroupCode { get => FeeGroup.Code; set { FeeGroup group = new FeeGroup { Code = value }; group.LoadByID(); FeeGroup = group; } }
		/// <summary>The fixed quantity, value and minimum balance the fee forms offer beside the formulas.</summary>
		public decimal Quantity { get => Get<decimal>("Quantity"); set => Set("Quantity", value); }
		public decimal Value { get => Get<decimal>("Value"); set => Set("Value", value); }
		public decimal MinimumBalance { get => Get<decimal>("MinimumBalance"); set => Set("MinimumBalance", value); }
		public IEventHandler AddOnConditionFormula => Child<WelririxEventHandler>("AddOnConditionFormula");
		public IEventHandler QuantityFormula => Child<WelririxEventHandler>("QuantityFormula");
		public IEventHandler MinimumBalanceFormula => Child<WelririxEventHandler>("MinimumBalanceFormula");
		public IEventHandler ValueFormula => Child<WelririxEventHandler>("ValueFormula");
		public IFeeInspectionTypeLinkCollection InspectionTypes => Collection<FeeInspectionTypeLinkCollection>("InspectionTypes", "FeeType");
		public IFeeReviewTypeLinkCollection ReviewTypes => Collection<FeeReviewTypeLinkCollection>("ReviewTypes", "FeeType");

		/// <summary>
		/// Finds the fee type of the application type, milestone and library fee. A milestone given
		/// only by its code is looked up first; no milestone (none, or key 1) means the application
		/// type level.
		/// </summary>
		public override Result LoadByID()
		{
			IApplicationProcessState state = AddOnProcessState;
			if (state.ProcessStateKey <= (int)CommonKeys.ProcessState_NoKey && !string.IsNullOrWhiteSpace(state.Code))
			{
				Result result = state.LoadByID();
				if (result.HasFailed || result.IsNoDataFound)
					return result;
			}
			DBOperativeCollection where = new DBOperativeCollection();
			where.Add(new IDOperativeByCommonID("CDR.Building", "FeeType.ApplicationType", ComparisonOperator.Equals, ApplicationType.PrimaryKey));
			where.Add(new IDOperativeByCommonID("CDR.Building", "FeeType.FeeLibraryType", ComparisonOperator.Equals, FeeLibraryType.PrimaryKey));
			if (state.ProcessStateKey > (int)CommonKeys.ProcessState_NoKey)
				where.Add(new IDOperativeByCommonID("CDR.Building", "FeeType.AddOnProcessState", ComparisonOperator.Equals, state.ProcessStateKey));
			else
			{
				DBOperativeCollection none = new DBOperativeCollection();
				none.Add(new IDOperativeByCommonID("CDR.Building", "FeeType.AddOnProcessState", ComparisonOperator.Is, "null"));
				none.Add(new IDOperativeByCommonID("CDR.Building", "FeeType.AddOnProcessState", ComparisonOperator.LessThanEquals, (int)CommonKeys.ProcessState_NoKey));
				where.Add(new IDOpNestCollection(none, Concatinator.Or, Concatinator.And));
			}
			return Load(where);
		}

		/// <summary>
		/// Removes the fee type with its inspection and review type links.
		/// </summary>
		public override Result Delete()
		{
			Result result = LoadByKey();
			if (result.HasFailed || result.IsNoDataFound)
				return result;
			result += InspectionTypes.Delete() + ReviewTypes.Delete();
			return result.IsSuccess ? base.Delete() : result;
		}
	}

	/// <summary>
	/// The fee types of an application type, optionally of one milestone; unfiltered, all of them.
	/// </summary>
	public class FeeTypeCollection : ComponentCollection<FeeType>, IFeeTypeCollection
	{
		public int ApplicationType { get => GetFilter("ApplicationType"); set => SetFilter("ApplicationType", value); }
		public int AddOnProcessState { get => GetFilter("AddOnProcessState"); set => SetFilter("AddOnProcessState", value); }

		/// <summary>
		/// The loaded fee types of one class, which the class grids show. The open rule tells the grids
		/// apart by these names ("DepositFee", "AtCost", "AdditionalDeposit"), so the additional
		/// deposits' name must not contain "DepositFee".
		/// </summary>
		public FeeTypeCollection StandardFeeTypes => OfClass(ApplicationFeeType.Standard);
		public FeeTypeCollection AtCostFeeTypes => OfClass(ApplicationFeeType.AtCost);
		public FeeTypeCollection InitialDepositFeeTypes => OfClass(ApplicationFeeType.IntialDeposit);
		public FeeTypeCollection AdditionalDepositTypes => OfClass(ApplicationFeeType.AdditionalDeposit);

		FeeTypeCollection OfClass(ApplicationFeeType feeClass)
		{
			FeeTypeCollection found = new FeeTypeCollection();
			foreach (FeeType fee in this)
				if (fee.FeeClass == feeClass)
					found.Add(fee);
			return found;
		}

		/// <summary>The fee types filed under a fee group, in application type order.</summary>
		internal static List<FeeType> OfGroup(int feeGroupKey)
		{
			FeeTypeCollection all = new FeeTypeCollection();
			all.Load();
			List<FeeType> found = new List<FeeType>();
			foreach (FeeType fee in all)
			{
				if (Converter.CastToInt(fee.FeeGroup.PrimaryKey) != feeGroupKey) continue;
				int typeKey = Converter.CastToInt(fee.ApplicationType.PrimaryKey);
				int index = found.Count;
				while (index > 0 && Converter.CastToInt(found[index - 1].ApplicationType.PrimaryKey) > typeKey)
					index--;
				found.Insert(index, fee);
			}
			return found;
		}
	}

	/// <summary>
	/// A group the fee schedule files fee types under. The code is the natural ID.
	/// </summary>
	public class FeeGroup : BldgComponent, IFeeGroup
	{
		protected override string[] KeyFields => new[] { "FeeGroupKey" };
		protected override string[] IDFields => new[] { "Code" };

		public int FeeGroupKey { get => Get<int>("FeeGroupKey"); set => Set("FeeGroupKey", value); }
		public string Code { get => Get<string>("Code"); set => Set("Code", value); }
		public string Description { get => Text("Description"); set => Set("Description", value); }

		/// <summary>
		/// The fee types of the group with the given code, in application type order: columns group
		/// code, fee description and fee type key. NoDataFound when the group is unknown or empty.
		/// </summary>
		public Result GetFeeGroupsByApplicationType(ref DataSet data, string groupCode)
		{
			FeeGroup group = new FeeGroup { Code = groupCode };
			Result result = group.LoadByID();
			if (result.HasFailed || result.IsNoDataFound)
				return result;

			DataTable table = new DataTable("FeeGroup");
			table.Columns.Add("FeeGroup", typeof(string));
			table.Columns.Add("FeeDescription", typeof(string));
			table.Columns.Add("FeeTypeKey", typeof(int));
			foreach (FeeType fee in FeeTypeCollection.OfGroup(group.FeeGroupKey))
				table.Rows.Add(group.Code, (object)fee.FeeDescription ?? DBNull.Value, fee.FeeTypeKey);
			data = new DataSet();
			data.Tables.Add(table);
			return table.Rows.Count == 0 ? Result.NoDataFound : Result.Success;
		}

		/// <summary>
		/// A group that still holds fee types is not deleted.
		/// </summary>
		public override Result Delete()
		{
			if (FeeGroupKey > 1 && FeeTypeCollection.OfGroup(FeeGroupKey).Count > 0)
				return new Result(6007, ResultSeverity.Error, "Remove the child nodes before deleting this fee group.");
			return base.Delete();
		}
	}

	/// <summary>All fee groups (the fee schedules node lists them).</summary>
	public class FeeGroupCollection : ComponentCollection<FeeGroup> { }

	/// <summary>
	/// An inspection type an at-cost fee type is charged for.
	/// </summary>
	public class FeeInspectionTypeLink : Component, IFeeInspectionTypeLink
	{
		protected override string[] KeyFields => new[] { "FeeInspectionTypeLinkKey" };

		public int FeeInspectionTypeLinkKey { get => Get<int>("FeeInspectionTypeLinkKey"); set => Set("FeeInspectionTypeLinkKey", value); }
		public IFeeType FeeType => Child<FeeType>("FeeType");
		public IInspectionType InspectionType => Child<InspectionType>("InspectionType");
	}

	public class FeeInspectionTypeLinkCollection : ComponentCollection<FeeInspectionTypeLink>, IFeeInspectionTypeLinkCollection { }

	/// <summary>
	/// A review type an at-cost fee type is charged for.
	/// </summary>
	public class FeeReviewTypeLink : Component, IFeeReviewTypeLink
	{
		protected override string[] KeyFields => new[] { "FeeReviewTypeLinkKey" };

		public int FeeReviewTypeLinkKey { get => Get<int>("FeeReviewTypeLinkKey"); set => Set("FeeReviewTypeLinkKey", value); }
		public IFeeType FeeType => Child<FeeType>("FeeType");
		public IReviewType ReviewType => Child<ReviewType>("ReviewType");
	}

	public class FeeReviewTypeLinkCollection : ComponentCollection<FeeReviewTypeLink>, IFeeReviewTypeLinkCollection { }
}
