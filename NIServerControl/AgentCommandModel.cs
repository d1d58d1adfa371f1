/*
 * Model over the agent command queue table, reached through the DAO named AgentCommandQueueDAO.
 */
using Framework;
using DAL;

namespace NIServerControl
{
    public class AgentCommandModel : AbstractModel
    {
        public AgentCommandModel(DAOFactory daoFactory, ModelFactory modelFactory)
            : base(daoFactory, modelFactory)
        {
        }
        
        public override void Init()
        {
            dao = daoFactory.GetDAO("AgentCommandQueueDAO");
            base.Init();
        }
        
        public override bool BeforeDoCommand(Command cmd)
        {
            // Returning false claims no command here, as the controls' switch defaults also do.
            return false;
        }
    }


}
