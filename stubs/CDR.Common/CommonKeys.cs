// Stand-in for the Welririx CDR common module (not the real module): keys that mean "none".
namespace Welririx.CDR.Common
{
	public enum CommonKeys { GlobalFormula_NoKey = 1, ProcessState_NoKey = 1 }
}
