/*
 * Records whether a job's scheduler thread could be started, with the job name and a reason, as an
 * info-priority event with the SCHEDULER_START ID.
 */
using NLog;
using Mitenia2.Enums;

namespace NScheduler.Events
{
	public class SchedulerStartEvent : AbstractEvent
	{
        public enum SchedulerStartResult 
        {
            Success,
            Error
        }
        SchedulerStartResult result;
        string reason;
        IJob job;
        public SchedulerStartEvent(string src, SchedulerStartResult result, string reason, IJob job) 
            : base(src, (int)MiteniaEventTypes.SCHEDULER_START, "", 0, 0, "") 
        {
            this.prio = PRIO_INFO;
            this.result = result;
            this.reason = reason;
            this.job = job;
        }
        public override string ToMessage()
        {
            // E.g. Success with "OK" for job "UptimeJob" gives "UptimeJob scheduler started: OK";
            // job must be non-null because its Name is read.
            switch (result)
            {
                case SchedulerStartResult.Success: return job.Name + " scheduler started: " + reason;
                case SchedulerStartResult.Error: return job.Name + " scheduler cannot be started: " + reason;
                default: return job.Name + " scheduler started unknown event: " + reason;
            }
        }
    }
}
