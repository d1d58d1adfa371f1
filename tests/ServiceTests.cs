/*
 * Drives the service class through reflection, since OnStart, OnCustomCommand and OnStop are
 * reached as non-public instance methods, and learns what happened mostly by polling tLogEntry
 * through StandIn.Sql. Start records the last log id, starts the service and waits for the
 * listener's log line; Running wraps a test so that OnStop always follows; ServiceHost does the
 * same inside another application domain, so a changed config file applies there. Agent opens a
 * TCP connection to the configured port, reads the banner line, and exchanges one text line per
 * request. Tests that need a row for their center add it with AddAgent before starting.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using Framework;
using NIServerControl.ConfigHandlers;
using NScheduler;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MiteniaServer as the service manager drives it: OnStart, OnCustomCommand and OnStop, with
    /// the service's own App.config, against the stand-in database; agents are TcpClients.
    /// </summary>
    [Collection("database")]
    public class ServiceTests
    {
        /// <summary>
        /// The port comes from the service's own configuration section, so tests connect wherever
        /// App.config makes the listener listen.
        /// </summary>
        static readonly int Port = ((MiteniaServiceConfigSectionHandler)ConfigurationManager.GetSection(
            "MiteniaConfigSectionGroup/MiteniaServerSectionGroup/MiteniaServiceSettings")).ServerPort;

        static object Call(object service, string method, params object[] args)
        {
            // Looks the method up by exact name among the non-public instance methods of
            // MiteniaServer and invokes it with args as its parameter list.
            return typeof(MiteniaServer.MiteniaServer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        static object Field(object o, string name)
        {
            // Reads a non-public instance field declared on the object's runtime type.
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>OnStart, then waits until the listener thread is listening.</summary>
        static MiteniaServer.MiteniaServer Start()
        {
            int since = LastLogId();
            MiteniaServer.MiteniaServer service = new MiteniaServer.MiteniaServer();
            // The string array is wrapped in an object[] so it arrives as OnStart's single
            // argument; passed bare, it would itself become the params array and give no argument
            // at all.
            Call(service, "OnStart", new object[] { new string[0] });
            // Returns only after the listener logged its start, so agents can connect right away.
            Assert.True(Logged(since, "ISControl TCP listener started: OK"));
            return service;
        }

        /// <summary>Runs test on a started service, and stops the service after it.</summary>
        static void Running(Action<MiteniaServer.MiteniaServer> test)
        {
            MiteniaServer.MiteniaServer service = Start();
            try
            {
                test(service);
            }
            finally
            {
                // OnStop runs even when the test fails, so the port is free for the next test.
                Call(service, "OnStop");
            }
        }

        /// <summary>Runs the service in an application domain of its own, with other settings.</summary>
        public class ServiceHost : MarshalByRefObject
        {
            MiteniaServer.MiteniaServer service;
            public void Start() { service = ServiceTests.Start(); }
            public void Stop() { Call(service, "OnStop"); }
        }

        static int LastLogId()
        {
            object id = StandIn.Sql("SELECT max(logentry_UniId) FROM tLogEntry");
            // max over an empty table gives NULL, read as DBNull, so counting then starts after id
            // 0.
            return id is DBNull ? 0 : (int)id;
        }

        /// <summary>Waits up to ten seconds for a tLogEntry row after since with this message.</summary>
        static bool Logged(int since, string message)
        {
            // 100 tries 100 ms apart give the ten seconds; the message must match exactly.
            for (int i = 0; i < 100; i++)
            {
                if ((int)StandIn.Sql("SELECT count(*) FROM tLogEntry WHERE logentry_UniId > @id AND logentry_Message = @m", "@id", since, "@m", message) > 0)
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        static bool Eventually(Func<bool> condition)
        {
            // Polls like Logged but checks the condition once more at the end, so the result is
            // the condition's latest value.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        static void AddAgent(int center, DateTime expiry)
        {
            StandIn.AddAgent(center, new byte[] { 0x0A, 0xFF }, expiry);
        }

        class Agent : IDisposable
        {
            /// <summary>
            /// Connecting in the field initializer means the connection exists before the
            /// constructor sets the read timeout.
            /// </summary>
            readonly TcpClient client = new TcpClient("127.0.0.1", Port);
            readonly StreamReader reader;
            readonly StreamWriter writer;
            public readonly string Banner;

            public Agent()
            {
                // With a ten-second timeout a missing line fails the test instead of hanging; a
                // closed connection makes ReadLine return null, which several tests expect.
                client.GetStream().ReadTimeout = 10000;
                reader = new StreamReader(client.GetStream());
                writer = new StreamWriter(client.GetStream());
                // The server sends a banner as soon as a client connects, so it is read first and
                // kept.
                Banner = reader.ReadLine();
            }

            public string Send(string line)
            {
                writer.WriteLine(line);
                writer.Flush();
                return reader.ReadLine();
            }

            public string Read() { return reader.ReadLine(); }

            public static Agent LoggedIn(int center)
            {
                Agent agent = new Agent();
                // The password literal matches the bytes 0A FF that AddAgent stores.
                Assert.Equal("OK", agent.Send("<Login><CenterID>" + center + "</CenterID><Password>0x0AFF</Password></Login>"));
                // The answer comes from the agent's own threads, so it is in the server's list now.
                Assert.Equal("PONG!", agent.Send("PING"));
                return agent;
            }

            public void Dispose() { client.Close(); }
        }

        [Fact]
        public void StartLogsToTableConsoleAndEventLogAndListens()
        {
            int since = LastLogId();
            // Console output is captured only while the service starts, to check the start message
            // written to it.
            TextWriter console = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            MiteniaServer.MiteniaServer service = Start();
            Console.SetOut(console);
            try
            {
                Assert.True(Logged(since, "Mitenia server started: 1.0.0.0"));
                Assert.True(Logged(since, "ISControl TCP listener started: OK"));
                Assert.Contains("[Mitenia2Server] [1] [0] Mitenia server started: 1.0.0.0", captured.ToString());
                // The event log directory is the variable's value without its first six
                // characters, the type prefix; entries are found under Mitenia2Log there.
                string eventLog = Path.Combine(Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring(6), "Mitenia2Log");
                Assert.Contains(Directory.GetFiles(eventLog), f => File.ReadAllText(f).Contains("Mitenia server started: 1.0.0.0"));
                using (Agent agent = new Agent()) Assert.Equal("MiteniaServer v1.0", agent.Banner);
            }
            finally
            {
                Call(service, "OnStop");
            }
        }

        [Fact]
        public void SchedulerWarnsOfAJobThatCannotLoadAndRunsTheOthers()
        {
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            // A copy of the config adds a job entry whose type does not exist; the service in the
            // new domain reads that copy.
            string config = Path.Combine(Path.GetTempPath(), "mitenia-test-jobs.config");
            File.WriteAllText(config, File.ReadAllText(setup.ConfigurationFile).Replace("<JobSettings>",
                "<JobSettings><add key=\"MissingJob\" value=\"NScheduler.NoSuchJob,NScheduler\" />"));
            setup.ConfigurationFile = config;
            AppDomain domain = AppDomain.CreateDomain("jobs", null, setup);
            ServiceHost service = (ServiceHost)domain.CreateInstanceAndUnwrap(typeof(ServiceHost).Assembly.FullName, typeof(ServiceHost).FullName);
            int since = LastLogId();
            service.Start();
            try
            {
                // The bad job is logged, a warning follows, and the other job still starts.
                Assert.True(Logged(since, "<unknown> not registered: Cannot instanciate: NScheduler.NoSuchJob"));
                Assert.True(Logged(since, "Warning: one or more jobs' registration was unsuccessful!"));
                Assert.True(Logged(since, "UptimeJob scheduler started: OK"));
            }
            finally
            {
                service.Stop();
                AppDomain.Unload(domain);
                // The domain is unloaded and the temporary config deleted even when an assertion
                // fails.
                File.Delete(config);
            }
        }

        [Fact]
        public void UptimeJobRunsAtMinute41AndLogsThroughItsLogControl()
        {
            UptimeJob job = new UptimeJob();
            // Only minute 41 at second 0 is on schedule: 7:41:00 is, while 7:41:01 and 7:40:00 are
            // not.
            Assert.True(job.OnSchedule(new DateTime(2026, 1, 1, 7, 41, 0)));
            Assert.False(job.OnSchedule(new DateTime(2026, 1, 1, 7, 41, 1)));
            Assert.False(job.OnSchedule(new DateTime(2026, 1, 1, 7, 40, 0)));

            int since = LastLogId();
            Running(service =>
            {
                // The job logs through the running service's own log control, read from its
                // private field.
                job.LogControl = (IObserver)Field(service, "logControl");
                job.Execute();
                Assert.True(Logged(since, "Uptime: 0 days, 00:00"));
            });
        }

        [Fact]
        public void AgentLoginAcceptsAMatchingRowOnly()
        {
            // Center 5 is valid, while center 6 expired an hour ago.
            AddAgent(5, DateTime.Now.AddHours(1));
            AddAgent(6, DateTime.Now.AddHours(-1));
            int since = LastLogId();
            Running(service =>
            {
                using (Agent agent = new Agent())
                {
                    Assert.Equal("OK", agent.Send("<Login><CenterID>5</CenterID><Password>0x0AFF</Password></Login>"));
                    // A successful login marks the center ONLINE and stores a ping time.
                    Assert.Equal("ONLINE", StandIn.Sql("SELECT ao_State FROM nutAgentOnline WHERE ao_center_UniId = 5"));
                    Assert.IsType<DateTime>(StandIn.Sql("SELECT ao_LastPing FROM nutAgentOnline WHERE ao_center_UniId = 5"));
                }
                // A wrong password for 5 and the right password for expired 6 both get ACCESS
                // DENIED, after which the server closes the connection and Read returns null.
                foreach (string login in new[] { "<Login><CenterID>5</CenterID><Password>0x0BFF</Password></Login>",
                                                  "<Login><CenterID>6</CenterID><Password>0x0AFF</Password></Login>" })
                {
                    using (Agent agent = new Agent())
                    {
                        Assert.Equal("ACCESS DENIED", agent.Send(login));
                        Assert.Null(agent.Read());
                    }
                }
                using (Agent agent = new Agent())
                {
                    // A login line that is not complete XML gets no answer; the connection is
                    // closed and the reason logged.
                    Assert.Null(agent.Send("<Login>"));
                    Assert.True(Logged(since, "Connection aborted: Invalid login XML"));
                }
            });
        }

        [Fact]
        public void AgentSessionPingsAndLeavesOnDisconnect()
        {
            AddAgent(7, DateTime.Now.AddHours(1));
            int since = LastLogId();
            Running(service =>
            {
                // The listener control's private agents table, keyed by center id.
                IDictionary agents = (IDictionary)Field(Field(service, "iserverControl"), "agents");
                using (Agent agent = Agent.LoggedIn(7))
                    Assert.True(agents.Contains(7));
                // Leaving removes the center's nutAgentOnline row and its entry in agents.
                Assert.True(Eventually(() => (int)StandIn.Sql("SELECT count(*) FROM nutAgentOnline WHERE ao_center_UniId = 7") == 0));
                Assert.True(Eventually(() => !agents.Contains(7)));
                Assert.True(Logged(since, "Connection closed: Client disconnected"));
                Assert.True(Logged(since, "Connection state changed: Disconnected"));

                // A second login of the center replaces the first connection, which the server
                // closes; the new one stays listed until it leaves too.
                AddAgent(7, DateTime.Now.AddHours(1));
                // Center 7's row was added again above because the disconnect deleted it.
                using (Agent first = Agent.LoggedIn(7))
                using (Agent second = Agent.LoggedIn(7))
                {
                    // Reading null shows the server closed the first connection.
                    Assert.Null(first.Read());
                    Assert.True(agents.Contains(7));
                }
                Assert.True(Eventually(() => !agents.Contains(7)));
            });
        }

        [Fact]
        public void CustomCommand128SendsTheQueueToEveryAgentAndEmptiesIt()
        {
            AddAgent(8, DateTime.Now.AddHours(1));
            AddAgent(9, DateTime.Now.AddHours(1));
            Running(service =>
            {
                using (Agent first = Agent.LoggedIn(8))
                using (Agent second = Agent.LoggedIn(9))
                {
                    StandIn.Sql("INSERT INTO nutAgentCommandQueue (acq_CommandId, acq_Destination, acq_Parameter) VALUES (3, 'all', 'hello')");
                    // Custom command 128 sends the queued row to every logged-in agent as one XML
                    // line each, then empties the queue.
                    Call(service, "OnCustomCommand", 128);

                    foreach (Agent agent in new[] { first, second })
                    {
                        XmlDocument command = new XmlDocument();
                        command.LoadXml(agent.Read());
                        Assert.Equal("3", command.SelectSingleNode("/Mitenia/Command").InnerText);
                        Assert.Equal("hello", command.SelectSingleNode("/Mitenia/Parameter").InnerText);
                    }
                    Assert.Equal(0, StandIn.Sql("SELECT count(*) FROM nutAgentCommandQueue"));
                }
            });
        }

        [Fact]
        public void StopClosesAgentsAndTheListener()
        {
            AddAgent(10, DateTime.Now.AddHours(1));
            int since = LastLogId();
            MiteniaServer.MiteniaServer service = Start();
            using (Agent agent = Agent.LoggedIn(10))
            {
                // Stopping closes the agent's connection, so its next read returns null.
                Call(service, "OnStop");
                Assert.Null(agent.Read());
            }
            // The stop also removes the center's online row, logs the scheduler count and the
            // stop, and closes the listener, so a new connection is refused.
            Assert.Equal(0, StandIn.Sql("SELECT count(*) FROM nutAgentOnline WHERE ao_center_UniId = 10"));
            Assert.True(Logged(since, "1 scheduler(s) stopped"));
            Assert.True(Logged(since, "Mitenia server stopped: 1.0.0.0"));
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", Port));
        }

        [Fact]
        public void ListenerOnAPortInUseLogsItsErrorAndTheServiceStillStops()
        {
            // The port is taken on loopback before OnStart, so the service's listener cannot bind
            // it.
            TcpListener taken = new TcpListener(IPAddress.Loopback, Port);
            taken.Start();
            int since = LastLogId();
            MiteniaServer.MiteniaServer service = new MiteniaServer.MiteniaServer();
            try
            {
                Call(service, "OnStart", new object[] { new string[0] });
                // LIKE is used because the logged text goes on with the socket error's message.
                Assert.True(Eventually(() => (int)StandIn.Sql("SELECT count(*) FROM tLogEntry WHERE logentry_UniId > @id AND logentry_Message LIKE 'ISControl TCP listener cannot be started: %'", "@id", since) > 0));
                // OnStop still completes and logs the stop although the listener never started.
                Call(service, "OnStop");
                Assert.True(Logged(since, "Mitenia server stopped: 1.0.0.0"));
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void LogControlCommands()
        {
            int since = LastLogId();
            Running(service =>
            {
                AbstractControl log = (AbstractControl)Field(service, "logControl");
                Exception boom;
                // Thrown and caught so that boom is a real thrown exception with a stack trace.
                try { throw new InvalidOperationException("boom"); } catch (Exception e) { boom = e; }
                TextWriter console = Console.Out;
                StringWriter captured = new StringWriter();
                Console.SetOut(captured);
                Hashtable args = new Hashtable();
                args["exception"] = boom;
                log.DoCommand(new Command(this, CommandType.ModelCommand, "NLog_Exception", args));
                Console.SetOut(console);
                // NLog_Exception writes an entry of type 2 whose message contains the exception
                // text, and also prints it to the console.
                Assert.Equal(2, StandIn.Sql("SELECT logentry_logentrytype_UniId FROM tLogEntry WHERE logentry_UniId > @id AND logentry_Message LIKE '%boom%'", "@id", since));
                Assert.Contains("[Tests] System.InvalidOperationException: boom", captured.ToString());

                foreach (string name in new[] { "NLog_Load", "NLog_Save" })
                {
                    Command cmd = new Command(this, CommandType.ControlCommand, name, null);
                    log.DoCommand(cmd);
                    // NLog_Load and NLog_Save are both accepted as handled.
                    Assert.True(cmd.Handled);
                }
                Command reference = new Command(this, CommandType.ControlCommand, "NLog_GetReference", null);
                log.DoCommand(reference);
                // NLog_GetReference returns the log control itself as the command's result.
                Assert.Same(log, reference.Result);
            });
        }
    }
}
