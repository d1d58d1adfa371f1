using System;

namespace Framework
{
	/// <summary>
	/// Summary description for CommandNotHandled.
	/// </summary>
	public class CommandNotHandledException : System.Exception
	{
		private Command cmd;

		/// <summary>
		/// Thrown by AbstractControl.DoCommand when the command passes every control without being
		/// handled, or when there is no control list.
		/// </summary>
		public CommandNotHandledException(Command cmd)
		{
			this.cmd = cmd;
		}
	}
}
