/*
 * Thrown by RDBMSDAO when main adapter commands or connections are incomplete.
 */
using System;

namespace DAL
{
	public class DataAdapterNotSetException : Exception
	{
		public DataAdapterNotSetException() : base ("A DAO DataApterje nincs megfelelően beállítva!")
		{
		}
	}
}
