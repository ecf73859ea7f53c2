using System;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Flags of a string's info block. k_StringInfo stores them in a byte.
    /// </summary>
    [Flags]
    public enum e_StringMetaFlags : byte
    {
        None = 0,
        Expandable = 1,
        ExpandableUndefined = 2,
        Encoded = 4
    }
}
