/*
 * Reports how long it has existed: it records its start time when created, becomes due during
 * second 0 of minute 41 of every hour, and logs the elapsed time as an UptimeEvent.
 */
using System;
using Mitenia2.Events;
using Mitenia2.Enums;
using NScheduler.Events;

namespace NScheduler
{
	/// <summary>
    /// Simple job to keep uptime
    /// </summary>
	public class UptimeJob : IJob
	{
		Framework.IObserver log;
        DateTime startTime;

        public UptimeJob()
        {
            this.startTime = DateTime.Now;
        }
        #region IJob Members
        public Framework.IObserver LogControl
        {
            set { this.log = value; }
        }
        public string Name
        {
            get { return "UptimeJob"; }
        }
        public bool OnSchedule(DateTime currentTime)
        {
            // E.g. 10:41:00.700 is due, but 10:41:01 is not.
            return currentTime.Minute == 41 && currentTime.Second == 0;
        }
        public void Execute()
        {
            // Days are whole elapsed days; hours and minutes are the remaining parts, padded to
            // two digits, e.g. 1 day 3 h 5 min gives "1 days, 03:05".
            String days = Math.Floor(DateTime.Now.Subtract(this.startTime).TotalDays).ToString();
            String hours = DateTime.Now.Subtract(this.startTime).Hours.ToString().PadLeft(2, '0');
            String minutes = DateTime.Now.Subtract(this.startTime).Minutes.ToString().PadLeft(2, '0');
            UptimeEvent e = new UptimeEvent(this.ToString(), days + " days, " + hours + ":" + minutes);
            log.Update(e);
        }
        #endregion
    }
}
