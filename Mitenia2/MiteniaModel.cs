/*
 * Model over the ConfigDAO, which Init selects before the base Init runs.
 */
using DAL;
using Framework;
using Mitenia2Common;

namespace Mitenia2
{
	public class MiteniaModel : AbstractModel
	{
		public MiteniaModel(DAOFactory daoFactory, ModelFactory modelFactory) : base(daoFactory, modelFactory)
		{}

		public override void Init()
		{
			dao = daoFactory.GetDAO("ConfigDAO");

			base.Init();
		}	

		public bool IsMiteniaLocked()
		{
			// Only the first config row is read, so at least one row must be loaded.
			return ((ConfigDS.nutConfigRow)Table.Rows[0]).config_Lock;
		}
	}
}
