using System;
using System.Data;
using System.Data.SqlClient;
using DAL;
using Mitenia2;
using Mitenia2Common;
using NIServerControl;
using NLog;
using Xunit;

namespace Tests
{
    [Collection("database")]
    public class DatabaseTests
    {
        /// <summary>
        /// Filter for FilteredLoad; {0} takes a center id and {1} a binary literal compared with
        /// the stored password, and only rows whose expiry is still ahead match.
        /// </summary>
        const string Handshake = "ao_center_UniId={0} AND ao_ControlPassword={1} AND ao_PasswordExpiry >= GETDATE()";

        /// <summary>
        /// Each DAO is initialised before it is given its table, the order every test here keeps.
        /// </summary>
        static DAO Dao(DAOFactory factory, string name, DataTable table)
        {
            DAO dao = factory.GetDAO(name);
            dao.Init();
            dao.Table = table;
            return dao;
        }

        [Fact]
        public void AgentOnlineFilteredLoadUpdateAndDelete()
        {
            // Both agents store the password bytes 0A FF; 105 expires in an hour and 106 expired
            // an hour ago, so only 105 can pass the handshake filter.
            StandIn.AddAgent(105, new byte[] { 0x0A, 0xFF }, DateTime.Now.AddHours(1));
            StandIn.AddAgent(106, new byte[] { 0x0A, 0xFF }, DateTime.Now.AddHours(-1));
            DataTable table = new AgentOnlineDS().nutAgentOnline;
            DAO dao = Dao(StandIn.Factory(), "AgentOnlineDAO", table);

            // Trace: 105 with 0x0BFF fails on the password, 106 with 0x0AFF fails on the expiry,
            // and 105 with 0x0AFF loads exactly one row.
            dao.FilteredLoad(string.Format(Handshake, 105, "0x0BFF"));
            Assert.Equal(0, table.Rows.Count);
            dao.FilteredLoad(string.Format(Handshake, 106, "0x0AFF"));
            Assert.Equal(0, table.Rows.Count);
            dao.FilteredLoad(string.Format(Handshake, 105, "0x0AFF"));
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal(new byte[] { 0x0A, 0xFF }, (byte[])table.Rows[0]["ao_ControlPassword"]);

            table.Rows[0]["ao_State"] = "ONLINE";
            dao.Save();
            // Save writes the edit back; the check reads the column from the database, not from
            // the table.
            Assert.Equal("ONLINE", StandIn.Sql("SELECT ao_State FROM nutAgentOnline WHERE ao_center_UniId = 105"));

            table.Rows[0].Delete();
            dao.Save();
            Assert.Equal(0, StandIn.Sql("SELECT count(*) FROM nutAgentOnline WHERE ao_center_UniId = 105"));
        }

        [Fact]
        public void SavingARowThatIsGoneIsAConcurrencyError()
        {
            StandIn.AddAgent(107, new byte[] { 1 }, DateTime.Now.AddHours(1));
            DataTable table = new AgentOnlineDS().nutAgentOnline;
            DAO dao = Dao(StandIn.Factory(), "AgentOnlineDAO", table);
            dao.FilteredLoad("ao_center_UniId=107");
            // The row is deleted behind the DAO's back, so the following update finds no row to
            // change, which must surface as DBConcurrencyException.
            StandIn.Sql("DELETE FROM nutAgentOnline WHERE ao_center_UniId = 107");

            table.Rows[0]["ao_State"] = "ONLINE";
            Assert.Throws<DBConcurrencyException>(() => dao.Save());
        }

        [Fact]
        public void CommandQueueLoadAndDelete()
        {
            StandIn.Sql("INSERT INTO nutAgentCommandQueue (acq_CommandId, acq_Destination, acq_Parameter) VALUES (7, 'all', 'p')");
            AgentOnlineDS ds = new AgentOnlineDS();
            DAO dao = Dao(StandIn.Factory(), "AgentCommandQueueDAO", ds.nutAgentCommandQueue);

            dao.Load();
            Assert.IsType<AgentOnlineDS.nutAgentCommandQueueRow>(ds.nutAgentCommandQueue.Rows[0]);
            Assert.Equal(7, ds.nutAgentCommandQueue.Rows[0]["acq_CommandId"]);

            ds.nutAgentCommandQueue.Rows[0].Delete();
            dao.Save();
            Assert.Equal(0, StandIn.Sql("SELECT count(*) FROM nutAgentCommandQueue"));
        }

