/*
 * Exception with a fixed message that is also exposed as a public constant.
 */
using System;

namespace DAL
{
	public class DAOReferenceNotSetException : Exception 
	{
		public DAOReferenceNotSetException() : base(DAO_REFERNCE_NOT_SET_EXCEPTION)
		{	}
		public const string DAO_REFERNCE_NOT_SET_EXCEPTION = "Hiba! A DAO nincs példányosítva!";
	}
}
