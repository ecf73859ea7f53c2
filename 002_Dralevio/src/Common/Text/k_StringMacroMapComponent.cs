/*
 * Builds and publishes a string macro map from k_StringMacroMapArguments. Initialize hands the
 * arguments to the base class, optionally swaps the substitutions block for one loaded by name and
 * path, and registers the settings and a new k_StringMacroMap as IStringMacroMap. It then fills
 * that same registered map with resolvers and static substitutions and registers a factory.
 * Dispose unregisters these services and drops the settings and locator references.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dralevio.Common.Components;

namespace Dralevio.Common.Text
{
    [ComponentConfigurationType(typeof(k_StringMacroMapArguments))]
    public class k_StringMacroMapComponent : k_Component<k_StringMacroMapArguments>
    {
        #region IComponentFactory Members

        [SuppressMessage("Microsoft.Exceptions",
            "C005:DeclareExceptionsInMethodSignatures")]
        public override void Initialize(
            IServiceLocator ak_SvLocator
            , Object ak_Arguments
            )
        {
            if (ak_Arguments == null)
                throw new ArgumentNullException(
                    "ak_Arguments"
                    , "Required macro map config settings not found"
                    );

            base.Initialize(ak_SvLocator, ak_Arguments);

            k_StringMacroSubstitutionArguments lk_Substitutions = mk_Settings.Substitutions;
            if ((lk_Substitutions != null)
               && !String.IsNullOrEmpty(lk_Substitutions.ConfigurationName)
               && !String.IsNullOrEmpty(lk_Substitutions.ConfigurationPath)
               )
                mk_Settings.Substitutions = lk_Substitutions
                    = ak_SvLocator.GetConfigurationElement<k_StringMacroSubstitutionArguments>(lk_Substitutions.ConfigurationName, lk_Substitutions.ConfigurationPath);

            TryRegister(mk_Settings);

            var lk_MacroTable = new k_StringMacroMap();
            TryRegister<IStringMacroMap>(lk_MacroTable);

            lk_MacroTable.EnableEnvironmentVars = mk_Settings.ExpandEnvironment;

            // Type.GetType with throwOnError true makes an unknown type name fail initialization
            // instead of being skipped. The Resolvers list is optional.
            if (mk_Settings.Resolvers != null)
            foreach (k_StringMacroResolverArgument lk_Resolver in mk_Settings.Resolvers)
            {
                // Each resolver type needs a public parameterless constructor for
                // Activator.CreateInstance, and a type that does not implement
                // IStringMacroResolver throws InvalidCastException here, aborting initialization.
                var lk_ResolverImpl = (IStringMacroResolver) Activator.CreateInstance(Type.GetType(lk_Resolver.Type, true));
                lk_MacroTable.AddDynamicMapping(lk_Resolver.Name, lk_ResolverImpl);
            }

            if ((mk_Settings.Substitutions != null) && (lk_Substitutions.Substitutions != null))
                foreach (k_StringMacroSubstitutionArgument lk_Substitution in lk_Substitutions.Substitutions)
                    lk_MacroTable.AddStaticMapping(lk_Substitution.Name, lk_Substitution.Value, false);

            // The factory hands out new empty maps, separate from the one configured above.
            TryRegister<IStringMacroMapFactory>(new k_StringMacroMapFactory());
        }

        public override void Dispose()
        {
            UnregisterServices(false);
            mk_Settings = null;
            mk_SvLocator = null;
        }

        #endregion
    }
}
