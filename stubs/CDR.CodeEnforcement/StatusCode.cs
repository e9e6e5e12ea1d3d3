// Stand-in for the Welririx code enforcement module (not the real module): the case status codes a
// building status check can wait for. Only the look-up by code is here.
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>A case status code; its table is CodeEnforcementStatusCode (the building module has its own StatusCode).</summary>
	public class StatusCode : Component, IStatusCode
	{
		public override string TableName => "CodeEnforcementStatusCode";
		protected override string[] KeyFields => new[] { "Code" };

		public string Code { get => Get<string>("Code"); set => Set("Code", value); }
		public string Description { get => Get<string>("Description"); set => Set("Description", value); }

		/// <summary>Finds the code whatever its casing and takes the stored casing.</summary>
		public override Result CheckInDatabase() => LoadByID();
	}
}