        [Fact]
        public void LogEntryInsertGetsItsDateFromTheDatabase()
        {
            LogDS ds = new LogDS();
            DAO dao = Dao(StandIn.Factory(), "LogEntryDAO", ds.tLogEntry);
            LogDS.tLogEntryRow row = ds.tLogEntry.NewtLogEntryRow();
            row.logentry_logentrytype_UniId = 2;
            // Checked below to reach the database with all 5000 characters.
            row.logentry_Message = new string('m', 5000);
            row.logentry_Source = "DatabaseTests";
            row.logentry_SessionId = "";
            row.logentry_Priority = 5;
            row.logentry_IpAddress = "";
            row.logentry_center_UniId = -1;
            row.logentry_clienttype_UniId = -1;
            ds.tLogEntry.Rows.Add(row);
            // logentry_Date is never set on the row, so the value read below comes from the
            // database and must lie within a minute of the test's clock.
            dao.Save();

            Assert.Equal(5000, StandIn.Sql("SELECT length(logentry_Message) FROM tLogEntry WHERE logentry_Source = 'DatabaseTests'"));
            DateTime date = (DateTime)StandIn.Sql("SELECT logentry_Date FROM tLogEntry WHERE logentry_Source = 'DatabaseTests'");
            Assert.InRange(date, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ServerSettingsDateIsTheDatabaseClock()
        {
            IServerSettingsDAO dao = (IServerSettingsDAO)StandIn.Factory().GetDAO("ServerSettingsDAO");
            Assert.InRange(dao.GetDate(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void LogEntryTypeModelLoadsTheTypes()
        {
            StandIn.Sql("INSERT INTO tLogEntryType (logentrytype_Description) VALUES ('Exception')");
            LogEntryTypeModel model = new LogEntryTypeModel(StandIn.Factory(), null);
            model.Init();
            model.Table = new LogDS().tLogEntryType;
            // Loading twice must not duplicate rows: the table ends with exactly as many rows as
            // the database holds.
            model.Load();
            model.Load();
            Assert.Equal(StandIn.Sql("SELECT count(*) FROM tLogEntryType"), model.Table.Rows.Count);
            Assert.Contains(model.Table.Select(), r => (string)r["logentrytype_Description"] == "Exception");
        }

        [Fact]
        public void MiteniaModelReadsTheLockOfTheFirstConfigRow()
        {
            // With nutConfig empty, IsMiteniaLocked has no first row to read and throws
            // IndexOutOfRangeException.
            StandIn.Sql("DELETE FROM nutConfig");
            MiteniaModel model = new MiteniaModel(StandIn.Factory(), null);
            model.Init();
            model.Table = new ConfigDS().nutConfig;
            model.Load();
            Assert.Throws<IndexOutOfRangeException>(() => model.IsMiteniaLocked());

            ConfigDS.nutConfigRow row = (ConfigDS.nutConfigRow)model.Table.NewRow();
            row.config_Lock = true;
            model.Table.Rows.Add(row);
            model.Save();
            // Clearing the table before reloading makes the lock value checked next come from the
            // database, not from the row just added.
            model.Table.Clear();
            model.Load();
            Assert.True(model.IsMiteniaLocked());
            Assert.Equal(true, StandIn.Sql("SELECT config_Lock FROM nutConfig"));
        }

        [Fact]
        public void TransactionSharedByDaosOfOneConnection()
        {
            DAOFactory factory = StandIn.Factory();
            LogDS ds = new LogDS();
            // Two DAOs from one factory; the transaction begun on types decides whether the rows
            // saved through entries stay as well.
            DAO types = factory.GetDAO("LogEntryTypeDAO", false);
            types.Init();
            types.Table = ds.tLogEntryType;
            DAO entries = factory.GetDAO("LogEntryDAO", false);
            entries.Init();
            entries.Table = ds.tLogEntry;

            // The first pass rolls back and expects no row in either table or in ds.tLogEntry; the
            // second commits and expects one of each, so the rolled-back row must not linger in
            // the data table.
            foreach (bool commit in new[] { false, true })
            {
                types.BeginTransaction();
                ds.tLogEntryType.Rows.Add(null, "tx-" + commit);
                types.Save();
                // The second table of the data set is edited after the first one was saved.
                LogDS.tLogEntryRow row = ds.tLogEntry.NewtLogEntryRow();
                row.logentry_Source = "tx-" + commit;
                ds.tLogEntry.Rows.Add(row);
                entries.Save();
                if (commit) types.Commit(); else types.Rollback();

                int expected = commit ? 1 : 0;
                Assert.Equal(expected, StandIn.Sql("SELECT count(*) FROM tLogEntryType WHERE logentrytype_Description = @d", "@d", "tx-" + commit));
                Assert.Equal(expected, StandIn.Sql("SELECT count(*) FROM tLogEntry WHERE logentry_Source = @d", "@d", "tx-" + commit));
                Assert.Equal(expected, ds.tLogEntry.Rows.Count);
            }
        }

        [Fact]
        public void DaoOfADataSourceMadeFromAConnectionGetsItsClone()
        {
            StandIn.Sql("INSERT INTO tLogEntryType (logentrytype_Description) VALUES ('clone')");
            DAOFactory factory = StandIn.Factory(new RDBMSDataSource(new SqlConnection(StandIn.Settings.ConnectionString)));
            DataTable table = new LogDS().tLogEntryType;
            Dao(factory, "LogEntryTypeDAO", table).Load();
            Assert.Contains(table.Select(), r => (string)r["logentrytype_Description"] == "clone");
        }

        [Fact]
        public void FailingStatementRaisesSqlExceptionAndTheConnectionGoesOn()
        {
            DataTable table = new AgentOnlineDS().nutAgentOnline;
            DAO dao = Dao(StandIn.Factory(), "AgentOnlineDAO", table);
            // The unknown column makes the statement fail; the client raises SqlException and its
            // message names the column.
            SqlException e = Assert.Throws<SqlException>(() => dao.FilteredLoad("no_such_column = 1"));
            Assert.Contains("no_such_column", e.Message);
            // The same DAO loads again without throwing, so the connection still works after the
            // error.
            dao.FilteredLoad("ao_center_UniId = -1");
        }
    }
}
