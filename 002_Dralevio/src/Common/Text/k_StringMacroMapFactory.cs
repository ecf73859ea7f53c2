/*
 * Each Create call returns a new, empty k_StringMacroMap, unrelated to any map configured
 * elsewhere.
 */
using Dralevio.Common.Components;

namespace Dralevio.Common.Text
{
    class k_StringMacroMapFactory:IStringMacroMapFactory
    {
        #region IStringMacroMapFactory Members

        public IStringMacroMap Create()
        {
            return new k_StringMacroMap();
        }

        #endregion
    }
}
