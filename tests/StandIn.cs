using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using DAL;
using DAL.ConfigHandlers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer, built by the README's command) on the port
    /// of the service's settings, over a new database made from db/schema.sql.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly DbServerSettingsSectionHandler Settings =
            (DbServerSettingsSectionHandler)ConfigurationManager.GetSection("FrameworkConfigSectionGroup/DbServerSettings");
        readonly Process process;
        readonly string dbFile = Path.Combine(Path.GetTempPath(), "mitenia-test-" + Guid.NewGuid() + ".db");

        public StandIn()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "db", "schema.sql"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            string port = new SqlConnectionStringBuilder(Settings.ConnectionString).DataSource.Split(',')[1];
            ProcessStartInfo start = new ProcessStartInfo("dotnet",
                "\"" + Path.Combine(root, "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll") + "\" " + port + " \"" + dbFile + "\" \"" + Path.Combine(root, "db/schema.sql") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            string line = process.StandardOutput.ReadLine();
            Assert.True(line != null && line.Contains("listening"), "the stand-in did not start: " + line);
            // Set here, as the service's start command sets it: Mono's local event log.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "mitenia-test-eventlog"));
        }

        /// <summary>A DAO factory as MiteniaServer.Init builds it from the settings, or over dataSource.</summary>
        public static DAOFactory Factory(DataSource dataSource = null)
        {
            Hashtable daoSettings = (Hashtable)ConfigurationManager.GetSection("FrameworkConfigSectionGroup/DAOFactorySettingsGroup/" + Settings.Type + "DAOFactorySettings");
            return DAOFactory.GetInstance("DAL.RDBMSDAOFactory", dataSource ?? new RDBMSDataSource(Settings), daoSettings, "DAL");
        }

        /// <summary>Runs SQL on its own connection; args are name, value pairs.</summary>
        public static object Sql(string sql, params object[] args)
        {
            using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn);
                for (int i = 0; i < args.Length; i += 2) cmd.Parameters.AddWithValue((string)args[i], args[i + 1]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Replaces the nutAgentOnline row of a center.</summary>
        public static void AddAgent(int center, byte[] password, DateTime expiry)
        {
            Sql("DELETE FROM nutAgentOnline WHERE ao_center_UniId = @c", "@c", center);
            Sql("INSERT INTO nutAgentOnline (ao_center_UniId, ao_ControlPassword, ao_PasswordExpiry, ao_State) VALUES (@c, @p, @e, 'NEW')",
                "@c", center, "@p", password, "@e", expiry);
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            process.Kill();
            process.WaitForExit();
            foreach (string f in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(dbFile) + "*")) File.Delete(f);
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<StandIn>
    {
    }
}
