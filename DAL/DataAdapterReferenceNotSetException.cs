/*
 * Thrown by RDBMSDAO when a load or save finds no main adapter.
 */
using System;

namespace DAL
{
	public class DataAdapterReferenceNotSetException : Exception
	{
		public DataAdapterReferenceNotSetException() : base("Hiba! A DAO DataAdapter-je null!")
		{
		}
	}
}
