/*
 * The constructor creates tLogEntry as a typed DataTable subclass and tLogEntryType as a plain
 * DataTable built inline, and the properties hand out those same instances. NewtLogEntryRow gives
 * a detached tLogEntryRow because the table's overrides route NewRow through the typed row class.
 * The row has typed accessors for every column except logentry_UniId and logentry_Date, the two
 * that the database fills. Each accessor casts the stored value directly, so a column still
 * holding DBNull makes its getter throw.
 */
using System;
using System.Data;

namespace NLog
{
	/// <summary>
	/// Typed DataSet of the log tables: tLogEntry, written by LogEntryModel, and tLogEntryType,
	/// the lookup of entry types. The key and the date are filled by the database, so new rows
	/// leave them empty.
	/// </summary>
	public class LogDS : DataSet
	{
		private tLogEntryDataTable tabletLogEntry;
		private DataTable tabletLogEntryType;

		public LogDS()
		{
			this.DataSetName = "LogDS";
			tabletLogEntry = new tLogEntryDataTable();
			this.Tables.Add(tabletLogEntry);
			tabletLogEntryType = new DataTable("tLogEntryType");
			tabletLogEntryType.Columns.Add("logentrytype_UniId", typeof(int));
			tabletLogEntryType.Columns.Add("logentrytype_Description", typeof(string));
			this.Tables.Add(tabletLogEntryType);
		}

		public tLogEntryDataTable tLogEntry
		{
			get { return tabletLogEntry; }
		}

		public DataTable tLogEntryType
		{
			get { return tabletLogEntryType; }
		}

		public class tLogEntryDataTable : DataTable
		{
			public tLogEntryDataTable() : base("tLogEntry")
			{
				this.Columns.Add("logentry_UniId", typeof(int));
				this.Columns.Add("logentry_Date", typeof(DateTime));
				this.Columns.Add("logentry_logentrytype_UniId", typeof(int));
				this.Columns.Add("logentry_Message", typeof(string));
				this.Columns.Add("logentry_Source", typeof(string));
				this.Columns.Add("logentry_SessionId", typeof(string));
				// Typed as Int16: DataRow converts an assigned value to the column's type, so
				// row["logentry_Priority"] = 5 stores (short)5, and only then does the unboxing
				// cast in the logentry_Priority getter succeed.
				this.Columns.Add("logentry_Priority", typeof(short));
				this.Columns.Add("logentry_IpAddress", typeof(string));
				this.Columns.Add("logentry_center_UniId", typeof(int));
				this.Columns.Add("logentry_clienttype_UniId", typeof(int));
			}

			/// <summary>
			/// The cast cannot fail because NewRowFromBuilder below returns tLogEntryRow; the new
			/// row is detached until it is added to Rows, and its columns start as DBNull.
			/// </summary>
			public tLogEntryRow NewtLogEntryRow()
			{
				return (tLogEntryRow)this.NewRow();
			}

			/// <summary>
			/// GetRowType and NewRowFromBuilder must name the same class, since the table creates
			/// rows through the builder and reports the row type from GetRowType.
			/// </summary>
			protected override Type GetRowType()
			{
				return typeof(tLogEntryRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new tLogEntryRow(builder);
			}
		}

		public class tLogEntryRow : DataRow
		{
			internal tLogEntryRow(DataRowBuilder rb) : base(rb)
			{
			}

			/// <summary>
			/// Reading a column that was never set casts DBNull.Value to int and throws
			/// InvalidCastException; the same holds for every getter of this row, string ones
			/// included, since there is no null check.
			/// </summary>
			public int logentry_logentrytype_UniId
			{
				get { return (int)this["logentry_logentrytype_UniId"]; }
				set { this["logentry_logentrytype_UniId"] = value; }
			}

			public string logentry_Message
			{
				get { return (string)this["logentry_Message"]; }
				set { this["logentry_Message"] = value; }
			}

			public string logentry_Source
			{
				get { return (string)this["logentry_Source"]; }
				set { this["logentry_Source"] = value; }
			}

			public string logentry_SessionId
			{
				get { return (string)this["logentry_SessionId"]; }
				set { this["logentry_SessionId"] = value; }
			}

			public short logentry_Priority
			{
				get { return (short)this["logentry_Priority"]; }
				set { this["logentry_Priority"] = value; }
			}

			public string logentry_IpAddress
			{
				get { return (string)this["logentry_IpAddress"]; }
				set { this["logentry_IpAddress"] = value; }
			}

			public int logentry_center_UniId
			{
				get { return (int)this["logentry_center_UniId"]; }
				set { this["logentry_center_UniId"] = value; }
			}

			public int logentry_clienttype_UniId
			{
				get { return (int)this["logentry_clienttype_UniId"]; }
				set { this["logentry_clienttype_UniId"] = value; }
			}
		}
	}
}
