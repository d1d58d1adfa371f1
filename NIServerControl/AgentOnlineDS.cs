/*
 * The constructor builds both tables and the read-only properties hand them out, so each
 * AgentOnlineDS instance owns one copy of each table. nutAgentOnline is a plain DataTable whose
 * columns are added inline, so its rows are untyped DataRow objects read by column name. The
 * command queue is a DataTable subclass whose two overrides make NewRow yield
 * nutAgentCommandQueueRow, though that row class adds no typed accessors, so its columns are also
 * reached by name.
 */
using System;
using System.Data;

namespace NIServerControl
{
	/// <summary>
	/// Typed DataSet of the agent tables: nutAgentOnline, one row per logged-in agent, and
	/// nutAgentCommandQueue, the commands waiting for the agents. The keys are filled by the
	/// database, so new rows leave them empty.
	/// </summary>
	public class AgentOnlineDS : DataSet
	{
		private DataTable tablenutAgentOnline;
		private nutAgentCommandQueueDataTable tablenutAgentCommandQueue;

		public AgentOnlineDS()
		{
			this.DataSetName = "AgentOnlineDS";
			tablenutAgentOnline = new DataTable("nutAgentOnline");
			tablenutAgentOnline.Columns.Add("ao_UniId", typeof(int));
			tablenutAgentOnline.Columns.Add("ao_center_UniId", typeof(int));
			tablenutAgentOnline.Columns.Add("ao_ControlPassword", typeof(byte[]));
			tablenutAgentOnline.Columns.Add("ao_PasswordExpiry", typeof(DateTime));
			tablenutAgentOnline.Columns.Add("ao_LastPing", typeof(DateTime));
			tablenutAgentOnline.Columns.Add("ao_State", typeof(string));
			this.Tables.Add(tablenutAgentOnline);
			tablenutAgentCommandQueue = new nutAgentCommandQueueDataTable();
			this.Tables.Add(tablenutAgentCommandQueue);
		}

		public DataTable nutAgentOnline
		{
			get { return tablenutAgentOnline; }
		}

		public nutAgentCommandQueueDataTable nutAgentCommandQueue
		{
			get { return tablenutAgentCommandQueue; }
		}

		public class nutAgentCommandQueueDataTable : DataTable
		{
			public nutAgentCommandQueueDataTable() : base("nutAgentCommandQueue")
			{
				this.Columns.Add("acq_UniId", typeof(int));
				this.Columns.Add("acq_CommandId", typeof(int));
				this.Columns.Add("acq_Destination", typeof(string));
				this.Columns.Add("acq_Parameter", typeof(string));
			}

			/// <summary>
			/// The DataTable builds every row through NewRowFromBuilder and learns the row class
			/// from GetRowType, so the two overrides must name the same class; with both in place,
			/// rows that a data adapter fills are nutAgentCommandQueueRow too.
			/// </summary>
			protected override Type GetRowType()
			{
				return typeof(nutAgentCommandQueueRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new nutAgentCommandQueueRow(builder);
			}
		}

		public class nutAgentCommandQueueRow : DataRow
		{
			internal nutAgentCommandQueueRow(DataRowBuilder rb) : base(rb)
			{
			}
		}
	}
}
