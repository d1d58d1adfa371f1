/*
 * Accepts agent TCP connections on the configured address and port, wraps each one in a
 * TAgentControl and routes commands to those agents. Commands arrive through BeforeDoCommand.
 * IS_StartListener runs TListener on its own thread, which polls for connections, hands each new
 * agent the log control, handshakes it and stores it under the ID the handshake returns.
 * CheckCommandQueue reads queued commands from the database and broadcasts each one to every
 * agent. Agents report disconnects through Update, which removes them from the shared agents
 * dictionary. Init must run before any command, and IS_RegisterLogControl must come before
 * IS_StartListener, because TListener reports to the log control without checking it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using DAL;
using Framework;
using NIServerControl.Events;
using NIServerControl.ConfigHandlers;
using Mitenia2.Enums;
using Mitenia2.Events;

namespace NIServerControl
{
    public class IServerControl : AbstractControl
    {
        /// <summary>
        /// Set by IS_RegisterLogControl and passed on to each newly accepted agent.
        /// </summary>
        private IObserver refLogControl;

        /// <summary>
        /// Configured server address and listening port, read once in Init.
        /// </summary>
        private MiteniaServiceConfigSectionHandler myConfig;

        /// <summary>
        /// Shared between the listener thread, command handlers and Update; guarded by locking on
        /// itself.
        /// </summary>
        Dictionary<int, TAgentControl> agents;
        /// <summary>
        /// Replaced on every IS_StartListener; StopListener acts only on the most recently started
        /// thread.
        /// </summary>
        Thread listenerThread;

        /// <summary>
        /// Dataset whose command queue table becomes the table of agentCommandModel.
        /// </summary>
        AgentOnlineDS aoDS;

        AbstractModel agentCommandModel;
        
        public IServerControl(DAOFactory daoFactory, ModelFactory modelFactory, Hashtable controlModelSettings)
            : base(daoFactory, modelFactory, controlModelSettings)
        {
            aoDS = new AgentOnlineDS();
        }

        public override void Init()
        {
            base.Init();

            // The dictionary is created here rather than in the constructor, so Init must run
            // before the listener or any agent command touches it.
            agents = new Dictionary<int, TAgentControl>();

            // The IPAddress property of this section resolves a host name through DNS, or gives
            // IPAddress.Any for 0.0.0.0.
            myConfig = (MiteniaServiceConfigSectionHandler)
               ConfigurationManager.GetSection("MiteniaConfigSectionGroup/MiteniaServerSectionGroup/MiteniaServiceSettings");

            Console.WriteLine("IP = " + myConfig.IPAddress.ToString());
            Console.WriteLine("Port = " + myConfig.PortNumber.ToString());

            // The queue model is initialised before its table is assigned. CheckCommandQueue later
            // loads into and saves from that same table.
            agentCommandModel = modelFactory.GetInstance("AgentCommandModel", daoFactory);
            agentCommandModel.Init();
            agentCommandModel.Table = aoDS.nutAgentCommandQueue;

        }

        public override bool BeforeDoCommand(Command cmd)
        {
            switch (cmd.Cmd)
            {
                case "IS_StartListener":
                    // Result is true as soon as the listener thread has started, not once the
                    // socket is bound. A bind failure is reported later from inside TListener.
                    cmd.Result = StartListener();

                    cmd.SetHandled(this);
                    return true;

                case "IS_StopListener":
                    StopListener();

                    cmd.SetHandled(this);
                    return true;

                case "IS_Shutdown":
                    Shutdown();

                    cmd.SetHandled(this);
                    return true;

                case "IS_Send_Command":
                    SendIserverCommand(cmd.Args);

                    cmd.SetHandled(this);
                    return true;

                case "IS_RegisterLogControl":
                    // Args must hold the observer under LogControl_ref. A null value clears the
                    // reference without sending any event.
                    RegisterLogControl((IObserver)cmd.Args["LogControl_ref"]);
                    cmd.SetHandled(this);
                    return true;

                case "IS_Check_CommandQueue":
                    CheckCommandQueue();
                    cmd.SetHandled(this);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Each agent gets its own Command object, but all of them share the same args Hashtable.
        /// The lock is held for the whole loop so that the listener and Update cannot change the
        /// dictionary during enumeration, which would make foreach throw.
        /// </summary>
        private void SendIserverCommand(Hashtable args)
        {
            Command cmd;

            // Anfang thread-kritischer Bereich
            lock (agents)
            {
                foreach (TAgentControl t in agents.Values)
                {
                    cmd = new Command(this, CommandType.Interpret, "IS_Send_Command", args);
                    t.DoCommand(cmd);
                }
            }
            //  Ende thread-kritischer Bereich
        }

        /// <summary>
        /// Reloads the queue table from scratch, broadcasts each row as IS_Send_Command and marks
        /// the row deleted, then saves once at the end. Loaded rows that are deleted stay in Rows
        /// with Deleted state until Save, so with three loaded rows Rows.Count stays 3 and indexing
        /// by i remains valid throughout the loop.
        /// </summary>
        private void CheckCommandQueue()
        {
            agentCommandModel.Table.Clear();
            agentCommandModel.Load();

            for (int i = 0; i < agentCommandModel.Table.Rows.Count; i++)
            {
                AgentOnlineDS.nutAgentCommandQueueRow aoRow = (AgentOnlineDS.nutAgentCommandQueueRow)(agentCommandModel.Table.Rows[i]);

                Hashtable cmdArgs = new Hashtable();

                // The row values are cast directly, so a DBNull in any of these columns throws
                // here and ends the loop before Save runs.
                cmdArgs["ACmd_Command"] = (int)aoRow["acq_CommandId"];
                cmdArgs["ACmd_Destination"] = (string)aoRow["acq_Destination"];
                // The single parameter string is wrapped in a one-element list under
                // ACmd_Parameter.
                cmdArgs["ACmd_Parameter"] = new ArrayList(1);
                ((ArrayList)cmdArgs["ACmd_Parameter"]).Add((string)aoRow["acq_Parameter"]);

                SendIserverCommand(cmdArgs);

                aoRow.Delete();
            }

            agentCommandModel.Save();
        }

        private void Shutdown()
        {
            List<int> closedIDs = new List<int>();
            Command cmd;
            TAgentControl ta;

            // Anfang thread-kritischer Bereich
            lock (agents)
            {
                // Keys are copied first because each agent's shutdown removes it from agents
                // through Update, and changing a Dictionary while enumerating it throws.
                foreach (int k in agents.Keys)
                {
                    closedIDs.Add(k);
                }
            }
            //  Ende thread-kritischer Bereich

            foreach (int k in closedIDs)
            {
                // An agent that disconnected by itself meanwhile has already left the list.
                lock (agents)
                {
                    if (!agents.TryGetValue(k, out ta)) continue;
                }

                // The lock is not held while the agent runs its shutdown.
                cmd = new Command(this, CommandType.Interpret, "IS_Shutdown", null);
                ta.DoCommand(cmd);

                // Der Agent bwendet sich im Ablauf von Shutdown durch update von IServerControl selbst aus der Agentenliste!
            }
        }

        private bool StartListener()
        {
            // Startet Listener in extra Thread, da TCP Listener Blocked

            try {
                // Only thread creation and start happen here; binding the socket happens inside
                // TListener.
                listenerThread = new Thread(new ThreadStart(TListener));
                listenerThread.Start();
                return true;
            }
            // Catch message, when Address is already used
            catch (SocketException ex)
            {
                IServerControlEvent evt = new IServerControlEvent(this.ToString(),
                    MiteniaEventTypes.ISControl_DoStartListener,
                    IServerControlEvent.EventResult.Error,
                    ex.Message);
                refLogControl.Update(evt);
                return false;
            }
        }

        private void StopListener()
        {
            // Abort raises ThreadAbortException in TListener, whose handler logs a stop event and
            // whose finally block stops the TcpListener. Join waits for that to finish. Nothing
            // happens if the listener was never started.
            if (listenerThread != null)
            {
                listenerThread.Abort();
                listenerThread.Join();
            }
        }

        /// <summary>
        /// Binds the socket, reports success, then loops until it is aborted or a socket error
        /// occurs. It polls for pending connections instead of blocking in AcceptTcpClient.
        /// </summary>
        private void TListener()
        {
            IServerControlEvent evt;
            Hashtable args;
            Command cmd;
            TcpListener tcpl = null;

            try
            {
                tcpl = new TcpListener(myConfig.IPAddress, myConfig.PortNumber);
                tcpl.Start();

                evt = new IServerControlEvent(this.ToString(),
                    MiteniaEventTypes.ISControl_DoStartListener,
                    IServerControlEvent.EventResult.Success,
                    "OK");
                refLogControl.Update(evt);

                // Connection-Listener
                while (true)
                {
                    // At most one connection is accepted per cycle, so with the 100 ms sleep that
                    // is at most about ten connections per second.
                    if (tcpl.Pending())
                    {
                        // Add to active connections
                        TcpClient tcpc = tcpl.AcceptTcpClient();

                        // Legt einen neuen Agent an
                        // Arg.: DAO Factory, Modell Factory, ControlModel-Konfiguration
                        TAgentControl tac = new TAgentControl(daoFactory, modelFactory, controlModelSettings);
                        // The agent creates its model in Init, so Init must run before the
                        // commands below.
                        tac.Init();


                        // Tcp-Client der RW-Klasse bekannt machen
                        args = new Hashtable();
                        // On the agent, this command also adds this control, as the command's
                        // sender, as an observer of the agent's model. That is how disconnect
                        // notifications reach Update.
                        args.Add("LogControl_ref", refLogControl);
                        cmd = new Command(this, CommandType.Init, "IS_RegisterLogControl", args);
                        tac.DoCommand(cmd);

                        // The same Hashtable is reused once the first command has been dispatched.
                        args.Clear();
                        args.Add("IS_Agent_TcpClient", tcpc);

                        cmd = new Command(this, CommandType.Interpret, "IS_Handshake", args);
                        // Any Result of 0 or below leaves the agent out of the dictionary, and its
                        // threads are never started.
                        tac.DoCommand(cmd);

                        // 0 is error, otherwise it's the assigned ID
                        if (((int)cmd.Result) > 0)
                        {
                            // Daten der verbundenen Agents merken:
                            // Der Add-Mechanismus der Hashtable kann
                            // im Falle eines wiederverbundenen Agents
                            // (z. B. nach Verbindungsabbruch) Probleme
                            // bereiten, da durch GetDependentObjects
                            // alte IServerControlModels wiederverwendet
                            // werden, aber neue Events vom Agent
                            // eintreten.
                            // Hierbei werden beim Hashtable.Add
                            // Fehlermeldungen geworfen ("der Schluessel
                            // existiert bereits")
                            // Abhilfe: Map-Insertion erlaubt
                            // das Ueberschreiben der Eintraege im Map.
                            // The old connection of a reconnected agent is shut down first, so that
                            // its disconnect update removes it and not the new one.
                            TAgentControl old;
                            // Lookup and store take the lock separately. For example, if agent 5
                            // reconnects, the old entry for 5 is sent IS_Shutdown, and then key 5
                            // is overwritten with the new connection.
                            lock (agents) agents.TryGetValue((int)(cmd.Result), out old);
                            if (old != null) old.DoCommand(new Command(this, CommandType.Interpret, "IS_Shutdown", null));
                            lock (agents) agents[(int)(cmd.Result)] = tac;

                            // Registriere Command StartThreads (Initialisierung des Agents)
                            cmd = new Command(this, CommandType.Interpret, "Agent_StartThreads", null);
                            // Agent threads start only after the agent is stored in the
                            // dictionary.
                            tac.DoCommand(cmd);
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            // The address is already in use, say: the listener cannot start.
            catch (SocketException ex)
            {
                // Both bind errors and accept errors end the thread here and are logged as a start
                // error.
                evt = new IServerControlEvent(this.ToString(),
                    MiteniaEventTypes.ISControl_DoStartListener,
                    IServerControlEvent.EventResult.Error,
                    ex.Message);
                refLogControl.Update(evt);
            }
            catch (ThreadAbortException ex)
            {
                // An abort from StopListener lands here and is logged as a successful stop.
                evt = new IServerControlEvent(this.ToString(),
                    MiteniaEventTypes.ISControl_DoStopListener,
                    IServerControlEvent.EventResult.Success,
                    ex.Message);
                refLogControl.Update(evt);
            }
            finally
            {
                // Runs on every exit path and releases the port.
                if (tcpl != null)
                    tcpl.Stop();
            }
        }

        private void RegisterLogControl(IObserver log)
        {
            refLogControl = log;

            if (refLogControl != null)
            {
                ReferenceRegisteredEvent evt = new ReferenceRegisteredEvent(this.ToString(),
                                            "LogControl");
                refLogControl.Update(evt);
            }
        }

        /// <summary>
        /// Aktualisiert bei TAgent-Verbindungsabbruch die Verbindungsliste am
        /// IServer.
        /// </summary>
        /// <param name="args">VAR abgebrochene Verbindungs-ID, 
        /// VAR Verbindungsstatus</param>
        public override void Update(object args)
        {
            // Args must be a Hashtable with an int under IS_Agent_CenterID and a channel state
            // under IS_Agent_State. If args is not a Hashtable, or a value has the wrong type, the
            // cast throws InvalidCastException, which is swallowed, so the update is ignored.
            try
            {
                int cid = (int)((Hashtable)args)["IS_Agent_CenterID"];
                TAgentModel.ChannelState channelState =
                    (TAgentModel.ChannelState)((Hashtable)args)["IS_Agent_State"];

                // Other states leave the list unchanged, and removing an ID that is not present
                // does nothing.
                if (channelState == TAgentModel.ChannelState.Disconnected)
                {
                    // Versuche Entfernen aus Agentenliste
                    lock (agents) agents.Remove(cid);
                }
            }
            catch (InvalidCastException) { }
        }
    }
}
