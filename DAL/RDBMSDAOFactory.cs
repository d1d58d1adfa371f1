/*
 * Looks up a DAO name in the configuration table and builds the DAO from the class and assembly it
 * maps to.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using DAL.ConfigHandlers;

namespace DAL
{
	public class RDBMSDAOFactory : DAOFactory
	{
		public RDBMSDAOFactory(DataSource dataSource,Hashtable daoConf) : base(dataSource,daoConf)
		{
		}
		
		public override DAO GetDAO(string name)
		{
			return GetDAO(name,true);
		}
		public override DAO GetDAO(string name, bool cloneDataSource) 
		{
			if (daoConf==null || !daoConf.ContainsKey(name)) throw new DAONotFoundException(name);
			// Split at the first comma: "Ns.UserDAO,App.Data" gives class "Ns.UserDAO" and
			// assembly "App.Data"; an entry without a comma makes Substring throw.
			String className = ((String)daoConf[name]).Substring(0,((String)daoConf[name]).IndexOf(","));
			String assemblyName = ((String)daoConf[name]).Substring(((String)daoConf[name]).IndexOf(",")+1);
			return base.GetDAO(className,assemblyName,cloneDataSource);
		}
	}
}
