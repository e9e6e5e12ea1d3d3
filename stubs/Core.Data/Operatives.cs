// Stand-in for the Welririx platform (not the real platform): search operatives, evaluated over the
// in-memory store's rows by following their common-id paths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welririx.Core.Data
{
	public enum ComparisonOperator
	{
		Equals, Equal = Equals, EqualsTo = Equals, NotEquals, GreaterThan, LessThan,
		LessThanEquals, LessThanOrEqual = LessThanEquals, LesserThanOrEquals = LessThanEquals,
		GreaterThanEquals, Like, Contains, Is, IsNot, IsNull, NotIn, In
	}

	public enum Concatinator { And, Or }

	public enum OrderByDirection { Ascending, Descending }

	/// <summary>A term of a where or order-by list.</summary>
	public abstract class DBOperative
	{
		public object Value { get; set; }
		/// <summary>True when the term holds for the object the path getter reads from.</summary>
		public abstract bool Matches(Func<string, string, object> read);
	}

	public class IDOperativeByCommonID : DBOperative
	{
		public string Family { get; }
		public string CommonID { get; }
		public ComparisonOperator Operator { get; }
		public bool IsSortKey { get; }

		public IDOperativeByCommonID(string family, string commonId, ComparisonOperator op, object value)
		{
			Family = family; CommonID = commonId; Operator = op; Value = value;
		}
		public IDOperativeByCommonID(string family, string commonId) { Family = family; CommonID = commonId; IsSortKey = true; }

		public override bool Matches(Func<string, string, object> read)
		{
			if (IsSortKey) return true;
			object actual = read(Family, CommonID);
			if (actual is Welririx.Core.Business.SearchPath.Values many) return many.Any(v => Compare(v, Operator, Value));
			return Compare(actual, Operator, Value);
		}

		static bool IsNull(object v) => v == null || v is DBNull || (v is string s && s.Equals("null", StringComparison.OrdinalIgnoreCase));

		public static bool Compare(object actual, ComparisonOperator op, object wanted)
		{
			switch (op)
			{
				case ComparisonOperator.IsNull: return IsNull(actual);
				case ComparisonOperator.Is: return IsNull(wanted) ? IsNull(actual) : Same(actual, wanted);
				case ComparisonOperator.IsNot: return IsNull(wanted) ? !IsNull(actual) : !Same(actual, wanted);
				case ComparisonOperator.NotIn: return !In(actual, wanted);
				case ComparisonOperator.In: return In(actual, wanted);
			}
			if (IsNull(wanted))
				return op == ComparisonOperator.NotEquals ? !IsNull(actual) : op == ComparisonOperator.Equals && IsNull(actual);
			if (IsNull(actual)) return op == ComparisonOperator.NotEquals;
			string a = Norm(actual), w = Norm(wanted);
			switch (op)
			{
				case ComparisonOperator.Equals: return Same(actual, wanted);
				case ComparisonOperator.NotEquals: return !Same(actual, wanted);
				case ComparisonOperator.Like:
				case ComparisonOperator.Contains:
					string pattern = w.Replace("%", "").Replace("*", "");
					if (op == ComparisonOperator.Like && !w.StartsWith("%") && !w.StartsWith("*") && (w.EndsWith("%") || w.EndsWith("*")))
						return a.StartsWith(pattern, StringComparison.OrdinalIgnoreCase);
					return a.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
				default:
					int c = Order(actual, wanted);
					switch (op)
					{
						case ComparisonOperator.GreaterThan: return c > 0;
						case ComparisonOperator.GreaterThanEquals: return c >= 0;
						case ComparisonOperator.LessThan: return c < 0;
						default: return c <= 0;
					}
			}
		}

		static bool In(object actual, object list)
		{
			if (list is IEnumerable e && !(list is string))
				foreach (object o in e) if (Same(actual, o)) return true;
			return false;
		}

		/// <summary>Normalised text of a stored or wanted value (enums as numbers, "Y"/"N" as bools).</summary>
		public static string Norm(object v)
		{
			if (v == null || v is DBNull) return null;
			if (v is Welririx.Core.Business.IComponent c) return Norm(c.PrimaryKey);
			if (v is Enum) return Convert.ToInt64(v).ToString();
			if (v is bool b) return b ? "True" : "False";
			if (v is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss");
			if (v is IFormattable f) return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
			return v.ToString();
		}

		public static bool Same(object a, object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			if (a is bool || b is bool)
				return ToBool(a) == ToBool(b);
			if ((a is DateTime || b is DateTime) && TryDate(a, out var da) && TryDate(b, out var db)) return da == db;
			if (IsNumber(a) || IsNumber(b) || a is Enum || b is Enum)
			{
				if (decimal.TryParse(Norm(a), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var x) &&
					decimal.TryParse(Norm(b), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var y))
					return x == y;
				if (a is Enum && b is string sb) return string.Equals(a.ToString(), sb, StringComparison.OrdinalIgnoreCase);
				if (b is Enum && a is string sa) return string.Equals(b.ToString(), sa, StringComparison.OrdinalIgnoreCase);
			}
			return string.Equals(Norm(a), Norm(b), StringComparison.OrdinalIgnoreCase);
		}

		static bool ToBool(object v)
		{
			if (v is bool b) return b;
			string s = Norm(v);
			return s == "Y" || s == "y" || s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
		}

		static bool IsNumber(object v) => v is int || v is long || v is short || v is decimal || v is double || v is float || v is byte;

		static bool TryDate(object v, out DateTime d)
		{
			if (v is DateTime x) { d = x; return true; }
			return DateTime.TryParse(Norm(v), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d);
		}

		static int Order(object a, object b)
		{
			if (TryDate(a, out var da) && (a is DateTime || b is DateTime) && TryDate(b, out var db)) return da.CompareTo(db);
			if (decimal.TryParse(Norm(a), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var x) &&
				decimal.TryParse(Norm(b), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var y))
				return x.CompareTo(y);
			return string.Compare(Norm(a), Norm(b), StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>A nested group: terms joined by the inner joiner, the group joined to what precedes it by the outer one.</summary>
	public class IDOpNestCollection : DBOperative
	{
		public DBOperativeCollection Inner { get; }
		public Concatinator InnerJoiner { get; }
		public Concatinator OuterJoiner { get; }

		public IDOpNestCollection(DBOperativeCollection inner, Concatinator innerJoiner, Concatinator outerJoiner)
		{
			Inner = inner; InnerJoiner = innerJoiner; OuterJoiner = outerJoiner;
		}

		public override bool Matches(Func<string, string, object> read) => Inner.Matches(read, InnerJoiner);
	}

	public class DBOperativeCollection : IEnumerable
	{
		readonly List<DBOperative> items = new List<DBOperative>();
		public int Count => items.Count;
		public DBOperative this[int i] => items[i];
		public int Add(DBOperative op) { items.Add(op); return items.Count - 1; }
		public void RemoveAt(int i) => items.RemoveAt(i);
		public void Clear() => items.Clear();
		public IEnumerator GetEnumerator() => items.GetEnumerator();

		/// <summary>Evaluates the list: plain terms joined by And, nested groups by their outer joiner.</summary>
		public bool Matches(Func<string, string, object> read, Concatinator joiner = Concatinator.And)
		{
			bool? acc = null;
			foreach (DBOperative op in items)
			{
				if (op is IDOperativeByCommonID id && id.IsSortKey) continue;
				bool m = op.Matches(read);
				Concatinator j = op is IDOpNestCollection n ? n.OuterJoiner : joiner;
				acc = acc == null ? m : (j == Concatinator.Or ? acc.Value || m : acc.Value && m);
			}
			return acc ?? true;
		}
	}
}
