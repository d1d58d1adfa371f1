/*
 * Carries the outcome of one job registration as an info-priority event with the JOB_ADDED event
 * ID, and turns the job name, outcome and reason into one log line.
 */
using NLog;
using Mitenia2.Enums;

namespace NScheduler.Events
{
	public class JobRegisteredEvent : AbstractEvent
	{
        public enum RegisterResult
        {
            Success,
            Error
        }
        RegisterResult result;
        string reason;
        IJob job;
        public JobRegisteredEvent(string src, IJob job, RegisterResult result, string reason)
            : base(src, (int)MiteniaEventTypes.JOB_ADDED, "", 0, 0, "")
        {
            this.prio = PRIO_INFO;
            this.job = job;
            this.result = result;
            this.reason = reason;
        }
        public override string ToMessage()
        {
            string jobName;
            // A null job, as when loading failed before an instance existed, shows as "<unknown>";
            // e.g. null, Error and "Bad type" give "<unknown> not registered: Bad type".
            if (job == null) jobName = "<unknown>"; else jobName=job.Name;
            switch (result)
            {
                case RegisterResult.Success: return jobName + " registered: " + reason;
                case RegisterResult.Error: return jobName + " not registered: " + reason;
                default: return jobName + " registration unkown event: " + reason;
            }
        }
    }
}
