/*
 * Single process-wide main control: GetInstance builds it once under a lock and then returns the
 * same object. When it is built, it also sets AbstractControlWebservice's shared fallback session,
 * which wraps the given HTTP session or, when that is null, an empty in-memory Hashtable.
 */
using DAL;
using Framework;
using System.Collections;
using NLog;
using System.Web.SessionState;

namespace Mitenia2
{
	/// <summary>
	/// Summary description for NMainControl.
	/// </summary>
	public class NMainControl : AbstractMainControl
	{
        private static NMainControl instance;
        private static readonly object instanceLock = new object();

		protected NMainControl(DAOFactory daoFactory, ModelFactory modelFactory, ControlFactory controlFactory, HttpSessionState session) : base(daoFactory, modelFactory, controlFactory)
		{
            // SetSession keeps only its first value, so this has no effect if a session was
            // already set.
            if(session != null)
                AbstractControlWebservice.SetSession(new SessionDispatcher(session));
            else 
                AbstractControlWebservice.SetSession(new SessionDispatcher(new Hashtable()));
		}       

        public static NMainControl GetInstance(DAOFactory daoFactory, ModelFactory modelFactory, ControlFactory controlFactory, HttpSessionState session)
        {
            // Locked, so two threads reaching this at once construct one instance.
            lock(NMainControl.instanceLock)
            {
                // After the first call, the arguments of later calls are ignored, including a
                // different session.
                if(NMainControl.instance == null)
                {
                    NMainControl.instance = new NMainControl(daoFactory, modelFactory, controlFactory, session);
                }
                return NMainControl.instance;
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void DoCommand(Command cmd)
        {
            base.DoCommand(cmd);
        }
	}
}
