/*
 * Component that builds the WCF host from its configuration. Initialize replaces binding arguments
 * that point to an external configuration element with that element from the service locator. It
 * then installs one instance of each configured authentication method on the static
 * WcfServiceAuthorizationManager. Last, it creates the host, which opens its internal service, and
 * registers it as IWcfHost. Dispose undoes these steps and clears the static list of
 * authentication methods.
 */
namespace Dralevio.Longinus.Common.WcfHost
{
    using Dralevio.Common.Components;
    using Configuration;

    [ComponentConfigurationType(typeof(k_WcfHostArguments))]
    public class k_WcfHostComponent : k_Component<k_WcfHostArguments>
    {
        #region Interface IComponent

        public override void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
        {
            if (ak_Arguments == null)
            {
                throw new System.ArgumentNullException("ak_Arguments", "Arguments for WcfHostComponent may not be empty!");
            }

            base.Initialize(ak_SvLocator, ak_Arguments);

            // Resolve HttpBinding arguments before passing them down to the WcfHost component
            var lk_HttpBinding = this.mk_Settings.HttpBinding;
            // Resolution happens only when both ConfigurationName and ConfigurationPath are set;
            // otherwise the inline arguments are used as they are.
            if (lk_HttpBinding != null && lk_HttpBinding.ConfigurationName != null && lk_HttpBinding.ConfigurationPath != null)
            {
                this.mk_Settings.HttpBinding = lk_HttpBinding = ak_SvLocator.GetConfigurationElement<k_HttpBindingArguments>(lk_HttpBinding.ConfigurationName,
                                                                                                                             lk_HttpBinding.ConfigurationPath);
            }

            // Resolve NetTcpBinding arguments before passing them down to WcfHost component
            var lk_NetTCPBinding = this.mk_Settings.NetTcpBinding;
            if (lk_NetTCPBinding != null && lk_NetTCPBinding.ConfigurationName != null && lk_NetTCPBinding.ConfigurationPath != null)
            {
                this.mk_Settings.NetTcpBinding = lk_NetTCPBinding = ak_SvLocator.GetConfigurationElement<TcpBindingArguments>(lk_NetTCPBinding.ConfigurationName, lk_NetTCPBinding.ConfigurationPath);
            }

            foreach (var lk_Type in this.mk_Settings.AuthenticationMethodTypes)
            {
                // Each type needs a public parameterless constructor and must implement
                // IAuthenticationMethod, or the cast throws. The list is static, so it is shared
                // by every host in the process.
                Authentication.WcfServiceAuthorizationManager.AddAuthenticationMethod((Authentication.IAuthenticationMethod)System.Activator.CreateInstance(lk_Type));
            }

            this.mk_WcfHost = new k_WcfHost(this.mk_Settings);
            this.TryRegister<IWcfHost>(this.mk_WcfHost);
        }

        public override void Dispose()
        {
            this.UnregisterServices(false);

            if (this.mk_WcfHost != null)
            {
                this.mk_WcfHost.Dispose();
            }

            this.mk_WcfHost = null;
            // Clears the static list for the whole process, including methods added by other
            // component instances.
            Authentication.WcfServiceAuthorizationManager.RemoveAllAuthenticationMethods();

            this.mk_Settings = null;
            this.mk_SvLocator = null;
        }

        #endregion

        #region Private Fields

        k_WcfHost mk_WcfHost;

        #endregion
    }
}
