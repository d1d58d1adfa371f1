/*
 * Binds the agent command queue table to SQL Server stored procedures so that a data adapter can
 * fill it and write changes back. Init must run after construction. It calls base.Init() and then
 * builds the adapter, whose select, delete, insert and update commands all share the one
 * connection of the data source. When the adapter updates, each changed row runs the command that
 * matches its row state, and row columns are bound to the parameters by their source column names.
 */
using System.Data;
using System.Data.SqlClient;
using DAL;
using Framework;

namespace NIServerControl 
{
	/// <summary>
	/// Has no fields of its own; everything it sets up lives on the inherited DataAdapter.
	/// </summary>
	public class AgentCommandQueueMSSQLDAO: RDBMSDAO
	{
		public AgentCommandQueueMSSQLDAO(DataSource dataSource)
			: base (dataSource)
		{
		}

		
		public override void Init()
		{
			// The base initialisation runs before the adapter is assigned, so any DataAdapter left
			// behind by it is replaced by the one built below.
			base.Init();
			
			
			// 
			// dataAdapter
			// 
			this.DataAdapter = new System.Data.SqlClient.SqlDataAdapter();
			this.DataAdapter.SelectCommand = new SqlCommand();
			// The data source must be an RDBMSDataSource; for any other kind this cast throws
			// InvalidCastException.
			this.DataAdapter.SelectCommand.Connection = ((RDBMSDataSource) DataSource).Connection;
			this.DataAdapter.SelectCommand.CommandText = "dbo.nutAgentCommandQueueSP_Select";
			this.DataAdapter.SelectCommand.CommandType = System.Data.CommandType.StoredProcedure;
			// Each command gets a return-value parameter of type Variant with size 0, so the
			// procedure's return code can be read back after the command runs.
			this.DataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.DeleteCommand = new SqlCommand();
			this.DataAdapter.DeleteCommand.Connection = ((RDBMSDataSource) DataSource).Connection;
			this.DataAdapter.DeleteCommand.CommandText = "dbo.nutAgentCommandQueueSP_Delete";
			this.DataAdapter.DeleteCommand.CommandType = System.Data.CommandType.StoredProcedure;
			this.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
			// Bound to the Original version of acq_UniId, so a delete finds the row by the key it
			// had when loaded, even if the key column was edited in the DataRow since.
			this.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@Original_acq_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "acq_UniId", System.Data.DataRowVersion.Original, false, null, "", "", ""));
			this.DataAdapter.InsertCommand = new SqlCommand();
			this.DataAdapter.InsertCommand.Connection = ((RDBMSDataSource) DataSource).Connection;
			this.DataAdapter.InsertCommand.CommandText = "dbo.nutAgentCommandQueueSP_Insert";
			this.DataAdapter.InsertCommand.CommandType = System.Data.CommandType.StoredProcedure;
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
			// Insert sends no key, only command id, destination and parameter; an NVarChar with
			// size 0 lets the provider size each value from its content.
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@acq_CommandId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "acq_CommandId", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@acq_Destination", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "acq_Destination", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@acq_Parameter", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "acq_Parameter", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand = new SqlCommand();
			this.DataAdapter.UpdateCommand.Connection = ((RDBMSDataSource) DataSource).Connection;
			this.DataAdapter.UpdateCommand.CommandText = "dbo.nutAgentCommandQueueSP_Update";
			this.DataAdapter.UpdateCommand.CommandType = System.Data.CommandType.StoredProcedure;
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@acq_CommandId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "acq_CommandId", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@acq_Destination", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "acq_Destination", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@acq_Parameter", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "acq_Parameter", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			// Update passes the key twice: the original value to find the row, and the current
			// value, declared with size 4 unlike the other parameters here.
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@Original_acq_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "acq_UniId", System.Data.DataRowVersion.Original, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@acq_UniId", SqlDbType.Int, 4, ParameterDirection.Input, 0, 0, "acq_UniId", System.Data.DataRowVersion.Current, false, null, "", "", ""));
		}
	}
}
