/*
 * Adds parameterless OpenRead, OpenTextReader and ReadFile overloads to a config file source. Each
 * one forwards to the id-taking member of the same name with id 0.
 */
namespace Dralevio.Configuration.ConfigFile
{
    using System.IO;

    public static class IConfigFileSourceExt
    {
        public static Stream OpenRead(this IConfigFileSource source)
        {
            return source.OpenRead(0);
        }

        public static TextReader OpenTextReader(this IConfigFileSource source)
        {
            return source.OpenTextReader(0);
        }

        public static byte[] ReadFile(this IConfigFileSource source)
        {
            return source.ReadFile(0);
        }
    }
}
