/*
 * Records the end of a job's scheduler thread, with the job name and a reason, as an info-priority
 * event with the SCHEDULER_STOP ID.
 */
using NLog;
using Mitenia2.Enums;

namespace NScheduler.Events
{
    public class SchedulerStopEvent : AbstractEvent
    {
        public enum SchedulerStopResult 
        {
            Success,
            Error
        }
        SchedulerStopResult result;
        string reason;
        IJob job;
        public SchedulerStopEvent(string src, SchedulerStopResult result, string reason, IJob job) 
            : base(src, (int)MiteniaEventTypes.SCHEDULER_STOP, "", 0, 0, "") 
        {
            this.prio = PRIO_INFO;
            this.result = result;
            this.reason = reason;
            this.job = job;
        }
        public override string ToMessage()
        {
            // E.g. Success for "UptimeJob" with reason r gives "UptimeJob scheduler stopped: r";
            // the scheduler thread in TJobControl raises it only with Success.
            switch (result)
            {
                case SchedulerStopResult.Success: return job.Name + " scheduler stopped: " + reason;
                case SchedulerStopResult.Error: return job.Name + " scheduler cannot be stopped: " + reason;
                default: return job.Name + " scheduler stop unknown event: " + reason;
            }
        }
    }
}
