/*
 * Thrown by filtered loads when the filter adapter lacks command, connection or text.
 */
using System;

namespace DAL
{
	public class FilterDataAdapterNotSetException : Exception
	{
		public FilterDataAdapterNotSetException() : base("Hiba! A DAO FilterDataAdapter-je nincs megfelelően beállítva!")
		{
			
		}
	}
}
