/*
 * Main control that builds the control ring used by every AbstractControl.
 */
namespace Framework
{
	/// <summary>
	/// Summary description for AbstractMainControl.
	/// </summary>
	public abstract class AbstractMainControl : AbstractControl
	{
		private static AbstractMainControl instance;
		
		protected AbstractMainControl(DAL.DAOFactory daoFactory, ModelFactory modelFactory, ControlFactory controlFactory) : base(daoFactory, modelFactory, null)
		{
			this.controlFactory = controlFactory;
		}

		/// <summary>
		/// The main control goes first. Hashtable key order is unspecified, so the order of the
		/// other controls is not fixed. Init runs only after every control exists and the
		/// enumerator is set.
		/// </summary>
		public void InitControls()
		{
			controls = new System.Collections.ArrayList();
			controls.Add(this);

			foreach(string controlName in controlFactory.ControlConf.Keys)
			{
				controls.Add(controlFactory.GetInstance(controlName, daoFactory, modelFactory));
			}

			controlsEnumerator = controls.GetEnumerator();

			for(int i = 0; i < controls.Count; i++)
			{
				((AbstractControl)controls[i]).Init();
			}
		}
	}
}
