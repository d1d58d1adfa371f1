/*
 * Creates factories and DAOs by reflection, passing constructor arguments by position. A factory
 * type therefore needs a (DataSource, Hashtable) constructor and a DAO type a (DataSource) one.
 * Without an assembly name, the calling assembly is searched.
 */
using System.Reflection;
using System.Collections;

namespace DAL
{
	public abstract class DAOFactory
	{
		protected DataSource dataSource;
		protected Hashtable daoConf;
		public DAOFactory(DataSource dataSource,Hashtable daoConf)
		{
			this.dataSource = dataSource;
			this.daoConf = daoConf;
		}
		public static DAOFactory GetInstance(string name,  DataSource dataSource, Hashtable daoConf, string assembly)
		{
			return (DAOFactory)Assembly.Load(assembly).CreateInstance(name,false, BindingFlags.Default,null,new object[] {dataSource, daoConf},null,null);
		}
		public static DAOFactory GetInstance(string name,  DataSource dataSource, Hashtable daoConf)
		{
			return (DAOFactory)Assembly.GetCallingAssembly().CreateInstance(name,false, BindingFlags.Default,null,new object[] {dataSource, daoConf},null,null);
		}

		public virtual DAO GetDAO(string name)
		{
			return GetDAO(name,true);
		}
		/// <summary>
		/// Cloning by default gives each DAO its own copy of the data source rather than the
		/// factory's shared instance.
		/// </summary>
		public virtual DAO GetDAO(string name, bool cloneDataSource)
		{
			return (DAO)Assembly.GetCallingAssembly().CreateInstance(name,false, BindingFlags.Default,null,new object[] {cloneDataSource ? dataSource.Clone() : dataSource},null,null);

		}
		public virtual DAO GetDAO(string name, string assembly, bool cloneDataSource)
		{
			return (DAO)Assembly.Load(assembly).CreateInstance(name,false, BindingFlags.Default,null,new object[] {cloneDataSource ? dataSource.Clone() : dataSource},null,null);
		}

	}
}
