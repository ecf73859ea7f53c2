/*
 * Declares Windows Firewall rule-collection and enumeration types for COM interop; each
 * TypeIdentifier ties a local type to its type-library identity, so the runtime treats the two as
 * equivalent.
 */
using System.Runtime.InteropServices;

namespace FireWallTlb
{
    // Interface is used to enumerate, add, and remove firewall rules.
    [TypeIdentifier]
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    [ComImport]
    public interface INetFwRules : System.Collections.IEnumerable
    {
        // Placeholder for the left-out Count: the CLR reserves a vtable slot for a method named
        // _VtblGapN_M (M slots), so Add, Remove and Item stay at their slots.
        void _VtblGap1_1();

        /// <summary>
        /// Calls bind by vtable slot, so declaration order decides which COM method each member
        /// reaches, not the DispId.
        /// </summary>
        [DispId(2)]
        void Add([In][MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

        [DispId(3)]
        void Remove([In][MarshalAs(UnmanagedType.BStr)] string Name);

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetFwRule Item([In][MarshalAs(UnmanagedType.BStr)] string Name);
    }

    [TypeIdentifier("58FBCF7C-E7A9-467C-80B3-FC65E8FCCA08", "FireWallTlb.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_
    {
        /// <summary>
        /// Implicit numbering gives BLOCK 0 and ALLOW 1, so reordering members changes the values
        /// passed to the firewall.
        /// </summary>
        NET_FW_ACTION_BLOCK,
        NET_FW_ACTION_ALLOW,
        NET_FW_ACTION_MAX,
    }

    [TypeIdentifier("58FBCF7C-E7A9-467C-80B3-FC65E8FCCA08", "FireWallTlb.NET_FW_IP_PROTOCOL_")]
    public enum NET_FW_IP_PROTOCOL_
    {
        /// <summary>
        /// TCP and UDP carry their IP protocol numbers, and ANY is 256, one past the one-byte
        /// range, so it matches no single protocol.
        /// </summary>
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17,
        NET_FW_IP_PROTOCOL_ANY = 256,
    }


    [TypeIdentifier("58FBCF7C-E7A9-467C-80B3-FC65E8FCCA08", "FireWallTlb.NET_FW_IP_VERSION_")]
    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_V4,
        NET_FW_IP_VERSION_V6,
        NET_FW_IP_VERSION_ANY,
        NET_FW_IP_VERSION_MAX,
    }

    [TypeIdentifier("58FBCF7C-E7A9-467C-80B3-FC65E8FCCA08", "FireWallTlb.NET_FW_PROFILE_TYPE2_")]
    public enum NET_FW_PROFILE_TYPE2_
    {
        /// <summary>
        /// Profiles are bit flags combined with OR, for example DOMAIN | PUBLIC is 5; ALL sets
        /// every bit below the sign bit.
        /// </summary>
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4,
        NET_FW_PROFILE2_ALL = 2147483647,
    }

    [TypeIdentifier("58FBCF7C-E7A9-467C-80B3-FC65E8FCCA08", "FireWallTlb.NET_FW_RULE_DIRECTION_")]
    public enum NET_FW_RULE_DIRECTION_
    {
        /// <summary>
        /// Numbering starts at 1, so OUT is 2 and MAX is 3.
        /// </summary>
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT,
        NET_FW_RULE_DIR_MAX,
    }

    [TypeIdentifier("58FBCF7C-E7A9-467C-80B3-FC65E8FCCA08", "FireWallTlb.NET_FW_SCOPE_")]
    public enum NET_FW_SCOPE_
    {
        NET_FW_SCOPE_ALL,
        NET_FW_SCOPE_LOCAL_SUBNET,
        NET_FW_SCOPE_CUSTOM,
        NET_FW_SCOPE_MAX,
    }
}
