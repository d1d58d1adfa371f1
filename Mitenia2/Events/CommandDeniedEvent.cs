/*
 * Records that a command was refused, at info priority. The base event takes the session id,
 * center, client type and IP from the dispatcher, and ToMessage quotes the command name and the
 * reason.
 */
using NLog;
using DAL;
using Mitenia2.Enums;
using Mitenia2Common;
using Framework;
using Mitenia2;

namespace Mitenia2.Events
{
	public class CommandDeniedEvent : AbstractEvent
	{
        private Command cmd;
		private string reason;
        private SessionDispatcher session;

		/// <summary>
		/// session is read before the body runs, so it must not be null.
		/// </summary>
		public CommandDeniedEvent(string src, SessionDispatcher session, string reason, Command cmd) : base(src, (int)MiteniaEventTypes.CommandDenied, session.SessionId, session.CenterID, session.ClientType, session.IpAddress)
		{	
			this.reason = reason;
            this.prio = PRIO_INFO;
            this.cmd = cmd;
            this.session = session;
		}
		
		public override string ToMessage()
		{
			return "Command '" + this.cmd.Cmd + "' denied, because of '" + this.reason + "'.";
		}
	}
}
