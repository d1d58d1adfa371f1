/*
 * Builds the SqlClient commands that move log entry rows between a DataTable and the tLogEntry
 * table. Init wires two adapters to the data source's connection. The filter adapter uses a text
 * query built from column, filter and sort tokens. The main adapter's select, insert, update and
 * delete commands each call a stored procedure. Each parameter names a source column, so an
 * adapter update fills in the values of added, changed or deleted rows from the matching DataRow
 * fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DAL;

namespace NLog
{
	/// <summary>
	/// Has no members; it only marks the class as a log entry DAO.
	/// </summary>
	public interface ILogEntryDAO
	{
	}

	public class LogEntryMSSQLDAO : RDBMSDAO, ILogEntryDAO
	{
		/// <summary>
		/// Passes the data source to the base class, and Init later reads it back as DataSource; no
		/// command exists until Init runs.
		/// </summary>
		public LogEntryMSSQLDAO(DataSource dataSource) : base(dataSource)
		{
		}
		
		public override void Init()
		{
            // The base initialisation runs first, and the code below replaces both
            // FilterDataAdapter and DataAdapter, so anything the base left in them is overwritten.
            base.Init();
			this.FilterDataAdapter = new SqlDataAdapter();
			this.FilterDataAdapter.SelectCommand = new SqlCommand();
			// The cast throws InvalidCastException if the data source is not an RDBMSDataSource;
			// every command below repeats it and so uses the same connection object.
			this.FilterDataAdapter.SelectCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			// The @columns, @filters and @sort tokens are plain text with no SqlParameter added
			// for them, so SQL Server would read them as undeclared variables if the text ran
			// unchanged.
			this.FilterDataAdapter.SelectCommand.CommandText = "SELECT @columns FROM tLogEntry WHERE @filters ORDER BY @sort";
			this.FilterDataAdapter.SelectCommand.CommandType = CommandType.Text;
			// 
			// dataAdapter
			// 
			this.DataAdapter = new SqlDataAdapter();
			this.DataAdapter.SelectCommand = new SqlCommand();
			this.DataAdapter.SelectCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			this.DataAdapter.SelectCommand.CommandText = "dbo.tLogEntrySP_Select";
			this.DataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
			// This return-value parameter has no source column, so it maps to no row field and
			// only holds the procedure's RETURN result after execution.
			this.DataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.DeleteCommand = new SqlCommand();
			this.DataAdapter.DeleteCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			this.DataAdapter.DeleteCommand.CommandText = "dbo.tLogEntrySP_Delete";
			this.DataAdapter.DeleteCommand.CommandType = CommandType.StoredProcedure;
			this.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, DataRowVersion.Current, false, null, "", "", ""));
			// DataRowVersion.Original sends the key as it was loaded, so the delete finds the
			// stored row even if the key was edited in memory.
			this.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@Original_logentry_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentry_UniId", DataRowVersion.Original, false, null, "", "", ""));
			this.DataAdapter.InsertCommand = new SqlCommand();
			this.DataAdapter.InsertCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			this.DataAdapter.InsertCommand.CommandText = "dbo.tLogEntrySP_Insert";
			this.DataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
			// Insert sends neither logentry_UniId nor logentry_Date, while Update below sends
			// both.
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@logentry_logentrytype_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentry_logentrytype_UniId", DataRowVersion.Current, false, null, "", "", ""));
			// With size 0, SqlClient infers each text parameter's length from the value it is
			// given.
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@logentry_Message", SqlDbType.NText, 0, ParameterDirection.Input, 0, 0, "logentry_Message", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@logentry_Source", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "logentry_Source", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@logentry_SessionId", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "logentry_SessionId", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@logentry_Priority", SqlDbType.SmallInt, 0, ParameterDirection.Input, 0, 0, "logentry_Priority", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@logentry_IpAddress", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "logentry_IpAddress", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@logentry_center_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentry_center_UniId", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@logentry_clienttype_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentry_clienttype_UniId", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand = new SqlCommand();
			this.DataAdapter.UpdateCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			this.DataAdapter.UpdateCommand.CommandText = "dbo.tLogEntrySP_Update";
			this.DataAdapter.UpdateCommand.CommandType = CommandType.StoredProcedure;
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_Date", SqlDbType.DateTime, 0, ParameterDirection.Input, 0, 0, "logentry_Date", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_logentrytype_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentry_logentrytype_UniId", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_Message", SqlDbType.NText, 0, ParameterDirection.Input, 0, 0, "logentry_Message", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_Source", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "logentry_Source", DataRowVersion.Current, false, null, "", "", ""));
			// The key is sent twice: the Original version locates the stored row and the Current
			// version is the value written. For example, a row loaded with key 5 and edited to 7
			// sends 5 and then 7.
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@Original_logentry_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentry_UniId", DataRowVersion.Original, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_UniId", SqlDbType.Int, 4, ParameterDirection.Input, 0, 0, "logentry_UniId", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_SessionId", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "logentry_SessionId", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_Priority", SqlDbType.SmallInt, 0, ParameterDirection.Input, 0, 0, "logentry_Priority", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_IpAddress", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "logentry_IpAddress", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_center_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentry_center_UniId", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentry_clienttype_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentry_clienttype_UniId", DataRowVersion.Current, false, null, "", "", ""));
		}
	}
}
