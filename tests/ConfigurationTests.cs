/*
 * Checks the attribute-driven configuration library. Element types marked with
 * ConfigurationElement and ConfigurationProperty are declared at paths, read from XML files
 * through the readers of a k_ConfigurationSource, written back through its writer, and looked up
 * through the manager classes. Each fact gets its own temporary folder, made in the constructor
 * and removed in Dispose, which xUnit calls after the fact. Create declares CfgEndpoint at
 * Settings/Network and CfgStore at Settings/Data/Store; the facts cover values, defaults, nesting,
 * lists, write and reload, reader priority, and missing readers or elements.
 */
using System;
using System.IO;
using Dralevio.Configuration;
using Dralevio.Configuration.ConfigFile;
using Dralevio.Configuration.Manager;
using Dralevio.Configuration.ReaderWriter;
using Xunit;

namespace Tests
{
    public enum CfgMode
    {
        Active,
        Passive,
    }

    [ConfigurationElement]
    public class CfgEndpoint
    {
        [ConfigurationProperty]
        public int Port { get; set; }

        /// <summary>
        /// The XML name is "Host", not HostName, and when no value is given the property becomes
        /// "localhost".
        /// </summary>
        [ConfigurationProperty("Host", DefaultValue = "localhost")]
        public string HostName { get; set; }

        /// <summary>
        /// An endpoint without Retries gets 3, as the first of the two Endpoints in the read fact
        /// shows.
        /// </summary>
        [ConfigurationProperty(DefaultValue = 3)]
        public int Retries { get; set; }

        /// <summary>
        /// Mode is read from the enum member name, such as "Passive".
        /// </summary>
        [ConfigurationProperty]
        public CfgMode Mode { get; set; }

        /// <summary>
        /// The list appears as a container named after the property, with one Method element per
        /// entry, as in
        /// &lt;Methods&gt;&lt;Method&gt;A&lt;/Method&gt;&lt;Method&gt;B&lt;/Method&gt;&lt;/Methods&gt;.
        /// </summary>
        [ConfigurationProperty]
        [ConfigurationList("Method")]
        public string[] Methods { get; set; }
    }

    [ConfigurationElement]
    public class CfgStore
    {
        [ConfigurationProperty]
        public string Folder { get; set; }

        [ConfigurationProperty]
        public CfgEndpoint Mirror { get; set; }

        /// <summary>
        /// Each entry of Endpoints is a full CfgEndpoint element, so defaults apply to each entry
        /// separately.
        /// </summary>
        [ConfigurationProperty]
        [ConfigurationList("Endpoint")]
        public CfgEndpoint[] Endpoints { get; set; }
    }

    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per fact, so each fact gets its own folder name.
        /// </summary>
        private readonly string ms_Dir = Path.Combine(Path.GetTempPath(), "cfgtests-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Directory.CreateDirectory(ms_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(ms_Dir, true);
        }

        private string WriteFile(string as_Name, string as_Xml)
        {
            string ls_Path = Path.Combine(ms_Dir, as_Name);
            File.WriteAllText(ls_Path, as_Xml);
            return ls_Path;
        }

        /// <summary>
        /// Only these two paths are declared. GetElement on any other path, such as
        /// Settings/Undeclared, throws k_ConfigurationNotFoundException.
        /// </summary>
        private static k_Configuration Create(k_ConfigurationSource ak_Source)
        {
            k_Configuration lk_Cfg = new k_Configuration();
            lk_Cfg.Source = ak_Source;
            lk_Cfg.AddElementDeclaration("Settings/Network", typeof(CfgEndpoint));
            lk_Cfg.AddElementDeclaration("Settings/Data/Store", typeof(CfgStore));
            return lk_Cfg;
        }

