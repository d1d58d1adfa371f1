/*
 * Builds one TJobControl per entry of the JobSettings config section, sends start and stop
 * commands to each of them, and logs every step through a shared observer. Commands arrive through
 * BeforeDoCommand. Job_RegisterLogControl must come first, with a non-null observer, because the
 * load, start and stop paths all call Update on it directly. Job_LoadJobsFromConfig creates each
 * job by reflection and wraps it in a TJobControl. Job_StartScheduler and Job_StopScheduler then
 * send per-job commands and count the controls whose command result is true.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using DAL;
using Framework;
using Mitenia2.Events;
using Mitenia2.Enums;
using System.Configuration;
using NLog;
using NScheduler.Events;

namespace NScheduler
{
	public class SchedulerControl : AbstractControl
	{
        Framework.IObserver refLogControl; 
        List<TJobControl> jobs;
        Hashtable myConfig;

        #region Initialization
        public SchedulerControl(DAOFactory daoFactory, ModelFactory modelFactory, Hashtable controlModelSettings)
            : base(daoFactory, modelFactory, controlModelSettings) { }
		
        public override void Init()
        {
            base.Init();
            myConfig = (Hashtable)ConfigurationManager.GetSection("MiteniaConfigSectionGroup/MiteniaServerSectionGroup/JobSettings");
        }
        #endregion

        #region DoCommand
        public override bool BeforeDoCommand(Command cmd)
        {
            // Returns true and marks the command handled for the four names below; any other name
            // returns false untouched.
            switch (cmd.Cmd)
            {
                case "Job_RegisterLogControl":
                    this.RegisterLogControl((IObserver)cmd.Args["LogControl_ref"]);
                    cmd.SetHandled(this);
                    return true;
                case "Job_LoadJobsFromConfig":
                    // cmd.Result gets the bool from LoadJobsFromConfig, which is true only when
                    // every config entry became a job.
                    cmd.Result = LoadJobsFromConfig();
                    cmd.SetHandled(this);
                    return true;
                case "Job_StartScheduler":
                    this.StartSchedulers();
                    cmd.SetHandled(this);
                    return true;
                case "Job_StopScheduler":
                    this.StopSchedulers();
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

        private bool LoadJobsFromConfig()
        {
            IJob j = null;
            bool returnValue = true;
            TJobControl tJobControl;
            SchedulerControlEvent e;
            int count=0;
            // Replaces any list from an earlier load, after stopping those controls' threads.
            if (this.jobs != null) this.StopSchedulers();
            // Capacity is the entry count; the list holds only the entries that were created
            // successfully.
            this.jobs = new List<TJobControl>(this.myConfig.Count);
            e = new SchedulerControlEvent(this.ToString(), MiteniaEventTypes.REGISTER_JOBS_STARTED, myConfig.Count);
            this.refLogControl.Update(e);
            // Only the values are read, in Hashtable order; a failing entry is logged and the loop
            // continues.
            foreach (string s in myConfig.Values)
            {
                j = null;
                try
                {
                    //NScheduler.UptimeJob, NScheduler
                    string typeName = s.Substring(0, s.IndexOf(","));
                    // Text before the first comma is the type and text after it the assembly; with
                    // no comma, IndexOf gives -1, Substring throws, and the catch logs the error
                    // with j still null.
                    string assemblyName = s.Substring(s.IndexOf(",") + 1);
                    // CreateInstance returns null when the assembly has no such type, which is
                    // handled by the else branch; a type that is not an IJob makes the cast throw
                    // into the catch.
                    j = (IJob)Assembly.Load(assemblyName).CreateInstance(typeName);
                    if (j != null)
                    {
                        // The job gets the observer directly, and its TJobControl gets it again
                        // below through a Job_RegisterLogControl command.
                        j.LogControl = this.refLogControl;
                        tJobControl = new TJobControl(daoFactory, modelFactory, controlModelSettings);
                        tJobControl.Job = j;
                        // Job is set before Init, and Init creates the control's scheduler thread,
                        // which is not started here.
                        tJobControl.Init();
                        jobs.Add(tJobControl);
                        //set log control reference and initialize:
                        Hashtable args = new Hashtable();
                        args.Add("LogControl_ref", this.refLogControl);
                        Command c = new Command(this, CommandType.CODE, "Job_RegisterLogControl", args);
                        tJobControl.DoCommand(c);
                        count++;
                        JobRegisteredEvent e1 = new JobRegisteredEvent(this.ToString(), j, JobRegisteredEvent.RegisterResult.Success, "OK");
                        this.refLogControl.Update(e1);
                    }
                    else
                    {
                        JobRegisteredEvent e1 = new JobRegisteredEvent(this.ToString(), j, JobRegisteredEvent.RegisterResult.Error, "Cannot instanciate: " + typeName);
                        this.refLogControl.Update(e1);
                        returnValue = false;
                    }
                }
                catch (Exception ex)
                {
                    // j is null unless the job was made, so a failure before that reports "<unknown>".
                    JobRegisteredEvent e1 = new JobRegisteredEvent(this.ToString(), j, JobRegisteredEvent.RegisterResult.Error, ex.Message);
                    this.refLogControl.Update(e1);
                    returnValue = false;
                }
            }
            e = new SchedulerControlEvent(this.ToString(), MiteniaEventTypes.REGISTER_JOBS_FINISHED, count);
            this.refLogControl.Update(e);
            // E.g. three entries with one bad type name: count is 2 and the result is false.
            return returnValue;
        }

        private void StartSchedulers()
        {
            Command cmd;
            int count = 0;
            // jobs is created by LoadJobsFromConfig, so loading must come before starting.
            SchedulerControlEvent e = new SchedulerControlEvent(this.ToString(), MiteniaEventTypes.JOB_START, this.jobs.Count);
            this.refLogControl.Update(e);
            foreach (TJobControl tc in this.jobs)
            {
                cmd = new Command(this, CommandType.CODE, "Job_StartScheduler", null);
                tc.DoCommand(cmd);
                // Result is the bool set by the job control's StartScheduler, which is false when
                // its thread could not start.
                if ((bool)cmd.Result) count++;
            }
            e = new SchedulerControlEvent(this.ToString(), MiteniaEventTypes.JOBS_STARTED, count);
            this.refLogControl.Update(e);
        }

        private void StopSchedulers()
        {
            Command cmd;
            int count = 0;
            // Called by Job_StopScheduler, and by a repeated load before the list is replaced.
            SchedulerControlEvent e = new SchedulerControlEvent(this.ToString(), MiteniaEventTypes.JOB_STOP, this.jobs.Count);
            this.refLogControl.Update(e);
            foreach (TJobControl tc in this.jobs)
            {
                cmd = new Command(this, CommandType.CODE, "Job_StopScheduler", null);
                tc.DoCommand(cmd);
                // The job control's StopScheduler always returns true, so the logged stopped count
                // equals jobs.Count.
                if ((bool)cmd.Result) count++;
            }
            e = new SchedulerControlEvent(this.ToString(), MiteniaEventTypes.JOBS_STOPPED, count);
            this.refLogControl.Update(e);
        }

        #endregion
    }
}
