/*
 * Maps the online-agent table to SQL Server: a text command for filtered loads and four stored
 * procedures for loading and saving rows. Init must run after construction. It calls base.Init()
 * and then builds both adapters on the one connection of the data source. Row columns are bound by
 * source column name, so the DataTable must carry columns with the names used in the parameters.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DAL;
using Framework;

namespace NIServerControl {
    /// <summary>
    /// Has no fields of its own; the two adapters it builds live on the inherited properties.
    /// </summary>
    public class TAgentMSSQLDAO: RDBMSDAO
    {
		public TAgentMSSQLDAO(DataSource dataSource)
			: base (dataSource)
		{}

        public override void Init()
		{
            // The base initialisation runs first, so any adapters left behind by it are replaced
            // by the ones built below.
            base.Init();

			// 
			// filterDataAdapter
			// 
			this.FilterDataAdapter = new System.Data.SqlClient.SqlDataAdapter();
			this.FilterDataAdapter.SelectCommand = new SqlCommand();
			this.FilterDataAdapter.SelectCommand.Connection = ((RDBMSDataSource) DataSource).Connection;
			// Plain text with @columns, @filters and @sort tokens rather than stored-procedure
			// parameters; no SqlParameter is added, so the tokens must be replaced in the text
			// before the command runs.
			this.FilterDataAdapter.SelectCommand.CommandText = "SELECT @columns FROM nutAgentOnline WHERE @filters ORDER BY @sort";
			this.FilterDataAdapter.SelectCommand.CommandType = System.Data.CommandType.Text;

			// 
			// dataAdapter
			// 
			this.DataAdapter = new System.Data.SqlClient.SqlDataAdapter();
			this.DataAdapter.SelectCommand = new SqlCommand();
			this.DataAdapter.SelectCommand.Connection = ((RDBMSDataSource) DataSource).Connection;
			this.DataAdapter.SelectCommand.CommandText = "dbo.nutAgentOnlineSP_Select";
			this.DataAdapter.SelectCommand.CommandType = System.Data.CommandType.StoredProcedure;
			// Return-value parameters here are Int with size 4 and precision 10, the usual
			// description of a SQL int return code.
			this.DataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, 10, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.DeleteCommand = new SqlCommand();
			this.DataAdapter.DeleteCommand.Connection = ((RDBMSDataSource) DataSource).Connection;
			this.DataAdapter.DeleteCommand.CommandText = "dbo.nutAgentOnlineSP_Delete";
			this.DataAdapter.DeleteCommand.CommandType = System.Data.CommandType.StoredProcedure;
			this.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, 10, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
			// Bound to the Original version of ao_UniId, so a delete finds the row by the key it
			// had when loaded, even if the DataRow's key was edited since.
			this.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@Original_ao_UniId", SqlDbType.Int, 4, ParameterDirection.Input, 10, 0, "ao_UniId", System.Data.DataRowVersion.Original, false, null, "", "", ""));
			this.DataAdapter.InsertCommand = new SqlCommand();
			this.DataAdapter.InsertCommand.Connection = ((RDBMSDataSource) DataSource).Connection;
			this.DataAdapter.InsertCommand.CommandText = "dbo.nutAgentOnlineSP_Insert";
			this.DataAdapter.InsertCommand.CommandType = System.Data.CommandType.StoredProcedure;
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, 10, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
			// Insert binds five columns and no key. The password goes as VarBinary of up to 50
			// bytes, and each DateTime has precision 23 and scale 3, which matches SQL Server
			// datetime down to milliseconds.
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@ao_center_UniId", SqlDbType.Int, 4, ParameterDirection.Input, 10, 0, "ao_center_UniId", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@ao_ControlPassword", SqlDbType.VarBinary, 50, ParameterDirection.Input, 0, 0, "ao_ControlPassword", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@ao_PasswordExpiry", SqlDbType.DateTime, 8, ParameterDirection.Input, 23, 3, "ao_PasswordExpiry", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@ao_LastPing", SqlDbType.DateTime, 8, ParameterDirection.Input, 23, 3, "ao_LastPing", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			// ao_State is declared as up to 10 characters; the model writes values such as ONLINE.
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@ao_State", SqlDbType.NVarChar, 10, ParameterDirection.Input, 0, 0, "ao_State", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand = new SqlCommand();
			this.DataAdapter.UpdateCommand.Connection = ((RDBMSDataSource) DataSource).Connection;
			this.DataAdapter.UpdateCommand.CommandText = "dbo.nutAgentOnlineSP_Update";
			this.DataAdapter.UpdateCommand.CommandType = System.Data.CommandType.StoredProcedure;
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, 10, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
			// Update sends the same five columns as insert, with the same types and sizes.
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@ao_center_UniId", SqlDbType.Int, 4, ParameterDirection.Input, 10, 0, "ao_center_UniId", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@ao_ControlPassword", SqlDbType.VarBinary, 50, ParameterDirection.Input, 0, 0, "ao_ControlPassword", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@ao_PasswordExpiry", SqlDbType.DateTime, 8, ParameterDirection.Input, 23, 3, "ao_PasswordExpiry", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@ao_LastPing", SqlDbType.DateTime, 8, ParameterDirection.Input, 23, 3, "ao_LastPing", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@ao_State", SqlDbType.NVarChar, 10, ParameterDirection.Input, 0, 0, "ao_State", System.Data.DataRowVersion.Current, false, null, "", "", ""));
			// The key is passed twice: the original value to find the row, and the current value
			// as the stored key.
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@Original_ao_UniId", SqlDbType.Int, 4, ParameterDirection.Input, 10, 0, "ao_UniId", System.Data.DataRowVersion.Original, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@ao_UniId", SqlDbType.Int, 4, ParameterDirection.Input, 10, 0, "ao_UniId", System.Data.DataRowVersion.Current, false, null, "", "", ""));
		}
	}
}
