// Stand-in for the Welririx platform (not the real platform): the platform's shared display strings
// (Core/MarbleLocalization.resx, embedded in Welririx.dll), and the server session type.
using System.Resources;

namespace Welririx.Core
{
	public static class MarbleLocalization
	{
		static readonly ResourceManager strings = new ResourceManager(typeof(MarbleLocalization).FullName, typeof(MarbleLocalization).Assembly);

		/// <summary>The platform string; "" when there is none.</summary>
		public static string GetString(string key) => strings.GetString(key) ?? "";
	}

	/// <summary>The user's server session (only named by an alias in the module).</summary>
	public static class ServerSession
	{
	}
}
