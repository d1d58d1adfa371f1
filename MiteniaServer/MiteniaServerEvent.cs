/*
 * Server lifecycle event whose priority and message both depend on its type. Start and stop are
 * notices that carry the version text, and job registration warnings are errors that leave the
 * version out. The base event gets an empty session id and IP and client type 0.
 */
using NLog;
using DAL;
using Mitenia2.Enums;
using Mitenia2Common;

namespace MiteniaServer
{
	/// <summary>
	/// Summary description for MiteniaServerEvent.
	/// </summary>
	public class MiteniaServerEvent: AbstractEvent
	{
        private string versionNumber;

        public MiteniaServerEvent(string src, MiteniaEventTypes type, int centerId, string version)
            : base(src, (int)type, "", centerId, 0, "")
        {
            // For any other type, prio is left as the base constructor set it.
            switch ((MiteniaEventTypes)EventID)
            {
                case MiteniaEventTypes.MiteniaServerStarted: prio = PRIO_NOTICE; break;
                case MiteniaEventTypes.MiteniaServerStopped: prio = PRIO_NOTICE; break;
                case MiteniaEventTypes.JobRegistrationWarning: prio = PRIO_ERR; break;
            }

            // The version is stored for every type, but only start and stop show it.
            this.versionNumber = version;
        }

        public override string ToMessage()
        {
            switch ((MiteniaEventTypes)EventID)
            {
                case MiteniaEventTypes.MiteniaServerStarted: return "Mitenia server started: " + this.versionNumber;
                case MiteniaEventTypes.MiteniaServerStopped: return "Mitenia server stopped: " + this.versionNumber;
                case MiteniaEventTypes.JobRegistrationWarning: return "Warning: one or more jobs' registration was unsuccessful!";
            }

            // Reached for any type not handled above, so an unexpected type still gives a message.
            return "Unknown Mitenia Server event occured.";
        }
	}
}
