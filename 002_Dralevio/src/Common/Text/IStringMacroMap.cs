using System;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Expands macros of the form $(Name) or $(Name:Parameter) in a text. Unknown macros stay as
    /// written.
    /// </summary>
    public interface IStringMacroMap
    {
        String Expand(String as_Text);

        /// <summary>
        /// With ab_Recursive, macros inside the values that macros resolve to are expanded too.
        /// </summary>
        String Expand(String as_Text, Boolean ab_Recursive);

        /// <summary>
        /// True when the text holds a macro this map knows.
        /// </summary>
        Boolean IsExpandable(String as_Text);
    }
}
