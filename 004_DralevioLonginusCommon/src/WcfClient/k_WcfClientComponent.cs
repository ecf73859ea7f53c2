/*
 * Component that builds a k_WcfClient from XML-configured arguments and registers it as IWcfClient
 * with the locator given to Initialize; FindService answers only for IWcfClient. Dispose
 * unregisters that same instance and then disposes it. Initialize must run first, or FindService
 * returns null.
 */
using Dralevio.Common.Components;
using Dralevio.Longinus.Common.WcfHost;
using System;
using System.Xml.Serialization;

namespace Dralevio.Longinus.Common.WcfClient
{
    [ComponentConfigurationType(typeof(k_Arguments))]
    public class k_WcfClientComponent : IComponent, IServiceLocator, IDisposable
    {
        private IServiceLocator mk_SvLocator;
        private k_WcfClient mk_WcfClient;

        public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
        {
            // Arguments of any other type are rejected the same way as null.
            var lk_Args = ak_Arguments as k_Arguments;

            if (lk_Args == null)
            {
                throw new ArgumentNullException("Arguments for WcfClientComponent may not be empty.");
            }
            if (lk_Args.HostBaseName == null)
            {
                throw new ArgumentNullException("\"" + nameof(lk_Args.HostBaseName) + "\" argument may not be null.");
            }
            if (lk_Args.ComputerAddress == null)
            {
                throw new ArgumentNullException("\"" + nameof(lk_Args.ComputerAddress) + "\" argument may not be null.");
            }

            mk_SvLocator = ak_SvLocator;

            IUserNamePasswordSetter lk_UserNamePasswordSetter = null;
            if (lk_Args.UserNamePasswordSetterType != null)
            {
                // The type is created through its public parameterless constructor and must
                // implement IUserNamePasswordSetter, or the cast throws.
                lk_UserNamePasswordSetter = (IUserNamePasswordSetter)Activator.CreateInstance(lk_Args.UserNamePasswordSetterType);
            }

            mk_WcfClient = new k_WcfClient(
                lk_Args.Binding,
                lk_Args.ComputerAddress,
                lk_Args.HostBaseName,
                TimeSpan.FromMilliseconds(lk_Args.RefreshTimeMs),
                TimeSpan.FromMilliseconds(lk_Args.ErrorRefreshTimeMs),
                lk_UserNamePasswordSetter,
                null);

            // TryRegister exposes the client through the shared locator; Dispose reverses this
            // with TryUnregister.
            mk_SvLocator.TryRegister<IWcfClient>(mk_WcfClient);
        }

        public object FindService(Type ak_Type)
        {
            if (ak_Type == typeof(IWcfClient))
            {
                return mk_WcfClient;
            }

            return null;
        }

        public void Dispose()
        {
            // Unregisters only if Initialize has run.
            if (mk_SvLocator != null)
            {
                mk_SvLocator.TryUnregister<IWcfClient>(mk_WcfClient);
            }
            mk_SvLocator = null;

            if (mk_WcfClient != null)
            {
                mk_WcfClient.Dispose();
            }
            mk_WcfClient = null;
        }

        [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
        public class k_Arguments
        {
            /// <summary>
            /// 1,200,000 ms is 20 minutes between normal refreshes; 20,000 ms is 20 seconds after a
            /// communication failure.
            /// </summary>
            public const int DefRefreshTimeMs = 1200000;
            public const int DefErrorRefreshTimeMs = 20000;

            public static readonly TimeSpan DefRefreshTime = TimeSpan.FromMilliseconds(DefRefreshTimeMs);
            public static readonly TimeSpan DefErrorRefreshTime = TimeSpan.FromMilliseconds(DefErrorRefreshTimeMs);

            public k_Arguments()
            {
                // Named pipes are the default when the XML gives no Binding element.
                Binding = e_Binding.NetNamedPipe;
                RefreshTimeMs = DefRefreshTimeMs;
                ErrorRefreshTimeMs = DefErrorRefreshTimeMs;
            }

            [XmlElement("Binding")]
            public e_Binding Binding { get; set; }

            [XmlElement("ComputerAddress")]
            public string ComputerAddress { get; set; }

            [XmlElement("HostBaseName")]
            public string HostBaseName { get; set; }

            [XmlElement("RefreshTimeMs")]
            public int RefreshTimeMs { get; set; }

            [XmlElement("ErrorRefreshTimeMs")]
            public int ErrorRefreshTimeMs { get; set; }

            /// <summary>
            /// Type name of the setter, resolved with Type.GetType; an empty or missing value means
            /// no setter.
            /// </summary>
            [XmlElement("UserNamePasswordSetter")]
            public string UserNamePasswordSetterTypeString { get; set; }

            [XmlIgnore]
            public Type UserNamePasswordSetterType
            {
                get
                {
                    if (string.IsNullOrEmpty(UserNamePasswordSetterTypeString))
                    {
                        return null;
                    }

                    // Resolved on every read; a name that cannot be resolved throws instead of
                    // yielding null.
                    return Type.GetType(UserNamePasswordSetterTypeString, throwOnError: true);
                }
            }
        }
    }
}
