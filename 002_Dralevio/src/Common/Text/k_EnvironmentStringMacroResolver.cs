using System;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Environment string macro resolver that takes into account the inheritance arrangement of the passed IEnvironmentDescription instances.
    /// </summary>
    public class k_EnvironmentStringMacroResolver : IStringMacroResolver
    {
        /// <summary>
        /// Environment block to resolve against.
        /// </summary>
        private readonly IEnvironmentDescription mk_Environment;

        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="ak_Environment">The root of an environment description to resolve environment variables against.</param>
        public k_EnvironmentStringMacroResolver(IEnvironmentDescription ak_Environment)
        {
            // No null check; a null environment surfaces only on the first Resolve call.
            mk_Environment = ak_Environment;
        }

        /// <summary>
        /// Indicate to MacroSubstituteString() that this resolver is not generalizable.
        /// </summary>
        public bool IsGeneralizable
        {
            get { return false; }
        }

        /// <summary>
        /// Try to resolve an environment variable name.
        /// </summary>
        /// <param name="as_Name">Will be IEnvironmentResolver.DefaultMacroName if the macro string is in the shorthand form.</param>
        /// <param name="as_Parameter"></param>
        /// <param name="as_Value"></param>
        /// <returns></returns>
        public bool Resolve(string as_Name, string as_Parameter, out string as_Value)
        {
            // The name argument is ignored; the variable is looked up by the parameter text, which
            // is therefore expected to hold the environment variable name.
            return mk_Environment.TryGetVariable ((string)as_Parameter, out as_Value);
        }
    }
}
