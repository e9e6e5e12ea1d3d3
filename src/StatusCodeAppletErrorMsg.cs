namespace Welririx.CDR.Building
{
	/// <summary>
	/// These are user-facing messages; the limit of 10 in STATUSCODELEN is text only and is not
	/// enforced here.
	/// </summary>
	public struct StatusCodeAppletErrorMsg
	{
		/// <summary>
		/// Modal popup error when no group key is found.
		/// </summary>
		public const string NOGROUPKEY = "No group key was found for the Duplicate Per Status Code node.";
		/// <summary>
		/// Modal popup error when the status codes exceed the maximum length.
		/// </summary>
		public const string STATUSCODELEN = "Status code length exceeds maximum length of 10.";
		/// <summary>
		/// Modal popup error when the status code already exists.
		/// </summary>
		public const string STATUSCODEDUP = "Status Code already exists";
	}
}
