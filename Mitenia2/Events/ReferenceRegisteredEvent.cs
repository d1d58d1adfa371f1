/*
 * Debug-priority event with an empty session id and IP and a zero center and client type. Its
 * message names the object whose reference was registered.
 */
using NLog;
using DAL;
using Mitenia2.Enums;
using Mitenia2Common;

namespace Mitenia2.Events
{
	/// <summary>
	/// Summary description for ReferenceRegisteredEvent.
	/// </summary>
	public class ReferenceRegisteredEvent : AbstractEvent
	{
        private string referenceOf;

		public ReferenceRegisteredEvent(string src, string referenceOf) : base(src, (int)MiteniaEventTypes.ReferenceRegistered, "", 0, 0, "")
		{	
			this.prio = PRIO_DEBUG;
            this.referenceOf = referenceOf;
		}
		
		public override string ToMessage()
		{
			return "Reference of " + this.referenceOf + " registered.";
		}
	}
}
