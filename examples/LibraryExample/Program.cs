using System;
using System.Collections;
using System.Configuration;
using DAL;
using DAL.ConfigHandlers;
using Framework;
using Mitenia2;
using Mitenia2.Events;
using Mitenia2Common;

namespace LibraryExample
{
    /// <summary>
    /// The libraries' own calls, as another program makes them: the factories from the settings,
    /// NMainControl with a memory session, StringTools and MiteniaModel, against the database of
    /// the service's settings.
    /// </summary>
    static class Program
    {
        static object Section(string name)
        {
            return ConfigurationManager.GetSection("FrameworkConfigSectionGroup/" + name);
        }

        static void Main()
        {
            // The factories, built from the settings as MiteniaServer.Init builds them.
            DbServerSettingsSectionHandler db = (DbServerSettingsSectionHandler)Section("DbServerSettings");
            DAOFactory daoFactory = DAOFactory.GetInstance("DAL.RDBMSDAOFactory", new RDBMSDataSource(db),
                (Hashtable)Section("DAOFactorySettingsGroup/" + db.Type + "DAOFactorySettings"), "DAL");
            ModelFactory modelFactory = new ModelFactory((Hashtable)Section("ModelFactorySettings"));
            ControlFactory controlFactory = new ControlFactory((Hashtable)Section("ControlFactorySettings"), (Hashtable)Section("ControlModelSettings"));

            // No HTTP session: NMainControl keeps a memory session. The command goes round the
            // controls until NLogControl answers with itself.
            NMainControl main = NMainControl.GetInstance(daoFactory, modelFactory, controlFactory, null);
            main.InitControls();
            Command cmd = new Command(main, CommandType.ControlCommand, "NLog_GetReference", null);
            main.DoCommand(cmd);
            IObserver log = (IObserver)cmd.Result;
            log.Update(new ReferenceRegisteredEvent("LibraryExample", cmd.HandledBy.ToString()));

            // The form that nutAgentOnline.ao_ControlPassword holds and an agent's login sends.
            Console.WriteLine("Password hash: " + StringTools.Hash2Str(StringTools.GetHash("secret")));

            MiteniaModel config = new MiteniaModel(daoFactory, modelFactory);
            config.Init();
            config.Table = new ConfigDS().nutConfig;
            config.Load();
            if (config.Table.Rows.Count == 0)
            {
                ConfigDS.nutConfigRow row = (ConfigDS.nutConfigRow)config.Table.NewRow();
                row.config_Lock = false;
                config.Table.Rows.Add(row);
                config.Save();
            }
            Console.WriteLine("Mitenia locked: " + config.IsMiteniaLocked());
        }
    }
}
