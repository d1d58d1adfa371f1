/*
 * Thrown by filtered loads when no filter adapter has been set at all.
 */
using System;

namespace DAL
{
	public class FilterDataAdapterReferenceNotSetException : Exception
	{
		public FilterDataAdapterReferenceNotSetException() : base("Hiba! A DAO FilterDataAdapter-je null!")
		{
			
		}
	}
}
