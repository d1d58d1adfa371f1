/*
 * Init fetches the DAO named "ServerSettingsDAO" before the base Init runs. GetDate therefore
 * needs Init first, and it reads the date through IServerSettingsDAO.
 */
using System;

using DAL;

namespace Framework
{
	/// <summary>
	/// Summary description for ServerSettingsModel.
	/// </summary>
	public class ServerSettingsModel : AbstractModel
	{
		public ServerSettingsModel(DAOFactory daoFactory, ModelFactory modelFactory)
			: base(daoFactory, modelFactory)
		{
		}

		public override void Init()
		{
			base.dao = daoFactory.GetDAO("ServerSettingsDAO");
			base.Init();
		}


		public DateTime GetDate()
		{
			return ((IServerSettingsDAO)dao).GetDate();
		}
	}
}
