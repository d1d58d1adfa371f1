/*
 * Log event for one agent connection, carrying an outcome and a free-text reason that ToMessage
 * prefixes according to the event type.
 */
using Mitenia2.Enums;

namespace NIServerControl.Events
{
	/// <summary>
	/// Event representing an event in the TAgentModel
	/// </summary>
	public class TAgentModelEvent : NLog.AbstractEvent
	{
		public enum EventResult { Success, Error }

		private EventResult result;
		private string reason;

		/// <summary>
		/// Chains to the other constructor with prio 0 and then overwrites the priority by event
		/// type; a shutdown logs as an error only when its result is Error, otherwise as a notice.
		/// </summary>
		public TAgentModelEvent(string src, MiteniaEventTypes type, int centerId, EventResult result, string reason, string ipAddress)
			: this(src, type, centerId, result, reason, ipAddress, 0)
		{
			switch (type)
			{
				case MiteniaEventTypes.IS_AGENT_STATE_CHANGE: this.prio = PRIO_DEBUG; break;
				case MiteniaEventTypes.IS_STATE_CHANGE: this.prio = PRIO_INFO; break;
				case MiteniaEventTypes.IS_STARTUP: this.prio = PRIO_NOTICE; break;
				case MiteniaEventTypes.IS_SHUTDOWN: this.prio = result == EventResult.Error ? PRIO_ERR : PRIO_NOTICE; break;
				default: this.prio = PRIO_INFO; break;
			}
		}

		/// <summary>
		/// Takes the priority as given, for callers that override the per-type choice, such as an
		/// aborted thread logged at debug.
		/// </summary>
		public TAgentModelEvent(string src, MiteniaEventTypes type, int centerId, EventResult result, string reason, string ipAddress, short prio)
			: base(src, (int)type, "", centerId, 0, ipAddress)
		{
			this.prio = prio;
			this.result = result;
			this.reason = reason;
		}
		override public string ToMessage()
		{
			switch ((MiteniaEventTypes)EventID)
			{
				// Agent state-change events already carry their full text, for example a sent
				// command, so no prefix is added.
				case MiteniaEventTypes.IS_AGENT_STATE_CHANGE: return this.reason;
				case MiteniaEventTypes.IS_STARTUP:
					return "Agent: " + this.reason;
					
				case MiteniaEventTypes.IS_SHUTDOWN: 
					// A shutdown whose result holds neither named value breaks out here and gets
					// the unknown-event text below.
					switch (this.result)
					{
						case EventResult.Error: return "Connection aborted: " + this.reason;
						case EventResult.Success: return "Connection closed: " + this.reason;
					} break;
				case MiteniaEventTypes.IS_STATE_CHANGE: return "Connection state changed: " + this.reason;
			}
			return "TAgentModel unknown event: " + this.reason;
		}
	}
}
