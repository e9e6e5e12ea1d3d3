// Stand-in for the Welririx platform (not the real platform): the callback an applet hands to a
// child applet, a message box or a search.
using Welririx.Core;

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] values);
}
