/*
 * Gives one interface to session values kept either in an ASP.NET HttpSessionState or in a plain
 * Hashtable; which constructor ran decides the store. Each property switches on that mode and
 * reads or writes the same four keys in the chosen store. In web mode the store is the current
 * request's session when there is one, otherwise the session given to the constructor. Unset
 * values read back as defaults: -1 for center and client type, false for auth, and null for the
 * IP.
 */
using System.Web.SessionState;
using System.Collections;
using System.Web;

namespace Mitenia2
{
	/// <summary>
	/// Summary description for SessionDispatcher.
	/// </summary>
	public class SessionDispatcher
	{
		private HttpSessionState webSession;
        private Hashtable memSession;

        /// <summary>
        /// Prefers the current request's session, so a dispatcher built once still reaches the
        /// caller's own session in later requests; outside a request it uses the one given at
        /// construction.
        /// </summary>
        private HttpSessionState WebSession
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context != null && context.Session != null) return context.Session;
                return this.webSession;
            }
        }

        public enum SessionMode { WebSession  = 0, MemorySession = 1};

        /// <summary>
        /// Set only by the constructors; it selects the store that every member uses.
        /// </summary>
        private SessionMode mode;

        /// <summary>
        /// Keys used in both stores; renaming one makes values already saved under the old key
        /// unreadable.
        /// </summary>
        private const string SESSION_CENTER_ID = "center_uniid";
        private const string SESSION_IP = "ip_address";
        private const string SESSION_CLIENT_TYPE = "client_type";
        private const string SESSION_AUTH_COMPLETED = "auth_completed";

        public string SessionId
        {
            get
            {
                switch(this.mode)
                {
                    // Memory mode has no real session id, so one is built from the center: center
                    // 7 gives "Session of center: 7", and an unset center gives "Session of
                    // center: -1".
                    case (SessionMode.MemorySession): return "Session of center: " + this.CenterID;	
                    case (SessionMode.WebSession): return this.WebSession.SessionID;
                    default: return "<unknown>";
                }
            }
        }
        
        public bool AuthCompleted
        {
            get
            {
                switch(this.mode)
                {
                    // A missing key reads as false; a stored value that is not a bool makes the
                    // cast throw.
                    case (SessionMode.MemorySession): return 
                        this.memSession[SessionDispatcher.SESSION_AUTH_COMPLETED] != null && 
                              (bool)this.memSession[SessionDispatcher.SESSION_AUTH_COMPLETED];
                    case (SessionMode.WebSession): return 
                        this.WebSession[SessionDispatcher.SESSION_AUTH_COMPLETED] != null && 
                              (bool)this.WebSession[SessionDispatcher.SESSION_AUTH_COMPLETED];
                    default: return false;
                }
            }
            set
            {
                switch(this.mode)
                {
                    case (SessionMode.MemorySession): this.memSession[SessionDispatcher.SESSION_AUTH_COMPLETED] = value;
                        break;
                    case (SessionMode.WebSession): this.WebSession[SessionDispatcher.SESSION_AUTH_COMPLETED] = value;
                        break;
                }
            }
        }
        
        public int ClientType
        {
            get
            {
                switch(this.mode)
                {
                    // An unset client type reads as -1; stored values must be ints for the cast.
                    case (SessionMode.MemorySession): return this.memSession[SessionDispatcher.SESSION_CLIENT_TYPE] == null ? -1 : 
                        (int)this.memSession[SessionDispatcher.SESSION_CLIENT_TYPE];
                    case (SessionMode.WebSession): return this.WebSession[SessionDispatcher.SESSION_CLIENT_TYPE] == null ? -1 :
                        (int)this.WebSession[SESSION_CLIENT_TYPE];

                    default: return -1;
                }
            }
            set
            {
                switch(this.mode)
                {
                    case (SessionMode.MemorySession): this.memSession[SessionDispatcher.SESSION_CLIENT_TYPE] = value;
                        break;
                    case (SessionMode.WebSession): this.WebSession[SESSION_CLIENT_TYPE] = value;
                        break;
                }
            }
        }
        
        public string IpAddress
        {
            get
            {
                switch(this.mode)
                {
                    // Unlike the other getters, an unset IP gives null rather than a default.
                    case (SessionMode.MemorySession): return (string)this.memSession[SessionDispatcher.SESSION_IP];
                    case (SessionMode.WebSession): return (string)this.WebSession[SessionDispatcher.SESSION_IP];
                    default: return "<unknown>";
                }
            }
            set
            {
                switch(this.mode)
                {
                    case (SessionMode.MemorySession): this.memSession[SessionDispatcher.SESSION_IP] = value;
                        break;
                    case (SessionMode.WebSession): this.WebSession[SessionDispatcher.SESSION_IP] = value;
                        break;
                }
            }
        }

        public int CenterID
        {
            get
            {
                switch(this.mode)
                {
                    // An unset center reads as -1, and SessionId shows that value in memory mode.
                    case (SessionMode.MemorySession): return this.memSession[SessionDispatcher.SESSION_CENTER_ID] != null ? 
                                                           (int)this.memSession[SessionDispatcher.SESSION_CENTER_ID] : -1;
                    case (SessionMode.WebSession): return this.WebSession[SessionDispatcher.SESSION_CENTER_ID] != null ? 
                                                       (int)this.WebSession[SessionDispatcher.SESSION_CENTER_ID]: -1;
                    default: return	-1;
                }
            }
            set
            {
                switch(this.mode)
                {
                    case (SessionMode.MemorySession): this.memSession[SessionDispatcher.SESSION_CENTER_ID] = value;
                        break;
                    case (SessionMode.WebSession): this.WebSession[SESSION_CENTER_ID] = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Web-mode dispatcher; the stored session is used only when no request session is current.
        /// </summary>
        public SessionDispatcher(HttpSessionState session)
		{
			this.webSession = session;
			this.mode = SessionMode.WebSession;
		}

        /// <summary>
        /// Memory-mode dispatcher that holds the caller's Hashtable itself, so writes are visible
        /// through the caller's reference until Abandon replaces it.
        /// </summary>
        public SessionDispatcher(Hashtable session)
        {
            this.memSession = session;
            this.mode = SessionMode.MemorySession;
        }

        public void Abandon() 
        {
            switch(this.mode)
            { 
                // Swaps in a new empty table instead of clearing the old one, so the caller's
                // original Hashtable keeps its entries.
                case (SessionMode.MemorySession): this.memSession = new Hashtable();
                    break;
                // Ends the ASP.NET session of the current request, or the stored session outside a
                // request.
                case (SessionMode.WebSession): this.WebSession.Abandon();
                    break;
            }
        }

        /// <summary>
        /// Memory sessions need only AuthCompleted. Web sessions also need the IP stored in the
        /// session to equal the request's client address. c is read only in web mode, and only
        /// after AuthCompleted is true.
        /// </summary>
        public bool IsValidSession(HttpContext c) 
        {
            switch(this.mode)
            { 
                case (SessionMode.MemorySession): return this.AuthCompleted;
                case (SessionMode.WebSession): return this.AuthCompleted && this.IpAddress == c.Request.UserHostAddress;
                default: return false;
            }
        }
	}
}
