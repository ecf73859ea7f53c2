/*
 * Declares COM interfaces for the Windows Firewall API so managed code can call it directly.
 * INetFwMgr leads to the local policy, then its current profile, then that profile's authorized
 * application list. INetFwPolicy2 exposes the rule collection. TypeIdentifier marks each interface
 * as an embedded type matched to the native interface by its Guid. Only the members needed are
 * declared; _VtblGap placeholders fill the slots of the others, so each declared member keeps its
 * native vtable position, and the DispIds follow the type library. Warning 1591 (missing XML
 * comments) is turned off for the block.
 */
#pragma warning disable 1591

namespace FireWallTlb
{
	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System.Collections;

	/// <summary>
	/// Entry point of the profile-based API; LocalPolicy is its only declared member.
	/// </summary>
	[ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
	[TypeIdentifier]
	public interface INetFwMgr
	{
		[DispId(1)]
		INetFwPolicy LocalPolicy
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(1)]
			get;
		}
	}

	[ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
	[TypeIdentifier]
	public interface INetFwPolicy
	{
		[DispId(1)]
		INetFwProfile CurrentProfile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(1)]
			get;
		}
	}

	[ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
	[TypeIdentifier]
	public interface INetFwProfile
	{
		// The CLR reserves vtable slots for methods named _VtblGapN_M, so each placeholder stands for
		// the M members of the firewall type library that are left out here (Type).
		void _VtblGap1_1();

		/// <summary>
		/// Declaration order decides the vtable slot, so reordering these members or changing a gap
		/// count would call a different native method.
		/// </summary>
		[DispId(2)]
		bool FirewallEnabled
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
			// The In parameter means the value is only passed to the firewall and nothing is
			// copied back.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In]
			set;
		}

		[DispId(3)]
		bool ExceptionsNotAllowed
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[param: In]
			set;
		}

		// Ids 4 to 9: NotificationsDisabled, UnicastResponsesToMulticastBroadcastDisabled (get and
		// put), RemoteAdminSettings, IcmpSettings, GloballyOpenPorts, Services.
		void _VtblGap2_8();

		[DispId(10)]
		INetFwAuthorizedApplications AuthorizedApplications
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(10)]
			get;
		}
	}

	[ComImport, Guid("644EFD52-CCF9-486C-97A2-39F352570B30")]
	[TypeIdentifier]
	public interface INetFwAuthorizedApplications : IEnumerable
	{
		// Placeholder for the left-out Count (vtable slot kept, see INetFwProfile).
		void _VtblGap1_1();

		/// <summary>
		/// Add registers an INetFwAuthorizedApplication with the profile. Remove finds the entry by
		/// its process image file name, passed as a BSTR.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwAuthorizedApplication app);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void Remove([In, MarshalAs(UnmanagedType.BStr)] string imageFileName);
		// Placeholder for the left-out Item.
		void _VtblGap2_1();

		/// <summary>
		/// DispId -4 marks the standard enumerator member. The custom marshaler, loaded by its full
		/// assembly name, turns the returned COM enumerator into a managed IEnumerator so the
		/// collection works with foreach. The new modifier hides the inherited
		/// IEnumerable.GetEnumerator with this COM-backed one.
		/// </summary>
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(-4)]
		new IEnumerator GetEnumerator();
	}

	/// <summary>
	/// One entry of the authorized list: a display Name, the executable in ProcessImageFileName, IP
	/// version, scope and whether the entry is active.
	/// </summary>
	[ComImport, TypeIdentifier, Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")]
	public interface INetFwAuthorizedApplication
	{
		[DispId(1)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(2)]
		string ProcessImageFileName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(2)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(3)]
		NET_FW_IP_VERSION_ IpVersion
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[param: In]
			set;
		}

		[DispId(4)]
		NET_FW_SCOPE_ Scope
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[param: In]
			set;
		}

		// Placeholder for the left-out RemoteAddresses (get and put).
		void _VtblGap1_2();

		[DispId(6)]
		bool Enabled
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			[param: In]
			set;
		}
	}

	[ComImport, TypeIdentifier, Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
	public interface INetFwPolicy2
	{
		// Ids 1 to 6 left out: CurrentProfileTypes (get), then FirewallEnabled, ExcludedInterfaces,
		// BlockAllInboundTraffic, NotificationsDisabled, UnicastResponsesToMulticastBroadcastDisabled
		// (get and put each).
		void _VtblGap1_11();

		/// <summary>
		/// After the eleven gap slots above, the Rules getter is the twelfth vtable slot of this
		/// interface.
		/// </summary>
		[DispId(7)]
		INetFwRules Rules
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(7)]
			get;
		}
	}
	
	/// <summary>
	/// One firewall rule. Every get and set is a separate COM call with its own vtable slot.
	/// </summary>
	[ComImport, TypeIdentifier, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
	public interface INetFwRule
	{
		[DispId(1)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(2)]
		string Description
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(2)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(3)]
		string ApplicationName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(3)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		// Placeholder for the left-out ServiceName (get and put).
		void _VtblGap1_2();

		/// <summary>
		/// Protocol holds an IP protocol number, such as 6 for TCP or 17 for UDP.
		/// </summary>
		[DispId(5)]
		int Protocol
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			[param: In]
			set;
		}

		// Ids 6 to 10 left out: LocalPorts, RemotePorts, LocalAddresses, RemoteAddresses,
		// IcmpTypesAndCodes (get and put each).
		void _VtblGap2_10();

		[DispId(11)]
		NET_FW_RULE_DIRECTION_ Direction
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(11)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(11)]
			[param: In]
			set;
		}

		// Ids 12 and 13 left out: Interfaces, InterfaceTypes (get and put each).
		void _VtblGap3_4();

		[DispId(14)]
		bool Enabled
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(14)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(14)]
			[param: In]
			set;
		}

		/// <summary>
		/// Grouping names the group the rule belongs to, so related rules can be handled together.
		/// </summary>
		[DispId(15)]
		string Grouping
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(15)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(15)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Profiles is a bit mask of the firewall profiles the rule applies to.
		/// </summary>
		[DispId(16)]
		int Profiles
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(16)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(16)]
			[param: In]
			set;
		}

		[DispId(17)]
		bool EdgeTraversal
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(17)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(17)]
			[param: In]
			set;
		}

		[DispId(18)]
		NET_FW_ACTION_ Action
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(18)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(18)]
			[param: In]
			set;
		}
	}

	[ComImport, TypeIdentifier, Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C")]
	public interface INetFwRule2 : INetFwRule
	{
		// COM interop lays out no inherited members, so the 18 properties of INetFwRule (get and put
		// each) take these slots.
		void _VtblGap1_36();

		/// <summary>
		/// The only member INetFwRule2 adds; it takes slot 37, right after the 36 inherited get and
		/// put slots.
		/// </summary>
		[DispId(19)]
		int EdgeTraversalOptions
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(19)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(19)]
			[param: In]
			set;
		}
	}
}

#pragma warning restore 1591
