// Stand-in for the Welririx CDR common module (not the real module): what every status code offers,
// whichever module (building, code enforcement) keeps it.
using Welririx.Core.Business;

namespace Welririx.CDR
{
	public interface IStatusCode : IComponent
	{
		string Code { get; set; }
		string Description { get; set; }
	}
}
