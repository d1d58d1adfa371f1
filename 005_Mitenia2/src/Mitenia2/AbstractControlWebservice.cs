using DAL;
using Framework;
using Mitenia2.Exceptions;
using System.Collections;

namespace Mitenia2
{
	public class AbstractControlWebservice : AbstractControl
	{
		/// <summary>
		/// Shared by every instance and set at most once for the whole process.
		/// </summary>
		private static SessionDispatcher session;

		public AbstractControlWebservice(DAOFactory daoFactory, ModelFactory modelFactory, Hashtable controlModelSettings) : base(daoFactory, modelFactory, controlModelSettings)
		{}

        protected SessionDispatcher GetSession() { return session; }

        public static void SetSession(SessionDispatcher value)
        { 
            // Later calls are ignored, so the first SessionDispatcher passed in stays in use.
            if(AbstractControlWebservice.session == null) AbstractControlWebservice.session = value; 
        }
	}
}
