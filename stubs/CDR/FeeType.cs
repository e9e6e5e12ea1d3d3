// Stand-in for the Welririx CDR common module (not the real module): the fee library (fee types shared
// by the product families) and the fees charged on applications.
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR
{
	public interface IFeeTypeBase
	{
		CDRProductFamily CDRProductFamily { get; set; }
	}

	public interface IFeeType : IFeeTypeBase, IComponent
	{
		int FeeTypeKey { get; set; }
		string FeeCode { get; set; }
		string FeeDescription { get; set; }
		ApplicationFeeType FeeClass { get; }
	}

	/// <summary>
	/// A library fee type, found by family + code + description. Its table is FeeLibraryType, so that it
	/// does not share rows with the building module's own FeeType.
	/// </summary>
	public class FeeType : Component, IFeeType
	{
		public override string TableName => "FeeLibraryType";
		protected override string[] KeyFields => new[] { "FeeTypeKey" };
		protected override string[] IDFields => new[] { "CDRProductFamily", "FeeCode", "FeeDescription" };

		public int FeeTypeKey { get => Get<int>("FeeTypeKey"); set => Set("FeeTypeKey", value); }
		public string FeeCode { get => Get<string>("FeeCode") ?? NullDefault.StringDefault; set => Set("FeeCode", value); }
		public string FeeDescription { get => Get<string>("FeeDescription") ?? NullDefault.StringDefault; set => Set("FeeDescription", value); }
		public ApplicationFeeType FeeClass => Get<ApplicationFeeType>("FeeClass");
		public CDRProductFamily CDRProductFamily { get => Get<CDRProductFamily>("CDRProductFamily"); set => Set("CDRProductFamily", value); }
		public System.DateTime EffectiveDate => Get<System.DateTime>("EffectiveDate");
		public System.DateTime ExpireDate => Get<System.DateTime>("ExpireDate");
	}

	public interface IFeeCollection : IComponentCollection
	{
		int FeeType { get; set; }
		int ProductFamily { get; set; }
		Result LoadByFeeType(int feeType, int productFamily);
	}

	/// <summary>A fee charged on an application: the fee type it was assessed from and its product family.</summary>
	public class Fee : Component
	{
		protected override string[] KeyFields => new[] { "FeeKey" };
		public int FeeKey { get => Get<int>("FeeKey"); set => Set("FeeKey", value); }
		public int FeeType { get => Get<int>("FeeType"); set => Set("FeeType", value); }
		public int ProductFamily { get => Get<int>("ProductFamily"); set => Set("ProductFamily", value); }
	}

	/// <summary>The fees charged from one fee type of one product family.</summary>
	public class FeeCollection : ComponentCollection<Fee>, IFeeCollection
	{
		public int FeeType { get => GetFilter("FeeType"); set => SetFilter("FeeType", value); }
		public int ProductFamily { get => GetFilter("ProductFamily"); set => SetFilter("ProductFamily", value); }

		public Result LoadByFeeType(int feeType, int productFamily)
		{
			FeeType = feeType;
			ProductFamily = productFamily;
			return Load();
		}
	}
}
