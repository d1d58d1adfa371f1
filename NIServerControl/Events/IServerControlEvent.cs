/*
 * Log event for starting and stopping the agent TCP listener. It carries a success or error result
 * and a reason text, which ToMessage turns into a readable line. The event type becomes the base
 * event's numeric ID, and ToMessage switches on that ID.
 */
using System;
using NLog;
using Mitenia2.Enums;

namespace NIServerControl.Events
{
    public class IServerControlEvent : AbstractEvent
    {
        public enum EventResult
        {
            Success,
            Error
        };

        private EventResult result;
        private String reason;

        /// <summary>
        /// The event type goes to the base as the integer event ID. The other base arguments are
        /// left empty or zero, and priority is fixed to notice.
        /// </summary>
        public IServerControlEvent(String src,
             MiteniaEventTypes type,
             EventResult result, String reason)
            : base(src, (int)type, "", 0, 0, "")
        {
            prio = PRIO_NOTICE;
            this.result = result;
            this.reason = reason;
        }

        public override string ToMessage()
        {
            switch (this.EventID)
            {
                case (int)MiteniaEventTypes.ISControl_DoStartListener:        // Starting Listener
                    switch (result)
                    {
                        case EventResult.Success:
                            return "ISControl TCP listener started: " + reason;
                        case EventResult.Error:
                            return "ISControl TCP listener cannot be started: " + reason;
                    }
                    break;

                case (int)MiteniaEventTypes.ISControl_DoStopListener:         // Stopping Listener
                    switch (result)
                    {
                        case EventResult.Success:
                            return "ISControl TCP listener stopped: " + reason;
                        case EventResult.Error:
                            return "ISControl TCP listener cannot be stopped: " + reason;
                    }
                    break;
            }
            // Reached for any event ID other than the two listener types, and for a listener event
            // whose result is neither Success nor Error.
            return "ISControl TCP listener unknown event: " + reason;
        }
    }
}
