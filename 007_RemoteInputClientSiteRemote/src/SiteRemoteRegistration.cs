/*
 * Loads one of two plugin assemblies from the application's base directory, instantiates the first
 * type in it that implements ISiteRemoteRegistrationChecker, and keeps that instance in a static
 * field. The checker reports a server name and port, which become an https URL returned through an
 * out parameter alongside a registration status.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RemoteInput.Client.SiteRemote
{
    public static class SiteRemoteRegistration
    {
        /// <summary>
        /// Created on the first call; later calls reuse it whatever useLegacySiteRemote they pass.
        /// </summary>
        private static ISiteRemoteRegistrationChecker checker = null;

        public static SiteRemoteRegistrationStatus GetRegistrationStatus(bool useLegacySiteRemote, out string siteRemoteServerUrl)
        {
            // Set before anything else so the out value is null whenever NotRegistered is returned
            // or an exception is thrown.
            siteRemoteServerUrl = null;

            var directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, useLegacySiteRemote ? @".\SiteRemoteLegacy\RemoteInput.Client.SiteRemote.Legacy.dll" : @".\SiteRemoteOnline\RemoteInput.Client.SiteRemote.Online.dll");

            if (checker == null)
            {
                // The path is anchored at the application's base directory, so it does not
                // depend on the process's current directory.
                Assembly siteRemoteAssembly = Assembly.LoadFile(Path.GetFullPath(directory));

                if (siteRemoteAssembly == null)
                    throw new FileLoadException("Unable to load " + Path.GetFullPath(directory) + ".");

                // If several types implement the interface, the first in GetTypes order wins.
                Type checkerImplementationType = siteRemoteAssembly.GetTypes().FirstOrDefault(t => t.GetInterfaces().Any(i => i == typeof(ISiteRemoteRegistrationChecker)));

                if (checkerImplementationType == null)
                    throw new TypeLoadException("Unable to find the ISiteRemoteRegistrationChecker type.");

                // The found type needs a public parameterless constructor.
                checker = (ISiteRemoteRegistrationChecker)Activator.CreateInstance(checkerImplementationType);
            }

            if (!checker.IsRegistered(out string serverName, out int port))
                return SiteRemoteRegistrationStatus.NotRegistered;

            if(port == 443)
                siteRemoteServerUrl = "https://" + serverName;
            else
                siteRemoteServerUrl = string.Format("https://{0}:{1}", serverName, port);

            return SiteRemoteRegistrationStatus.Registered;
        }
    }

    public interface ISiteRemoteRegistrationChecker
    {
        bool IsRegistered(out string serverName, out int port);
    }

    public enum SiteRemoteRegistrationStatus
    {
        Registered,
        NotRegistered
    }
}
