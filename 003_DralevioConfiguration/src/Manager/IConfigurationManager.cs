/*
 * Contract for a registry of configurations keyed by name. It can add, replace and remove entries
 * and can list their names. It can create an unregistered configuration and look one up by name.
 * One name is singled out as the default.
 */
namespace Dralevio.Configuration.Manager
{
    using System.Collections.Generic;

    public interface IConfigurationManager
    {
        void                                    AddConfiguration(string as_Name, IConfiguration ak_Configuration);
        void                                    SetConfiguration(string as_Name, IConfiguration ak_Configuration);
        bool                                    RemoveConfiguration(string as_Name);

        IEnumerable<string>                     ConfigurationNames      {get;}

        IConfiguration                          CreateConfiguration();
        /// <summary>
        /// In k_ConfigurationManager this is looked up by DefaultConfigurationName on every access,
        /// so it is null until a configuration is registered under that name.
        /// </summary>
        IConfiguration                          DefaultConfiguration    {get;}
        string                                  DefaultConfigurationName{get; set;}
        IConfiguration                          GetConfiguration(string as_Name);
    }
}
