namespace Welririx.CDR.Building
{
	/// <summary>
	/// Define application specific result codes.
	/// </summary>
	public struct StatusCodeAppletError
	{
		/// <summary>
		/// These are result codes specific to status code applets.
		/// </summary>
		public const int NOGROUPKEY = 1;
		public const int CANNOTDELETE = 2;
	}
}
