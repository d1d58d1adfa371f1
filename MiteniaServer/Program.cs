using System.ServiceProcess;

namespace MiteniaServer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Run blocks until the service stops and only works when started by the Service
            // Control Manager.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new MiteniaServer() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
