/*
 * Tests the command framework: NMainControl passing a command through the controls that
 * ControlFactory builds until one handles it, a scheduler job control logging a failed run, the
 * rule that a command takes one handler, and the errors of the control and model factories.
 * RecordingObserver stands in for a log control and keeps each event it receives, so tests can
 * read the messages. The assembly attribute below turns off parallel test runs for the whole test
 * assembly.
 */
using System;
using System.Collections;
using System.Threading;
using Framework;
using Mitenia2;
using NScheduler;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class FrameworkTests
    {
        class RecordingObserver : IObserver
        {
            public ArrayList Seen = new ArrayList();
            public void Update() { }
            public void Update(object args) { Seen.Add(args); }
        }

        /// <summary>
        /// Only SchedulerControl is configured, as a "type,assembly" string; InitControls builds it
        /// from that entry.
        /// </summary>
        static NMainControl MainControl()
        {
            Hashtable controls = new Hashtable();
            controls["SchedulerControl"] = "NScheduler.SchedulerControl,NScheduler";
            NMainControl main = NMainControl.GetInstance(null, new ModelFactory(new Hashtable()),
                new ControlFactory(controls, new Hashtable()), null);
            main.InitControls();
            return main;
        }

        [Fact]
        public void CommandGoesRoundTheControlsUntilOneHandlesIt()
        {
            NMainControl main = MainControl();
            RecordingObserver log = new RecordingObserver();
            Hashtable args = new Hashtable();
            args["LogControl_ref"] = log;
            // Job_RegisterLogControl carries the observer under LogControl_ref; the scheduler
            // control handles it and logs a confirmation to that observer.
            Command cmd = new Command(this, CommandType.HandlerClass, "Job_RegisterLogControl", args);

            main.DoCommand(cmd);

            Assert.True(cmd.Handled);
            Assert.Equal("NScheduler.SchedulerControl", cmd.HandledBy.ToString());
            Assert.Equal("Reference of LogControl registered.", ((NLog.AbstractEvent)log.Seen[0]).ToMessage());
        }

        [Fact]
        public void UnknownCommandEndsInCommandNotHandled()
        {
            NMainControl main = MainControl();
            Command cmd = new Command(this, CommandType.ModelCommand, "No_Such_Command", null);

            Assert.Throws<CommandNotHandledException>(() => main.DoCommand(cmd));
            // The command passes two stops on its route before the unhandled exception is thrown.
            Assert.Equal(2, cmd.Route.Count);
        }

        /// <summary>
        /// Always on schedule; Execute signals Ran before throwing, so the test knows the run
        /// happened.
        /// </summary>
        class FailingJob : IJob
        {
            public readonly ManualResetEvent Ran = new ManualResetEvent(false);
            public IObserver LogControl { set { } }
            public string Name { get { return "FailingJob"; } }
            public bool OnSchedule(DateTime currentTime) { return true; }
            public void Execute() { Ran.Set(); throw new InvalidOperationException("job failed"); }
        }

        [Fact]
        public void JobThatThrowsIsLoggedAsAFailedRun()
        {
            FailingJob job = new FailingJob();
            TJobControl control = new TJobControl(null, null, null);
            control.Job = job;
            control.Init();
            RecordingObserver log = new RecordingObserver();
            Hashtable args = new Hashtable();
            args["LogControl_ref"] = log;
            control.DoCommand(new Command(this, CommandType.HandlerClass, "Job_RegisterLogControl", args));
            control.DoCommand(new Command(this, CommandType.HandlerClass, "Job_StartScheduler", null));
            // Waits up to five seconds for the scheduler thread to run the job.
            Assert.True(job.Ran.WaitOne(5000));
            // The run thread logs the failure just after Execute throws.
            Thread.Sleep(200);
            control.DoCommand(new Command(this, CommandType.HandlerClass, "Job_StopScheduler", null));

            // The logged failure text ends with the exception's message, "job failed".
            Assert.Contains(log.Seen.ToArray(), e => ((NLog.AbstractEvent)e).ToMessage() == "FailingJob runthread cannot be stopped: job failed");
        }

        [Fact]
        public void SecondHandlerIsRefused()
        {
            Command cmd = new Command(this, CommandType.ControlCommand, "X", null);
            // A command takes one handler: a second SetHandled throws even when it names the same
            // handler.
            cmd.SetHandled(this);
            Assert.Throws<CommandAlreadyHandledException>(() => cmd.SetHandled(this));
        }

        [Fact]
        public void FactoriesRejectUnknownAndUnloadableNames()
        {
            Hashtable conf = new Hashtable();
            conf["Missing"] = "NScheduler.NoSuchControl,NScheduler";
            ControlFactory controls = new ControlFactory(conf, null);
            ModelFactory models = new ModelFactory(conf);

            // "Unknown" has no entry at all, while "Missing" has one whose type cannot load; both
            // end in ControlNotFoundException.
            Assert.Throws<ControlNotFoundException>(() => controls.GetInstance("Unknown", null, models));
            Assert.Throws<ControlNotFoundException>(() => controls.GetInstance("Missing", null, models));
            Assert.Throws<ModelNotFoundException>(() => models.GetInstance("Unknown", null));
        }

        [Fact]
        public void ControlWithoutModelSettingCannotCreateItsModel()
        {
            NLog.NLogControl control = new NLog.NLogControl(null, new ModelFactory(new Hashtable()), new Hashtable());
            // The settings table is empty, so Init finds no model assigned to the control and
            // throws.
            Assert.Throws<ControlModelAssignmentNotFoundException>(() => control.Init());
        }
    }
}
