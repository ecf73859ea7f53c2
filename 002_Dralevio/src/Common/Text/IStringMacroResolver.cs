using System;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Resolves one macro. as_Name is the macro name, as_Parameter the text after the colon in
    /// $(Name:Parameter), or null without one.
    /// </summary>
    public interface IStringMacroResolver
    {
        /// <summary>
        /// Whether a value may be turned back into this macro.
        /// </summary>
        Boolean IsGeneralizable { get; }

        Boolean Resolve(String as_Name, String as_Parameter, out String as_Value);
    }
}
