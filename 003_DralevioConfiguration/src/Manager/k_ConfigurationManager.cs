/*
 * Keeps configurations in a dictionary keyed by name and implements the manager contract directly
 * on top of it. Add refuses duplicate names, while Set inserts or overwrites. Lookups return null
 * instead of throwing. The default configuration is simply whichever entry is stored under the
 * current default name.
 */
namespace Dralevio.Configuration.Manager
{
    using System;
    using System.Collections.Generic;

    public class k_ConfigurationManager : IConfigurationManager
    {
        /// <summary>
        /// The default name starts as "Default" and can be changed at any time. Changing it does
        /// not move or rename any stored configuration.
        /// </summary>
        private         string                          ms_DefaultConfigurationName     = "Default";
        private         Dictionary<string, IConfiguration>      mk_Configurations       = new Dictionary<string,IConfiguration>();

        public void AddConfiguration(string as_Name, IConfiguration ak_Configuration)
        {
            try
            {
                // Dictionary.Add throws ArgumentException when the name is already present. That
                // exception is rethrown as a configuration error that quotes the name.
                mk_Configurations.Add(as_Name, ak_Configuration);
            }
            catch (ArgumentException)
            {
                throw new k_ConfigurationErrorsException("Configuration with the name \"" + as_Name + "\" already exists.");
            }
        }

        public void SetConfiguration(string as_Name, IConfiguration ak_Configuration)
        {
            // The indexer adds a new entry or silently replaces an existing one. This is the
            // difference from AddConfiguration.
            mk_Configurations[as_Name] = ak_Configuration;
        }

        public bool RemoveConfiguration(string as_Name)
        {
            return mk_Configurations.Remove(as_Name);
        }

        public IEnumerable<string> ConfigurationNames
        {
            // The dictionary's live key collection is returned, so enumerating it while
            // configurations are added or removed will throw.
            get {return mk_Configurations.Keys;}
        }

        /// <summary>
        /// The new configuration is not registered. The caller must add it under a name before
        /// GetConfiguration can find it.
        /// </summary>
        public IConfiguration CreateConfiguration()
        {
            return new k_Configuration();
        }

        public IConfiguration DefaultConfiguration
        {
            get {return GetConfiguration(DefaultConfigurationName);}
        }

        public string DefaultConfigurationName
        {
            get {return ms_DefaultConfigurationName;}
            set {ms_DefaultConfigurationName = value;}
        }

        public IConfiguration GetConfiguration(string as_Name)
        {
            IConfiguration  k_Config;
            // The null check comes first because TryGetValue throws on a null key. With it, a null
            // name simply yields null, just like an unknown name.
            return as_Name != null && mk_Configurations.TryGetValue(as_Name, out k_Config) ? k_Config : null;
        }
    }
}
