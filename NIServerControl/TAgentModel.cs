/*
 * Runs one agent's TCP control channel: it checks the agent's login against its online-agent row,
 * then exchanges line-based text with it on two threads until the agent leaves, stops pinging or
 * is shut down. Commands drive it in order. IS_Handshake wraps the accepted TcpClient and logs in,
 * Agent_StartThreads starts the sender and listener, IS_Send_Command queues XML commands for the
 * sender, and IS_Shutdown aborts the listener. The listener's exit path stops the sender and calls
 * ShutdownClient, which closes the streams, deletes the loaded row and resets the state. Observers
 * get a log event for each step and a Hashtable on each channel state change.
 */
using System;
using System.IO; 
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Xml;
using System.Threading;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using DAL;
using Framework;
using NIServerControl.Events;
using Mitenia2.Enums;

namespace NIServerControl
{
    public class TAgentModel : AbstractModel
    {
		/// <summary>
		/// Used in two units: times 1000 as the stream read and write timeout in milliseconds, and
		/// as given as the Socket.Poll wait, which Poll takes in microseconds.
		/// </summary>
		private const int TIMEOUT_SECONDS = 30;
		private const int PASSWORD_EXPIRY_SECONDS = 60;
		/// <summary>
		/// The listener ends the channel once more than this many seconds pass without a PING line.
		/// </summary>
		private const int PING_TIMEOUT_SECONDS = 120;

		/// <summary>
		/// Filled by the command path and emptied by the sender thread; both lock the queue itself.
		/// </summary>
		private Queue<string> sendBuffer;

		private TcpClient iClient;
		private string ipAddress;
		/// <summary>
		/// Also serves as the lock that keeps the sender's writes apart from the listener's
		/// read-and-reply block.
		/// </summary>
		private NetworkStream nsClient;
		private StreamReader srClient;
		private StreamWriter swClient;
		private Thread listenerThread;
		private Thread senderThread;

		public enum ChannelState { Disconnected, Handshaking, Established };

		/// <summary>
		/// Zero until a login succeeds, and set back to zero by ShutdownClient, so events sent
		/// before login or after shutdown carry 0.
		/// </summary>
		private int centerId = 0;
		private ChannelState chState = ChannelState.Disconnected;
		public ChannelState ChState
		{
			get { return this.chState; }
			// Fires only on a real change: one log event, then one Hashtable with the new state
			// and center id. ShutdownClient sets this while already holding the same lock, which
			// works because the owning thread can re-enter a Monitor lock.
			private set
			{
				lock (this) 
				{
					if (this.chState != value)
					{
						this.chState = value;
						TAgentModelEvent e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_STATE_CHANGE, this.centerId,
							TAgentModelEvent.EventResult.Success, chState.ToString(), this.ipAddress);
						this.NotifyAll(e);
						Hashtable conn = new Hashtable();
						conn["IS_Agent_State"] = this.chState;
						conn["IS_Agent_CenterID"] = this.centerId;
						this.NotifyAll(conn);
					}
				}
			}
		}
        public TAgentModel(DAOFactory daoFactory, ModelFactory modelFactory)
			: base(daoFactory, modelFactory)
        {
        }

        public override void Init()
        {
			this.dao = this.daoFactory.GetDAO("AgentOnlineDAO");
			base.Init();

			// The queue exists only after Init, so IS_Send_Command and the sender thread need Init
			// to have run.
			this.sendBuffer = new Queue<string>();
		}
		
