using System;

namespace Dralevio.Common.Security
{
    /// <summary>
    /// Access rights requested on an access token (the TOKEN_* rights of winnt.h).
    /// </summary>
    [Flags]
    public enum e_TokenAccess : uint
    {
        /// <summary>
        /// TOKEN_DUPLICATE.
        /// </summary>
        Duplicate = 0x0002,
        /// <summary>
        /// TOKEN_READ: STANDARD_RIGHTS_READ | TOKEN_QUERY.
        /// </summary>
        Read = 0x00020008,
        /// <summary>
        /// TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, as AdjustTokenPrivileges needs.
        /// </summary>
        ChangePrivileges = 0x0020 | 0x0008,
        /// <summary>
        /// MAXIMUM_ALLOWED.
        /// </summary>
        Maximum = 0x02000000
    }
}
