/*
 * Reports progress of bulk scheduler actions with a count: the event type picks both the log
 * priority and the message template, and howmany fills in the number.
 */
using NLog;
using Mitenia2.Enums;

namespace NScheduler.Events
{
    public class SchedulerControlEvent : AbstractEvent
    {
        int howMany;
        public SchedulerControlEvent(string src, MiteniaEventTypes type, int howmany)
            : base(src, (int)type, "", 0, 0, "")
        {
            // Priority by type: JOB_START and REGISTER_JOBS_STARTED are debug,
            // REGISTER_JOBS_FINISHED is notice, and JOBS_STARTED and all other types are info.
            switch ((MiteniaEventTypes)this.EventID)
            {
                case MiteniaEventTypes.JOB_START:
                case MiteniaEventTypes.REGISTER_JOBS_STARTED:
                    prio = PRIO_DEBUG;
                    break;
                case MiteniaEventTypes.JOBS_STARTED:
                    prio = PRIO_INFO;
                    break;
                case MiteniaEventTypes.REGISTER_JOBS_FINISHED:
                    prio = PRIO_NOTICE;
                    break;
                default:
                    prio = PRIO_INFO;
                    break;
            }
            // howMany is whatever count the caller passes, such as the number of configured jobs
            // or of schedulers that actually started.
            this.howMany = howmany;
        }
        public override string ToMessage()
        {
            // E.g. REGISTER_JOBS_FINISHED with 3 gives "3 job(s) registered"; a type not listed
            // here yields the fixed default text with no count.
            switch ((MiteniaEventTypes)this.EventID)
            {
                case MiteniaEventTypes.JOBS_STARTED:
                    return this.howMany.ToString() + " scheduler(s) started";
                case MiteniaEventTypes.JOB_START:
                    return "Starting " + this.howMany.ToString() + " scheduler(s)...";
                case MiteniaEventTypes.JOB_STOP:
                    return "Stopping " + this.howMany.ToString() + " scheduler(s)...";
                case MiteniaEventTypes.JOBS_STOPPED:
                    return this.howMany.ToString() + " scheduler(s) stopped";
                case MiteniaEventTypes.REGISTER_JOBS_STARTED:
                    return "Registering " + this.howMany.ToString() + " job(s)...";
                case MiteniaEventTypes.REGISTER_JOBS_FINISHED:
                    return this.howMany.ToString() + " job(s) registered";
                default:
                    return "Unkown IServer Control event occured";
            }
        }
    }
}
