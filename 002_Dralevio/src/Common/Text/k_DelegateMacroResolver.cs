/*
 * Adapts two kinds of source to IStringMacroResolver. k_DelegateMacroResolver forwards every
 * Resolve call to a StringMacroResolver delegate, while k_StaticMacroResolver hands back one fixed
 * value. Each reports through IsGeneralizable only the flag passed to its constructor, which never
 * changes.
 */
using System;

namespace Dralevio.Common.Text
{
    class k_DelegateMacroResolver:IStringMacroResolver
    {
        public k_DelegateMacroResolver(StringMacroResolver ak_Resolver, Boolean ab_Generalizable)
        {
            mk_Resolver = ak_Resolver;
            mb_Generalizable = ab_Generalizable;
        }

        #region IStringMacroResolver Members

        public Boolean IsGeneralizable
        {
            get
            {
                return mb_Generalizable;
            }
        }

        public Boolean Resolve(String as_Name, String as_Parameter, out String as_Value)
        {
            // The delegate's return value and out value pass through unchanged, so success depends
            // entirely on the wrapped delegate.
            return mk_Resolver(as_Name, as_Parameter, out as_Value);
        }

        #endregion

        #region Private members

        private readonly StringMacroResolver mk_Resolver;

        private readonly bool mb_Generalizable;

        #endregion
    }

    class k_StaticMacroResolver : IStringMacroResolver
    {
        public k_StaticMacroResolver(String as_Value, Boolean ab_Generalizable)
        {
            ms_Value = as_Value;
            mb_Generalizable = ab_Generalizable;
        }

        #region IStringMacroResolver Members

        public Boolean IsGeneralizable
        {
            get
            {
                return mb_Generalizable;
            }
        }

        /// <summary>
        /// Ignores both name and parameter and always succeeds, so every macro routed here expands
        /// to the same stored value, including null if null was given.
        /// </summary>
        public Boolean Resolve(String as_Name, String as_Parameter, out String as_Value)
        {
            as_Value = ms_Value;
            return true;
        }

        #endregion

        #region Private members

        private String ms_Value;

        private readonly Boolean mb_Generalizable;

        #endregion
    }
}
