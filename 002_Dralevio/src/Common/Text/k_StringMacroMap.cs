using System;
using System.Collections.Generic;
using System.Text;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Maps macro names (case-insensitive) to resolvers. $(Name) asks the resolver of Name with a
    /// null parameter, $(Name:Parameter) with the text after the first colon. With
    /// EnableEnvironmentVars, a name no mapping knows is looked up as a variable of the
    /// environment description ($(AppPath), $(Temp), ...), and %VAR% environment variables are
    /// expanded as well.
    /// </summary>
    public class k_StringMacroMap : IStringMacroMap
    {
        #region Private members

        private const Int32 mi_MaxDepth = 16;

        private readonly Dictionary<String, IStringMacroResolver> mk_Resolvers =
            new Dictionary<String, IStringMacroResolver>(StringComparer.OrdinalIgnoreCase);

        #endregion

        private IStringMacroResolver mk_EnvironmentResolver;

        public Boolean EnableEnvironmentVars
        {
            get { return mk_EnvironmentResolver != null; }
            set { mk_EnvironmentResolver = value ? new k_EnvironmentStringMacroResolver(new k_EnvironmentDescription()) : null; }
        }

        /// <summary>
        /// A later mapping of the same name replaces the earlier one.
        /// </summary>
        public void AddDynamicMapping(String as_Name, IStringMacroResolver ak_Resolver)
        {
            mk_Resolvers[as_Name] = ak_Resolver;
        }

        public void AddStaticMapping(String as_Name, String as_Value, Boolean ab_Generalizable)
        {
            AddDynamicMapping(as_Name, new k_StaticMacroResolver(as_Value, ab_Generalizable));
        }

        #region IStringMacroMap Members

        public String Expand(String as_Text)
        {
            return Expand(as_Text, 0);
        }

        public String Expand(String as_Text, Boolean ab_Recursive)
        {
            return Expand(as_Text, ab_Recursive ? mi_MaxDepth : 0);
        }

        public Boolean IsExpandable(String as_Text)
        {
            return as_Text != null && Expand(as_Text) != as_Text;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Finds the next "$(...)" from ai_Start on and splits its content at the first colon.
        /// </summary>
        private static Boolean FindMacro(String as_Text, ref Int32 ai_Start, out Int32 ai_End, out String as_Name, out String as_Parameter)
        {
            as_Name = as_Parameter = null;
            ai_End = -1;
            ai_Start = as_Text.IndexOf("$(", ai_Start, StringComparison.Ordinal);
            if (ai_Start < 0 || (ai_End = as_Text.IndexOf(')', ai_Start + 2)) < 0)
                return false;

            as_Name = as_Text.Substring(ai_Start + 2, ai_End - ai_Start - 2);
            Int32 li_Colon = as_Name.IndexOf(':');
            if (li_Colon >= 0)
            {
                as_Parameter = as_Name.Substring(li_Colon + 1);
                as_Name = as_Name.Substring(0, li_Colon);
            }
            return true;
        }

        private String Expand(String as_Text, Int32 ai_Depth)
        {
            if (as_Text == null)
                return null;

            var lk_Result = new StringBuilder();
            Int32 li_Pos = 0, li_Start = 0, li_End;
            String ls_Name, ls_Parameter, ls_Value;
            IStringMacroResolver lk_Resolver;

            while (FindMacro(as_Text, ref li_Start, out li_End, out ls_Name, out ls_Parameter))
            {
                lk_Result.Append(as_Text, li_Pos, li_Start - li_Pos);
                if (!mk_Resolvers.TryGetValue(ls_Name, out lk_Resolver) && mk_EnvironmentResolver != null && ls_Parameter == null)
                {
                    // Shorthand form: the environment resolver takes the variable name as parameter.
                    lk_Resolver = mk_EnvironmentResolver;
                    ls_Parameter = ls_Name;
                }
                if (lk_Resolver != null && lk_Resolver.Resolve(ls_Name, ls_Parameter, out ls_Value))
                    lk_Result.Append(ai_Depth > 0 ? Expand(ls_Value, ai_Depth - 1) : ls_Value);
                else
                    lk_Result.Append(as_Text, li_Start, li_End + 1 - li_Start);
                li_Start = li_Pos = li_End + 1;
            }
            lk_Result.Append(as_Text, li_Pos, as_Text.Length - li_Pos);

            return EnableEnvironmentVars
                ? Environment.ExpandEnvironmentVariables(lk_Result.ToString())
                : lk_Result.ToString();
        }

        #endregion
    }
}
