/*
 * Wraps a Windows access token handle so it can be queried, narrowed and used to start processes
 * as that token's user. Static factories (OpenCurrent, OpenForProcess, OpenForUser) and the
 * Create*Copy methods each return a new k_AccessToken that owns its handle and must be disposed.
 * Queries go through GetInfo/GetSidInfo or the two-call GetTokenInformation pattern, writing
 * native results into pinned managed values. CreateRestrictedCopy compares the caller's integrity
 * or privilege level with the level asked for, then duplicates, follows the linked token, or
 * builds a restricted token with deny-only groups, deleted privileges and a lowered label.
 * LoadUserProfile keeps profile state that Dispose unloads before releasing the handle.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Dralevio.Common.Win32Api;
using static Dralevio.Common.Win32Api.AdvApi32Lib;
using AdvApi32 = Dralevio.Common.Win32Api.AdvApi32Lib;
using Kernel32 = Dralevio.Common.Win32Api.Kernel32Lib;
using UserEnv = Dralevio.Common.Win32Api.UserEnvLib;

namespace Dralevio.Common.Security
{
	/// <summary>
	/// Owns one token handle from construction to Dispose; every native call passes that handle, so
	/// no member may be used after disposal.
	/// </summary>
	public class k_AccessToken : IDisposable
	{
		#region Enums

		/// <summary>
		/// Privilege(e_Privilege, ...) turns each member name into a privilege name as "Se" + name
		/// + "Privilege", so a renamed member no longer resolves and its constructor throws.
		/// </summary>
		public enum e_Privilege
		{
			CreateToken = 0,
			AssignPrimaryToken,
			LockMemory,
			IncreaseQuota,
			UnsolicitedInput,
			MachineAccount,
			Tcb,
			Security,
			TakeOwnership,
			LoadDriver,
			SystemProfile,
			Systemtime,
			ProfileSingleProcess,
			IncreaseBasePriority,
			CreatePagefile,
			CreatePermanent,
			Backup,
			Restore,
			Shutdown,
			Debug,
			Audit,
			SystemEnvironment,
			ChangeNotify,
			RemoteShutdown,
			Undock,
			SyncAgent,
			EnableDelegation,
			ManageVolume,
			Impersonate,
			CreateGlobal,
			TrustedCredManAccess,
			Relabel,
			IncreaseWorkingSet,
			TimeZone,
			CreateSymbolicLink
		}

		/// <summary>
		/// Values are the native privilege attribute bits; Disabled is the absence of all bits, not
		/// a bit of its own.
		/// </summary>
		[Flags]
		public enum e_PrivilegeFlags : uint
		{
			Disabled = 0x00000000,
			Enabled = 0x00000002,
			EnabledByDefault = 0x00000001,
			Removed = 0x00000004,
			/// <summary>
			/// Equals compares flags only through this mask (6), so EnabledByDefault never makes
			/// two privileges differ.
			/// </summary>
			EnabledMask = Enabled | Removed
		}

		#endregion

		#region Structs

		/// <summary>
		/// Laid out as a LUID (8 bytes) followed by the 4-byte flags, 12 bytes in all, matching the
		/// native LUID-and-attributes entry; GetIntPtrFromStructArray and TOKEN_PRIVILEGES marshal
		/// it that way, so the field order must stay LUID then Flags.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size = 12)]
		public struct Privilege : IEquatable<Privilege>
		{
			/// <summary>
			/// Builds the native name from the enum, e.g. e_Privilege.Debug becomes
			/// "SeDebugPrivilege".
			/// </summary>
			public Privilege(e_Privilege privilege, e_PrivilegeFlags flags)
				: this("Se" + privilege + "Privilege", flags)
			{
			}

			/// <summary>
			/// Resolves the name to its LUID with LookupPrivilegeValue and throws ArgumentException
			/// when the lookup fails; the static arrays below run this at type initialisation, so a
			/// failure there surfaces as a TypeInitializationException on first use of the class.
			/// </summary>
			public Privilege(string name, e_PrivilegeFlags flags)
			{
				if (!AdvApi32.LookupPrivilegeValue(null, name, out LUID))
				{
					throw new ArgumentException("Unknown privilege name: " + name, "name");
				}

				Flags = flags;
			}

			public uint Value
			{
				// PrivilegeLevel compares privileges by this low part alone.
				get { return LUID.LowPart; }
			}

			public int Category
			{
				get { return LUID.HighPart; }
			}

			public override bool Equals(object obj)
			{
				return (obj is Privilege) && Equals((Privilege)obj);
			}

			/// <summary>
			/// Hashes only the LUID; that stays consistent with Equals, which also needs equal
			/// LUIDs.
			/// </summary>
			public override int GetHashCode()
			{
				return (LUID.HighPart << 16) ^ unchecked((int)LUID.LowPart);
			}

			/// <summary>
			/// Two entries are equal when both LUID halves match and their Enabled and Removed bits
			/// agree.
			/// </summary>
			public bool Equals(Privilege privilege)
			{
				return (LUID.HighPart == privilege.LUID.HighPart) && (LUID.LowPart == privilege.LUID.LowPart) &&
					   (((uint)Flags & (uint)e_PrivilegeFlags.EnabledMask) ==
						((uint)privilege.Flags & (uint)e_PrivilegeFlags.EnabledMask));
			}

			private readonly AdvApi32.LUID LUID;
			public readonly e_PrivilegeFlags Flags;
		}

		#endregion

		#region Private members

		/// <summary>
		/// Passed as the CreateRestrictedToken flag only when a split-token restriction is being
		/// made.
		/// </summary>
		private const uint LUA_TOKEN = 0x00000004;

		/// <summary>
		/// Owned handle; Dispose disposes it and the explicit IntPtr conversion exposes its raw
		/// value.
		/// </summary>
		private readonly CriticalHandleNullIsInvalid _handle;
		/// <summary>
		/// Set by LoadUserProfile and cleared by UnloadUserProfile; null means no profile is loaded
		/// through this instance.
		/// </summary>
		private AdvApi32.ProfileInfo? _ProfileInfo;

		private static readonly SecurityIdentifier AdministratorsSid = new SecurityIdentifier(
			WellKnownSidType.BuiltinAdministratorsSid,
			null);

		/// <summary>
		/// Groups marked deny-only in restricted copies, so they can still deny access but no
		/// longer grant it.
		/// </summary>
		private static readonly SecurityIdentifier[] SidsToDisable =
		{
			new SecurityIdentifier(WellKnownSidType.BuiltinBackupOperatorsSid, null),
			new SecurityIdentifier(WellKnownSidType.BuiltinPowerUsersSid, null),
			new SecurityIdentifier(WellKnownSidType.BuiltinNetworkConfigurationOperatorsSid, null)
		};

		/// <summary>
		/// Empty, so CreateRestrictedToken receives a zero count and a null restricting-SID
		/// pointer.
		/// </summary>
		private static readonly SecurityIdentifier[] SidsToRestrict =
		{
		};

		/// <summary>
		/// Privileges removed from restricted copies; marshalled as one 12-byte entry each, 240
		/// bytes for these 20.
		/// </summary>
		private static readonly Privilege[] PrivilegesToDelete =
		{
			new Privilege(e_Privilege.CreateToken, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.IncreaseQuota, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.Tcb, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.Security, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.TakeOwnership, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.LoadDriver, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.SystemProfile, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.Systemtime, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.ProfileSingleProcess, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.IncreaseBasePriority, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.CreatePagefile, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.Backup, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.Restore, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.Debug, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.SystemEnvironment, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.RemoteShutdown, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.ManageVolume, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.Impersonate, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.Relabel, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.CreateSymbolicLink, e_PrivilegeFlags.Enabled)
		};

		/// <summary>
		/// Paired by index with PrivilegesCheckLevels: holding Tcb means System, TakeOwnership
		/// means High, ChangeNotify means Medium. The trailing default entry is a sentinel that
		/// PrivilegeLevel's loop bound skips.
		/// </summary>
		private static readonly Privilege[] IntegrityLevelPrivileges =
		{
			new Privilege(e_Privilege.Tcb, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.TakeOwnership, e_PrivilegeFlags.Enabled),
			new Privilege(e_Privilege.ChangeNotify, e_PrivilegeFlags.Enabled),
			default(Privilege)
		};

		private static readonly e_IntegrityLevel[] PrivilegesCheckLevels =
		{
			e_IntegrityLevel.System,
			e_IntegrityLevel.High,
			e_IntegrityLevel.Medium,
			e_IntegrityLevel.Untrusted
		};

		#endregion

		#region Constructors

		/// <summary>
		/// Takes ownership of the raw handle; every factory and copy method builds its result
		/// through here.
		/// </summary>
		internal k_AccessToken( IntPtr handle )
		{
			_handle = new CriticalHandleNullIsInvalid( handle );
		}

		#endregion

		#region General token management

		/// <summary>
		/// Boxes value, pins the box and lets GetTokenInformation write into it; the finally block
		/// unboxes the result back into value, so the caller's variable is updated even when the
		/// call fails and the exception propagates.
		/// </summary>
		private void GetInfo<T>( ref T value, uint length, TOKEN_INFORMATION_CLASS infoClass )
		{
			GCHandle ptr = GCHandle.Alloc( value, GCHandleType.Pinned );

			try
			{
				if ( !AdvApi32.GetTokenInformation( (IntPtr)_handle, infoClass, ptr.AddrOfPinnedObject(), length, out length ) )
				{
					throw new Win32Exception();
				}
			}
			finally
			{
				// Needed because the native write landed in the boxed copy, not in the caller's
				// variable.
				value = (T)ptr.Target;
				ptr.Free();
			}
		}

		/// <summary>
		/// Same pinning as GetInfo, but nothing is copied back since the data only flows into the
		/// token.
		/// </summary>
		private void SetInfo<T>( ref T value, uint length, TOKEN_INFORMATION_CLASS infoClass )
		{
			GCHandle ptr = GCHandle.Alloc( value, GCHandleType.Pinned );

			try
			{
				if ( !AdvApi32.SetTokenInformation( (IntPtr)_handle, infoClass, ptr.AddrOfPinnedObject(), length ) )
				{
					throw new Win32Exception();
				}
			}
			finally
			{
				ptr.Free();
			}
		}

		/// <summary>
		/// Marshals the array into one unmanaged block of Length * SizeOf(T) bytes; the caller owns
		/// the block and must free it with FreeHGlobal.
		/// </summary>
		private static IntPtr GetIntPtrFromStructArray<T>( T[] array )
		{
			int n = array.Length;
			int size = Marshal.SizeOf( typeof( T ) );

			var prt = Marshal.AllocHGlobal( n * size );

			for ( int i = 0; i < n; ++i )
			{
				Marshal.StructureToPtr( array[i], prt + i * size, false );
			}

			return prt;
		}

		/// <summary>
		/// Copies the SID's binary form into unmanaged memory that the caller must free with
		/// FreeHGlobal.
		/// </summary>
		private static IntPtr GetPsidFromSecurityIdentifier( SecurityIdentifier sid )
		{
			byte[] buffer = new byte[sid.BinaryLength];
			sid.GetBinaryForm( buffer, 0 );

			var prt = Marshal.AllocHGlobal( sid.BinaryLength );
			Marshal.Copy( buffer, 0, prt, buffer.Length );

			return prt;
		}

		/// <summary>
		/// TOKEN_USER and TOKEN_OWNER start with a SID pointer into the same buffer, after the
		/// struct, so the buffer gets the size the first call reports and the SID is copied before
		/// it is freed.
		/// </summary>
		private SecurityIdentifier GetSidInfo( TOKEN_INFORMATION_CLASS infoClass )
		{
			uint length;
			// The size-probe call is expected to fail; only the length it reports is used.
			AdvApi32.GetTokenInformation( (IntPtr)_handle, infoClass, IntPtr.Zero, 0, out length );
			IntPtr buffer = Marshal.AllocHGlobal( (int)length );

			try
			{
				if ( !AdvApi32.GetTokenInformation( (IntPtr)_handle, infoClass, buffer, length, out length ) )
				{
					throw new Win32Exception();
				}

				// The SID pointer at the start of the buffer points inside it, so the
				// SecurityIdentifier must be built before the finally frees the buffer.
				return new SecurityIdentifier( Marshal.ReadIntPtr( buffer ) );
			}
			finally
			{
				Marshal.FreeHGlobal( buffer );
			}
		}

		public CriticalHandle Handle
		{
			get { return _handle; }
		}

		public static explicit operator IntPtr( k_AccessToken token )
		{
			return (IntPtr)token._handle;
		}

		/// <summary>
		/// TokenType comes back as an int that is compared with the primary-token value; any other
		/// value, including impersonation, gives false.
		/// </summary>
		public bool IsPrimary
		{
			get
			{
				int type = 0;
				GetInfo( ref type, sizeof( int ), TOKEN_INFORMATION_CLASS.TokenType );

				return type == (int)TOKEN_TYPE.TokenPrimary;
			}
		}

		public SecurityIdentifier User
		{
			get
			{
				return GetSidInfo( TOKEN_INFORMATION_CLASS.TokenUser );
			}
		}

		public SecurityIdentifier Owner
		{
			get
			{
				return GetSidInfo( TOKEN_INFORMATION_CLASS.TokenOwner );
			}
		}

		/// <summary>
		/// Copies the SID into a pinned byte array because CheckTokenMembership takes a SID
		/// pointer; a failed check throws rather than returning false.
		/// </summary>
		public bool CheckMembership( SecurityIdentifier sid )
		{
			byte[] buffer = new byte[sid.BinaryLength];
			sid.GetBinaryForm( buffer, 0 );

			GCHandle ptr = GCHandle.Alloc( buffer, GCHandleType.Pinned );

			try
			{
				bool isMember;

				if ( !AdvApi32.CheckTokenMembership( (IntPtr)_handle, ptr.AddrOfPinnedObject(), out isMember ) )
				{
					throw new Win32Exception();
				}

				return isMember;
			}
			finally
			{
				ptr.Free();
			}
		}

		/// <summary>
		/// CheckTokenMembership works on an impersonation token, so a temporary impersonation copy
		/// is made and disposed. Any failure, including missing duplicate access, yields false.
		/// </summary>
		public bool IsAdministrative
		{
			get
			{
				try
				{
					using (var token = CreateImpersonationCopy())
					{
						return token.CheckMembership(AdministratorsSid);
					}
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// The -1 start value is never returned: a failed query throws from GetInfo.
		/// </summary>
		public int SessionId
		{
			get
			{
				int sessionId = -1;
				GetInfo( ref sessionId, sizeof( int ), TOKEN_INFORMATION_CLASS.TokenSessionId );

				return sessionId;
			}
		}

		/// <summary>
		/// Reads into a fixed-size TOKEN_PRIVILEGES_40 and hands back its Privileges array; the
		/// buffer length given to GetTokenInformation is exactly that struct's marshalled size.
		/// </summary>
		public Privilege[] Privileges
		{
			get
			{
				var privileges = new TOKEN_PRIVILEGES_40();

				GetInfo(
					ref privileges,
					(uint)Marshal.SizeOf( typeof( TOKEN_PRIVILEGES_40 ) ),
					TOKEN_INFORMATION_CLASS.TokenPrivileges
				);

				return privileges.Privileges;
			}
		}

		#endregion

		#region Restrictions

		/// <summary>
		/// Read as an int and cast; IsElevated, IsLimited and IsSplitted each make their own query.
		/// </summary>
		internal TOKEN_ELEVATION_TYPE ElevationType
		{
			get
			{
				int elevationType = 0;
				GetInfo( ref elevationType, sizeof( int ), TOKEN_INFORMATION_CLASS.TokenElevationType );

				return (TOKEN_ELEVATION_TYPE)elevationType;
			}
		}

		public bool IsElevated
		{
			get { return ElevationType == TOKEN_ELEVATION_TYPE.TokenElevationTypeFull;}
		}

		public bool IsLimited
		{
			get { return ElevationType == TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited;}
		}

		/// <summary>
		/// True for both the full and the limited half of a split token.
		/// </summary>
		public bool IsSplitted
		{
			get { return ElevationType != TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault;}
		}

		public e_IntegrityLevel IntegrityLevel
		{
			get
			{
				IntPtr integrityLevelPtr = IntPtr.Zero;

				try
				{
					uint retLen = 0;
					if ( !AdvApi32.GetTokenInformation(
						(IntPtr)_handle,
						TOKEN_INFORMATION_CLASS.TokenIntegrityLevel,
						IntPtr.Zero,
						0,
						out retLen )
					)
					{
						// A probe failing with ERROR_INSUFFICIENT_BUFFER is the normal outcome;
						// any other error is thrown.
						int err = Marshal.GetLastWin32Error();
						if ( err != Constants.ERROR_INSUFFICIENT_BUFFER )
						{
							throw new Win32Exception( err );
						}
					}

					integrityLevelPtr = Marshal.AllocHGlobal( (int)retLen );

					if ( !AdvApi32.GetTokenInformation(
						(IntPtr)_handle,
						TOKEN_INFORMATION_CLASS.TokenIntegrityLevel,
						integrityLevelPtr,
						retLen,
						out retLen )
					)
					{
						throw new Win32Exception();
					}

					var integrityLevel = (TOKEN_MANDATORY_LABEL_NATIVE)Marshal.PtrToStructure( integrityLevelPtr, typeof( TOKEN_MANDATORY_LABEL_NATIVE ) );
					// Skips the SID revision byte, the sub-authority count byte and the 6-byte
					// identifier authority to read the first sub-authority, which in a mandatory
					// label SID is its RID.
					int rid = Marshal.ReadInt32( integrityLevel.Label.Sid + 1 + 1 + 6 );

					return GetIntegrityLevelForRID( (uint)rid );
				}
				finally
				{
					// FreeHGlobal does nothing for IntPtr.Zero, so this is harmless when the probe
					// threw before allocation.
					Marshal.FreeHGlobal( integrityLevelPtr );
				}
			}
			// Replaces the token's mandatory label with a one-sub-authority SID whose RID comes
			// from GetRIDForIntegrityLevel.
			set
			{
				// Original means keep the current label, so no native call is made.
				if (value == e_IntegrityLevel.Original)
				{
					return;
				}

				IntPtr newIntegrityLevelSid = IntPtr.Zero;

				// If this fails nothing has been allocated yet, so throwing before the try block
				// leaks nothing.
				if ( !AdvApi32.AllocateAndInitializeSid(
					ref AdvApi32.SECURITY_MANDATORY_LABEL_AUTHORITY,
					1,
					GetRIDForIntegrityLevel( value ),
					0, 0, 0, 0, 0, 0, 0,
					out newIntegrityLevelSid )
				)
				{
					throw new Win32Exception();
				}

				IntPtr newIntegrityLevelPtr = IntPtr.Zero;

				try
				{
					var newIntegrityLevel = new TOKEN_MANDATORY_LABEL_NATIVE();

					newIntegrityLevel.Label.Attributes =
						(uint)SE_GROUP_ATTRIBUTES.SE_GROUP_INTEGRITY;
					newIntegrityLevel.Label.Sid = newIntegrityLevelSid;
					int size = Marshal.SizeOf( newIntegrityLevel );
					newIntegrityLevelPtr = Marshal.AllocHGlobal( size );
					Marshal.StructureToPtr( newIntegrityLevel, newIntegrityLevelPtr, false );

					// The length covers the label struct plus the SID it points to, as the native
					// call expects.
					if ( !AdvApi32.SetTokenInformation( (IntPtr)_handle,
						TOKEN_INFORMATION_CLASS.TokenIntegrityLevel,
						newIntegrityLevelPtr,
						(uint)size + AdvApi32.GetLengthSid( newIntegrityLevelSid ) )
					)
					{
						throw new Win32Exception();
					}
				}
				finally
				{
					// The struct buffer uses FreeHGlobal, while the SID, allocated by
					// AllocateAndInitializeSid, must be released with FreeSid.
					Marshal.FreeHGlobal( newIntegrityLevelPtr );
					AdvApi32.FreeSid( newIntegrityLevelSid );
				}
			}
		}

		/// <summary>
		/// Infers a level from which privileges the token holds; used when integrity labels are not
		/// consulted (UAC off).
		/// </summary>
		public e_IntegrityLevel PrivilegeLevel
		{
			get
			{
				Privilege[] privileges = Privileges;

				// Checks Tcb, then TakeOwnership, then ChangeNotify, returning the level of the
				// first one present; e.g. a token holding TakeOwnership and ChangeNotify but not
				// Tcb gives High, and one holding none gives Unknown.
				for ( int index = 0; index != IntegrityLevelPrivileges.Length - 1; index++ )
				{
					for ( int count = 0; count != privileges.Length; ++count )
					{
						if ( privileges[count].Value == IntegrityLevelPrivileges[index].Value )
						{
							return PrivilegesCheckLevels[index];
						}
						// Stops scanning once a value passes the target, so this relies on the
						// token listing privileges in ascending value order.
						if ( privileges[count].Value > IntegrityLevelPrivileges[index].Value )
						{
							break;
						}
					}
				}

				return e_IntegrityLevel.Unknown;
			}
		}

		#region Functions

		/// <summary>
		/// Adjusts a single privilege in place; AdjustTokenPrivileges can return true without
		/// assigning a privilege the token does not hold, and that case is not detected here.
		/// </summary>
		public void ChangePrivilege( e_Privilege privilege, bool isEnabled )
		{
			var privileges = new TOKEN_PRIVILEGES
			{
				PrivilegeCount = 1,
				Privileges = new Privilege(privilege, isEnabled ? e_PrivilegeFlags.Enabled : e_PrivilegeFlags.Disabled)
			};

			if ( !AdvApi32.AdjustTokenPrivileges( (IntPtr)_handle, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero ) )
			{
				throw new Win32Exception();
			}
		}

		/// <summary>
		/// Same single-entry adjustment with the Removed flag, which takes the privilege out of the
		/// token.
		/// </summary>
		public void RemovePrivilege( e_Privilege privilege )
		{
			var privileges = new TOKEN_PRIVILEGES
			{
				PrivilegeCount = 1,
				Privileges = new Privilege(privilege, e_PrivilegeFlags.Removed)
			};

			if ( !AdvApi32.AdjustTokenPrivileges( (IntPtr)_handle, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero ) )
			{
				throw new Win32Exception();
			}
		}

		/// <summary>
		/// With UAC the mandatory label is read; without it the level is inferred from privileges.
		/// </summary>
		public e_IntegrityLevel GetRestrictionLevel( bool isUACEnabled )
		{
			if (!isUACEnabled)
			{
				return PrivilegeLevel;
			}
			return IntegrityLevel;
		}

		/// <summary>
		/// Maps a RID into bands bounded by the standard mandatory RIDs, e.g. a RID between the
		/// MEDIUM and HIGH values gives Medium. RIDs from the protected-process value up to 999
		/// above it give ProtectedProcess; anything higher gives Unknown.
		/// </summary>
		private static e_IntegrityLevel GetIntegrityLevelForRID( uint RID )
		{
			if ( RID < Constants.SECURITY_MANDATORY_LOW_RID )
			{
				return e_IntegrityLevel.Untrusted;
			}

			if ( RID < Constants.SECURITY_MANDATORY_MEDIUM_RID )
			{
				return e_IntegrityLevel.Low;
			}

			if ( RID < Constants.SECURITY_MANDATORY_HIGH_RID )
			{
				return e_IntegrityLevel.Medium;
			}

			if ( RID < Constants.SECURITY_MANDATORY_SYSTEM_RID )
			{
				return e_IntegrityLevel.High;
			}

			if ( RID < Constants.SECURITY_MANDATORY_PROTECTED_PROCESS_RID )
			{
				return e_IntegrityLevel.System;
			}

			if ( RID < Constants.SECURITY_MANDATORY_PROTECTED_PROCESS_RID + 1000 )
			{
				return e_IntegrityLevel.ProtectedProcess;
			}

			return e_IntegrityLevel.Unknown;
		}

		/// <summary>
		/// PastMedium, Medium and PointMedium all map to the plain medium RID; levels with no case,
		/// such as Original or Unknown, yield uint.MaxValue.
		/// </summary>
		private static uint GetRIDForIntegrityLevel( e_IntegrityLevel integrityLevel )
		{
			switch ( integrityLevel )
			{
				case e_IntegrityLevel.Untrusted:
					return Constants.SECURITY_MANDATORY_UNTRUSTED_RID;
				case e_IntegrityLevel.Low:
					return Constants.SECURITY_MANDATORY_LOW_RID;
				case e_IntegrityLevel.PastMedium:
				case e_IntegrityLevel.Medium:
				case e_IntegrityLevel.PointMedium:
					return Constants.SECURITY_MANDATORY_MEDIUM_RID;
				case e_IntegrityLevel.High:
					return Constants.SECURITY_MANDATORY_HIGH_RID;
				case e_IntegrityLevel.System:
					return Constants.SECURITY_MANDATORY_SYSTEM_RID;
				case e_IntegrityLevel.ProtectedProcess:
					return Constants.SECURITY_MANDATORY_PROTECTED_PROCESS_RID;
			}

			return uint.MaxValue;
		}

		/// <summary>
		/// Any failure, including being unable to open the process token, reports Untrusted, the
		/// most restrictive answer.
		/// </summary>
		internal static e_IntegrityLevel GetCallerIntegrityLevel( bool isUACEnabled )
		{
			try
			{
				using (var token = OpenCurrent( e_TokenAccess.Read ))
				{
					return token.GetRestrictionLevel(isUACEnabled);
				}
			}
			catch
			{
				return e_IntegrityLevel.Untrusted;
			}
		}

		/// <summary>
		/// Duplicate access is requested because IsAdministrative makes an impersonation copy; any
		/// failure reports false.
		/// </summary>
		internal static bool CheckCallerIsAdmin()
		{
			try
			{
				using (var token = OpenCurrent( e_TokenAccess.Read | e_TokenAccess.Duplicate ))
				{
					return token.IsAdministrative;
				}
			}
			catch
			{
				return false;
			}
		}

		#endregion Functions
		#endregion Restrictions

		#region Creating copies

		/// <summary>
		/// Performs an interactive logon with the default provider and wraps the resulting token;
		/// bad credentials surface as a Win32Exception.
		/// </summary>
		public static k_AccessToken OpenForUser( string userName, string domainName, string password )
		{
			IntPtr handle;

			if ( !AdvApi32.LogonUser( userName, domainName, password, (uint)LOGON_TYPES.LOGON32_LOGON_INTERACTIVE, 0, out handle ) )
			{
				throw new Win32Exception();
			}

			return new k_AccessToken( handle );
		}

		/// <summary>
		/// IntPtr.Zero selects the current process through its pseudo-handle.
		/// </summary>
		internal static k_AccessToken OpenForProcess( IntPtr processHandle, e_TokenAccess tokenAccess )
		{
			if ( processHandle == IntPtr.Zero )
			{
				processHandle = Kernel32.GetCurrentProcess();
			}

			IntPtr handle;

			if ( !AdvApi32.OpenProcessToken( processHandle, (uint)tokenAccess, out handle ) )
			{
				throw new Win32Exception();
			}

			return new k_AccessToken( handle );
		}

		public static k_AccessToken OpenForProcess( Process process, e_TokenAccess tokenAccess )
		{
			return OpenForProcess(process.Handle, tokenAccess);
		}

		public static k_AccessToken OpenCurrent( e_TokenAccess tokenAccess )
		{
			IntPtr handle;

			if ( !AdvApi32.OpenProcessToken( Kernel32.GetCurrentProcess(), (uint)tokenAccess, out handle ) )
			{
				throw new Win32Exception();
			}

			return new k_AccessToken( handle );
		}

		/// <summary>
		/// Produces an impersonation token at impersonation level, the kind CheckMembership needs
		/// via IsAdministrative.
		/// </summary>
		public k_AccessToken CreateImpersonationCopy()
		{
			IntPtr handle;

			if ( !AdvApi32.DuplicateToken( (IntPtr)_handle, SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, out handle ) )
			{
				throw new Win32Exception();
			}

			return new k_AccessToken( handle );
		}

		/// <summary>
		/// Duplicates as a primary token, the kind CreateProcessAsUser accepts, with the requested
		/// access rights.
		/// </summary>
		public k_AccessToken CreatePrimaryCopy( e_TokenAccess tokenAccess )
		{
			IntPtr handle;

			if ( !AdvApi32.DuplicateTokenEx(
				(IntPtr)_handle,
				(uint)tokenAccess,
				IntPtr.Zero,
				SECURITY_IMPERSONATION_LEVEL.SecurityAnonymous,
				TOKEN_TYPE.TokenPrimary,
				out handle )
			)
			{
				throw new Win32Exception();
			}

			return new k_AccessToken( handle );
		}

		/// <summary>
		/// Like CreatePrimaryCopy but passes impersonation level SecurityImpersonation to
		/// DuplicateTokenEx.
		/// </summary>
		public k_AccessToken CreateImpersonatedPrimaryCopy( e_TokenAccess tokenAccess )
		{
			IntPtr handle;

			if ( !AdvApi32.DuplicateTokenEx(
				(IntPtr)_handle,
				(uint)tokenAccess,
				IntPtr.Zero,
				SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
				TOKEN_TYPE.TokenPrimary,
				out handle )
			)
			{
				throw new Win32Exception();
			}

			return new k_AccessToken( handle );
		}

		public k_AccessToken CreatePrimaryCopy()
		{
			return CreatePrimaryCopy(e_TokenAccess.Maximum);
		}

		/// <summary>
		/// Computes the caller's current level, unless Original is asked for, and only restricts
		/// when that level is at least the one required. E.g. current Low with Medium required
		/// returns a plain primary copy, since a level cannot be raised.
		/// </summary>
		public k_AccessToken CreateRestrictedCopy(bool isUACEnabled, e_IntegrityLevel requiredLevel)
		{
			// With Original both levels equal, so the three-argument overload returns an
			// unrestricted impersonated primary copy.
			e_IntegrityLevel restrictionLevel =
				requiredLevel == e_IntegrityLevel.Original	?
					e_IntegrityLevel.Original	:	GetRestrictionLevel(isUACEnabled);

			if (restrictionLevel < requiredLevel)
			{
				return CreatePrimaryCopy();
			}

			return CreateRestrictedCopy(isUACEnabled, requiredLevel, restrictionLevel);
		}

		/// <summary>
		/// These comparisons depend on e_IntegrityLevel's numeric order, lower meaning more
		/// restricted.
		/// </summary>
		public k_AccessToken CreateRestrictedCopy( bool isUACEnabled, e_IntegrityLevel requiredLevel, e_IntegrityLevel minCopyLevel )
		{
			// A token already at System level is never restricted; the call throws instead.
			if (minCopyLevel == e_IntegrityLevel.System)
			{
				throw new Win32Exception();
			}

			// Nothing to remove when the required level is not below the current one, so an
			// unrestricted copy is returned.
			if ( requiredLevel >= minCopyLevel )
			{
				return CreateImpersonatedPrimaryCopy(e_TokenAccess.Maximum);
			}

			// True only with UAC on, a target below Medium and a source at Medium or above; in
			// that case the linked token is tried first and LUA_TOKEN is set.
			bool splitTokenRestricted =
				isUACEnabled						&&
				requiredLevel < e_IntegrityLevel.Medium &&
				!(minCopyLevel < e_IntegrityLevel.Medium);

			k_AccessToken linkedToken;

			// Restricts the other half of a split token, re-entering with that token's own label
			// as the new minimum.
			if ( splitTokenRestricted &&
				TryGetLinkedToken( out linkedToken ) &&
				!linkedToken.Handle.IsInvalid )
			{
				return linkedToken.CreateRestrictedCopy( isUACEnabled, requiredLevel, linkedToken.IntegrityLevel );
			}

			// Fallback: disables the listed groups, deletes the listed privileges and restricts
			// nothing else.
			k_AccessToken impersonateToken =
				CreateRestrictedToken(
					SidsToDisable,
					SidsToRestrict,
					PrivilegesToDelete,
					splitTokenRestricted ? LUA_TOKEN : 0
				);

			// Labels exist only under UAC, so without it the copy keeps its label.
			if (isUACEnabled && requiredLevel != e_IntegrityLevel.Original)
			{
				impersonateToken.IntegrityLevel = requiredLevel;
			}

			return impersonateToken;
		}

		/// <summary>
		/// Returns a new token handle; the SID and entry arrays are marshalled into unmanaged
		/// blocks that the finally frees whether or not the native call succeeds.
		/// </summary>
		public k_AccessToken CreateRestrictedToken(
			SecurityIdentifier[] sidsToDisable,
			SecurityIdentifier[] sidsToRestrict,
			Privilege[] privilegesToDelete,
			uint nFlags
		)
		{
			var sats = new SID_AND_ATTRIBUTES[sidsToDisable.Length];

			for ( int i = 0; i < sats.Length; ++i )
			{
				// These SIDs stay in the token for deny checks only.
				sats[i].Attributes = (uint)SE_GROUP_ATTRIBUTES.SE_GROUP_USE_FOR_DENY_ONLY;
				sats[i].Sid = GetPsidFromSecurityIdentifier( sidsToDisable[i] );
			}

			var srats = new SID_AND_ATTRIBUTES[sidsToRestrict.Length];

			for ( int i = 0; i < srats.Length; ++i )
			{
				srats[i].Attributes = (uint)SE_GROUP_ATTRIBUTES.SE_GROUP_USE_FOR_DENY_ONLY;
				srats[i].Sid = GetPsidFromSecurityIdentifier( sidsToRestrict[i] );
			}

			// An empty array is passed as a zero count with a null pointer, and FreeHGlobal on
			// that null pointer does nothing.
			IntPtr sitd = sats.Length != 0	?	GetIntPtrFromStructArray( sats )	:	IntPtr.Zero;
			IntPtr srid = srats.Length != 0	?	GetIntPtrFromStructArray( srats )	:	IntPtr.Zero;
			IntPtr dpp = privilegesToDelete.Length != 0	?
				GetIntPtrFromStructArray( privilegesToDelete )	:	IntPtr.Zero;

			try
			{
				IntPtr handle = IntPtr.Zero;

				if ( !AdvApi32.CreateRestrictedToken(
					(IntPtr)_handle,
					nFlags,
					(uint)sats.Length,
					sitd,
					(uint)privilegesToDelete.Length,
					dpp,
					(uint)srats.Length,
					srid,
					out handle )
				)
				{
					throw new Win32Exception();
				}

				return new k_AccessToken( handle );
			}
			finally
			{
				// The entry blocks hold only copies of the SID pointers, so freeing them first
				// leaves the SID buffers to free one by one.
				Marshal.FreeHGlobal( sitd );
				Marshal.FreeHGlobal( srid );
				Marshal.FreeHGlobal( dpp );

				for ( int i = 0; i < sats.Length; ++i )
				{
					Marshal.FreeHGlobal( sats[i].Sid );
				}
				for ( int i = 0; i < srats.Length; ++i )
				{
					Marshal.FreeHGlobal( srats[i].Sid );
				}
			}
		}

		#endregion

		#region Impersonation

		/// <summary>
		/// Expands variables using the token user's environment into a builder of MAX_PATH
		/// capacity; failure throws.
		/// </summary>
		public string ExpandEnvironmentVariables( string source )
		{
			var path = new StringBuilder( Constants.MAX_PATH );

			if ( !UserEnv.ExpandEnvironmentStringsForUser(
				(IntPtr)_handle,
				source,
				path,
				(uint)( path.Capacity + 1 ) )
			)
			{
				throw new Win32Exception();
			}

			return path.ToString();
		}

		/// <summary>
		/// Falls back to %TMP% when %TEMP% expands to an empty string.
		/// </summary>
		public string GetUserTempPath()
		{
			string tempPath = ExpandEnvironmentVariables("%TEMP%");

			if (!string.IsNullOrEmpty(tempPath))
			{
				return tempPath;
			}

			return ExpandEnvironmentVariables("%TMP%");
		}

		public Process StartProcess( string fileName, bool createWindow, ProcessWindowStyle windowStyle, string workingDirectory, string desktopName, bool inheritEnvironment )
		{
			var startInfo = new ProcessStartInfo( fileName )
			{
				CreateNoWindow = !createWindow,
				WindowStyle = windowStyle,
				WorkingDirectory = workingDirectory
			};

			return StartProcess( startInfo, desktopName, inheritEnvironment );
		}

		/// <summary>
		/// Starts the process as this token's user, waits up to timeout and returns its exit code.
		/// A timeout throws TimeoutException without stopping the child, and a -1 ms span
		/// (Timeout.InfiniteTimeSpan) waits without limit.
		/// </summary>
		public int ExecuteProcess( ProcessStartInfo startInfo, string desktopName, bool inheritCallerEnvironment, TimeSpan timeout )
		{
			string commandLine;
			string workingDirectory;
			STARTUPINFO startupInfo;
			uint creationFlags;
			IntPtr envBlock;

			GetProcessParams( startInfo, desktopName, inheritCallerEnvironment, out commandLine, out workingDirectory,
				out startupInfo, out creationFlags, out envBlock );

			PROCESS_INFORMATION processInfo;
			int err = 0;

			if ( !AdvApi32.CreateProcessAsUser(
				(IntPtr)_handle,
				null,
				commandLine,
				IntPtr.Zero,
				IntPtr.Zero,
				false,
				creationFlags,
				envBlock,
				workingDirectory,
				ref startupInfo,
				out processInfo ) )
			{
				// The error is kept before DestroyEnvironmentBlock runs, so that call cannot
				// overwrite it.
				err = Marshal.GetLastWin32Error();
			}

			// The environment block is released whether or not process creation succeeded.
			if ( envBlock != IntPtr.Zero )
			{
				if ( !UserEnv.DestroyEnvironmentBlock( envBlock ) )
				{
					throw new Win32Exception();
				}
			}

			if ( err != 0 )
			{
				throw new Win32Exception( err );
			}

			// The native process handle stays open through the wait so the exit code can still be
			// read; both handles are closed in the finally.
			try
			{
				uint exitCode;

				using(var process = Process.GetProcessById( (int)processInfo.dwProcessId ))
				{
					process.StartInfo = startInfo;

					if (!process.WaitForExit((int)timeout.TotalMilliseconds))
					{
						throw new TimeoutException();
					}
				}

				if (!Kernel32.GetExitCodeProcess(processInfo.hProcess, out exitCode))
				{
					throw new Win32Exception();
				}

				return (int)exitCode;
			}
			finally
			{
				Kernel32.CloseHandle( processInfo.hThread );
				Kernel32.CloseHandle( processInfo.hProcess );
			}
		}

		/// <summary>
		/// Same launch as ExecuteProcess but returns at once: native handles are closed and a
		/// Process looked up by id is returned with the caller's start info attached.
		/// </summary>
		public Process StartProcess( ProcessStartInfo startInfo, string desktopName, bool inheritCallerEnvironment )
		{
			string commandLine;
			string workingDirectory;
			STARTUPINFO startupInfo;
			uint creationFlags;
			IntPtr envBlock;

			GetProcessParams( startInfo, desktopName, inheritCallerEnvironment, out commandLine, out workingDirectory,
				out startupInfo, out creationFlags, out envBlock );

			PROCESS_INFORMATION processInfo;
			int err = 0;

			if ( !AdvApi32.CreateProcessAsUser(
				(IntPtr)_handle,
				null,
				commandLine,
				IntPtr.Zero,
				IntPtr.Zero,
				false,
				creationFlags,
				envBlock,
				workingDirectory,
				ref startupInfo,
				out processInfo ) )
			{
				err = Marshal.GetLastWin32Error();
			}

			if ( envBlock != IntPtr.Zero )
			{
				if ( !UserEnv.DestroyEnvironmentBlock( envBlock ) )
				{
					throw new Win32Exception();
				}
			}

			if ( err != 0 )
			{
				throw new Win32Exception( err );
			}

			Kernel32.CloseHandle( processInfo.hThread );
			Kernel32.CloseHandle( processInfo.hProcess );

			var process = Process.GetProcessById( (int)processInfo.dwProcessId );
			process.StartInfo = startInfo;

			return process;
		}

		/// <summary>
		/// The whole commandLine string becomes FileName, so GetProcessParams wraps it in quotes
		/// unless it already starts or ends with one.
		/// </summary>
		public Process StartProcess( string commandLine, string workingDirectory, string desktopName )
		{
			return StartProcess( commandLine, true, ProcessWindowStyle.Normal, workingDirectory, desktopName, false );
		}

		public Process StartProcess( string commandLine, string workingDirectory )
		{
			return StartProcess( commandLine, workingDirectory, "" );
		}

		/// <summary>
		/// Unloads any profile loaded earlier through this instance, then loads the token user's
		/// profile without UI, keeps its info for later unloading and returns its hProfile handle.
		/// </summary>
		public IntPtr LoadUserProfile()
		{
			if ( _ProfileInfo != null )
			{
				UserEnv.UnloadUserProfile((IntPtr)_handle, _ProfileInfo.Value.hProfile);
			}

			// Supplies the user name that LoadUserProfile requires in the profile info.
			var windowsIdentity = new WindowsIdentity((IntPtr)_handle);

			var profileInfo = new AdvApi32.ProfileInfo();
			profileInfo.dwSize = Marshal.SizeOf(profileInfo);
			profileInfo.lpUserName = windowsIdentity.Name;
			profileInfo.dwFlags = 0x00000001;	//	PI_NOUI

			if (!AdvApi32.LoadUserProfile( (IntPtr)_handle, ref profileInfo ))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}

			_ProfileInfo = profileInfo;

			return profileInfo.hProfile;
		}

		/// <summary>
		/// Clears the stored profile before unloading, so a second call or Dispose returns true
		/// without unloading again; a zero profile handle counts as success.
		/// </summary>
		public bool UnloadUserProfile()
		{
			if ( _ProfileInfo != null )
			{
				IntPtr profilePtr = _ProfileInfo.Value.hProfile;

				_ProfileInfo = null;

				return profilePtr == IntPtr.Zero || UserEnv.UnloadUserProfile( (IntPtr)_handle, profilePtr );
			}

			return true;
		}

		/// <summary>
		/// Builds the CreateProcessAsUser arguments; e.g. FileName " app.exe " with Arguments "-v"
		/// becomes "\"app.exe\" -v".
		/// </summary>
		private void GetProcessParams( ProcessStartInfo startInfo, string desktopName, bool inheritCallerEnvironment,
			out string commandLine, out string workingDirectory, out STARTUPINFO startupInfo, out uint creationFlags,
			out IntPtr envBlock )
		{
			commandLine = startInfo.FileName.Trim();

			// Quotes only when neither end already has a quote, so paths containing spaces stay
			// one token.
			if ( commandLine.Length != 0 && commandLine[0] != '"' && commandLine[commandLine.Length - 1] != '"' )
			{
				commandLine = '"' + commandLine + '"';
			}

			if ( !string.IsNullOrEmpty( startInfo.Arguments ) )
			{
				commandLine += " " + startInfo.Arguments;
			}

			workingDirectory = startInfo.WorkingDirectory;

			// ProcessStartInfo returns an empty string rather than null here, so empty means the
			// caller's current directory.
			if ( workingDirectory.Length == 0 )
			{
				workingDirectory = Environment.CurrentDirectory;
			}

			startupInfo = new STARTUPINFO( desktopName, !startInfo.CreateNoWindow, startInfo.WindowStyle );

			// CREATE_UNICODE_ENVIRONMENT matches the block CreateEnvironmentBlock produces.
			creationFlags =
				0x00000008 |
				(uint)CREATION_FLAGS.CREATE_UNICODE_ENVIRONMENT;

			if ( startInfo.CreateNoWindow )
			{
				creationFlags |= (uint)CREATION_FLAGS.CREATE_NO_WINDOW;
			}

			envBlock = IntPtr.Zero;

			// When inheriting, envBlock stays IntPtr.Zero and the child receives the calling
			// process's environment; otherwise the block is built from the token user's
			// environment and destroyed by the caller after launch.
			if ( !inheritCallerEnvironment && !UserEnv.CreateEnvironmentBlock( out envBlock, (IntPtr)_handle, false ) )
			{
				throw new Win32Exception();
			}
		}

		/// <summary>
		/// Queries the other half of a split token; on any failure it returns false with a wrapper
		/// around IntPtr.Zero, and CreateRestrictedCopy also checks Handle.IsInvalid.
		/// </summary>
		private bool TryGetLinkedToken( out k_AccessToken linkedToken )
		{
			var lt = new TOKEN_LINKED_TOKEN();

			try
			{
				GetInfo(
					ref lt,
					(uint)Marshal.SizeOf( typeof( TOKEN_LINKED_TOKEN ) ),
					TOKEN_INFORMATION_CLASS.TokenLinkedToken
				);
			}
			catch
			{
				linkedToken = new k_AccessToken(IntPtr.Zero);

				return false;
			}
			linkedToken = new k_AccessToken( lt.Handle );
			return true;
		}

		#endregion Impersonation

		#region IDisposable Members

		/// <summary>
		/// The profile is unloaded before the handle is released because unloading needs the token
		/// handle.
		/// </summary>
		public void Dispose()
		{
			UnloadUserProfile();

			_handle.Dispose();
		}

		#endregion IDisposable Members
	}
}
