// Stand-in for the Welririx billing module (not the real module): the bill type an application type
// bills under. Only the interface: the component exists under the "CDR Billing" licence, which the
// stand-in user never holds, so NewComponent("Welririx.Billing.BillType") gives null.
using Welririx.Core.Business;

namespace Welririx.Billing
{
	public interface IBillType : IComponent
	{
		int BillTypeKey { get; set; }
	}
}
