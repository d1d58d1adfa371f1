/*
 * Creates controls by reflection from a table that maps control names to "TypeName,AssemblyName"
 * strings. Each new control receives the DAO factory, the model factory and the control-to-model
 * settings.
 */
using System;
using System.Reflection;
using System.Collections;

using DAL;

namespace Framework
{
	public class ControlFactory
	{
		#region Private vars

		private Hashtable controlConf;	
		private Hashtable controlModelSettings; 
		#endregion

		public Hashtable ControlConf
		{
			get
			{
				return this.controlConf;
			}
		}
		#region ctor

		public ControlFactory(Hashtable controlConf, Hashtable controlModelSettings)
		{
			this.controlConf = controlConf;
			this.controlModelSettings = controlModelSettings;
		}
		#endregion

		#region Methods
		public AbstractControl GetInstance(string name, DAOFactory daoFactory, ModelFactory modelFactory)
		{
			AbstractControl control;
			if(controlConf == null || !controlConf.ContainsKey(name))
				throw new ControlNotFoundException(ControlNotFoundException.CONTROL_CONFIG_NOT_FOUND, name);

			// The text before the first comma is the type and the rest is the assembly, so
			// "A.B,Lib" gives type "A.B" and assembly "Lib". A value with no comma makes IndexOf
			// return -1, and Substring throws.
			string controlName = ((string)controlConf[name]).Substring(0,((string)controlConf[name]).IndexOf(","));
			string assemblyName = ((string)controlConf[name]).Substring(((string)controlConf[name]).IndexOf(",") + 1);

			// The control type needs a constructor taking (DAOFactory, ModelFactory, Hashtable).
			// If the type is not found, CreateInstance returns null.
			control = (AbstractControl)Assembly.Load(assemblyName).CreateInstance(controlName, false, BindingFlags.Default, null, new object[]{daoFactory, modelFactory, controlModelSettings}, null, null);

			if(control == null)
				throw new ControlNotFoundException(ControlNotFoundException.CONTROL_NEW_FAILED, name);

			return control;
		}
		#endregion
	}
}
