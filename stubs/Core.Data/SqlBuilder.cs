// Stand-in for the Welririx platform (not the real platform): the query builder. The query is
// evaluated over the in-memory store: the table is the component class named by the first common id
// (family "CDR.Building" + "StatusCodeLink" = Welririx.CDR.Building.StatusCodeLink), the where list
// and the selected columns follow their common-id paths from its rows (SearchPath).
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Data
{
	public class SqlBuilder
	{
		readonly List<KeyValuePair<string, string>> tables = new List<KeyValuePair<string, string>>();
		readonly List<KeyValuePair<string, string>> selects = new List<KeyValuePair<string, string>>();
		readonly List<string> orders = new List<string>();
		DBOperativeCollection wheres;

		/// <summary>The provider maps database types; the in-memory store needs none.</summary>
		public SqlBuilder(DBProvider provider) { }
		/// <summary>Each row once (the search's UseDistinctSelect).</summary>
		internal bool SelectDistinct { get; set; }

		public Result InitializeQuery()
		{
			tables.Clear(); selects.Clear(); orders.Clear(); wheres = null; SelectDistinct = false;
			return Result.Success;
		}

		public Result SetAllWhereOperatives(DBOperativeCollection where) { wheres = where; return Result.Success; }
		public Result AddTableToQuery(string family, string commonId) { tables.Add(new KeyValuePair<string, string>(family, commonId)); return Result.Success; }
		public Result AddSelectColumn(string family, string commonId) { selects.Add(new KeyValuePair<string, string>(family, commonId)); return Result.Success; }
		public Result AddOrderBy(string family, string commonId) { orders.Add(commonId); return Result.Success; }

		/// <summary>
		/// One table with a column per selected common id (in order), named by the property's Column
		/// when it has one, else by the common id; the caption is always the common id.
		/// </summary>
		public Result ExecuteSql(out DataSetPager result)
		{
			result = null;
			var from = tables.Concat(selects).FirstOrDefault();
			if (from.Value == null) return new Result(100, ResultSeverity.Error, "The query names no table.");
			string clsName = from.Value.Split('.')[0];
			Type cls = ComponentRegistry.ClassByMoniker("Welririx." + from.Key + "." + clsName);
			if (cls == null) return new Result(100, ResultSeverity.Error, "No component class " + from.Key + "." + clsName + ".");
			string table = ((Component)Activator.CreateInstance(cls)).TableName;
			List<Dictionary<string, object>> rows;
			lock (Store.Lock)
				rows = Store.Table(table).Where(r => SearchPath.Matches(cls, r, wheres)).ToList();
			if (orders.Count > 0)
			{
				IOrderedEnumerable<Dictionary<string, object>> sorted = rows.OrderBy(r => SearchPath.Read(cls, r, orders[0]), ValueComparer.Instance);
				foreach (string o in orders.Skip(1)) sorted = sorted.ThenBy(r => SearchPath.Read(cls, r, o), ValueComparer.Instance);
				rows = sorted.ToList();
			}
			var dt = new DataTable(clsName);
			var columns = new List<string>();
			foreach (var s in selects)
			{
				string name = DbName(cls, s.Value) ?? s.Value;
				if (dt.Columns.Contains(name)) continue;
				dt.Columns.Add(new DataColumn(name, typeof(object)) { Caption = s.Value });
				columns.Add(s.Value);
			}
			var seen = new HashSet<string>();
			foreach (var r in rows)
			{
				object[] values = columns.Select(c => SearchPath.Read(cls, r, c) ?? DBNull.Value).ToArray();
				if (SelectDistinct && !seen.Add(string.Join("\u0001", values.Select(IDOperativeByCommonID.Norm)))) continue;
				dt.Rows.Add(values);
			}
			result = new DataSetPager(dt);
			return dt.Rows.Count == 0 ? Result.NoDataFound : Result.Success;
		}

		/// <summary>The Column name of the property a common id ends at, if it declares one.</summary>
		static string DbName(Type cls, string commonId)
		{
			string[] parts = commonId.Split('.');
			PropertyInfo p = null;
			for (int i = parts.Length > 1 && parts[0] == cls.Name ? 1 : 0; i < parts.Length && cls != null; i++)
			{
				p = cls.GetProperties().FirstOrDefault(x => x.Name == parts[i]);
				if (p == null) return null;
				cls = p.PropertyType.IsInterface ? ComponentRegistry.ClassFor(p.PropertyType) : p.PropertyType;
			}
			return p?.GetCustomAttribute<ColumnAttribute>(true)?.Name;
		}

		/// <summary>Orders stored values: missing first, then by type (numbers as numbers, dates as dates), else by text.</summary>
		class ValueComparer : IComparer<object>
		{
			internal static readonly ValueComparer Instance = new ValueComparer();
			public int Compare(object a, object b)
			{
				if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
				if (a is IComparable x && a.GetType() == b.GetType()) return x.CompareTo(b);
				return string.Compare(IDOperativeByCommonID.Norm(a), IDOperativeByCommonID.Norm(b), StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
