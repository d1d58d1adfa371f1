/*
 * Sets up a SqlDataAdapter for the config table with four stored procedures, one each for select,
 * delete, insert and update, all on the data source's connection. Each command declares a
 * return-value parameter. The other parameters bind to the config_Lock, config_UpdateURLPrefix,
 * config_UpdateDirectory and config_UniId columns, so when the adapter saves changed rows it fills
 * them from each row. Select takes no input, so it loads every row the procedure returns.
 */
using System.Data;
using System.Data.SqlClient;
using DAL;
using Mitenia2Common;

namespace Mitenia2Common
{
	public class ConfigMSSQLDAO : RDBMSDAO
	{
        public ConfigMSSQLDAO(DataSource dataSource) : base(dataSource) 
        {}

        public override void Init()
        {
            // The base Init runs first, and then the adapter and its commands are set up.
            base.Init();
            base.DataAdapter = new SqlDataAdapter();
            base.DataAdapter.SelectCommand = new SqlCommand();
            // The cast requires the data source to be an RDBMSDataSource; any other type throws
            // InvalidCastException here.
            base.DataAdapter.SelectCommand.Connection = ((RDBMSDataSource)(base.DataSource)).Connection;
            base.DataAdapter.SelectCommand.CommandText = "dbo.nutConfigSP_Select";
            base.DataAdapter.SelectCommand.CommandType = System.Data.CommandType.StoredProcedure;
            // The arguments are name, type, size, direction, precision, scale, source column, row
            // version, null mapping, value and three XML schema names. The return value has no
            // source column and is only filled in after the procedure runs.
            base.DataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, 10, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
            base.DataAdapter.DeleteCommand = new SqlCommand();
            base.DataAdapter.DeleteCommand.Connection = ((RDBMSDataSource)(base.DataSource)).Connection;
            base.DataAdapter.DeleteCommand.CommandText = "dbo.nutConfigSP_Delete";
            base.DataAdapter.DeleteCommand.CommandType = System.Data.CommandType.StoredProcedure;
            base.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, 10, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
            // Delete finds the row by the key value it was loaded with, so it still targets the
            // right row if config_UniId was edited in memory.
            base.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@Original_config_UniId", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, 10, 0, "config_UniId", System.Data.DataRowVersion.Original, false, null, "", "", ""));
            base.DataAdapter.InsertCommand = new SqlCommand();
            base.DataAdapter.InsertCommand.Connection = ((RDBMSDataSource)(base.DataSource)).Connection;
            base.DataAdapter.InsertCommand.CommandText = "dbo.nutConfigSP_Insert";
            base.DataAdapter.InsertCommand.CommandType = System.Data.CommandType.StoredProcedure;
            base.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, 10, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
            // Insert sends no config_UniId, so new rows do not supply their key.
            base.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@config_Lock", System.Data.SqlDbType.Bit, 1, System.Data.ParameterDirection.Input, 1, 0, "config_Lock", System.Data.DataRowVersion.Current, false, null, "", "", ""));
            // Both text columns are declared as NVARCHAR(200) on insert and on update.
            base.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@config_UpdateURLPrefix", System.Data.SqlDbType.NVarChar, 200, System.Data.ParameterDirection.Input, 0, 0, "config_UpdateURLPrefix", System.Data.DataRowVersion.Current, false, null, "", "", ""));
            base.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@config_UpdateDirectory", System.Data.SqlDbType.NVarChar, 200, System.Data.ParameterDirection.Input, 0, 0, "config_UpdateDirectory", System.Data.DataRowVersion.Current, false, null, "", "", ""));
            base.DataAdapter.UpdateCommand = new SqlCommand();
            base.DataAdapter.UpdateCommand.Connection = ((RDBMSDataSource)(base.DataSource)).Connection;
            base.DataAdapter.UpdateCommand.CommandText = "dbo.nutConfigSP_Update";
            base.DataAdapter.UpdateCommand.CommandType = System.Data.CommandType.StoredProcedure;
            base.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, 10, 0, null, System.Data.DataRowVersion.Current, false, null, "", "", ""));
            base.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@config_Lock", System.Data.SqlDbType.Bit, 1, System.Data.ParameterDirection.Input, 1, 0, "config_Lock", System.Data.DataRowVersion.Current, false, null, "", "", ""));
            base.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@config_UpdateURLPrefix", System.Data.SqlDbType.NVarChar, 200, System.Data.ParameterDirection.Input, 0, 0, "config_UpdateURLPrefix", System.Data.DataRowVersion.Current, false, null, "", "", ""));
            base.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@config_UpdateDirectory", System.Data.SqlDbType.NVarChar, 200, System.Data.ParameterDirection.Input, 0, 0, "config_UpdateDirectory", System.Data.DataRowVersion.Current, false, null, "", "", ""));
            // Update sends the key twice: the original version to locate the row and the current
            // version, so the procedure gets both the old and the new value.
            base.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@Original_config_UniId", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, 10, 0, "config_UniId", System.Data.DataRowVersion.Original, false, null, "", "", ""));
            base.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@config_UniId", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, 10, 0, "config_UniId", System.Data.DataRowVersion.Current, false, null, "", "", ""));
        }
	}
}
