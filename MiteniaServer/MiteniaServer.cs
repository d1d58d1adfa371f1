/*
 * Runs as a Windows service that builds three controls from configuration and drives them by named
 * commands across the service lifecycle. OnStart calls Init, which reads the framework
 * configuration sections and creates the log, scheduler and listener controls. It then logs a
 * start event, hands the log control to the scheduler, loads and starts jobs, and does the same
 * for the listener. OnStop works in reverse, listener first, then scheduler, then a stop event.
 * The control fields are shared state set by Init, and every other method relies on Init having
 * run.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;

using Framework;
using DAL;
using DAL.ConfigHandlers;

namespace MiteniaServer
{
    public class MiteniaServer : ServiceBase
    {
        /// <summary>
        /// Its log and source names match those that ProjectInstaller registers for the event log.
        /// </summary>
        private EventLog Mitenia2Log;
        /// <summary>
        /// Assembly version string, set in OnStart and carried by every server event built here:
        /// start, stop and the job registration warning.
        /// </summary>
        private string versionNumber;
        /// <summary>
        /// The three controls come from the control factory in Init, and the log control also
        /// receives every server event through Update.
        /// </summary>
        private AbstractControl logControl;
        private AbstractControl schedControl;
        private AbstractControl iserverControl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Mitenia2Log = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.Mitenia2Log)).BeginInit();
            // 
            // Mitenia2Log
            // 
            this.Mitenia2Log.Log = "Mitenia2Log";
            this.Mitenia2Log.Source = "Mitenia2Service";
            // 
            // MiteniaServer
            // 
            this.ServiceName = "MiteniaServer";
            ((System.ComponentModel.ISupportInitialize)(this.Mitenia2Log)).EndInit();

        }

        private System.ComponentModel.IContainer components = null;

        public MiteniaServer()
        {
            InitializeComponent();            
        }

        private void Init()
        {
            DbServerSettingsSectionHandler dsSettings = (DbServerSettingsSectionHandler)System.Configuration.ConfigurationManager.GetSection("FrameworkConfigSectionGroup/DbServerSettings");
            // The section path is built from the database type, so a Type of "X" reads
            // ".../DAOFactorySettingsGroup/XDAOFactorySettings"; if the DbServerSettings section
            // is missing, dsSettings is null and this line throws.
            Hashtable daoSettings = (Hashtable)System.Configuration.ConfigurationManager.GetSection("FrameworkConfigSectionGroup/DAOFactorySettingsGroup/" + dsSettings.Type + "DAOFactorySettings");
            Hashtable modelSettings = (Hashtable)System.Configuration.ConfigurationManager.GetSection("FrameworkConfigSectionGroup/ModelFactorySettings");
            Hashtable cFactorySettings = (Hashtable)System.Configuration.ConfigurationManager.GetSection("FrameworkConfigSectionGroup/ControlFactorySettings");
            Hashtable cModelSettings = (Hashtable)System.Configuration.ConfigurationManager.GetSection("FrameworkConfigSectionGroup/ControlModelSettings");

            RDBMSDataSource ds = new RDBMSDataSource(dsSettings);            
            ControlFactory cFactory = new ControlFactory(cFactorySettings, cModelSettings);
            ModelFactory mFactory = new ModelFactory(modelSettings);
            // The DAO factory is looked up by the type name "DAL.RDBMSDAOFactory" and gets the
            // data source and settings read above.
            DAOFactory daoFactory = DAOFactory.GetInstance("DAL.RDBMSDAOFactory", ds, daoSettings, "DAL");

            // The log control is created and initialised first, and StartScheduler and
            // StartIServerControl later pass this same instance to the other two controls.
            logControl = cFactory.GetInstance("NLogControl", daoFactory, mFactory);
            logControl.Init();

            schedControl = cFactory.GetInstance("SchedulerControl", daoFactory, mFactory);
            schedControl.Init();

            iserverControl = cFactory.GetInstance("IServerControl", daoFactory, mFactory);
            iserverControl.Init();
        }

        private void StartScheduler()
        {
            Hashtable cmdParameters;
            Command cmd;
            MiteniaServerEvent ev;

            cmdParameters = new Hashtable();
            cmdParameters.Add("LogControl_ref", logControl);
            // The log control is registered with the scheduler before any jobs are loaded or
            // started.
            cmd = new Command(Assembly.GetExecutingAssembly(), CommandType.HandlerClass, "Job_RegisterLogControl", cmdParameters);
            schedControl.DoCommand(cmd);

            cmd = new Command(Assembly.GetExecutingAssembly(), CommandType.HandlerClass, "Job_LoadJobsFromConfig", null);
            schedControl.DoCommand(cmd);
            // Result must be a bool after this command, since a null result throws on unboxing.
            // The scheduler starts even when loading reports an error; the warning event is
            // logged only then.
            if (!(bool)cmd.Result)
            {
                // Event code 0 is paired with the version string, in the same form as the start
                // and stop events.
                ev = new MiteniaServerEvent("Mitenia2Server", Mitenia2.Enums.MiteniaEventTypes.JobRegistrationWarning, 0, versionNumber);
                logControl.Update(ev);
            }

            cmd = new Command(Assembly.GetExecutingAssembly(), CommandType.HandlerClass, "Job_StartScheduler", null);
            schedControl.DoCommand(cmd);
        }

        private void StopScheduler()
        {
            Command cmd = new Command(Assembly.GetExecutingAssembly(), CommandType.HandlerClass, "Job_StopScheduler", null);
            schedControl.DoCommand(cmd);
        }

        private void StartIServerControl()
        {
            Command cmd;
            Hashtable cmdParameters;

            cmdParameters = new Hashtable();
            cmdParameters.Add("LogControl_ref", logControl);
            // The listener gets the same log control reference, under the same "LogControl_ref"
            // key the scheduler uses.
            cmd = new Command(Assembly.GetExecutingAssembly(), CommandType.HandlerClass, "IS_RegisterLogControl", cmdParameters);
            iserverControl.DoCommand(cmd);

            cmd = new Command(Assembly.GetExecutingAssembly(), CommandType.HandlerClass, "IS_StartListener", null);
            iserverControl.DoCommand(cmd);
        }

        private void StopIServerControl()
        {
            Command cmd;

            cmd = new Command(Assembly.GetExecutingAssembly(), CommandType.HandlerClass, "IS_StopListener", null);
            iserverControl.DoCommand(cmd);
            // Stopping the listener comes before shutting down its control.
            cmd = new Command(Assembly.GetExecutingAssembly(), CommandType.HandlerClass, "IS_Shutdown", null);
            iserverControl.DoCommand(cmd);
        }

        protected override void OnStart(string[] args)
        {
            Init();

            // The version is read after Init but before any event is built, so the start event and
            // any job warning already carry it.
            versionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            MiteniaServerEvent ev = new MiteniaServerEvent("Mitenia2Server", Mitenia2.Enums.MiteniaEventTypes.MiteniaServerStarted, 0, versionNumber);
            logControl.Update(ev);

            StartScheduler();
            StartIServerControl();
        }

        protected override void OnStop()
        {
            // The listener is stopped before the scheduler, and the stop event is logged last, so
            // the log control must still work after both have stopped.
            StopIServerControl();
            StopScheduler();

            MiteniaServerEvent ev = new MiteniaServerEvent("Mitenia2Server", Mitenia2.Enums.MiteniaEventTypes.MiteniaServerStopped, 0, versionNumber);
            logControl.Update(ev);
        }

        /// <summary>
        /// The service control manager passes custom command numbers, which Windows limits to 128
        /// through 255 for services; the switch has no default, so any value but 128 is ignored.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            Command cmd;

            // 128 -> check command queue
            switch (command)
            {
                case 128:
                    cmd = new Command(Assembly.GetExecutingAssembly(), CommandType.HandlerClass, "IS_Check_CommandQueue", null);
                    iserverControl.DoCommand(cmd);
                    break;
            }
        }
    }
}
