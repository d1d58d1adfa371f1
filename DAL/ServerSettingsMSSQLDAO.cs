/*
 * Reads the database server's current time with SELECT GETDATE() on the data source's
 * SqlConnection. The query runs inside the shared transaction if there is one. Afterwards the
 * connection is closed only if it had been closed before.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DAL;

namespace DAL
{
	public interface IServerSettingsDAO
	{
		DateTime GetDate();
	}

	public class ServerSettingsMSSQLDAO : RDBMSDAO, IServerSettingsDAO
	{
		public ServerSettingsMSSQLDAO(DataSource ds):base(ds)
		{}
		public DateTime GetDate()
		{
			SqlConnection conn = (SqlConnection)((RDBMSDataSource)this.DataSource).Connection;
			ConnectionState state = conn.State; 
			try
			{
				if(conn.State != ConnectionState.Open) conn.Open();
				SqlCommand command = new SqlCommand("SELECT GETDATE()",conn);
                command.Transaction = (SqlTransaction)this.Transaction;
				return (DateTime)command.ExecuteScalar();
			}
			finally
			{
				if(state == ConnectionState.Closed && conn.State != ConnectionState.Closed)conn.Close();
			}
		}
	}
}
