using System;
using System.Collections;
using Welririx.Core;

namespace Welririx.CDR.Building
{
	/// <summary>
	/// The editor of an application detail type the process manager opens with
	/// ({ collection, detail type, "Add"/"Update" }, true when the node is a milestone's).
	/// </summary>
	public class BldgApplicationDetailApplet : BldgDetailTypeApplet
	{
		protected override string Title => "Application Detail Type";
		protected override string AccessGroupPath => "CDR/Building/Details/Application Details";
		protected override int SourceAccessGroupKey => 1914;

		protected override int ApplicationTypeKey(IDetailType detail) => ((IApplicationDetailType)detail).ApplicationType.ApplicationTypeKey;

		public Result InitView(ArrayList args, bool processStateDetails)
		{
			return Open(args, processStateDetails);
		}
	}
}
