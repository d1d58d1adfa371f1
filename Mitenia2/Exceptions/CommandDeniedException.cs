/*
 * Exception that carries the refused command along with the reason and center id kept by the base
 * exception.
 */
using Framework;

namespace Mitenia2.Exceptions
{
	public class CommandDeniedException : Mitenia2Exception
	{
        private Command cmd;

        public Command Cmd { get { return this.cmd; } }

        public CommandDeniedException(string reason, int centerId, Command cmd) : base(reason, centerId)
        {
            this.cmd = cmd;
        }
	}
}
