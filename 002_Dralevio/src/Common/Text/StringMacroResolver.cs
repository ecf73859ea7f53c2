using System;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Delegate form of IStringMacroResolver.Resolve.
    /// </summary>
    public delegate Boolean StringMacroResolver(String as_Name, String as_Parameter, out String as_Value);
}
