/*
 * AbstractControl.CreateModel raises this when its settings are null or have no entry for the
 * control. The message is the constant, then ": ", then the control name.
 */
using System;

namespace Framework
{
	/// <summary>
	/// Summary description for ControlModelAssignmentNotFound.
	/// </summary>
	public class ControlModelAssignmentNotFoundException : System.Exception
	{
		public const string CONTROL_MODEL_CONFIG_NOT_FOUND 
			= "A control-hoz nincs model rendelve a konfigurációs állományban.";
		public const string CONTROL_SETTINGS_NULL
			= "A control-model beállítások hiányoznak (null). Konfig fájlban meg van adva?";

		public ControlModelAssignmentNotFoundException(string msg, string controlName)
			: base(msg + ": " +  controlName)
		{
		}
	}
}
