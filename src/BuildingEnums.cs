namespace Welririx.CDR.Building
{
	/// <summary>
	/// The kinds of milestone status check. The code spells several kinds two ways; each second
	/// spelling is an alias of the one member (Conditions: approved condition, CheckCondition:
	/// unapproved condition, EnforcementCheck: open code-enforcement case).
	/// </summary>
	public enum BuildingProcessStateCheckType
	{
		NoneSelected = 0,
		ConditionApproval = 1,
		ConditionUnApproved = 2,
		Fee = 3,
		Inspection = 4,
		Review = 5,
		ContractorLicense = 6,
		OpenCase = 7,
		Formula = 8,
		Conditions = ConditionApproval,
		CheckCondition = ConditionUnApproved,
		Inspections = Inspection,
		Reviews = Review,
		EnforcementCheck = OpenCase,
		ProcessFormula = Formula
	}

	/// <summary>
	/// How a condition check finds its duplicates: by condition type alone (unapproved check) or by
	/// condition type and approval code (approval check). Compared as int with BuildingProcessStateCheckType.
	/// </summary>
	public enum CheckType
	{
		ConditionCode = (int)BuildingProcessStateCheckType.ConditionApproval,
		ConditionType = (int)BuildingProcessStateCheckType.ConditionUnApproved
	}

	/// <summary>
	/// What an at-cost fee type is charged for.
	/// </summary>
	public enum FeeTypeUsedFor
	{
		None = 0,
		Inspection = 1,
		Review = 2
	}

	/// <summary>
	/// Product families of the building module's own fee library entries (cast to CDRProductFamily).
	/// </summary>
	public enum BldgProductsFamilies
	{
		InspectionFee = 101
	}

	/// <summary>
	/// Result codes of the building module.
	/// </summary>
	public enum BuildingResults : long
	{
		INVALID_NODE_SELECTION = 21
	}

	/// <summary>
	/// Resource ids the formula search popup shows as its column headers (code, category, description).
	/// </summary>
	public static class BldgKeys
	{
		public const int SearchPopup_Module_InstallID = 1867;
		public const int SearchPopup_Module_ModuleID = 1868;
		public const int SearchPopup_Module_FormName = 1869;
	}
}
