using System;
using System.Collections;
using Welririx.Core;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// The editor of an inspection detail type the process manager opens with { collection, detail type,
	/// "Add"/"Update" }; the detail type belongs to the inspection type whose code is entered.
	/// </summary>
	public class BldgInspectionDetailApplet : BldgDetailTypeApplet
	{
		protected override string Title => "Inspection Detail Type";
		protected override string AccessGroupPath => "CDR/Building/Details/Inspection Details";
		protected override int SourceAccessGroupKey => 1915;
		protected override string CheckTypeName => "Inspection type";

		static IInspectionType InspectionType(IDetailType detail) => ((IInspectionDetailType)detail).InspectionType;

		/// <summary>A new one carries the application type of its node, or the milestone of it.</summary>
		protected override int ApplicationTypeKey(IDetailType detail)
		{
			IInspectionType type = InspectionType(detail);
			return type.ApplicationType.ApplicationTypeKey > 1 ? type.ApplicationType.ApplicationTypeKey : type.AddOnProcessState.ApplicationType.ApplicationTypeKey;
		}

		protected override string CheckTypeCode(IDetailType detail) => InspectionType(detail).Code;

		protected override Result SetCheckType(IDetailType detail, int applTypeKey, string code)
		{
			IInspectionType type = InspectionType(detail);
			type.Clear();
			type.Code = code;
			type.ApplicationType.ApplicationTypeKey = applTypeKey;
			return type.ValidateInspectionType();
		}

		public Result InitView(ArrayList args)
		{
			return Open(args, false);
		}
	}
}
