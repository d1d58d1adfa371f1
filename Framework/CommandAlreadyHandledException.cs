using System;

namespace Framework
{
	/// <summary>
	/// Summary description for CommandAlreadyHandledException.
	/// </summary>
	public class CommandAlreadyHandledException : System.Exception
	{
		private Command cmd;

		/// <summary>
		/// Thrown by Command.SetHandled when a second handler tries to mark the command.
		/// </summary>
		public CommandAlreadyHandledException(Command cmd)
		{
			this.cmd = cmd;
		}
	}
}
