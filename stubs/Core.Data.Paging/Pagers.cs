// Stand-in for the Welririx platform (not the real platform): the result sets of a query (SqlBuilder).
using System.Collections.Generic;
using System.Data;

namespace Welririx.Core.Data.Paging
{
	/// <summary>The tables a query returned.</summary>
	public class DataSetPager
	{
		public DataSetPager(params DataTable[] tables) { foreach (DataTable t in tables) Tables.Add(new DataTablePager(t)); }
		public List<DataTablePager> Tables { get; } = new List<DataTablePager>();
	}

	/// <summary>One result table: its rows are plain DataRows.</summary>
	public class DataTablePager
	{
		public DataTablePager(DataTable table) { Table = table; }
		public DataTable Table { get; }
		public DataRowCollection Rows => Table.Rows;
	}
}
