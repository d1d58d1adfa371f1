/*
 * Log event for the server side of the model; every instance logs at debug priority, and its
 * message names a received ping or, for any other type, an unknown event, with the reason
 * appended.
 */
using Mitenia2.Enums;

namespace NIServerControl.Events
{
	/// <summary>
	/// Event representing an event in the NIServerModel
	/// </summary>
	public class IServerEvent : NLog.AbstractEvent
	{
		private string reason;

		public IServerEvent(string src, MiteniaEventTypes type, int centerId, string reason, string ipAddress)
			: base(src, (int)type, "", centerId, 0, ipAddress)
		{
			this.prio = PRIO_DEBUG;
			this.reason = reason;
		}
		override public string ToMessage()
		{
			switch ((MiteniaEventTypes)EventID)
			{
				case MiteniaEventTypes.IS_PING_RECEIVED: return "IServer ping received: " + this.reason;
				default: return "IServer unknown event: " + this.reason;
			}
		}
	}
}
