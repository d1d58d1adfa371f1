/*
 * Signals a DAO name missing from configuration, naming it in the message.
 */
using System;

namespace DAL
{
	public class DAONotFoundException : Exception
	{
		public DAONotFoundException(String daoName) : base("Nem találhatóak a DAO beállításai: "+daoName)
		{
		}
	}
}
