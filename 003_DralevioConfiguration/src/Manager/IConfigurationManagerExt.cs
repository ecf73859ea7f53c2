/*
 * Extension methods for reading one element from a named configuration. They differ in how they
 * report failure. TryGetElement still throws for a null path or an unknown configuration, but
 * turns any failure inside GetElement into null. GetElement wraps such a failure in a not-found
 * exception that names both the configuration and the path.
 */
namespace Dralevio.Configuration.Manager
{
    using System;
    using Dralevio.Configuration.Manager;
    using Dralevio.Configuration.ConfigFile;

    public static class IConfigurationManagerExt
    {
        public static TElement TryGetElement<TElement>(this IConfigurationManager  ak_ConfigurationManager, string as_ConfigurationName, string as_ElementPath)
            where TElement : class
        {
            // A null path is rejected before the configuration is looked up, so it throws even
            // when the configuration exists.
            if (as_ElementPath == null)
                throw k_ConfigurationNotFoundException.Create(as_ConfigurationName, as_ElementPath);

            IConfiguration  k_Configuration;
            if ((k_Configuration = ak_ConfigurationManager.GetConfiguration(as_ConfigurationName)) == null)
                throw k_ConfigurationNotFoundException.Create(as_ConfigurationName);

            // Every exception thrown by the element lookup is swallowed here, including ones
            // unrelated to a missing element.
            try
            {
                return k_Configuration.GetElement<TElement>(as_ElementPath);
            }
            catch
            {
                return null;
            }
        }

        public static TElement GetElement<TElement>(this IConfigurationManager  ak_ConfigurationManager, string as_ConfigurationName, string as_ElementPath)
            where TElement : class
        {
            IConfiguration  k_Configuration;
            if ((k_Configuration = ak_ConfigurationManager.GetConfiguration(as_ConfigurationName)) == null)
                throw k_ConfigurationNotFoundException.Create(as_ConfigurationName);

            try
            {
                return k_Configuration.GetElement<TElement>(as_ElementPath);
            }
            catch (Exception ak_Exception)
            {
                // The original exception is passed along, so its cause stays available to the
                // caller.
                throw k_ConfigurationNotFoundException.Create(as_ConfigurationName, as_ElementPath, ak_Exception);
            }
        }
    }
}
