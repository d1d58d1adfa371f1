/*
 * Base for logged events, each carrying a source, priority, ID, session, center, client type and
 * IP address, exposed read-only; subclasses supply the text through ToMessage.
 */
using System;

using Framework;
namespace NLog{
	/// <summary>
	/// Categorization of logged events by a priority.
	/// Lower the priority more spammy the logging.
	/// </summary>
	public abstract class AbstractEvent{
		/// <summary>
		/// Higher values are more severe, from debug at -10 up to critical at 10.
		/// </summary>
		public const short PRIO_DEBUG = -10;
		public const short PRIO_INFO = -5;
		public const short PRIO_NOTICE = 0;
		public const short PRIO_WARN = 3;
		public const short PRIO_ERR = 5;
		public const short PRIO_CRIT = 10;

		private String src;
		/// <summary>
		/// The constructor never sets this, so a subclass assigns it; otherwise it stays 0, equal
		/// to PRIO_NOTICE.
		/// </summary>
		protected short prio;
		private int id;
		private string sessionId;
		private int centerId;
		private int clientType;
		private String ipAddress;

		public abstract string ToMessage();

		public String Source{
			get{
				return src;
			}
		}

		public short Priority{
			get{
				return prio;
			}
		}

		public int EventID{
			get{
				return id;
			}
		}

		public string SessionID{
			get{
				return sessionId;
			}
		}

		public int CenterID{
			get{
				return centerId;
			}
		}

		public int ClientType{
			get{
				return clientType;
			}
		}	
		
		public string IpAddress{
			get{
				return ipAddress;
			}
		}

		public AbstractEvent(String src, int id, string sessionId, int centerId, int clientType, string ipAddress){
			this.src = src;
			this.id = id;
			this.sessionId = sessionId;
			this.centerId = centerId;
			this.clientType = clientType;
			this.ipAddress = ipAddress;
		}
	}
}