        [Fact]
        public void Read_GivesTypedElementsAtTwoPaths_WithValuesDefaultsNestingAndLists()
        {
            // The file holds things the declarations do not cover: an <Other> element, an Unknown
            // attribute and a namespace declaration. The read still succeeds, and values come both
            // as attributes (Port="8080") and as child elements (<Folder>).
            string ls_File = WriteFile("app.config",
                "<?xml version=\"1.0\"?><Settings xmlns:x=\"urn:x\"><Other A=\"1\"/>" +
                "<Network Port=\"8080\" Mode=\"Passive\" Unknown=\"u\"><Methods><Method>A</Method><Method>B</Method></Methods></Network>" +
                "<Data><Store><Folder>/var/data</Folder><Mirror Port=\"9\" Host=\"m\"/>" +
                "<Endpoints><Endpoint Port=\"1\"/><Endpoint Port=\"2\" Retries=\"7\"/></Endpoints></Store></Data></Settings>");
            k_ConfigurationSource lk_Source = new k_ConfigurationSource();
            // The second argument marks the reader as required, and the third gives its priority.
            lk_Source.AddReader(new k_XmlUriConfigurationReader(ls_File), true, 0);
            k_Configuration lk_Cfg = Create(lk_Source);

            lk_Cfg.Read();

            CfgEndpoint lk_Net = lk_Cfg.GetElement<CfgEndpoint>("Settings/Network");
            Assert.Equal(8080, lk_Net.Port);
            Assert.Equal(CfgMode.Passive, lk_Net.Mode);
            Assert.Equal("localhost", lk_Net.HostName);
            Assert.Equal(3, lk_Net.Retries);
            Assert.Equal(new[] { "A", "B" }, lk_Net.Methods);
            CfgStore lk_Store = lk_Cfg.GetElement<CfgStore>("Settings/Data/Store");
            Assert.Equal("/var/data", lk_Store.Folder);
            // Mirror is a nested CfgEndpoint read from its own element, so Host="m" gives HostName
            // "m".
            Assert.Equal("m", lk_Store.Mirror.HostName);
            Assert.Equal(9, lk_Store.Mirror.Port);
            Assert.Equal(2, lk_Store.Endpoints.Length);
            Assert.Equal(new[] { 3, 7 }, new[] { lk_Store.Endpoints[0].Retries, lk_Store.Endpoints[1].Retries });
        }

        [Fact]
        public void Write_ThenRead_GivesTheSameElements_LongValuesIncluded()
        {
            string ls_File = Path.Combine(ms_Dir, "out.config");
            // The value is 30 'x' characters plus a 28-character tail, 58 in all. It is written as
            // element text, so the file must hold it between <Folder> tags.
            string ls_Long = new string('x', 30) + "/a long folder name, over 40";
            k_ConfigurationSource lk_Source = new k_ConfigurationSource();
            lk_Source.SetWriter(new k_XmlFileConfigurationWriter(ls_File));
            k_Configuration lk_Cfg = Create(lk_Source);
            // AddElement and SetElement both leave an element at a declared path for the next
            // Write, and both come back on reading.
            lk_Cfg.AddElement("Settings/Network", new CfgEndpoint { Port = 81, HostName = "h", Mode = CfgMode.Passive, Methods = new[] { "M1", ls_Long } });
            lk_Cfg.SetElement("Settings/Data/Store", new CfgStore { Folder = ls_Long, Mirror = new CfgEndpoint { Port = 5 }, Endpoints = new[] { new CfgEndpoint { Port = 6 } } });

            lk_Cfg.Write();

            k_ConfigurationSource lk_ReadSource = new k_ConfigurationSource();
            lk_ReadSource.AddReader(new k_XmlUriConfigurationReader(ls_File), true, 0);
            k_Configuration lk_Read = Create(lk_ReadSource);
            lk_Read.Read();
            CfgEndpoint lk_Net = lk_Read.GetElement<CfgEndpoint>("Settings/Network");
            Assert.Equal(81, lk_Net.Port);
            Assert.Equal("h", lk_Net.HostName);
            Assert.Equal(CfgMode.Passive, lk_Net.Mode);
            Assert.Equal(new[] { "M1", ls_Long }, lk_Net.Methods);
            CfgStore lk_Store = lk_Read.GetElement<CfgStore>("Settings/Data/Store");
            Assert.Equal(ls_Long, lk_Store.Folder);
            Assert.Equal(5, lk_Store.Mirror.Port);
            Assert.Equal(6, lk_Store.Endpoints[0].Port);
            Assert.Contains("<Folder>" + ls_Long + "</Folder>", File.ReadAllText(ls_File));

            // After the element is removed and the file rewritten, Reload on the second
            // configuration rereads the file: Network is then not found, while Store keeps its
            // folder.
            lk_Cfg.RemoveElement("Settings/Network");
            lk_Cfg.Write();
            lk_Read.Reload();
            Assert.Throws<k_ConfigurationNotFoundException>(() => lk_Read.GetElement<CfgEndpoint>("Settings/Network"));
            Assert.Equal(ls_Long, lk_Read.GetElement<CfgStore>("Settings/Data/Store").Folder);
        }

