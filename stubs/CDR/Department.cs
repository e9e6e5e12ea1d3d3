// Stand-in for the Welririx CDR common module (not the real module): the departments reviews are
// assigned to, found by code.
using Welririx.Core.Business;

namespace Welririx.CDR
{
	public interface IDepartment : IComponent
	{
		string Code { get; set; }
	}

	public class Department : Component, IDepartment
	{
		protected override string[] KeyFields => new[] { "Code" };
		public string Code { get => Get<string>("Code"); set => Set("Code", value); }
		public string Description { get => Get<string>("Description"); set => Set("Description", value); }
	}
}
