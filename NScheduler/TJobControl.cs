/*
 * Drives one job on its own threads: a scheduler thread polls the job's OnSchedule about once a
 * second and, when it returns true, runs Execute on a separate run thread. At most one run thread
 * is alive at a time, so a due time that comes during a run is skipped. The owner sets Job, calls
 * Init, registers the log observer, and then sends Job_StartScheduler and later Job_StopScheduler,
 * which aborts and waits for the threads. Each phase is logged through the observer.
 */
using System;
using System.Collections;
using System.Threading;
using DAL;
using Framework;
using Mitenia2.Events;
using Mitenia2.Enums;
using NScheduler.Events;
using NLog;

namespace NScheduler
{
	public class TJobControl : AbstractControl
	{
        Framework.IObserver refLogControl;
        IJob job;
        /// <summary>
        /// schedThread is created once in Init; runThread is replaced each time a run starts.
        /// </summary>
        Thread schedThread, runThread;

        #region Properties
        public IJob Job
        {
            get { return this.job; }
            set { this.job = value; }
        }

        #endregion

        #region Initialization
        public TJobControl(DAOFactory daoFactory, ModelFactory modelFactory, Hashtable controlModelSettings)
            : base(daoFactory, modelFactory, controlModelSettings) { }

        public override void Init()
        {
            base.Init();
            // Created here but only started by Job_StartScheduler.
            this.schedThread = new Thread(TScheduler);
        }
        #endregion

        #region DoCommand
        public override bool BeforeDoCommand(Command cmd)
        {
            switch (cmd.Cmd)
            {
                case "Job_RegisterLogControl":
                    this.RegisterLogControl((IObserver)cmd.Args["LogControl_ref"]);
                    cmd.SetHandled(this);
                    return true;
                case "Job_StartScheduler":
                    // Result is true when the scheduler thread started, and false when Start
                    // threw.
                    cmd.Result = this.StartScheduler();
                    cmd.SetHandled(this);
                    return true;
                case "Job_StopScheduler":
                    cmd.Result = this.StopScheduler();
                    cmd.SetHandled(this);
                    return true;
            }
            return false;
        }
        #endregion

        #region private
        private void RegisterLogControl(IObserver log)
        {
            this.refLogControl = log;
            if (this.refLogControl != null)
            {
                ReferenceRegisteredEvent e = new ReferenceRegisteredEvent(this.ToString(), "LogControl");
                this.refLogControl.Update(e);
            }
        }

        private bool StartScheduler()
        {
            SchedulerStartEvent e;
            try
            {
                // Start throws if this thread was ever started before, even if it has since ended,
                // so a second Job_StartScheduler lands in the catch and reports Error with the
                // exception message.
                this.schedThread.Start();
                e = new SchedulerStartEvent(this.ToString(), SchedulerStartEvent.SchedulerStartResult.Success, "OK", this.job);
                this.refLogControl.Update(e);
                return true;
            }
            catch (Exception ex)
            {
                e = new SchedulerStartEvent(this.ToString(), SchedulerStartEvent.SchedulerStartResult.Error, ex.Message, this.job);
                this.refLogControl.Update(e);
                return false;
            }
        }
        /// <summary>
        /// Join waits until the ThreadAbortException handlers have logged. A thread that was never
        /// started is left alone. Always returns true.
        /// </summary>
        private bool StopScheduler()
        {
            if (this.schedThread != null && this.schedThread.IsAlive)
            {
                this.schedThread.Abort();
                this.schedThread.Join();
            }
            if (this.runThread != null)
            {
                this.runThread.Abort();
                this.runThread.Join();
            }
            return true;
        }
        private void TScheduler()
        {
            SchedulerStopEvent e;
            try
            {
                while (true)
                {
                    // OnSchedule gets the current local time on each pass.
                    if (this.job.OnSchedule(DateTime.Now))
                    {
                        // A new run thread is made only when none exists or the last one has
                        // ended; otherwise the due time is only written to the console.
                        if (this.runThread == null || !this.runThread.IsAlive)
                        {
                            this.runThread = new Thread(TRunJob);
                            // The job is passed as the thread argument; it is the same object held
                            // in this.job.
                            this.runThread.Start(this.job);
                            Console.WriteLine("Job started.");
                        }
                        else Console.WriteLine("Job not started, already running.");
                    }
                    // Polling is once per second, so a job's OnSchedule must stay true for about a
                    // whole second to be seen.
                    Thread.Sleep(1000);
                }
            }
            catch (ThreadAbortException ex)
            {
                // Reached through StopScheduler's Abort, since the loop has no exit; the stop is
                // logged as Success with the abort message.
                e = new SchedulerStopEvent(this.ToString(), SchedulerStopEvent.SchedulerStopResult.Success, ex.Message, this.job);
                this.refLogControl.Update(e);
            }
        }
        /// <summary>
        /// An exception of the job is logged as a failed finish, so it does not end the process.
        /// </summary>
        private void TRunJob(object j)
        {
            RunThreadEvent e;
            try
            {
                e = new RunThreadEvent(this.ToString(), MiteniaEventTypes.JOB_RUN, RunThreadEvent.EventResult.Success, "OK", this.job);
                this.refLogControl.Update(e);
                IJob myJob = (IJob)j;
                myJob.Execute();
                e = new RunThreadEvent(this.ToString(), MiteniaEventTypes.JOB_FINISHED, RunThreadEvent.EventResult.Success, "OK", this.job);
                this.refLogControl.Update(e);
            }
            catch (ThreadAbortException ex)
            {
                // An abort during Execute counts as a normal finish: JOB_FINISHED with Success and
                // the abort message.
                e = new RunThreadEvent(this.ToString(), MiteniaEventTypes.JOB_FINISHED, RunThreadEvent.EventResult.Success, ex.Message, this.job);
                this.refLogControl.Update(e);
            }
            catch (Exception ex)
            {
                // Other failures give JOB_FINISHED with Error, which the event renders as
                // "runthread cannot be stopped".
                e = new RunThreadEvent(this.ToString(), MiteniaEventTypes.JOB_FINISHED, RunThreadEvent.EventResult.Error, ex.Message, this.job);
                this.refLogControl.Update(e);
            }
        }
        #endregion
	}
}
