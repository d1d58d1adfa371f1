/*
 * Builds the SqlClient commands that move log entry type rows between a DataTable and the
 * tLogEntryType table. Init sets up a filter adapter over a text query with column, filter and
 * sort tokens. It also sets up a main adapter whose four commands call the tLogEntryType stored
 * procedures on the data source's connection. Besides the key, the only column sent to the
 * database is logentrytype_Description.
 */
using System.Data;
using System.Data.SqlClient;
using DAL;


namespace NLog
{
	/// <summary>
	/// Has no members; it only marks the class as a log entry type DAO.
	/// </summary>
	public interface ILogEntryTypeDAO
	{
	}

	public class LogEntryTypeMSSQLDAO : RDBMSDAO, ILogEntryTypeDAO
	{
		public LogEntryTypeMSSQLDAO(DataSource dataSource) : base(dataSource)
		{
			
		}
		
		public override void Init()
		{
            // The base initialisation runs first, and both adapter properties are then replaced,
            // overwriting anything the base left in them.
            base.Init();
			this.FilterDataAdapter = new SqlDataAdapter();
			this.FilterDataAdapter.SelectCommand = new SqlCommand();
			// Throws InvalidCastException if the data source is not an RDBMSDataSource; every
			// command below shares this connection.
			this.FilterDataAdapter.SelectCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			// The @columns, @filters and @sort tokens are plain text with no parameters added, so
			// SQL Server would read them as undeclared variables if the text ran unchanged.
			this.FilterDataAdapter.SelectCommand.CommandText = "SELECT @columns FROM tLogEntryType WHERE @filters ORDER BY @sort";
			this.FilterDataAdapter.SelectCommand.CommandType = CommandType.Text;

			// 
			// dataAdapter
			// 
			this.DataAdapter = new SqlDataAdapter();
			this.DataAdapter.SelectCommand = new SqlCommand();
			this.DataAdapter.SelectCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			this.DataAdapter.SelectCommand.CommandText = "dbo.tLogEntryTypeSP_Select";
			this.DataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
			this.DataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.DeleteCommand = new SqlCommand();
			this.DataAdapter.DeleteCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			this.DataAdapter.DeleteCommand.CommandText = "dbo.tLogEntryTypeSP_Delete";
			this.DataAdapter.DeleteCommand.CommandType = CommandType.StoredProcedure;
			this.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, DataRowVersion.Current, false, null, "", "", ""));
			// The Original version sends the key as loaded, so the delete finds the stored row
			// even after the key is edited in memory.
			this.DataAdapter.DeleteCommand.Parameters.Add(new SqlParameter("@Original_logentrytype_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentrytype_UniId", DataRowVersion.Original, false, null, "", "", ""));
			this.DataAdapter.InsertCommand = new SqlCommand();
			this.DataAdapter.InsertCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			this.DataAdapter.InsertCommand.CommandText = "dbo.tLogEntryTypeSP_Insert";
			this.DataAdapter.InsertCommand.CommandType = CommandType.StoredProcedure;
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, DataRowVersion.Current, false, null, "", "", ""));
			// Insert sends only the description and no key; Update below sends the description
			// together with both versions of the key.
			this.DataAdapter.InsertCommand.Parameters.Add(new SqlParameter("@logentrytype_Description", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "logentrytype_Description", DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand = new SqlCommand();
			this.DataAdapter.UpdateCommand.Connection = ((RDBMSDataSource)(this.DataSource)).Connection;
			this.DataAdapter.UpdateCommand.CommandText = "dbo.tLogEntryTypeSP_Update";
			this.DataAdapter.UpdateCommand.CommandType = CommandType.StoredProcedure;
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Variant, 0, ParameterDirection.ReturnValue, 0, 0, null, DataRowVersion.Current, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentrytype_Description", SqlDbType.NVarChar, 0, ParameterDirection.Input, 0, 0, "logentrytype_Description", DataRowVersion.Current, false, null, "", "", ""));
			// The Original key locates the stored row and the Current key is the value written, so
			// a row loaded as 3 and edited to 4 sends 3 and then 4.
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@Original_logentrytype_UniId", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "logentrytype_UniId", DataRowVersion.Original, false, null, "", "", ""));
			this.DataAdapter.UpdateCommand.Parameters.Add(new SqlParameter("@logentrytype_UniId", SqlDbType.Int, 4, ParameterDirection.Input, 0, 0, "logentrytype_UniId", DataRowVersion.Current, false, null, "", "", ""));
		}
	}
}