		public override bool BeforeDoCommand(Command cmd)
		{
			// For the four names below, returns true and marks the command handled; any other name
			// returns false and is left alone.
			switch (cmd.Cmd)
			{
				case "IS_Handshake":
					// Args must hold the accepted TcpClient under IS_Agent_TcpClient; the command
					// result is the logged-in center id, or 0 when login fails.
					TcpClient client = (TcpClient)cmd.Args["IS_Agent_TcpClient"];
					this.InitClient(client);
					cmd.Result = this.Handshake();
					cmd.SetHandled(this);
					return true;

				case "Agent_StartThreads":
					// Needs a successful IS_Handshake first, since both threads use the streams
					// set up by InitClient.
					this.senderThread = new Thread(new ThreadStart(this.TSenderThread));
					this.senderThread.Start();
					this.listenerThread = new Thread(new ThreadStart(this.TListenThread));
					this.listenerThread.Start();
					cmd.SetHandled(this);
					return true;

				case "IS_Send_Command":
					this.QueueIserverCommand(cmd.Args);
					cmd.SetHandled(this);
					return true;

				case "IS_Shutdown":
					// Only the listener is aborted here; its finally block aborts the sender and
					// closes the connection. Agent_StartThreads must have run, as the thread is
					// used without a null check.
					this.listenerThread.Abort();
					this.listenerThread.Join();
					cmd.SetHandled(this);
					return true;
			}
			return false;
		}
		/// <summary>
		/// Builds a Mitenia element with one Command child holding the integer from ACmd_Command,
		/// then one Parameter child for each string in the ArrayList ACmd_Parameter; an empty list
		/// gives only the Command. Newlines are stripped so the document goes out as one line,
		/// which the sender ends with WriteLine. For example, command 5 with parameters a and b
		/// becomes one line holding Command 5, Parameter a and Parameter b.
		/// </summary>
		private void QueueIserverCommand(Hashtable args)
		{
			StringWriter cmdTxt = new StringWriter();

			XmlDocument cmdDoc = new XmlDocument();
			XmlElement mitenia = cmdDoc.CreateElement("Mitenia");
			
			XmlElement cmdElement = cmdDoc.CreateElement("Command");
			cmdElement.InnerText = ((int)args["ACmd_Command"]).ToString();
			mitenia.AppendChild(cmdElement);
			
			foreach (string p in (ArrayList) args["ACmd_Parameter"])
			{
				XmlElement parameterElement = cmdDoc.CreateElement("Parameter");
				parameterElement.InnerText = p;
				mitenia.AppendChild(parameterElement);
			}
			
			cmdDoc.AppendChild(mitenia);
			cmdDoc.Save(cmdTxt);
			lock (this.sendBuffer) this.sendBuffer.Enqueue(cmdTxt.ToString().Replace(Environment.NewLine, ""));
		}        

		private void InitClient(TcpClient nc)
		{
			this.iClient = nc;
			// The remote endpoint text, address and port, tags every event from this connection.
			this.ipAddress = this.iClient.Client.RemoteEndPoint.ToString();
			this.nsClient = this.iClient.GetStream();
			// 30 × 1000 = 30000 ms, so a blocked read or write, such as waiting for the login
			// line, throws after 30 seconds.
			this.nsClient.ReadTimeout = TIMEOUT_SECONDS * 1000;
			this.nsClient.WriteTimeout = TIMEOUT_SECONDS * 1000;

			// Reader and writer share the one network stream and the system's default encoding.
			this.swClient = new StreamWriter(this.nsClient, Encoding.Default);
			this.srClient = new StreamReader(this.nsClient, Encoding.Default);
		}
		/// <summary>
		/// Aborts the sender before the listener and waits for each to end; a thread not yet
		/// created is skipped.
		/// </summary>
		private void StopAllThreads()
		{
			// Abort the Sender thread
			if (senderThread != null) 
			{
				senderThread.Abort();
				senderThread.Join();
			}

			// Abort the Listener thread
			if (listenerThread != null) 
			{
				listenerThread.Abort();						
				listenerThread.Join();
			}
		}

