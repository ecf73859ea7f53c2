/*
 * Opens a Win32 device by name under the "\\.\" prefix and sends control codes to it through
 * DeviceIoControl. Any failure throws a Win32Exception built from the last Win32 error. The
 * constructor must succeed before Control is called, and Dispose closes the handle.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.IO
{
    public class Device : IDisposable
    {
        SafeFileHandle handle;

        public Device(string name, System.IO.FileMode mode, System.IO.FileShare share)
        {
            // The SafeFileHandle owns the raw handle, so disposing it closes the device. Access is
            // 0, so the device is opened without read or write rights, for control calls only.
            handle = new SafeFileHandle(
                Kernel32Lib.CreateFile("\\\\.\\" + name, 0, share, IntPtr.Zero, mode, 0, IntPtr.Zero), true);
            if (handle.IsInvalid)
            {
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Pins param so its address stays fixed while the driver reads it; paramSize must equal
        /// the byte size of that object. Only blittable objects can be pinned. There is no output
        /// buffer, and the returned value is the byte count reported by DeviceIoControl.
        /// </summary>
        public int Control(int controlCode, object param, int paramSize)
        {
            // Alloc memory and pin
            System.Runtime.InteropServices.GCHandle paramHandle =
                System.Runtime.InteropServices.GCHandle.Alloc(param, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                int result;
                if (!Kernel32Lib.DeviceIoControl(handle.DangerousGetHandle(), controlCode,
                                                paramHandle.AddrOfPinnedObject(), paramSize, IntPtr.Zero, 0, out result,
                                                IntPtr.Zero))
                {
                    throw new Win32Exception();
                }
                return result;
            }
            finally
            {
                // Freed in finally so the pin is released even when the call throws.
                paramHandle.Free();
            }
        }

        /// <summary>
        /// Sends a control code that takes no input or output buffer.
        /// </summary>
        public void Control(int controlCode)
        {
            int result;
            if (!Kernel32Lib.DeviceIoControl(handle.DangerousGetHandle(), controlCode, IntPtr.Zero, 0, IntPtr.Zero, 0,
                                            out result, IntPtr.Zero))
            {
                throw new Win32Exception();
            }
        }

        public void Dispose()
        {
            handle.Dispose();
        }
    }
}
