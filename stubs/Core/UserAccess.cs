// Stand-in for the Welririx platform (not the real platform): the user's access, answered from the
// access groups and items in the store (see Welririx.Core.AccessControl). A path names groups by
// AccessGroupName from the top ("CDR/Building/Application Types/Fence") and, for an access id, ends
// with the AccessName of an item of the last group. The stand-in user is an administrator and holds
// every access group, so every item there is.
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;
using static Welririx.Core.AccessControl.AccessGroup;

namespace Welririx.Core
{
	public partial class WelririxUser
	{
		public bool HasAccess(int accessId)
		{
			lock (Store.Lock)
				return Store.Table("AccessItem").Any(r => Int(r, "AccessId") == accessId);
		}

		public bool HasAccess(IList<string> path)
		{
			Result r = Result.Success;
			return GetAccessId(path, ref r) > 0;
		}

		/// <summary>The id of the item a slash path names; 0 and a SearchResult_NoItemFound result when there is none.</summary>
		public int GetAccessId(string slashPath, ref Result r) => GetAccessId(slashPath.Split('/'), ref r);

		public int GetAccessId(IList<string> parts, ref Result r)
		{
			lock (Store.Lock)
			{
				int group = FindGroup(parts, parts.Count - 1);
				var item = group == 0 ? null : Store.Table("AccessItem").FirstOrDefault(i => Int(i, "AccessGroup") == group && SameName(i, "AccessName", parts[parts.Count - 1]));
				r = item == null ? NotFound(string.Join("/", parts)) : Result.Success;
				return item == null ? 0 : Int(item, "AccessId");
			}
		}

		/// <summary>The key of the group a slash path names; 0 and a SearchResult_NoItemFound result when there is none.</summary>
		public int GetGroupId(string slashPath, ref Result r)
		{
			string[] parts = slashPath.Split('/');
			int group;
			lock (Store.Lock)
				group = FindGroup(parts, parts.Length);
			r = group == 0 ? NotFound(slashPath) : Result.Success;
			return group;
		}

		/// <summary>The group names from the top down to the item, then the item's name.</summary>
		public Result GetAccessPath(int accessId, ref IList<string> path)
		{
			lock (Store.Lock)
			{
				var item = Store.Table("AccessItem").FirstOrDefault(i => Int(i, "AccessId") == accessId);
				if (item == null) return NotFound("access id " + accessId);
				var list = new List<string> { Converter.CastToString(item["AccessName"]) };
				for (var g = Group(Int(item, "AccessGroup")); g != null; g = Group(Int(g, "AccessGroupParent")))
					list.Insert(0, Converter.CastToString(g["AccessGroupName"]));
				path = list;
			}
			return Result.Success;
		}

		static int FindGroup(IList<string> parts, int count)
		{
			int parent = 0;
			for (int i = 0; i < count; i++)
			{
				var row = Store.Table("AccessGroup").FirstOrDefault(g => (Int(g, "AccessGroupParent") > 1 ? Int(g, "AccessGroupParent") : 0) == parent && SameName(g, "AccessGroupName", parts[i]));
				if (row == null) return 0;
				parent = Int(row, "AccessGroupKey");
			}
			return parent;
		}

		static Dictionary<string, object> Group(int key) => key <= 1 ? null : Store.Table("AccessGroup").FirstOrDefault(g => Int(g, "AccessGroupKey") == key);
		static bool SameName(Dictionary<string, object> row, string field, string name) => string.Equals(Converter.CastToString(row.TryGetValue(field, out var v) ? v : null), name, System.StringComparison.OrdinalIgnoreCase);
		static Result NotFound(string what) => new Result(StandardSQL.SearchResult_NoItemFound, ResultSeverity.Error, "No access item or group found for " + what + ".");
	}
}
