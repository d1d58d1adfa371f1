/*
 * The message is METHOD_NOT_SUPPORTED followed directly by the method name, with no separator
 * added.
 */
using System;

namespace Framework
{
	/// <summary>
	/// Summary description for MethodNotSupportedException.
	/// </summary>
	public class MethodNotSupportedException : System.Exception
	{
		public const string METHOD_NOT_SUPPORTED 
			= "A metódus nem támogatott: ";

		public MethodNotSupportedException(string methodName)
			: base(METHOD_NOT_SUPPORTED + methodName)
		{
		}
	}
}
