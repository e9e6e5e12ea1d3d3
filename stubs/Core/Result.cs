// Stand-in for the Welririx platform (not the real platform): result values of every call.
using System;

namespace Welririx.Core
{
	public enum ResultSeverity { Success, NoDataFound, Warning, Error, Critical, Severe, Fail, Failure, Fatal, Exception }

	/// <summary>Outcome of a call. Success and NoDataFound count as success; '+' keeps the worst.</summary>
	public class Result
	{
		public static readonly Result Success = new Result(0, ResultSeverity.Success, "");
		public static readonly Result NoDataFound = new Result(1, ResultSeverity.NoDataFound, "No data found.");

		public long Code { get; }
		public ResultSeverity Severity { get; }
		public string Description { get; }

		public Result(long code, ResultSeverity severity, string description) : this(code, severity, description, null) { }
		public Result(long code, ResultSeverity severity, string description, Exception exception)
		{
			Code = code; Severity = severity; Description = description ?? "";
		}

		public bool IsSuccess => Severity == ResultSeverity.Success || Severity == ResultSeverity.NoDataFound;
		public bool HasFailed => !IsSuccess;
		public bool IsNoDataFound => Severity == ResultSeverity.NoDataFound;

		public static Result operator +(Result a, Result b)
		{
			if (a is null) return b;
			if (b is null) return a;
			return b.Severity > a.Severity ? b : a;
		}
		public static bool operator ==(Result a, Result b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(Result a, Result b) => !(a == b);
		public override bool Equals(object obj) => obj is Result r && r.Code == Code && r.Severity == Severity;
		public override int GetHashCode() => Code.GetHashCode() ^ (int)Severity;
		public override string ToString() => Severity + " " + Code + ": " + Description;
	}

	public class ResultException : Exception
	{
		public Result Result { get; }
		public ResultException(string message, Result result) : base(message) { Result = result; }
	}

	public static class NullDefault
	{
		public const string StringDefault = "";
	}

	public static class Converter
	{
		public static string CastToString(object value) => value == null || value is DBNull ? "" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		public static int CastToInt(object value)
		{
			if (value == null || value is DBNull) return 0;
			if (value is int i) return i;
			int r;
			return int.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), out r) ? r : Convert.ToInt32(value);
		}
	}

	public static class StandardSQL
	{
		public const long SearchResult_NoItemFound = 2934002;
	}

	public static class ResultCodes
	{
		public const long BusinessRulesFailure = 2900001;
	}

	public static class Moniker
	{
		public static string GetFamilyName(string moniker)
		{
			int i = moniker.LastIndexOf('.');
			string family = i < 0 ? "" : moniker.Substring(0, i);
			return family.StartsWith("Welririx.") ? family.Substring("Welririx.".Length) : family;
		}
		public static string GetCompName(string moniker) => moniker.Substring(moniker.LastIndexOf('.') + 1);
	}
}
