/*
 * Extends the configuration manager with a lookup that returns a named configuration's source only
 * when that source is file-backed.
 */
namespace Dralevio.Configuration.ConfigFile
{
    using Dralevio.Configuration.Manager;

    public interface IConfigFileManager : IConfigurationManager
    {
        IConfigFileSource GetConfigFile(string as_Name);
    }
}
