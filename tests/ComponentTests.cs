/*
 * Tests the component loader, the configuration manager component, the runtime code compiler, the
 * serializer factory, the event broker and the scheduler of the common library. Each test instance
 * builds a global service table that registers itself and an event broker, then builds a loader
 * over both. Loader tests add components and sets, either from an XML file or from code, and
 * switch between sets with ActivateSet, checking what the table holds before and after each
 * switch. Dispose switches the loader to the well-known null set, then deletes the per-test
 * temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.Serialization;
using Dralevio.Common.Text;
using Dralevio.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Target type for a configuration element: the manager builds one from an XML node and fills
    /// Port from the node's Port attribute, as the built-in-code test shows with 8080.
    /// </summary>
    [ConfigurationElement]
    public class CmpEndpoint
    {
        [ConfigurationProperty]
        public int Port { get; set; }
    }

    // The event broker starts asynchronous handlers on the thread pool, which tests running
    // alongside can keep busy for seconds under Mono; these tests run on their own.
    [CollectionDefinition("Thread pool", DisableParallelization = true)]
    public class ThreadPoolCollection { }

    [Collection("Thread pool")]
    public class ComponentTests : IDisposable
    {
        /// <summary>
        /// XML namespace that the root element of a loader config file must declare; the test
        /// writes it into xmlns.
        /// </summary>
        private const string ms_Ns = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006";
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory, created
        /// in the constructor and deleted in Dispose.
        /// </summary>
        private readonly string ms_Dir = Path.Combine(Path.GetTempPath(), "cmptests-" + Guid.NewGuid().ToString("N"));
        private readonly k_GlobalServiceTable mk_GST = new k_GlobalServiceTable();
        private readonly k_EventBroker mk_Broker = new k_EventBroker();
        private readonly k_ComponentLoader mk_Loader;

        public ComponentTests()
        {
            Directory.CreateDirectory(ms_Dir);
            // Both services are in the table before the loader is made from the broker and the
            // table.
            mk_GST.RegisterService(mk_GST, typeof(IGlobalServiceTable));
            mk_GST.RegisterService(mk_Broker, typeof(IEventBroker));
            mk_Loader = new k_ComponentLoader(mk_Broker, mk_GST);
        }

        public void Dispose()
        {
            // Switching sets stops and unregisters the components outside the new set, as the
            // switch to Base below shows, and this happens before the directory that held their
            // files is deleted.
            mk_Loader.ActivateSet("WellKnownSet::Null");
            Directory.Delete(ms_Dir, true);
        }

        [Fact]
        public void LoaderConfigActivatesAndSwitchesSetsWithConfiguredComponents()
        {
            // Read back through %K_COMPONENT_TEST% in the expansion below, which works because the
            // Macros component has ExpandEnvironment set to true.
            Environment.SetEnvironmentVariable("K_COMPONENT_TEST", "env");
            var ls_File = Path.Combine(ms_Dir, "test.loader.config");
            // The config defines Macros with a Date resolver and a Product substitution, and
            // Scheduler with no arguments; set Full adds set Base plus Scheduler, so activating
            // Full brings in both components.
            File.WriteAllText(ls_File,
                "<Loader.config xmlns='" + ms_Ns + "'><Components>" +
                "<Component Id='Macros' Type='" + typeof(k_StringMacroMapComponent).AssemblyQualifiedName + "'><Arguments>" +
                "<Resolvers><Resolver Name='Date' Type='" + typeof(k_DateTimeMacroResolver).AssemblyQualifiedName + "'/></Resolvers>" +
                "<Substitutions><Substitutions><Substitution Name='Product' Value='Dralevio'/></Substitutions></Substitutions>" +
                "<ExpandEnvironment>true</ExpandEnvironment></Arguments></Component>" +
                "<Component Id='Scheduler' Type='" + typeof(k_SchedulerComponent).AssemblyQualifiedName + "'/>" +
                "</Components><ComponentSets>" +
                "<Set Id='Base'><Add Components='Macros'/></Set>" +
                "<Set Id='Full'><Add Sets='Base' Components='Scheduler'/></Set>" +
                "</ComponentSets></Loader.config>");
            mk_Loader.LoadConfiguration(ls_File);

            mk_Loader.ActivateSet("Full");
            var lk_Map = mk_GST.GetStringMacroMap();
            // $(Product) comes from the substitution, $(Date:year) from the Date resolver, which
            // must give the current UTC year, and %K_COMPONENT_TEST% from the environment.
            Assert.Equal("Dralevio " + DateTime.UtcNow.Year + " env", lk_Map.Expand("$(Product) $(Date:year) %K_COMPONENT_TEST%"));
            var lk_SetLocator = new k_NestedServiceLocator(new k_ComponentSetServiceLocator(mk_Loader, "Full", true));
            // A locator limited to set Full returns the very same map instance as the global
            // table.
            Assert.Same(lk_Map, lk_SetLocator.Find<IStringMacroMap>());
            var lk_Scheduler = lk_SetLocator.FindThrow<IScheduler>();
            Assert.True(lk_Scheduler.IsRunning);
            // Two active components: Macros and Scheduler.
            Assert.Equal(2, mk_Loader.ActiveComponents.Length);

            // Moving to Base stops Scheduler, which is not in Base, and takes IScheduler out of
            // the table, while Macros, which both sets share, keeps the same map instance.
            mk_Loader.ActivateSet("Base");
            Assert.Equal("Base", mk_Loader.ActiveSetId);
            Assert.False(lk_Scheduler.IsRunning);
            Assert.Null(mk_GST.Find<IScheduler>());
            Assert.Same(lk_Map, mk_GST.Find<IStringMacroMap>());
            // With Full no longer active, the set locator finds no scheduler, so FindThrow raises
            // k_ServiceMissingException.
            Assert.Throws<k_ServiceMissingException>(() => lk_SetLocator.FindThrow<IScheduler>());
        }

        [Fact]
        public void ConfigurationManagerComponentBuiltInCodeGivesAConfiguredElement()
        {
            var ls_File = Path.Combine(ms_Dir, "app.config");
            File.WriteAllText(ls_File, "<Settings><Network Port='8080'/></Settings>");
            // Builds in code what a loader config would otherwise declare: one configuration named
            // App, read by one reader from app.config, with the element at Settings/Network bound
            // to CmpEndpoint.
            var lk_Config = new k_ConfigurationManagerComponent.r_ConfigurationArguments
            {
                ms_Name = "App",
                mk_Elements = new[] { new r_ElementArguments { ms_Path = "Settings/Network", ms_TypeName = typeof(CmpEndpoint).AssemblyQualifiedName } },
                mk_Readers = new[] { new k_ConfigurationManagerComponent.k_ReaderArguments { ms_Parameters = ls_File } }
            };
            // Components added in code still need a set, so AddSet and AddComponentToSet come
            // before ActivateSet.
            mk_Loader.AddComponent("Cfg", typeof(k_ConfigurationManagerComponent),
                new k_ConfigurationManagerComponent.k_Arguments { mk_Configurations = new[] { lk_Config } });
            mk_Loader.AddSet("S");
            mk_Loader.AddComponentToSet("S", "Cfg");

            mk_Loader.ActivateSet("S");

            // The attribute text '8080' at Settings/Network arrives as the int 8080.
            Assert.Equal(8080, mk_GST.GetConfigurationElement<CmpEndpoint>("App", "Settings/Network").Port);
            // An unknown configuration name throws rather than returning null.
            Assert.Throws<Dralevio.Configuration.k_ConfigurationNotFoundException>(() => mk_GST.GetConfiguration("Missing"));
        }

        [Fact]
        public void MortarCompilerBuildsCodeAndCallsItsEntryPointOnActivateSet()
        {
            // Source for the compiler component: its Activate method registers a string in the
            // locator it is handed, which is how the test sees that the entry point ran.
            File.WriteAllText(Path.Combine(ms_Dir, "Entry.cs"),
                "using Dralevio.Common.Components;\n" +
                "public static class Entry { public static void Activate(IServiceLocator ak_Locator) {\n" +
                " ak_Locator.Register<string>(\"mortar ran\"); } }\n");
            // Directory of the library assembly, passed as -lib so that the compiled code can
            // resolve the Dralevio.Common.Components reference.
            var ls_Bin = Path.GetDirectoryName(typeof(IComponent).Assembly.Location);
            mk_Loader.AddComponent("Mortar", typeof(k_MortarCodeCompiler), new k_MortarCodeCompiler.k_Arguments
            {
                ms_CodeDirectory = ms_Dir,
                ms_SourceFileFilter = "*.cs",
                ms_OutputName = Path.Combine(ms_Dir, "Mortar.dll"),
                ms_CompileSwitches = "-lib:" + ls_Bin,
                ms_EntryPointType = "Entry",
            });
            mk_Loader.AddSet("S");
            mk_Loader.AddComponentToSet("S", "Mortar");

            // Activated twice in a row; after the second call the registered string is still found
            // and the output assembly is still on disk.
            mk_Loader.ActivateSet("S");
            mk_Loader.ActivateSet("S");

            Assert.Equal("mortar ran", mk_GST.Find<string>());
            Assert.True(File.Exists(Path.Combine(ms_Dir, "Mortar.dll")));
        }
        /// <summary>
        /// BinaryFormatter serializes only types marked Serializable; the array field checks that
        /// nested values round-trip too.
        /// </summary>
        [Serializable]
        public class Payload
        {
            public string Name;
            public int[] Values;
        }

        [Fact]
        public void FormatterSerializerFromFactoryRoundTripsAGraph()
        {
            // The factory is a single instance per formatter type, and Create gives a serializer
            // for BinaryFormatter.
            var lk_Serializer = k_FormatterSerializerFactory<System.Runtime.Serialization.Formatters.Binary.BinaryFormatter>.Instance.Create();
            var lk_Bytes = lk_Serializer.Serialize(new Payload { Name = "a", Values = new[] { 1, 2 } });
            // Deserialize takes the expected type and returns object, hence the cast.
            var lk_Back = (Payload) lk_Serializer.Deserialize(typeof(Payload), lk_Bytes);
            Assert.Equal("a", lk_Back.Name);
            Assert.Equal(new[] { 1, 2 }, lk_Back.Values);
        }
    
        [Fact]
        public void EventBrokerRunsByPriorityLetsAHandlerRemoveItselfAndFiresTypedEvents()
        {
            // A broker of its own, so these handlers never reach the loader's broker.
            var lk_Broker = new k_EventBroker();
            var lk_Order = new List<string>();
            // Declared first and assigned afterwards, so that the lambda can pass itself to
            // RemoveHandler.
            EventHandler lk_Once = null;
            lk_Once = (s, e) => { lk_Order.Add("once"); lk_Broker.RemoveHandler("E", lk_Once); };
            lk_Broker.AddHandler("E", (s, e) => lk_Order.Add("low"), e_EventHandlerPriority.Low, false);
            // Added without a priority, this handler runs between High and Low in the order
            // asserted below.
            lk_Broker.AddHandler("E", lk_Once);
            lk_Broker.AddHandler("E", (s, e) => lk_Order.Add("high"), e_EventHandlerPriority.High, false);

            lk_Broker.FireEvent("E", this, EventArgs.Empty);
            lk_Broker.FireEvent("E", this, EventArgs.Empty);
            // The first fire runs high, once, low; once removes itself during that fire, so the
            // second fire runs only high and low.
            Assert.Equal(new[] { "high", "once", "low", "high", "low" }, lk_Order);

            var li_Sum = 0;
            // Typed handler: FireEventT hands 2 and 3 to it as a and b, so the sum is 5.
            lk_Broker.AddHandlerT<int, int>("T", (a, b) => li_Sum = a + b);
            lk_Broker.FireEventT("T", 2, 3);
            Assert.Equal(5, li_Sum);

            // Asynchronous handlers of one priority share an entry, and each of them runs.
            var lk_Started = new CountdownEvent(2);
            lk_Broker.AddHandler("A", (s, e) => lk_Started.Signal(), e_EventHandlerPriority.Medium, true);
            lk_Broker.AddHandler("A", (s, e) => lk_Started.Signal(), e_EventHandlerPriority.Medium, true);
            lk_Broker.FireEvent("A", this, EventArgs.Empty);
            // Wait returns false after five seconds unless both handlers have counted the event
            // down to zero.
            Assert.True(lk_Started.Wait(5000));
        }

        [Fact]
        public void EventBrokerFireGoesOnWhenAHandlerRemovesAnotherOfTheSameEvent()
        {
            var lk_Broker = new k_EventBroker();
            var lk_Order = new List<string>();
            EventHandler lk_Medium = (s, e) => lk_Order.Add("medium");
            lk_Broker.AddHandler("E", (s, e) => { lk_Order.Add("high"); lk_Broker.RemoveHandler("E", lk_Medium); }, e_EventHandlerPriority.High, false);
            lk_Broker.AddHandler("E", lk_Medium);
            lk_Broker.AddHandler("E", (s, e) => lk_Order.Add("low"), e_EventHandlerPriority.Low, false);

            lk_Broker.FireEvent("E", this, EventArgs.Empty);
            lk_Broker.FireEvent("E", this, EventArgs.Empty);
            // The high handler removes medium while the first fire is running, yet medium still
            // runs in that fire, so a fire works from the handlers registered when it began; the
            // second fire runs only high and low.
            Assert.Equal(new[] { "high", "medium", "low", "high", "low" }, lk_Order);
        }

        [Fact]
        public void SchedulerRunsOneTimeEventOnceAndPeriodicEventRepeatedly()
        {
            var lk_Scheduler = new k_Scheduler();
            lk_Scheduler.Start();
            try
            {
                // The scheduler runs the events on its own timing after Start, so the counters are
                // raised with Interlocked.
                int li_Once = 0, li_Periodic = 0;
                // One-time event due 50 ms from now; the periodic event is first due now and then
                // every 50 ms.
                var lk_OnceEvent = lk_Scheduler.AddOneTimeEvent(s => Interlocked.Increment(ref li_Once), null, DateTime.UtcNow.AddMilliseconds(50));
                var lk_PeriodicEvent = lk_Scheduler.AddPeriodicEvent(s => Interlocked.Increment(ref li_Periodic), null, DateTime.UtcNow, TimeSpan.FromMilliseconds(50), false, 1);

                // Waits up to five seconds for at least three periodic runs and exactly one
                // one-time run.
                Assert.True(SpinWait.SpinUntil(() => li_Periodic >= 3 && li_Once == 1, 5000));
                // A one-time event leaves the scheduler after it runs, while a periodic one stays.
                Assert.False(lk_Scheduler.ContainsEvent(lk_OnceEvent));
                Assert.True(lk_Scheduler.ContainsEvent(lk_PeriodicEvent));
                // Another 100 ms, about two more periods, shows that the one-time event is not run
                // again.
                Thread.Sleep(100);
                Assert.Equal(1, li_Once);
            }
            finally
            {
                // Stop sits in finally so that the scheduler does not keep running after a failed
                // assertion; IsRunning is false afterwards.
                lk_Scheduler.Stop();
            }
            Assert.False(lk_Scheduler.IsRunning);
        }
    }
}
