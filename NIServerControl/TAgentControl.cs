/*
 * Control for one connected agent. Init creates the agent's model and binds it to the dataset's
 * online-agent table. BeforeDoCommand takes the commands sent by IServerControl, but only
 * IS_RegisterLogControl acts here: it attaches the log control and the sending control as
 * observers of the model, which lets the model's updates reach IServerControl.Update.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using DAL;
using Framework;
using Mitenia2;
using Mitenia2.Enums;
using Mitenia2.Events;

namespace NIServerControl
{
    public class TAgentControl : AbstractControl
    {
        private IObserver refLogControl;

        private AgentOnlineDS agentDS;

        public TAgentControl(DAOFactory daoFactory, ModelFactory modelFactory, Hashtable controlModelSettings)
            : base(daoFactory, modelFactory, controlModelSettings)
        {
        }

        public override void Init()
        {
            // The model is created and initialised before base.Init runs, and its table is
            // assigned last.
            model = base.CreateModel();

            model.Init();

            base.Init();

            agentDS = new AgentOnlineDS();

            model.Table = agentDS.nutAgentOnline;
        }

        public override bool BeforeDoCommand(Command cmd)
        {
            switch (cmd.Cmd)
            {
                case "IS_RegisterLogControl":
                    RegisterLogControl((IObserver)cmd.Args["LogControl_ref"]);
                    // Runs even when the log reference is null. The sender is cast to IObserver,
                    // so a sender that is not an observer makes this throw.
                    model.AddObserver((IObserver)cmd.Sender);

                    cmd.SetHandled(this);
                    return true;

                // These four commands return true without being marked handled and without setting
                // cmd.Result.
                case "Agent_StartThreads":
                    return true;

                case "IS_Send_Command":
                    return true;

                case "IS_Handshake":
                    return true;

                case "IS_Shutdown":
                    return true;

                default:
                    return false;
            }
        }

        private void RegisterLogControl(IObserver log)
        {
            refLogControl = log;

            if (refLogControl != null)
            {
                // Observer Pattern: LogControl meldet sich an bei:
                model.AddObserver(refLogControl);
                ReferenceRegisteredEvent evt = new ReferenceRegisteredEvent(this.ToString(),
                                            "LogControl");
                refLogControl.Update(evt);
            }
        }
    }
}
