using System;

namespace Framework
{
	public class ModelNotFoundException : System.Exception
	{
		public const string MODEL_CONFIG_NOT_FOUND 
			= "A kért model konfigurációs beállításai hiányoznak";
		public const string MODEL_NEW_FAILED 
			= "A model példányosítása sikertelen";

		/// <summary>
		/// The message is "msg: modelName". ModelFactory passes these constants.
		/// </summary>
		public ModelNotFoundException(string msg, string modelName)
			: base(msg + ": " + modelName)
		{
		}
	}
}
