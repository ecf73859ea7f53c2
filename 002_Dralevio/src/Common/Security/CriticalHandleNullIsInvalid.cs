/*
 * Owns a Win32 handle that counts as invalid when zero and is closed through
 * Kernel32Lib.CloseHandle when the critical handle is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.Security
{
    /// <summary>
    /// A Win32 handle for which zero is invalid, closed with CloseHandle when released.
    /// </summary>
    public class CriticalHandleNullIsInvalid : CriticalHandle
    {
        public CriticalHandleNullIsInvalid()
            : base(IntPtr.Zero)
        {
        }

        public CriticalHandleNullIsInvalid(IntPtr handle)
            : base(IntPtr.Zero)
        {
            SetHandle(handle);
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            return Kernel32Lib.CloseHandle(handle);
        }

        /// <summary>
        /// Exposes the raw value without giving up ownership, so the value must not be used after
        /// this object is released.
        /// </summary>
        public static explicit operator IntPtr(CriticalHandleNullIsInvalid ak_Handle)
        {
            return ak_Handle.handle;
        }
    }
}
