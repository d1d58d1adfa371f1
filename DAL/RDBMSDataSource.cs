/*
 * Data source wrapping one DbConnection, either built from configuration settings or passed in
 * ready-made.
 */
using System.Reflection;
using System.Data.Common;
using DAL.ConfigHandlers;

namespace DAL
{
	public class RDBMSDataSource : DataSource
	{
		private DbConnection connection;
		private DbServerSettingsSectionHandler conf;
		public DbConnection Connection
		{
			get { return connection; }
		}

		public RDBMSDataSource(DbServerSettingsSectionHandler conf)
		{
			this.conf=conf;
			// Instantiates the class named in the settings from the assembly that contains
			// DataSet, passing the connection string to its constructor.
			connection = ((DbConnection)Assembly.GetAssembly(new System.Data.DataSet().GetType()).CreateInstance(conf.Class,false, BindingFlags.Default,null,new object[]{conf.ConnectionString},null,null));
		}

		public RDBMSDataSource(DbConnection connection)
		{
			this.connection = connection; 
		}

		/// <summary>
		/// A data source made from a connection clones that connection.
		/// </summary>
		public override object Clone()
		{
			// A configured source gets a fresh connection from its settings instead.
			return conf != null ? new RDBMSDataSource(conf) : new RDBMSDataSource((DbConnection)((System.ICloneable)connection).Clone());
		}

	}
}
