// Stand-in for the Welririx platform (not the real platform): the user's access, answered from the
// access items in the store. The stand-in user is an administrator and holds every access group.
using System.Linq;
using Welririx.Core.Business;

namespace Welririx.Core
{
	public partial class WelririxUser
	{
		public bool HasAccess(int accessId)
		{
			lock (Store.Lock)
				return Store.Table("AccessItem").Any(r => r.TryGetValue("AccessId", out var v) && Converter.CastToInt(v) == accessId);
		}
	}
}
