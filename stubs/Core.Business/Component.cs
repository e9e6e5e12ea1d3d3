// Stand-in for the Welririx platform (not the real platform): the business component base. A component
// keeps its values in a property bag over a row of the in-memory store (see Store).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
	public interface IReadOnlyComponent
	{
		Result Clear();
	}

	public interface IComponent : IReadOnlyComponent
	{
		Result LoadByKey();
		Result LoadByID();
		Result Load();
		Result Load(DBOperativeCollection where);
		Result Add();
		Result Update();
		Result Delete();
		Result BeginTransaction();
		Result BeginTransaction(string name);
		Result CommitTransaction();
		Result CommitTransaction(string name);
		Result RollBackTransaction();
		Result RollBackTransaction(string name);
		Result SetProperty(string bindPath, object value);
		Result CheckInDatabase();
		bool IsLoaded { get; }
		object PrimaryKey { get; set; }
		bool AutoLoad { get; set; }
		bool ProcessCollectionsRecursively { get; set; }
		WelririxUserInfo UserInfo { get; }
	}

	public interface IComponentCollection : IComponent, IEnumerable
	{
		Result Add(IComponent item);
		Result Remove(IComponent item);
		Result RemoveByKey(object key);
		Result FindByKey(object key, ref IComponent found);
		int Count { get; }
		Result Load(object parent, DBOperativeCollection where, DBOperativeCollection orderBy);
		Result SetDirty();
		Result SetOrderBy(string column, OrderByDirection direction);
	}

	/// <summary>
	/// Base of every business component. A subclass names its key field(s) and natural ID field(s) and
	/// reads and writes its properties through Get/Set (values), Child (a held component stored as its
	/// key) and Collection (the rows of another table whose parent field holds this key).
	/// </summary>
	public abstract class Component : IComponent
	{
		internal Dictionary<string, object> values = new Dictionary<string, object>();
		readonly HashSet<string> setSinceClear = new HashSet<string>();
		readonly Dictionary<string, Component> children = new Dictionary<string, Component>();
		readonly Dictionary<string, ComponentCollection> collections = new Dictionary<string, ComponentCollection>();
		bool loading;

		/// <summary>The table the rows live in: the class name.</summary>
		public virtual string TableName => GetType().Name;
		/// <summary>The key field(s).</summary>
		protected abstract string[] KeyFields { get; }
		/// <summary>The natural ID field(s) that LoadByID looks up.</summary>
		protected virtual string[] IDFields => KeyFields;
		internal string[] KeyFieldNames => KeyFields;

		public bool IsLoaded { get; protected internal set; }
		public bool AutoLoad { get; set; } = true;
		public bool ProcessCollectionsRecursively { get; set; }
		public WelririxUserInfo UserInfo => WelririxUserInfo.Current;

		#region property bag
		protected T Get<T>(string name)
		{
			EnsureLoaded(name);
			object v;
			if (children.TryGetValue(name, out var c)) v = c;
			else if (!values.TryGetValue(name, out v) || v == null) return default(T);
			if (v is T t) return t;
			return (T)ComponentRegistry.ConvertTo(typeof(T), v);
		}

		protected void Set(string name, object value)
		{
			values[name] = value;
			children.Remove(name);
			setSinceClear.Add(name);
		}

		/// <summary>A held component; the row stores its key.</summary>
		protected T Child<T>(string name) where T : Component, new()
		{
			EnsureLoaded(name);
			if (!children.TryGetValue(name, out var c))
			{
				c = new T();
				values.TryGetValue(name, out var key);
				if (key != null) c.SetKeyQuietly(key);
				children[name] = c;
				setSinceClear.Add(name);
			}
			return (T)c;
		}

		protected void SetChild(string name, IComponent value)
		{
			children.Remove(name);
			Set(name, value?.PrimaryKey);
		}

		/// <summary>The rows of another component whose field <paramref name="parentField"/> holds this key.</summary>
		protected T Collection<T>(string name, string parentField) where T : ComponentCollection, new()
		{
			if (!collections.TryGetValue(name, out var c))
			{
				c = new T { ParentField = parentField };
				collections[name] = c;
				object key = SingleKey;
				if (HasValue(key)) { c.SetParentFilter(parentField, key); c.Load(); }
			}
			return (T)c;
		}

		void EnsureLoaded(string name)
		{
			if (loading || IsLoaded || !AutoLoad || KeyFields.Contains(name) || values.ContainsKey(name) && !(values[name] == null)) return;
			if (!HasValue(SingleKey)) return;
			loading = true;
			try
			{
				var row = FindRow(KeyFields);
				if (row != null) { Fill(row, keepSet: true); IsLoaded = true; }
			}
			finally { loading = false; }
		}

		internal static bool HasValue(object key)
		{
			if (key == null || key is DBNull) return false;
			if (key is int i) return i > 0;
			if (key is string s) return s.Length > 0;
			if (key is object[] a) return a.All(HasValue);
			return true;
		}

		object SingleKey => KeyFields.Length == 1 ? FieldValue(KeyFields[0]) : null;

		internal object FieldValue(string name)
		{
			if (children.TryGetValue(name, out var c)) return HasValue(c.PrimaryKey) ? c.PrimaryKey : null;
			values.TryGetValue(name, out var v);
			return v;
		}

		internal void SetKeyQuietly(object key)
		{
			if (KeyFields.Length == 1) values[KeyFields[0]] = ComponentRegistry.ConvertTo(ComponentRegistry.FieldType(GetType(), KeyFields[0]), key);
			else if (key is object[] a) for (int i = 0; i < KeyFields.Length && i < a.Length; i++) values[KeyFields[i]] = a[i];
		}

		public object PrimaryKey
		{
			get => KeyFields.Length == 1 ? FieldValue(KeyFields[0]) : KeyFields.Select(FieldValue).ToArray();
			set
			{
				if (KeyFields.Length == 1) Set(KeyFields[0], ComponentRegistry.ConvertTo(ComponentRegistry.FieldType(GetType(), KeyFields[0]), value));
				else if (value is object[] a) for (int i = 0; i < KeyFields.Length && i < a.Length; i++) Set(KeyFields[i], a[i]);
			}
		}

		internal void Fill(Dictionary<string, object> row, bool keepSet = false)
		{
			foreach (var kv in row)
			{
				if (keepSet && setSinceClear.Contains(kv.Key) && values.ContainsKey(kv.Key)) continue;
				values[kv.Key] = kv.Value;
				if (!(keepSet && setSinceClear.Contains(kv.Key))) children.Remove(kv.Key);
			}
			collections.Clear();
		}

		/// <summary>The row this component writes: its values with held components as their keys.</summary>
		internal Dictionary<string, object> ToRow()
		{
			var row = new Dictionary<string, object>(values);
			foreach (var c in children) row[c.Key] = c.Value.FieldValue(c.Value.KeyFields.Length == 1 ? c.Value.KeyFields[0] : "") is object k && HasValue(k) ? k : null;
			return row;
		}
		#endregion

		#region store access
		internal Dictionary<string, object> FindRow(IEnumerable<string> fields)
		{
			var crit = fields.Select(f => new KeyValuePair<string, object>(f, FieldValue(f))).ToList();
			lock (Store.Lock)
				return Store.Table(TableName).FirstOrDefault(r => crit.All(c => IDOperativeByCommonID.Same(r.TryGetValue(c.Key, out var v) ? v : null, c.Value)));
		}

		Result LoadBy(IEnumerable<string> fields)
		{
			var row = FindRow(fields);
			if (row == null) return Result.NoDataFound;
			Fill(row);
			IsLoaded = true;
			return Result.Success;
		}

		public virtual Result LoadByKey() => HasValue(PrimaryKey) ? LoadBy(KeyFields) : Result.NoDataFound;
		public virtual Result LoadByID() => LoadBy(IDFields);

		/// <summary>Loads by every property set since Clear(); with none set, by the key.</summary>
		public virtual Result Load()
		{
			var set = setSinceClear.Where(f => !(children.TryGetValue(f, out var c) && !HasValue(c.PrimaryKey))).ToList();
			if (set.Count == 0) return LoadByKey();
			return LoadBy(set);
		}

		public virtual Result Load(DBOperativeCollection where)
		{
			var row = Store.Table(TableName).FirstOrDefault(r => SearchPath.Matches(GetType(), r, where));
			if (row == null) return Result.NoDataFound;
			Fill(row); IsLoaded = true;
			return Result.Success;
		}

		/// <summary>Gives a new row the next key above the largest (keys of 1 or less mean "none").</summary>
		public virtual Result Add()
		{
			lock (Store.Lock)
			{
				var table = Store.Table(TableName);
				if (KeyFields.Length == 1 && ComponentRegistry.FieldType(GetType(), KeyFields[0]) == typeof(int) && !(FieldValue(KeyFields[0]) is int k && k > 1))
				{
					int max = table.Select(r => r.TryGetValue(KeyFields[0], out var v) ? Converter.CastToInt(v) : 0).DefaultIfEmpty(1).Max();
					values[KeyFields[0]] = Math.Max(max, 1) + 1;
				}
				table.Add(ToRow());
				IsLoaded = true;
			}
			return SaveCollections();
		}

		public virtual Result Update()
		{
			lock (Store.Lock)
			{
				var row = FindRow(KeyFields);
				if (row == null) return Result.NoDataFound;
				foreach (var kv in ToRow()) row[kv.Key] = kv.Value;
			}
			return SaveCollections();
		}

		public virtual Result Delete()
		{
			lock (Store.Lock)
			{
				var row = FindRow(KeyFields);
				if (row == null) return Result.NoDataFound;
				Store.Table(TableName).Remove(row);
			}
			return Result.Success;
		}

		Result SaveCollections()
		{
			Result r = Result.Success;
			if (!ProcessCollectionsRecursively) return r;
			foreach (var c in collections.Values) r += c.SaveItems(SingleKey);
			return r;
		}

		public virtual Result Clear()
		{
			values.Clear(); setSinceClear.Clear(); children.Clear(); collections.Clear();
			IsLoaded = false;
			return Result.Success;
		}

		/// <summary>Whether a row with this component's ID exists.</summary>
		public virtual Result CheckInDatabase() => FindRow(IDFields) == null ? Result.NoDataFound : Result.Success;

		public Result BeginTransaction() => Store.BeginTransaction(null);
		public Result BeginTransaction(string name) => Store.BeginTransaction(name);
		public Result CommitTransaction() => Store.CommitTransaction(null);
		public Result CommitTransaction(string name) => Store.CommitTransaction(name);
		public Result RollBackTransaction() => Store.RollBackTransaction(null);
		public Result RollBackTransaction(string name) => Store.RollBackTransaction(name);

		/// <summary>Writes a value into the property a grid column's Bind path names.</summary>
		public Result SetProperty(string bindPath, object value)
		{
			object target = this;
			string[] parts = bindPath.Split('.');
			for (int i = 0; i < parts.Length; i++)
			{
				PropertyInfo p = target.GetType().GetProperty(parts[i]);
				if (p == null) return new Result(100, ResultSeverity.Error, "Unknown property " + bindPath);
				if (i < parts.Length - 1) { target = p.GetValue(target); if (target == null) return new Result(100, ResultSeverity.Error, "Empty " + parts[i]); continue; }
				if (typeof(IComponent).IsAssignableFrom(p.PropertyType))
					((IComponent)p.GetValue(target)).PrimaryKey = value;
				else if (p.CanWrite)
					p.SetValue(target, ComponentRegistry.ConvertTo(p.PropertyType, value is string s && p.PropertyType != typeof(string) && s.Trim() == "" ? null : value));
			}
			return Result.Success;
		}
		#endregion
	}

	/// <summary>
	/// Reads a common-id path ("StatusCode.Code") from a stored row, following held components; a
	/// path through a collection gives the values of all its items (a term matches when any does).
	/// </summary>
	public static class SearchPath
	{
		public class Values : List<object> { }

		public static object Read(Type cls, Dictionary<string, object> row, string commonId)
		{
			string[] parts = commonId.Split('.');
			int start = parts.Length > 1 && parts[0] == cls.Name ? 1 : 0;
			var inst = (Component)Activator.CreateInstance(cls);
			inst.Fill(row);
			inst.IsLoaded = true;
			var found = new Values();
			Walk(inst, parts, start, found);
			return found.Count == 0 ? null : found.Count == 1 ? found[0] : found;
		}

		/// <summary>Whether a stored row of the class meets the where list (with none, every row does).</summary>
		public static bool Matches(Type cls, Dictionary<string, object> row, DBOperativeCollection where) =>
			where == null || where.Matches((f, id) => Read(cls, row, id));

		static void Walk(object cur, string[] parts, int i, Values found)
		{
			if (cur == null) return;
			if (cur is ComponentCollection coll) { foreach (object item in coll) Walk(item, parts, i, found); return; }
			var comp = cur as Component;
			if (comp != null && !comp.IsLoaded && Component.HasValue(comp.PrimaryKey)) comp.LoadByKey();
			if (i == parts.Length) { found.Add(comp != null ? comp.PrimaryKey : cur); return; }
			PropertyInfo p = cur.GetType().GetProperty(parts[i]);
			bool held = p != null && typeof(IComponent).IsAssignableFrom(p.PropertyType);
			if (comp != null && !held && i == parts.Length - 1) { found.Add(comp.FieldValue(parts[i])); return; }
			if (p != null) Walk(p.GetValue(cur), parts, i + 1, found);
		}
	}

	/// <summary>Base of the collection components: int filter properties select the rows of the item table.</summary>
	public abstract class ComponentCollection : Component, IComponentCollection
	{
		protected readonly List<Component> items = new List<Component>();
		readonly List<Component> removed = new List<Component>();
		internal string ParentField;
		string orderBy; bool descending;

		protected abstract Type ItemType { get; }
		protected override string[] KeyFields => new string[0];
		public override string TableName => ItemType.Name;

		/// <summary>The item field a filter property selects on (the same name unless overridden).</summary>
		protected virtual string ItemField(string filter) => filter;

		protected int GetFilter(string name) => Get<int>(name);
		protected void SetFilter(string name, object value) => Set(name, value);
		internal void SetParentFilter(string name, object value) => Set(name, value);

		public int Count => items.Count;
		public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();

		Result Fill(IEnumerable<Dictionary<string, object>> rows)
		{
			items.Clear(); removed.Clear();
			var list = rows.ToList();
			if (orderBy != null)
				list = (descending ? list.OrderByDescending(r => IDOperativeByCommonID.Norm(r.TryGetValue(orderBy, out var v) ? v : null))
					: list.OrderBy(r => IDOperativeByCommonID.Norm(r.TryGetValue(orderBy, out var v) ? v : null))).ToList();
			foreach (var r in list)
			{
				var item = (Component)Activator.CreateInstance(ItemType);
				item.Fill(r); item.IsLoaded = true;
				items.Add(item);
			}
			IsLoaded = true;
			return items.Count == 0 ? Result.NoDataFound : Result.Success;
		}

		public override Result Load()
		{
			var filters = values.Where(kv => kv.Value != null).ToList();
			lock (Store.Lock)
				return Fill(Store.Table(TableName).Where(r => filters.All(f =>
					IDOperativeByCommonID.Same(r.TryGetValue(ItemField(f.Key), out var v) ? v : null, f.Value))).ToList());
		}

		public override Result Load(DBOperativeCollection where) => Load(null, where, null);

		public Result Load(object parent, DBOperativeCollection where, DBOperativeCollection orderByList)
		{
			if (orderByList != null && orderByList.Count > 0 && orderByList[0] is IDOperativeByCommonID o)
				orderBy = o.CommonID.Substring(o.CommonID.LastIndexOf('.') + 1);
			lock (Store.Lock)
				return Fill(Store.Table(TableName).Where(r => SearchPath.Matches(ItemType, r, where)).ToList());
		}

		public Result Add(IComponent item) { items.Add((Component)item); return Result.Success; }
		public Result Remove(IComponent item)
		{
			if (!items.Remove((Component)item)) return Result.NoDataFound;
			removed.Add((Component)item);
			return Result.Success;
		}
		public Result RemoveByKey(object key)
		{
			var found = items.FirstOrDefault(i => IDOperativeByCommonID.Same(KeyText(i.PrimaryKey), KeyText(key)));
			if (found == null) return Result.NoDataFound;
			items.Remove(found);
			return Result.Success;
		}
		public Result FindByKey(object key, ref IComponent found)
		{
			found = items.FirstOrDefault(i => IDOperativeByCommonID.Same(KeyText(i.PrimaryKey), KeyText(key)));
			return found == null ? Result.NoDataFound : Result.Success;
		}
		static object KeyText(object k) => k is object[] a ? string.Join("|", a) : k;

		public Result SetDirty() => Result.Success;
		public Result SetOrderBy(string column, OrderByDirection direction) { orderBy = column; descending = direction == OrderByDirection.Descending; return Result.Success; }

		public override Result Clear()
		{
			items.Clear(); removed.Clear();
			return base.Clear();
		}

		/// <summary>Saves the items of a parent's collection: new ones added, changed ones updated, removed ones deleted.</summary>
		internal Result SaveItems(object parentKey)
		{
			Result r = Result.Success;
			foreach (var item in removed) if (HasValue(item.PrimaryKey)) r += item.Delete();
			removed.Clear();
			foreach (var item in items)
			{
				if (ParentField != null && HasValue(parentKey)) item.SetProperty(ParentField, parentKey);
				bool exists = HasValue(item.PrimaryKey) && item.FindRow(item.KeyFieldNames) != null;
				r += exists ? item.Update() : item.Add();
			}
			return r;
		}

		public override Result Add() => SaveItems(null);
		public override Result Update() => SaveItems(null);
		public override Result Delete()
		{
			Result r = Result.Success;
			foreach (var item in items) r += item.Delete();
			items.Clear();
			return r;
		}
	}

	public abstract class ComponentCollection<T> : ComponentCollection where T : Component
	{
		protected override Type ItemType => typeof(T);
	}
}
