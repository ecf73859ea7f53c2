/*
 * Declares P/Invoke signatures and the matching managed enums and structs for the Windows
 * power-management library, so other code can read and switch power schemes, check access to power
 * settings and put the machine to sleep. Two API styles sit side by side. The older ones return a
 * bool and set the thread's last error, and copy whole policy structs (GLOBAL_POWER_POLICY,
 * POWER_POLICY) between managed and native memory. The newer Power* functions return a Win32 error
 * code and name schemes, subgroups and settings by Guid.
 */
using System;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
    internal static class PowrProfLib
    {
        public const string LibraryName = "powrprof.dll";

        /// <summary>
        /// The members are used as single selector values passed straight to
        /// PowerSettingAccessCheck, not combined as bits.
        /// </summary>
        [Flags]
        public enum POWER_DATA_ACCESSOR
        {
            ACCESS_SCHEME = 16,
            ACCESS_AC_POWER_SETTING_INDEX = 0,
            ACCESS_DC_POWER_SETTING_INDEX = 1,
            ACCESS_ACTIVE_SCHEME = 19,
            ACCESS_CREATE_SCHEME = 20
        }

        /// <summary>
        /// Guid cannot be a compile-time constant, so these are static readonly fields built once
        /// when the class is first used.
        /// </summary>
        internal static readonly Guid NO_SUBGROUP_GUID = new Guid("fea3413e-7e05-4911-9a71-700331f1c294");
        internal static readonly Guid REQUIRE_PASSWORD_ON_WAKEUP_GUID = new Guid("0e796bdb-100d-47d6-a2d5-f7d2daa51f51");

        /// <summary>
        /// Has the same value as GlobalPowerPolicyFlags.EnablePasswordAtLogon, so it can be tested
        /// against GLOBAL_USER_POWER_POLICY.GlobalFlags.
        /// </summary>
        internal const uint EnablePasswordLogon = 4;

        internal enum SYSTEM_POWER_STATE
        {
            PowerSystemUnspecified = 0,
            PowerSystemWorking = 1,
            PowerSystemSleeping1 = 2,
            PowerSystemSleeping2 = 3,
            PowerSystemSleeping3 = 4,
            PowerSystemHibernate = 5,
            PowerSystemShutdown = 6,
            PowerSystemMaximum = 7
        }

        internal enum POWER_ACTION : uint
        {
            PowerActionNone = 0,
            PowerActionReserved = 1,
            PowerActionSleep = 2,
            PowerActionHibernate = 3,
            PowerActionShutdown = 4,
            PowerActionShutdownReset = 5,
            PowerActionShutdownOff = 6,
            PowerActionWarmEject = 7
        }

        [Flags]
        internal enum PowerActionFlags : uint
        {
            POWER_ACTION_QUERY_ALLOWED = 0x00000001,
            POWER_ACTION_UI_ALLOWED = 0x00000002,
            POWER_ACTION_OVERRIDE_APPS = 0x00000004,
            POWER_ACTION_LIGHTEST_FIRST = 0x10000000,
            POWER_ACTION_LOCK_CONSOLE = 0x20000000,
            POWER_ACTION_DISABLE_WAKES = 0x40000000,
            POWER_ACTION_CRITICAL = 0x80000000
        }

        [Flags]
        internal enum PowerActionEventCode : uint
        {
            POWER_LEVEL_USER_NOTIFY_TEXT = 0x00000001,
            POWER_LEVEL_USER_NOTIFY_SOUND = 0x00000002,
            POWER_LEVEL_USER_NOTIFY_EXEC = 0x00000004,
            POWER_USER_NOTIFY_BUTTON = 0x00000008,
            POWER_USER_NOTIFY_SHUTDOWN = 0x00000010,
            POWER_FORCE_TRIGGER_RESET = 0x80000000
        }

        [Flags]
        internal enum GlobalPowerPolicyFlags : uint
        {
            EnableSysTrayBatteryMeter = 0x00000001,
            EnableMultiBatteryDisplay = 0x00000002,
            EnablePasswordAtLogon = 0x00000004,
            EnableWakeOnRing = 0x00000008,
            EnableVideoDimDisplay = 0x00000010
        }

        /// <summary>
        /// None of these structs has a StructLayout attribute, so they keep C#'s default sequential
        /// layout. Field order therefore decides the native offsets, and reordering or inserting a
        /// field would corrupt every read and write.
        /// </summary>
        internal struct POWER_POLICY
        {
            public USER_POWER_POLICY UserPolicy;
            public MACHINE_POWER_POLICY MachinePolicy;
        }

        internal struct GLOBAL_POWER_POLICY
        {
            public GLOBAL_USER_POWER_POLICY user;
            public GLOBAL_MACHINE_POWER_POLICY mach;
        }

        internal struct GLOBAL_USER_POWER_POLICY
        {
            public const int NUM_DISCHARGE_POLICIES = 4;

            public uint Revision;
            public POWER_ACTION_POLICY PowerButtonAc;
            public POWER_ACTION_POLICY PowerButtonDc;
            public POWER_ACTION_POLICY SleepButtonAc;
            public POWER_ACTION_POLICY SleepButtonDc;
            public POWER_ACTION_POLICY LidCloseAc;
            public POWER_ACTION_POLICY LidCloseDc;
            /// <summary>
            /// ByValArray copies the elements inline into the struct. An array sent to native code
            /// must have exactly SizeConst (here 4) elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_DISCHARGE_POLICIES)]
            public SYSTEM_POWER_LEVEL[] DischargePolicy;
            public GlobalPowerPolicyFlags GlobalFlags;
        }

        internal struct GLOBAL_MACHINE_POWER_POLICY
        {
            public uint Revision;
            public SYSTEM_POWER_STATE LidOpenWakeAc;
            public SYSTEM_POWER_STATE LidOpenWakeDc;
            public uint BroadcastCapacityResolution;
        }

        internal struct POWER_ACTION_POLICY
        {
            public POWER_ACTION Action;
            public PowerActionFlags Flags;
            public PowerActionEventCode EventCode;
        }

        /// <summary>
        /// Enable is one byte and Spare is three, so BatteryLevel lands at offset 4.
        /// </summary>
        internal struct SYSTEM_POWER_LEVEL
        {
            /// <summary>
            /// I1 marshals the bool as a single byte rather than the default four-byte Win32 BOOL,
            /// which would shift every later field.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Enable;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] Spare;
            public uint BatteryLevel;
            public POWER_ACTION_POLICY PowerPolicy;
            public SYSTEM_POWER_STATE MinSystemState;

        }

        /// <summary>
        /// The byte pairs pack two to a 4-byte slot, so the offsets depend on keeping each pair
        /// together.
        /// </summary>
        internal struct USER_POWER_POLICY
        {
            public uint Revision;
            public POWER_ACTION_POLICY IdleAc;
            public POWER_ACTION_POLICY IdleDc;
            public uint IdleTimeoutAc, IdleTimeoutDc;
            public byte IdleSensitivityAc, IdleSensitivityDc;
            public byte ThrottlePolicyAc, ThrottlePolicyDc;
            public SYSTEM_POWER_STATE MaxSleepAc, MaxSleepDc;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public uint[] Reserved;
            public uint VideoTimeoutAc, VideoTimeoutDc;
            public uint SpindownTimeoutAc, SpindownTimeoutDc;
            /// <summary>
            /// Both bools in this declaration share the one-byte I1 marshaling.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool OptimizeForPowerAc, OptimizeForPowerDc;
            public byte FanThrottleToleranceAc, FanThrottleToleranceDc;
            public byte ForcedThrottleAc, ForcedThrottleDc;
        }

        /// <summary>
        /// Its fields have no access modifier and are private, so managed code can only carry this
        /// struct through a read-then-write round trip unchanged.
        /// </summary>
        internal struct MACHINE_POWER_POLICY
        {
            uint Revision;
            SYSTEM_POWER_STATE MinSleepAc;
            SYSTEM_POWER_STATE MinSleepDc;
            SYSTEM_POWER_STATE ReducedLatencySleepAc;
            SYSTEM_POWER_STATE ReducedLatencySleepDc;
            uint DozeTimeoutAc;
            uint DozeTimeoutDc;
            uint DozeS4TimeoutAc;
            uint DozeS4TimeoutDc;
            byte MinThrottleAc;
            byte MinThrottleDc;
            /// <summary>
            /// MinThrottleAc, MinThrottleDc and these two pad bytes fill four bytes, which keeps
            /// OverThrottledAc 4-byte aligned.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            byte[] pad1;
            POWER_ACTION_POLICY OverThrottledAc;
            POWER_ACTION_POLICY OverThrottledDc;
        }

        /// <summary>
        /// The bool return is marshaled as a Win32 BOOL. When it is false,
        /// Marshal.GetLastWin32Error gives the reason because SetLastError is true.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true)]
        internal static extern bool ReadGlobalPwrPolicy(out GLOBAL_POWER_POLICY pGlobalPowerPolicy);

        /// <summary>
        /// puiID receives the numeric index of the active scheme, which the SetActivePwrScheme
        /// overloads take as uiID.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true)]
        internal static extern bool GetActivePwrScheme(out uint puiID);

        [DllImport(LibraryName, SetLastError = true)]
        internal static extern bool SetActivePwrScheme(uint uiID, ref GLOBAL_POWER_POLICY pGlobalPowerPolicy, ref POWER_POLICY pPowerPolicy);

        /// <summary>
        /// This overload takes a pointer in place of a POWER_POLICY, so IntPtr.Zero can be passed
        /// to change only the global policy.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true)]
        internal static extern bool SetActivePwrScheme(uint uiID, ref GLOBAL_POWER_POLICY pGlobalPowerPolicy, IntPtr pPowerPolicy);

        [DllImport(LibraryName, SetLastError = true)]
        internal static extern bool CanUserWritePwrScheme();

        /// <summary>
        /// LPStruct passes a pointer to the Guid. The result is a Win32 error code, where 0 means
        /// success.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        internal static extern uint PowerSettingAccessCheck(POWER_DATA_ACCESSOR AccessFlags, [MarshalAs(UnmanagedType.LPStruct), In] Guid PowerGuid);

        /// <summary>
        /// This overload lets IntPtr.Zero be passed in place of a Guid pointer, which the
        /// struct-typed overload cannot do.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        internal static extern uint PowerSettingAccessCheck(POWER_DATA_ACCESSOR AccessFlags, IntPtr PowerGuid);
        /// <summary>
        /// hibernate true asks for hibernation and false for sleep. A false return is explained by
        /// GetLastWin32Error.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true)]
        internal static extern bool SetSuspendState([MarshalAs(UnmanagedType.Bool)] bool hibernate, [MarshalAs(UnmanagedType.Bool)] bool forceCritical, [MarshalAs(UnmanagedType.Bool)] bool disableWakeEvent);
        /// <summary>
        /// Unlike the calls above, this one sets no last error, so its uint return is the only
        /// failure signal. The DLL name differs only in case, and Windows matches such names
        /// without regard to case.
        /// </summary>
        [DllImport("PowrProf.dll")]
        internal static extern uint PowerGetActiveScheme([In] IntPtr userRootPowerKey, [MarshalAs(UnmanagedType.LPStruct)] out Guid schemeGuid);
        [DllImport("PowrProf.dll")]
        internal static extern uint PowerSetActiveScheme([In] IntPtr userRootPowerKey, [MarshalAs(UnmanagedType.LPStruct), In] Guid schemeGuid);
        /// <summary>
        /// Passing IntPtr.Zero as rootPowerKey uses the system's default power key. The value read
        /// for AC power comes back through AcValueIndex only when the return is 0.
        /// </summary>
        [DllImport("PowrProf.dll")]
        internal static extern uint PowerReadACValueIndex([In] IntPtr rootPowerKey, [MarshalAs(UnmanagedType.LPStruct), In] Guid schemeGuid, [MarshalAs(UnmanagedType.LPStruct), In] Guid subGroupOfPowerSettingsGuid, [MarshalAs(UnmanagedType.LPStruct), In] Guid PowerSettingGuid, out uint AcValueIndex);
        /// <summary>
        /// Writing the index changes only the stored scheme. If the scheme is already active, it
        /// usually has to be applied again through PowerSetActiveScheme before the change takes
        /// effect.
        /// </summary>
        [DllImport("PowrProf.dll")]
        internal static extern uint PowerWriteACValueIndex([In] IntPtr rootPowerKey, [MarshalAs(UnmanagedType.LPStruct), In] Guid schemeGuid, [MarshalAs(UnmanagedType.LPStruct), In] Guid subGroupOfPowerSettingsGuid, [MarshalAs(UnmanagedType.LPStruct), In] Guid PowerSettingGuid, uint AcValueIndex);
    }
}
