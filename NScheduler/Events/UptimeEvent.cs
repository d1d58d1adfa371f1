/*
 * Wraps an uptime string, already formatted by the caller, in a notice-priority log event whose
 * message prefixes it with "Uptime: ".
 */
using NLog;
using Mitenia2.Enums;

namespace NScheduler.Events
{
    /// <summary>
    /// Log event carrying an already formatted uptime string.
    /// </summary>
    public class UptimeEvent : AbstractEvent
    {
        string howMuch;

        public UptimeEvent(string src, string upTime)
            : base(src, (int)MiteniaEventTypes.UPTIME, "", 0, 0, "")
        {
            this.prio = PRIO_NOTICE;
            howMuch = upTime;
        }
        public override string ToMessage()
        {
            // The text is used exactly as passed in, e.g. "1 days, 03:05" becomes "Uptime: 1 days,
            // 03:05".
            return "Uptime: " + howMuch;
        }
    }
}
