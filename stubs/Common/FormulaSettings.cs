// Stand-in for the Welririx platform (not the real platform): what a formula picker is opened for
// (product family, class of formula, the table the formula tracks).
namespace Welririx.Common
{
	public enum ProductFamilies { BU = 1 }

	public enum ClassTypes { Calculation = 1 }

	public enum TrackingTable { BuildingApplication = 1 }
}
