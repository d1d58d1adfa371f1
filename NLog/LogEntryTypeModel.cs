/*
 * Model bound to the LogEntryTypeDAO that empties its table before each load.
 */
using Framework;
using DAL;

namespace NLog{
	public class LogEntryTypeModel: AbstractModel{
		public LogEntryTypeModel(DAOFactory daoFactory, ModelFactory modelFactory):base(daoFactory, modelFactory){}

		public override void Init()
		{
			// The DAO must be chosen before base.Init runs.
			dao = daoFactory.GetDAO("LogEntryTypeDAO");

			base.Init();
		}
		public override void Load()
		{
			dao.Table.Clear();

			base.Load();
		}
	}
}
