/*
 * Configuration manager that can also hand out a named configuration's source as a config file
 * source.
 */
namespace Dralevio.Configuration.ConfigFile
{
    using Dralevio.Configuration.Manager;

    public class k_ConfigFileManager : k_ConfigurationManager, IConfigFileManager
    {
        public IConfigFileSource GetConfigFile(string as_Name)
        {
            IConfiguration  k_Config = GetConfiguration(as_Name);
            // Returns null both for an unknown name and for a configuration whose source is not an
            // IConfigFileSource, so callers cannot tell these two cases apart.
            return (k_Config == null ? null : k_Config.Source as IConfigFileSource);
        }
    }
}
