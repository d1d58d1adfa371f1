/*
 * Routes logging commands to up to three sinks, each switched on by the LogSettings section: a
 * tLogEntry row saved through the DAO, the Windows event log and the console. Init must run first,
 * because it loads the settings, builds the helper models and binds the event log. BeforeDoCommand
 * chooses the event or exception overload, and both hold one static lock while writing. Failures
 * fall through in order: a SQL error goes to the event log, an event-log error goes to the
 * console, and a console error is dropped.
 */
using System;
using System.Data;
using System.Diagnostics;
using Framework;
using System.Configuration;
using DAL;


namespace NLog
{
    public class LogEntryModel : AbstractModel
    {
        const int EVENTID_EXCEPTION = 2;
        /// <summary>
        /// Because the lock is static, all instances share it, so no two log writes in the process
        /// overlap.
        /// </summary>
        private static object lockVar = new Object();
        LogConfigHandler logSettings;
        ServerSettingsModel serverSettingsModel;
        LogEntryTypeModel entryTypeModel;
        EventLog eLog;

        public LogEntryModel(DAOFactory daoFactory, ModelFactory modelFactory) : base(daoFactory, modelFactory)
        {
            eLog = new EventLog();
        }

        #region AbstractModel Members

        public override void Init()
        {
            // Assigned before base.Init() so the DAO is already in place when the base
            // initialisation runs.
            dao = daoFactory.GetDAO("LogEntryDAO");
            base.Init();

            // GetSection returns null when the section is absent, and the next read of logSettings
            // then throws.
            logSettings = (LogConfigHandler)ConfigurationManager.GetSection(
                "MiteniaConfigSectionGroup/LogSettings");

            serverSettingsModel = new ServerSettingsModel(daoFactory, modelFactory);
            serverSettingsModel.Init();

            entryTypeModel = new LogEntryTypeModel(daoFactory, modelFactory);
            entryTypeModel.Init();

            // EventLog
            if (logSettings.EventLog > 0) {
                // BeginInit and EndInit apply Log and Source together; the event log is bound only
                // when EventLog is above zero.
                eLog.BeginInit();
                eLog.Log = logSettings.LogName;
                eLog.Source = logSettings.LogSource;
                eLog.EndInit();
            }
        }

        public override void Load()
        {
            // Clearing first makes the load replace the existing type rows instead of merging with
            // them.
            entryTypeModel.Table.Clear();
            entryTypeModel.Load();
        }

        public override void FilteredLoad(string filterExpr)
        {
            Table.Clear();
            base.FilteredLoad(filterExpr);
        }

        protected override void TableChanged()
        {
            // Points the type model at the tLogEntryType table of the same LogDS, so both models
            // share one dataset; the cast throws if Table belongs to any other kind of DataSet.
            entryTypeModel.Table = ((LogDS) Table.DataSet).tLogEntryType;
        }

        public override bool BeforeDoCommand(Command cmd)
        {
            switch(cmd.Cmd) {
                case "NLog_Exception":
                    this.Log((Exception) cmd.Args["exception"]);
                    // Marks the command as handled by this model; any other command name falls
                    // through and returns false.
                    cmd.SetHandled(this); 
                    return true;

                case "NLog_Log":
                    this.Log((AbstractEvent) cmd.Args["event"]);
                    cmd.SetHandled(this); 
                    return true;
            }

            return false;
        }
        #endregion

        #region Logging

        private void Log(AbstractEvent e) 
        {
            lock(lockVar) {
                LogSQL(e.EventID, e.Source, e.ToMessage(), e.SessionID, e.Priority,
                    e.IpAddress, e.CenterID, e.ClientType);

                // Normal messages need exactly 1 here, but LogEventLog writes for any value above
                // zero. So with EventLog=2, an event skips this branch, yet a failed SQL save is
                // still written to the event log.
                if (logSettings.EventLog == 1)
                    LogEventLog(e.ToMessage(), EventLogEntryType.Information);
    			
                if (logSettings.ConsoleLog == 1)
                    System.Console.WriteLine(EventToString(e));
            }
        }

        private void Log(Exception e)
        {
            lock(lockVar) {
                // Exceptions are logged with event type 2, error priority, an empty session and
                // IP, and -1 for both center and client type.
                LogSQL(EVENTID_EXCEPTION, e.Source, e.ToString(), "", AbstractEvent.PRIO_ERR,
                    "", -1, -1);

                if (logSettings.EventLog == 1)
                    LogEventLog(e.ToString(), EventLogEntryType.Warning);

                if (logSettings.ConsoleLog == 1)
                    System.Console.WriteLine(ExceptionToString(e));
            }
        }

        private void LogSQL(int eventId, string src, string msg, string sessionId, 
            short prio, string ipAddress, int centerId, int clientTypeId)
        {
            try {
                if (logSettings.SqlLog > 0) {
                    LogDS.tLogEntryRow row = ((LogDS.tLogEntryDataTable)Table).NewtLogEntryRow();
                    row.logentry_logentrytype_UniId = eventId;
                    row.logentry_Source = src;
                    row.logentry_Message = msg;
                    row.logentry_SessionId = sessionId;
                    row.logentry_Priority = prio;
                    row.logentry_IpAddress = ipAddress;
                    row.logentry_center_UniId = centerId;
                    row.logentry_clienttype_UniId = clientTypeId;
                    Table.Rows.Add(row);
                    // The row is saved and then cleared from Table, so each call sends only the
                    // one new row.
                    dao.Save();
                    Table.Clear();
                }
            }
            catch (Exception e) {
                LogEventLog(e.ToString(), EventLogEntryType.Warning);
            }
        }

        private void LogEventLog(string msg, EventLogEntryType type) {
            try {
                if (logSettings.EventLog > 0) {
                    eLog.WriteEntry(msg, type);
                }
            }
            catch (Exception e) {
                LogConsole(e.ToString());
            }
        }

        private void LogConsole(string msg) {
            try {
                if (logSettings.ConsoleLog > 0) {
                    System.Console.WriteLine(msg);
                }
            }
            catch {}
        }
        
        private string EventToString(AbstractEvent e) {
            return DateTime.Now.ToString() + " [" + e.Source + "] ["
                + e.EventID.ToString() + "] ["
                + e.CenterID.ToString() + "] "
                + e.ToMessage();
        }

       private string ExceptionToString(Exception e) {
            return serverSettingsModel.GetDate().ToString() + " [" + e.Source + "] " + e.ToString();
        }

        #endregion
    }
}
