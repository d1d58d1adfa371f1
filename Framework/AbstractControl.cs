/*
 * Base for controls that pass a Command around a ring made of every control in the shared static
 * list. Each control adds itself to the command's route and runs BeforeDoCommand. If that returns
 * true and the control has a model, it hands model commands to that model. It then runs
 * AfterDoCommand and forwards the command to the next control through the shared static
 * enumerator. CreateModel builds this control's model from the settings table.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

using DAL;

/// <summary>
/// Summary description for AbstractControl.
/// </summary>
namespace Framework
{
	public abstract class AbstractControl : ICommand, IObserver
	{
		protected AbstractModel model;
		protected static ArrayList controls;
		protected static IEnumerator controlsEnumerator;

		protected DAOFactory daoFactory;
		protected ModelFactory modelFactory;
		protected ControlFactory controlFactory;
		protected System.Collections.Hashtable controlModelSettings;

		public AbstractControl()
		{
		}

		public AbstractControl(DAOFactory daoFactory, ModelFactory modelFactory, Hashtable controlModelSettings)
		{
			this.daoFactory = daoFactory;
			this.modelFactory = modelFactory;
			this.controlModelSettings = controlModelSettings;
		}

		public virtual void Init()
		{
		}
		
		public virtual void DoCommand(Command cmd)
		{
			// The stop check compares Route.Count with the number of controls. Models also add
			// entries to Route through AbstractModel.DoCommand, and those count toward the same
			// total.
			if((controls != null) && (cmd.Route.Count == controls.Count))
			{
				if(!cmd.Handled)
					throw new CommandNotHandledException(cmd);
			}
			else
			{
				if(!cmd.Route.Contains(this))
				{
					cmd.AddRouteNode(this);
					if(this.BeforeDoCommand(cmd))
					{
						if((model != null)&&(cmd.Type == CommandType.ModelCommand))
						{
							model.DoCommand(cmd);
						}
					}
					this.AfterDoCommand(cmd);
				}

				if((cmd.MultiCast)||(!cmd.Handled))
				{
					if(controls != null)
					{
						// The enumerator is static and shared by all controls. Past the end it is
						// reset to the first entry, the main control. Changing the controls list
						// after the enumerator is taken makes MoveNext throw.
						if(!controlsEnumerator.MoveNext())
						{
							controlsEnumerator.Reset();
							controlsEnumerator.MoveNext();
						}
						((AbstractControl)controlsEnumerator.Current).DoCommand(cmd);
					}
					else
					{
						throw new CommandNotHandledException(cmd);
					}
				}
			}
		}
		
		public virtual bool BeforeDoCommand(Command cmd)
		{
			return true;
		}
	
		public virtual void AfterDoCommand(Command cmd)
		{
		}
		

		public virtual void Update()
		{
		}

		public virtual void Update(object args)
		{
		}

		protected AbstractModel CreateModel()
		{
			if(controlModelSettings == null)
				throw new ControlModelAssignmentNotFoundException
					(ControlModelAssignmentNotFoundException.CONTROL_SETTINGS_NULL, 
					this.ToString());
				
			if(!controlModelSettings.ContainsKey(this.ToString()))
				throw new ControlModelAssignmentNotFoundException
					(ControlModelAssignmentNotFoundException.CONTROL_MODEL_CONFIG_NOT_FOUND, 
					this.ToString());

			// The settings key is this.ToString(), which is the full type name unless a subclass
			// overrides it. The value is the model name passed to ModelFactory.
			return modelFactory.GetInstance((string)controlModelSettings[this.ToString()], daoFactory);
		}
	}
}
