/*
 * A Command carries a sender, a type, a name and arguments. It records every node it passes in
 * Route, and it can be marked handled exactly once. Any handler may set Result. CommandType
 * aliases map interpret and sync requests onto ModelCommand, so controls pass them to their
 * models.
 */
using System;
using System.Collections;

namespace Framework
{
	// Interpret and SYNC commands are handled by models, so they share ModelCommand's value.
	public enum CommandType {ModelCommand, ViewCommand, ControlCommand, Init, CODE, HandlerClass, Interpret = ModelCommand, SYNC = ModelCommand};

	/// <summary>
	/// Summary description for Command.
	/// </summary>
	public class Command
	{
		private object sender;
		private CommandType type;
		private string cmd;
		private Hashtable args;

		private ArrayList route; //az érintett objectek listája
		private bool handled;
		private object handledBy;

		private object result;

		/// <summary>
		/// When true, AbstractControl.DoCommand keeps forwarding the command even after it is
		/// handled.
		/// </summary>
		private bool multiCast;

		public object Sender
		{
			get
			{
				return sender;
			}
		}

		public CommandType Type
		{
			get
			{
				return type;
			}
		}


		public string Cmd
		{
			get
			{
				return cmd;
			}
		}


		public Hashtable Args
		{
			get
			{
				return args;
			}
		}

		public ArrayList Route
		{
			get
			{
				return route;
			}
		}

		public bool Handled
		{
			get
			{
				return handled;
			}
		}

		public object HandledBy
		{
			get
			{
				return handledBy;
			}
		}

		public object Result
		{
			get
			{
				return result;
			}
			set
			{
				result = value;
			}
		}



		
		public Command(object sender, CommandType type, string cmd, Hashtable args)
			: this(sender, type, cmd, args, false)
		{
		}

		public Command(object sender, CommandType type, string cmd, Hashtable args, bool multiCast)
		{
			this.sender = sender;
			this.type = type;
			this.cmd = cmd;
			this.args = args;

			// The route starts empty. AbstractControl stops circulation once its length reaches
			// the control count.
			route = new ArrayList();
			handled = false;
			handledBy = null;
			result = null;

			this.multiCast = multiCast;
		}
		
		public bool MultiCast
		{
			get
			{
				return multiCast;
			}
		}

		/// <summary>
		/// A second call throws, even from the same handler. During a multicast pass only one
		/// receiver may call it.
		/// </summary>
		public void SetHandled(object handler)
		{
			if(this.handled)
			{
				throw new CommandAlreadyHandledException(this);
			}
			else
			{
				handledBy = handler;
				handled = true;
			}
		}

		public void AddRouteNode(object node)
		{
			if(route != null)
				route.Add(node);
		}
	}
}
