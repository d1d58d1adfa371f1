using System.Collections;
using Framework;
using Mitenia2;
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
            Assert.Equal(2, cmd.Route.Count);
        }

        [Fact]
        public void SecondHandlerIsRefused()
        {
            Command cmd = new Command(this, CommandType.ControlCommand, "X", null);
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

            Assert.Throws<ControlNotFoundException>(() => controls.GetInstance("Unknown", null, models));
            Assert.Throws<ControlNotFoundException>(() => controls.GetInstance("Missing", null, models));
            Assert.Throws<ModelNotFoundException>(() => models.GetInstance("Unknown", null));
        }

        [Fact]
        public void ControlWithoutModelSettingCannotCreateItsModel()
        {
            NLog.NLogControl control = new NLog.NLogControl(null, new ModelFactory(new Hashtable()), new Hashtable());
            Assert.Throws<ControlModelAssignmentNotFoundException>(() => control.Init());
        }
    }
}
