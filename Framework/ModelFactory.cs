/*
 * Creates models by reflection from a table that maps model names to "TypeName,AssemblyName"
 * strings. The split on the first comma works the same way as in ControlFactory.
 */
using System;
using System.Reflection;
using System.Collections;

using DAL;

namespace Framework
{
	public class ModelFactory
	{
		#region Private vars

		private Hashtable modelConf;

		#endregion

		#region ctor

		public ModelFactory(Hashtable modelConf)
		{
			this.modelConf = modelConf;
		}

		#endregion
		#region Methods
		public AbstractModel GetInstance(string name, DAOFactory daoFactory)
		{
			AbstractModel model;
			if(modelConf == null || !modelConf.ContainsKey(name))
				throw new ModelNotFoundException(ModelNotFoundException.MODEL_CONFIG_NOT_FOUND, name);

			string modelName = ((string)modelConf[name]).Substring(0, ((string)modelConf[name]).IndexOf(","));
			string assemblyName = ((string)modelConf[name]).Substring(((string)modelConf[name]).IndexOf(",")+ 1);

			// The model type needs a constructor taking (DAOFactory, ModelFactory). The factory
			// passes itself so the model can create further models.
			model = (AbstractModel)Assembly.Load(assemblyName).CreateInstance(modelName, false, BindingFlags.Default, null, new object[]{daoFactory, this}, null, null);

			if(model == null)
				throw new ModelNotFoundException(ModelNotFoundException.MODEL_NEW_FAILED, name);

			return model;
		}
		#endregion
	}
}