		private void TSenderThread()
		{
			try 
			{
				while (true) 
				{
					// Sends at most one queued line per 100 ms pass, and only while no inbound
					// data is waiting, so it holds back while the listener has unread input.
					if(sendBuffer.Count > 0 && !nsClient.DataAvailable) {
						lock (nsClient) 	// Ensure exactly one thread writes at a time (but doe not lock read operations)
						{
							string cmd;
							lock (sendBuffer) cmd = sendBuffer.Dequeue();
							swClient.WriteLine(cmd);
							swClient.Flush();
							// Each sent line is logged with the command text itself as the reason,
							// at debug priority.
							TAgentModelEvent e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_AGENT_STATE_CHANGE, this.centerId,
								TAgentModelEvent.EventResult.Success, cmd, this.ipAddress);
							NotifyAll(e);
						}
					}
					Thread.Sleep(100);
				} 
			}
			catch (ThreadAbortException ex) 
			{ 
				// An abort is the normal way to stop, so it logs at debug through the
				// explicit-priority constructor; any other failure uses Error and so logs at error
				// priority.
				TAgentModelEvent e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_SHUTDOWN, this.centerId,
					TAgentModelEvent.EventResult.Success, "Sender: " + ex.Message, this.ipAddress, NLog.AbstractEvent.PRIO_DEBUG);
				this.NotifyAll(e);
			}
			catch (Exception ex) 
			{
				TAgentModelEvent e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_SHUTDOWN, this.centerId,
					TAgentModelEvent.EventResult.Error, "Sender: " + ex.ToString(), this.ipAddress);
				NotifyAll(e);
			}
		}

		private void TListenThread()
		{
			string msg = "";

			try 
			{
				TAgentModelEvent e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_STARTUP, this.centerId,
					TAgentModelEvent.EventResult.Success, "Receiver started", this.ipAddress);
				this.NotifyAll(e);

				DateTime timestamp = DateTime.Now;
				// Starts out true, since zero seconds have passed.
				bool ping_channel_alive = (DateTime.Now.Subtract(timestamp).TotalSeconds <= PING_TIMEOUT_SECONDS);
				// The same short poll as in the loop, so a silent agent still meets the ping timeout.
				bool poll_channel_alive = iClient.Client.Poll(TIMEOUT_SECONDS, SelectMode.SelectRead);
				bool read_info_available = nsClient.DataAvailable;
				// Keeps going while data is waiting or Poll reports nothing readable, and the last
				// PING is at most 120 seconds old. Poll returning true with no data waiting means
				// the peer closed the connection, which ends the loop. For example, with the last
				// PING at t=0, the check at t=120.1 gives 120.1 > 120 and stops.
				while ((read_info_available || !poll_channel_alive) && ping_channel_alive) 
				{
					// Listen client until client leaves, or channel breaks or times out
					// Process pings

					if (nsClient.DataAvailable) 
					{
						lock (nsClient) 	// Ensure exactly one thread parses at a time (but doe not lock write operations)
						{
							// Concatenates every line already buffered into one message; a line
							// starting with PING anywhere in it counts.
							msg = srClient.ReadLine();					// Read multiple lines until no more data is available in
							bool ping = msg != null && msg.StartsWith("PING");
							while (nsClient.DataAvailable) 
							{
								string line = srClient.ReadLine();		// the receive buffer on the client read stream
								msg += line;
								ping = ping || (line != null && line.StartsWith("PING"));
							}
							if(msg != null)
							{
								if(ping)
								{
									// Only a PING line resets the ping clock; other text is read
									// and dropped.
									timestamp = DateTime.Now;
									
									// The PONG reply is written under the same lock as the read,
									// so it cannot interleave with a command from the sender.
									this.swClient.WriteLine("PONG!");
									this.swClient.Flush();
								}
							}
						}
					}
					Thread.Sleep(100);
					ping_channel_alive = (DateTime.Now.Subtract(timestamp).TotalSeconds <= PING_TIMEOUT_SECONDS);
					poll_channel_alive = iClient.Client.Poll(TIMEOUT_SECONDS, SelectMode.SelectRead);
					read_info_available = nsClient.DataAvailable;
				}
				// When both conditions fail at once, the ping timeout is the one reported.
				if(!ping_channel_alive) e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_SHUTDOWN, this.centerId,
						TAgentModelEvent.EventResult.Success, "Ping timeout", this.ipAddress);				
				else e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_SHUTDOWN, this.centerId,
						TAgentModelEvent.EventResult.Success, "Client disconnected", this.ipAddress);
				base.NotifyAll(e); 
			}
			catch (ThreadAbortException e) 
			{ 
				// The runtime raises ThreadAbortException again when this block ends, but the
				// finally block below still runs.
				TAgentModelEvent ev = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_SHUTDOWN, this.centerId,
					TAgentModelEvent.EventResult.Success, "Receiver: " + e.Message, this.ipAddress);
				this.NotifyAll(ev);
			}
			catch (Exception ex) 
			{
				TAgentModelEvent e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_SHUTDOWN, this.centerId,
					TAgentModelEvent.EventResult.Error, "Receiver: " + ex.ToString(), this.ipAddress);
				this.NotifyAll(e);
			}
			finally
			{
				// The sender is aborted and joined before the streams are closed, so it has ended
				// before ShutdownClient runs.
				this.senderThread.Abort();
				this.senderThread.Join();
				this.ShutdownClient();
			}
		}
		/// <summary>
		/// Closes writer, reader, stream and socket, then deletes and saves the agent's row if the
		/// handshake loaded one. The state change fires its events with the old center id before
		/// centerId is zeroed. Handshake calls this on every failed login, and the listener calls
		/// it when it exits.
		/// </summary>
		private void ShutdownClient()
		{
			lock (this) 
			{
				if (this.swClient != null)	this.swClient.Close();
				if (this.srClient != null)	this.srClient.Close();
				if (this.nsClient != null)	this.nsClient.Close();
				if (this.iClient != null)	this.iClient.Close();
				if (this.Table.Rows.Count > 0)
				{
					this.Table.Rows[0].Delete();
					// A row that another connection of the same login deleted first is gone already.
					try { this.Save(); }
					catch (DBConcurrencyException) { }
				}
				this.ChState = ChannelState.Disconnected;
				this.centerId = 0;
			}
		}
		private int Handshake()
		{
			try 
			{
				// Handshaking is announced before the banner, so observers see the attempt even if
				// the agent never answers.
				this.ChState = ChannelState.Handshaking;
				this.swClient.WriteLine("MiteniaServer v1.0");
				this.swClient.Flush(); 
				
				// One line is expected: XML with CenterID and Password elements. A read timeout, a
				// missing element or a non-numeric id throws, and the general catch below handles
				// it.
				string connMsg = srClient.ReadLine();
				if(connMsg != null)
				{
					XmlDocument connXml = new XmlDocument();
					connXml.LoadXml(connMsg);
					XmlNodeList elements = connXml.GetElementsByTagName("CenterID");
					int centerId = int.Parse(elements.Item(0).InnerText);
					elements = connXml.GetElementsByTagName("Password");
					string passwd = elements.Item(0).InnerText;
					// Cleared so that only rows from this login count below. A password that does
					// not match the hex pattern skips the load and leaves the table empty, which
					// leads to ACCESS DENIED.
					this.Table.Clear();
					// With CenterID 12 and Password 0x0A1B, the filter reads ao_center_UniId=12
					// AND ao_ControlPassword=0x0A1B AND ao_PasswordExpiry >= GETDATE(), so an
					// expired password finds no row.
					if (passwd != null && Regex.IsMatch(passwd, "^(0[xX])?[0-9A-Fa-f]+$"))
						this.FilteredLoad("ao_center_UniId=" + centerId.ToString() + " AND ao_ControlPassword=" + passwd + " AND ao_PasswordExpiry >= GETDATE()");
					if(this.Table.Rows.Count > 0)
					{
						this.Table.Rows[0]["ao_LastPing"] = DateTime.Now;
						this.Table.Rows[0]["ao_State"] = "ONLINE";
						this.Save();
						// The field is set before Established, so the state-change event and
						// Hashtable carry the agent's center id.
						this.centerId = centerId;
						this.ChState = ChannelState.Established;
						this.swClient.WriteLine("OK");
						this.swClient.Flush();
					}
					else
					{
						this.swClient.WriteLine("ACCESS DENIED");
						this.swClient.Flush();
						this.ShutdownClient();
						
						TAgentModelEvent e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_SHUTDOWN, this.centerId,
							TAgentModelEvent.EventResult.Error, "ACCESS DENIED", this.ipAddress);
						this.NotifyAll(e);
					}
				}
				// The agent closed before sending its login line.
				else this.ShutdownClient();
			} 
			catch (XmlException)
			{ 
				this.ShutdownClient();
				
				TAgentModelEvent e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_SHUTDOWN, this.centerId,
					TAgentModelEvent.EventResult.Error, "Invalid login XML", this.ipAddress);
				this.NotifyAll(e);
			}
			catch (Exception ex) 
			{
				this.ShutdownClient();

				TAgentModelEvent e = new TAgentModelEvent(this.ToString(), MiteniaEventTypes.IS_SHUTDOWN, this.centerId,
					TAgentModelEvent.EventResult.Error, ex.ToString(), this.ipAddress);
				this.NotifyAll(e);
			}
			// Returns the agent's center id after a full login. Every failure path runs
			// ShutdownClient, which zeroes it, so 0 means no session. An exception after the row
			// was saved, such as a failed OK write, also returns 0, after the row is deleted.
			return this.centerId;
		}
    }
}
