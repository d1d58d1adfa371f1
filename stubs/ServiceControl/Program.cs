// Stand-in for the Windows service control manager, for what mono-service can't do: send a service
// custom commands. It is not the service control manager. It runs the service that an exe holds,
// in an application domain of the exe's own folder with the exe's own settings file, calls its
// OnStart, then reads standard input line by line: a number goes to OnCustomCommand, and "stop",
// or the end of input, calls OnStop and ends the program.
// Usage: mono ServiceControl.exe <path of the service's exe>
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace ServiceControl
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ServiceControl <path of the service's exe>");
                return 2;
            }
            string exe = Path.GetFullPath(args[0]);
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(exe);
            setup.ConfigurationFile = exe + ".config";
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileNameWithoutExtension(exe), null, setup);
            ServiceHost host = (ServiceHost)domain.CreateInstanceFromAndUnwrap(typeof(ServiceHost).Assembly.Location, typeof(ServiceHost).FullName);

            Console.WriteLine("OnStart: " + host.Start(exe));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
            {
                int command;
                if (int.TryParse(line.Trim(), out command))
                {
                    host.Call("OnCustomCommand", command);
                    Console.WriteLine("OnCustomCommand: " + command);
                }
            }
            host.Call("OnStop");
            Console.WriteLine("OnStop");
            return 0;
        }
    }

    /// <summary>Holds the service inside the service's own application domain.</summary>
    public class ServiceHost : MarshalByRefObject
    {
        ServiceBase service;

        /// <summary>Creates the service class that the exe holds and calls its OnStart.</summary>
        public string Start(string exe)
        {
            Type type = Assembly.Load(AssemblyName.GetAssemblyName(exe)).GetTypes().Single(t => t.IsSubclassOf(typeof(ServiceBase)) && !t.IsAbstract);
            service = (ServiceBase)Activator.CreateInstance(type);
            Call("OnStart", new object[] { new string[0] });
            return service.ServiceName;
        }

        public void Call(string method, params object[] args)
        {
            typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }
    }
}
