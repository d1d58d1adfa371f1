/*
 * Describes the start or finish of a job's run thread, always at info priority: the event ID
 * passed in chooses start or stop wording, and the result chooses success or failure text.
 */
using NLog;
using Mitenia2.Enums;

namespace NScheduler.Events
{
	public class RunThreadEvent : AbstractEvent
	{
        public enum EventResult 
        {
            Success,
            Error
        }
        EventResult result;
        string reason;
        IJob job;
        /// <summary>
        /// type is stored as the event ID and read back in ToMessage; only JOB_RUN and JOB_FINISHED
        /// get their own wording.
        /// </summary>
        public RunThreadEvent(string src, MiteniaEventTypes type, EventResult result, string reason, IJob job) 
            : base(src, (int)type, "", 0, 0, "") 
        {
            this.prio = PRIO_INFO;
            this.result = result;
            this.reason = reason;
            this.job = job;
        }
        public override string ToMessage()
        {
            // For example, JOB_FINISHED with Error and reason "boom" for job "UptimeJob" gives
            // "UptimeJob runthread cannot be stopped: boom".
            switch ((MiteniaEventTypes)base.EventID)
            {
                case MiteniaEventTypes.JOB_RUN:
                    switch (result)
                    {
                        case EventResult.Success: return job.Name + " runthread started: " + reason;
                        case EventResult.Error: return job.Name + " runthread cannot be started: " + reason;
                        default: return job.Name + " runthread start unknown event: " + reason;
                    }
                case MiteniaEventTypes.JOB_FINISHED:
                    switch (result)
                    {
                        case EventResult.Success: return job.Name + " runthread stopped: " + reason;
                        case EventResult.Error: return job.Name + " runthread cannot be stopped: " + reason;
                        default: return job.Name + " runthread stop unknown event: " + reason;
                    }
            }
            // Any other event ID falls through to this generic text.
            return job.Name + " runthread unknown event type: " + reason;
        }
    }
}
