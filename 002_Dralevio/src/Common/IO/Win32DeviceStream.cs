/*
 * Opens a device handle with CreateFile and wraps it in a FileStream, so reads and writes on the
 * device use normal stream calls. Derived classes can also send control codes with a pinned input
 * buffer. The constructor is internal, so outside code builds instances through
 * DeviceStreamFactory.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.IO
{
    public class DeviceStream : FileStream
    {
        /// <summary>
        /// Maps FileAccess to CreateFile access flags, where ReadWrite is the two single flags
        /// combined (0x80000000 | 0x40000000 = 0xC0000000). Any other value throws.
        /// </summary>
        static uint GetFileAccess(FileAccess access)
        {
            switch (access)
            {
                case FileAccess.Read:
                    return 0x80000000u;
                case FileAccess.Write:
                    return 0x40000000u;
                case FileAccess.ReadWrite:
                    return 0xC0000000u;
                default:
                    throw new ArgumentOutOfRangeException("access");
            }
        }

        /// <summary>
        /// Always opens an existing device (FileMode.Open). The same access value goes to both
        /// CreateFile and the FileStream base, so the handle's rights match what the stream allows.
        /// </summary>
        internal DeviceStream(string deviceName, FileAccess access, FileShare share)
            : base(
                new SafeFileHandle(
                    Kernel32Lib.CreateFile("\\\\.\\" + deviceName, GetFileAccess(access), share, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero),
                    true), access)
        {
        }

        /// <summary>
        /// Works like Device.Control, but on the stream's own handle. Protected, so only subclasses
        /// can issue control codes.
        /// </summary>
        protected int Control(int controlCode, object param, int paramSize)
        {
            // Alloc memory and pin
            GCHandle paramHandle = GCHandle.Alloc(param, GCHandleType.Pinned);
            try
            {
                int result;
                if (!Kernel32Lib.DeviceIoControl(SafeFileHandle.DangerousGetHandle(), controlCode,
                                                paramHandle.AddrOfPinnedObject(), paramSize, IntPtr.Zero, 0, out result,
                                                IntPtr.Zero))
                {
                    throw new Win32Exception();
                }
                return result;
            }
            finally
            {
                paramHandle.Free();
            }
        }
    }

    /// <summary>
    /// Public entry point for creating a DeviceStream, because its constructor is internal.
    /// </summary>
    public class DeviceStreamFactory
    {
        public static DeviceStream CreateDevice(string deviceName, FileAccess access, FileShare share)
        {
            return new DeviceStream(deviceName, access, share);
        }
    }
}
