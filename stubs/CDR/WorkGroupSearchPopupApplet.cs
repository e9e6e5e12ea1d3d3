// Stand-in for the Welririx CDR common module (not the real module): the work group search pick-list
// the filter group manager opens from a work group cell. It searches the work groups (filter groups of
// type AppWork) of the family it is given, by name, and hands back the GridState of the pick, whose
// SelectedKey is the group's name.
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Search;

namespace Welririx.CDR
{
	public class WorkGroupSearchPopupApplet : GenericSearchApplet
	{
		public Result InitView(string family)
		{
			SaveStateValue("Family", family);
			return InitView("Welririx." + family + ".FilterGroup", "Name", true, true);
		}

		protected override Result PerformSearch(DBOperativeCollection wheres, bool substitute)
		{
			wheres.Add(new IDOperativeByCommonID((string)GetStateValue("Family"), "FilterGroup.GroupType", ComparisonOperator.Equals, CDRFilterCodeGroupType.AppWork));
			return base.PerformSearch(wheres, substitute);
		}
	}
}
