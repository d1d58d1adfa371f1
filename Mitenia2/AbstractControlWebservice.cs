using DAL;
using Framework;
using Mitenia2.Exceptions;
using System.Collections;
using System.Web;

namespace Mitenia2
{
	public class AbstractControlWebservice : AbstractControl
	{
		/// <summary>
		/// Shared by every instance and set at most once for the whole process; used outside an
		/// HTTP request only.
		/// </summary>
		private static SessionDispatcher session;

		public AbstractControlWebservice(DAOFactory daoFactory, ModelFactory modelFactory, Hashtable controlModelSettings) : base(daoFactory, modelFactory, controlModelSettings)
		{}

        /// <summary>
        /// Each HTTP request gets a dispatcher over its own session, so users never share one.
        /// </summary>
        protected SessionDispatcher GetSession()
        {
            HttpContext context = HttpContext.Current;
            return context != null ? new SessionDispatcher(context.Session) : session;
        }

        public static void SetSession(SessionDispatcher value)
        { 
            // Later calls are ignored, so the first SessionDispatcher passed in stays in use.
            if(AbstractControlWebservice.session == null) AbstractControlWebservice.session = value; 
        }
	}
}
