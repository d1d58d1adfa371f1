using System;

namespace Framework
{
	public class ControlNotFoundException : System.Exception
	{
		public const string CONTROL_CONFIG_NOT_FOUND 
			= "A kért control konfigurációs beállításai hiányoznak";
		public const string CONTROL_NEW_FAILED 
			= "A control példányosítása sikertelen";

		/// <summary>
		/// The message is "msg: controlName". ControlFactory passes these constants.
		/// </summary>
		public ControlNotFoundException(string msg, string controlName)
			: base(msg + ": " + controlName)
		{
		}
	}
}
