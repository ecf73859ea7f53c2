using System;
using System.IO;
using Dralevio.Common;
using Dralevio.Common.Components;

namespace ComponentHost
{
    /// <summary>
    /// The host's part: a global service table and an event broker, and a component loader that
    /// builds the components of a loader config and activates one of its sets.
    /// </summary>
    public static class k_ComponentHost
    {
        public const string SetId = "Main";

        public static string DefaultLoaderConfigPath
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.loader.config");
            }
        }

        public static k_ComponentLoader Start(string as_LoaderConfigPath)
        {
            // The extension methods find the table as a service of its own.
            k_GlobalServiceTable lk_ServiceTable = new k_GlobalServiceTable();
            lk_ServiceTable.RegisterService(lk_ServiceTable, typeof(IGlobalServiceTable));

            // The same broker reaches the loader, so that its "ActivateSet" event reaches the components.
            k_EventBroker lk_EventBroker = new k_EventBroker();
            lk_ServiceTable.RegisterService(lk_EventBroker, typeof(IEventBroker));

            k_ComponentLoader lk_Loader = new k_ComponentLoader(lk_EventBroker, null);
            lk_Loader.ServiceLocator = new k_NestedServiceLocator(new IServiceLocator[] { lk_ServiceTable, new k_ComponentSetServiceLocator(lk_Loader, SetId, true) });
            lk_Loader.LoadConfiguration(Path.GetFullPath(as_LoaderConfigPath));
            lk_Loader.ActivateSet(SetId);

            return lk_Loader;
        }

        public static void Main(string[] ak_Args)
        {
            k_ComponentLoader lk_Loader = Start(ak_Args.Length > 0 ? ak_Args[0] : DefaultLoaderConfigPath);

            Console.WriteLine("Active set: " + lk_Loader.ActiveSetId);

            foreach (IComponent lk_Component in lk_Loader.ActiveComponents)
            {
                Console.WriteLine("  " + lk_Component.GetType().FullName);
            }

            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();

            lk_Loader.ActivateSet(r_WellKnownSetId.Null);
        }
    }
}
