namespace Mitenia2.Enums
{
	/// <summary>
	/// Event IDs, stored as tLogEntry.logentry_logentrytype_UniId. 2 is left out: LogEntryModel
	/// stores exceptions under it (EVENTID_EXCEPTION).
	/// </summary>
	public enum MiteniaEventTypes
	{
		MiteniaServerStarted = 1,
		MiteniaServerStopped = 3,
		JobRegistrationWarning,
		ReferenceRegistered,
		CommandDenied,
		ISControl_DoStartListener,
		ISControl_DoStopListener,
		IS_PING_RECEIVED,
		IS_AGENT_STATE_CHANGE,
		IS_STATE_CHANGE,
		IS_STARTUP,
		IS_SHUTDOWN,
		JOB_ADDED,
		JOB_RUN,
		JOB_FINISHED,
		JOB_START,
		JOBS_STARTED,
		JOB_STOP,
		JOBS_STOPPED,
		REGISTER_JOBS_STARTED,
		REGISTER_JOBS_FINISHED,
		SCHEDULER_START,
		SCHEDULER_STOP,
		UPTIME
	}
}