        [Fact]
        public void Read_HigherPriorityReaderWins_AndAMissingOptionalReaderIsSkipped()
        {
            string ls_Low = WriteFile("low.config", "<Settings><Network Port=\"1\"/><Data><Store Folder=\"low\"/></Data></Settings>");
            string ls_High = WriteFile("high.config", "<Settings><Network Port=\"2\"/></Settings>");
            k_ConfigurationSource lk_Source = new k_ConfigurationSource();
            // The file read at priority 5 supplies Network (port 2) over the one at priority 1.
            // Store, which only the low file has, still comes from it, so elements are merged path
            // by path. The missing file's reader is not required and is skipped.
            lk_Source.AddReader(new k_XmlElementReader(ls_Low), true, 1);
            lk_Source.AddReader(new k_XmlElementReader(Path.Combine(ms_Dir, "missing.config")), false, 9);
            lk_Source.AddReader(new k_XmlElementReader(ls_High), true, 5);
            k_Configuration lk_Cfg = Create(lk_Source);

            lk_Cfg.Read();

            Assert.Equal(2, lk_Cfg.GetElement<CfgEndpoint>("Settings/Network").Port);
            Assert.Equal("low", lk_Cfg.GetElement<CfgStore>("Settings/Data/Store").Folder);
        }

        [Fact]
        public void Read_MissingRequiredReaderIsAnError_AndAMissingElementIsNotFound()
        {
            k_ConfigurationSource lk_Source = new k_ConfigurationSource();
            // A required reader whose file is missing makes Read throw
            // k_ConfigurationErrorsException.
            lk_Source.AddReader(new k_XmlElementReader(Path.Combine(ms_Dir, "missing.config")), true, 0);
            Assert.Throws<k_ConfigurationErrorsException>(() => Create(lk_Source).Read());

            lk_Source = new k_ConfigurationSource();
            // GetElement is called here with no Read before it. A declared path absent from the
            // file is not found, and neither is a path never declared.
            lk_Source.AddReader(new k_XmlElementReader(WriteFile("a.config", "<Settings><Network Port=\"x\"/></Settings>")), false, 0);
            k_Configuration lk_Cfg = Create(lk_Source);
            Assert.Throws<k_ConfigurationNotFoundException>(() => lk_Cfg.GetElement<CfgStore>("Settings/Data/Store"));
            Assert.Throws<k_ConfigurationNotFoundException>(() => lk_Cfg.GetElement<CfgStore>("Settings/Undeclared"));
            // A value that does not convert fails the reader; being optional, it is skipped.
            Assert.Throws<k_ConfigurationNotFoundException>(() => lk_Cfg.GetElement<CfgEndpoint>("Settings/Network"));
        }

        [Fact]
        public void ConfigurationManager_RefusesASecondConfigurationUnderTheSameName()
        {
            // AddConfiguration refuses a second configuration under a name already in use, and the
            // first one stays in place. DefaultConfiguration gives the one under "Default" until
            // it is removed, and GetConfigFile gives null for it.
            k_ConfigFileManager lk_Manager = new k_ConfigFileManager();
            IConfiguration lk_Cfg = lk_Manager.CreateConfiguration();
            lk_Manager.AddConfiguration("Default", lk_Cfg);

            Assert.Throws<k_ConfigurationErrorsException>(() => lk_Manager.AddConfiguration("Default", new k_Configuration()));
            Assert.Same(lk_Cfg, lk_Manager.DefaultConfiguration);
            Assert.Null(lk_Manager.GetConfigFile("Default"));
            Assert.True(lk_Manager.RemoveConfiguration("Default"));
            Assert.Null(lk_Manager.DefaultConfiguration);
        }

        [Fact]
        public void ConfigurationManagerExt_MissingConfigurationThrows_MissingPathThrowsOrGivesNull()
        {
            // No Read is called for "Main" before GetElement, yet its port comes back as 4.
            k_ConfigurationManager lk_Manager = new k_ConfigurationManager();
            k_ConfigurationSource lk_Source = new k_ConfigurationSource();
            lk_Source.AddReader(new k_XmlElementReader(WriteFile("b.config", "<Settings><Network Port=\"4\"/></Settings>")), true, 0);
            lk_Manager.AddConfiguration("Main", Create(lk_Source));

            // An unregistered configuration name throws from TryGetElement too. Only a missing
            // element path makes TryGetElement give null, while GetElement throws for it with an
            // InnerException set.
            Assert.Throws<k_ConfigurationNotFoundException>(() => lk_Manager.GetElement<CfgEndpoint>("Other", "Settings/Network"));
            Assert.Throws<k_ConfigurationNotFoundException>(() => lk_Manager.TryGetElement<CfgEndpoint>("Other", "Settings/Network"));
            Assert.Equal(4, lk_Manager.GetElement<CfgEndpoint>("Main", "Settings/Network").Port);
            k_ConfigurationNotFoundException lk_Error = Assert.Throws<k_ConfigurationNotFoundException>(() => lk_Manager.GetElement<CfgStore>("Main", "Settings/Data/Store"));
            Assert.NotNull(lk_Error.InnerException);
            Assert.Null(lk_Manager.TryGetElement<CfgStore>("Main", "Settings/Data/Store"));
        }
    }
}
