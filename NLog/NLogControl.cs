/*
 * Builds and initializes its model, attaches the log entry table, and answers NLog commands;
 * Update turns incoming events into synchronous NLog_Log commands.
 */
using System;
using System.Collections;

using Framework;
using DAL;


namespace NLog
{
	public class NLogControl : AbstractControl
	{
		public NLogControl(DAOFactory daoFactory, ModelFactory modelFactory, Hashtable controlModelSettings)
			:base(daoFactory, modelFactory, controlModelSettings){}

		public override void Init()
		{
			// The model is created here -------------------
			model = CreateModel();
			// The model is initialized before base.Init, but its table is assigned only
			// afterwards.
			model.Init();

			base.Init();

			LogDS ds = new LogDS();
			// The table of the model is set in the concrete implementation
			model.Table = ds.tLogEntry;
			//--------------------------------
			Console.WriteLine("NLogControl.Init(): ready.");
		}
		public override bool BeforeDoCommand(Command cmd)
		{
			switch (cmd.Cmd){
				case "NLog_GetReference":
					cmd.Result = this;
					cmd.SetHandled(this);
					return true;
				case "NLog_Load":
					model.Load();
					cmd.SetHandled(this);
					return true;
				case "NLog_Save":
					model.Save();
					cmd.SetHandled(this);
					return true;
				// These return true without calling SetHandled.
				case "NLog_Exception":
					return true;
				case "NLog_Log":
					return true;
			}
			return false;
		}
		public override void Update(Object args)
		{
			try{
				// A null argument casts without error, so it is sent on as a null event.
				Hashtable new_args = new Hashtable();
				new_args["event"] = (AbstractEvent) args;
				DoCommand(new Command(this,CommandType.SYNC,"NLog_Log",new_args));
			}catch(InvalidCastException){
				// A Hashtable already holding "event" is passed on unchanged; any other argument
				// is dropped silently.
				try{
					if (((System.Collections.Hashtable) args).ContainsKey("event")){
						DoCommand(new Command(this,CommandType.SYNC,"NLog_Log",(System.Collections.Hashtable) args));
					}
				}catch(InvalidCastException){}
			}
		}
	}
}
