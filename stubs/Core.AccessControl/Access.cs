// Stand-in for the Welririx platform (not the real platform): access control. Access groups form a
// tree (CDR/Building/...); an access item is a right held in a group. A group made for a record (an
// application type, an inspection type, ...) holds an item of the group's own name.
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;

namespace Welririx.Core.AccessControl
{
	public interface IAccessGroup : IComponent
	{
		int AccessGroupKey { get; set; }
		IAccessGroup AccessGroupParent { get; }
		string AccessGroupName { get; set; }
		int SourceGroupKey { get; set; }
		bool Display { get; set; }
		Result addAccessGrp(ref int newId);
		Result UpdateAccessGroup();
		Result DeleteAccessGrp(int groupId);
	}

	public interface IAccessGroupCollection : IComponentCollection
	{
		Result CopyGroups(int sourceKey, int targetKey, ref int rowsAffected);
	}

	public interface IAccessItem : IComponent
	{
		int AccessId { get; set; }
		string AccessName { get; set; }
		IAccessGroup AccessGroup { get; }
	}

	public class AccessGroup : Component, IAccessGroup
	{
		protected override string[] KeyFields => new[] { "AccessGroupKey" };

		public int AccessGroupKey { get => Get<int>("AccessGroupKey"); set => Set("AccessGroupKey", value); }
		public IAccessGroup AccessGroupParent => Child<AccessGroup>("AccessGroupParent");
		public string AccessGroupName { get => Get<string>("AccessGroupName"); set => Set("AccessGroupName", value); }
		/// <summary>The group this one was copied from.</summary>
		public int SourceGroupKey { get => Get<int>("SourceGroupKey"); set => Set("SourceGroupKey", value); }
		public bool Display { get => Get<bool>("Display"); set => Set("Display", value); }

		/// <summary>Adds the group under its parent and gives its new key.</summary>
		public Result addAccessGrp(ref int newId)
		{
			Result r = Add();
			newId = AccessGroupKey;
			return r;
		}

		public Result UpdateAccessGroup() => Update();

		/// <summary>Deletes the group with its items and, in turn, its child groups.</summary>
		public Result DeleteAccessGrp(int groupId)
		{
			lock (Store.Lock)
			{
				var groups = Store.Table("AccessGroup");
				var row = groups.FirstOrDefault(g => Int(g, "AccessGroupKey") == groupId);
				if (row == null) return Result.NoDataFound;
				foreach (var child in groups.Where(g => Int(g, "AccessGroupParent") == groupId).ToList())
					DeleteAccessGrp(Int(child, "AccessGroupKey"));
				Store.Table("AccessItem").RemoveAll(i => Int(i, "AccessGroup") == groupId);
				groups.Remove(row);
			}
			return Result.Success;
		}

		public override Result Delete() => DeleteAccessGrp(AccessGroupKey);

		internal static int Int(Dictionary<string, object> row, string field) => row.TryGetValue(field, out var v) ? Converter.CastToInt(v) : 0;
	}

	/// <summary>The groups under a parent group.</summary>
	public class AccessGroupCollection : ComponentCollection<AccessGroup>, IAccessGroupCollection
	{
		public int AccessGroupParent { get => GetFilter("AccessGroupParent"); set => SetFilter("AccessGroupParent", value); }

		/// <summary>
		/// Copies the items and child groups of the source group (in depth) into the target group. An
		/// item named like the source group is named like the target group. rowsAffected counts the rows added.
		/// </summary>
		public Result CopyGroups(int sourceKey, int targetKey, ref int rowsAffected)
		{
			var source = new AccessGroup { AccessGroupKey = sourceKey };
			var target = new AccessGroup { AccessGroupKey = targetKey };
			Result r = source.LoadByKey() + target.LoadByKey();
			if (r != Result.Success) return r;
			return Copy(source, target, ref rowsAffected);
		}

		static Result Copy(AccessGroup source, AccessGroup target, ref int rowsAffected)
		{
			Result r = Result.Success;
			var items = new AccessItemCollection { AccessGroup = source.AccessGroupKey };
			items.Load();
			foreach (AccessItem item in items)
			{
				var copy = new AccessItem { AccessName = item.AccessName == source.AccessGroupName ? target.AccessGroupName : item.AccessName };
				copy.AccessGroup.AccessGroupKey = target.AccessGroupKey;
				r += copy.Add();
				rowsAffected++;
			}
			var children = new AccessGroupCollection { AccessGroupParent = source.AccessGroupKey };
			children.Load();
			foreach (AccessGroup child in children)
			{
				var copy = new AccessGroup { AccessGroupName = child.AccessGroupName, SourceGroupKey = child.AccessGroupKey, Display = child.Display };
				copy.AccessGroupParent.AccessGroupKey = target.AccessGroupKey;
				r += copy.Add();
				rowsAffected++;
				r += Copy(child, copy, ref rowsAffected);
			}
			return r;
		}
	}

	public class AccessItem : Component, IAccessItem
	{
		protected override string[] KeyFields => new[] { "AccessId" };

		public int AccessId { get => Get<int>("AccessId"); set => Set("AccessId", value); }
		public string AccessName { get => Get<string>("AccessName"); set => Set("AccessName", value); }
		public IAccessGroup AccessGroup => Child<AccessGroup>("AccessGroup");
	}

	/// <summary>The items of a group.</summary>
	public class AccessItemCollection : ComponentCollection<AccessItem>
	{
		public int AccessGroup { get => GetFilter("AccessGroup"); set => SetFilter("AccessGroup", value); }
	}
}
