// Stand-in for the Welririx CDR common module (not the real module): the enumerations the building
// module uses. Several spellings of one value are aliases of one member.
namespace Welririx.CDR
{
	/// <summary>The product family a library fee type belongs to.</summary>
	public enum CDRProductFamily { Building = 1, BUILDING = Building }

	/// <summary>The class of a library fee type (no member is 0: 0 means "not set").</summary>
	public enum ApplicationFeeType { Standard = 1, AtCost = 2, IntialDeposit = 3, AdditionalDeposit = 4 }

	/// <summary>Kinds of filter-code groups; the group manager's names are aliases of the popup's.</summary>
	public enum CDRFilterCodeGroupType
	{
		None = 0, WorkType = 1, AppWork = WorkType, OccupancyType = 2, WorkOccupancy = OccupancyType,
		LegalOccupancyType = 3, InspectionResult = 4, ReviewResult = 5
	}

	/// <summary>Who is responsible for an application's account.</summary>
	public enum CDRRespAccountHolder { Applicant = 1, Owner = 2, Contractor = 3 }

	/// <summary>The account set-up an application type asks for.</summary>
	public enum CDRAccountTypeConfiguration { Contractor = 1 }

	/// <summary>The control a constraint applies to.</summary>
	public enum CDRConstraintControlEnum { Milestone = 1, Report, AdditionalInfo, StatusCode, QuickStatus, ApplicantType, ContractorLicense }

	/// <summary>The setting of a constraint (its name is the value-list key).</summary>
	public enum CDRConstraintsEnum { Default = 0, Available, Required, DisplayOnly, NotPresent }

	/// <summary>The fee status a fee status check waits for; None is not a valid choice.</summary>
	public enum FeeStatus { Paid = 1, Unpaid = 2, None = 32 }
}
