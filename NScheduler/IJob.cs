/*
 * Contract for a job: log target, name, time test and its work.
 */
using System;

namespace NScheduler
{
    public interface IJob
    {
        Framework.IObserver LogControl
        {
            set;
        }

        string Name{get;}
        bool OnSchedule(DateTime currentTime);
        void Execute();
    }
}
