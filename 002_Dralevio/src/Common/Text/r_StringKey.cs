/*
 * Identifies a cached string by ID and LCID and serves as the dictionary key in k_StringTable. The
 * LCID is truncated to 16 bits, so 0xFFFF (mw_AnyLcid) fits while higher bits are dropped: 0x10407
 * and 0x0407 give equal keys. Ordering and equality compare the ID first, then the LCID.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Text
{
    [StructLayout(LayoutKind.Sequential)]
    public struct r_StringKey : IComparable<r_StringKey>, IEquatable<r_StringKey>
    {
        public readonly int mi_Id;

        public readonly UInt16 mw_Lcid;

        public r_StringKey(int ai_Id, int ai_Lcid)
        {
            mi_Id = ai_Id;
            mw_Lcid = (UInt16) ai_Lcid;
        }

        #region IComparable<r_StringKey> Members

        public Int32 CompareTo(r_StringKey ar_Key)
        {
            Int32 li_Diff = mi_Id - ar_Key.mi_Id;
            if (li_Diff != 0) return li_Diff;

            li_Diff = mw_Lcid - ar_Key.mw_Lcid;
            if (li_Diff != 0) return li_Diff;

            return 0;
        }

        #endregion

        public override string ToString()
        {
            return
                "{" + mi_Id.ToString(CultureInfo.InvariantCulture) + ", " + mw_Lcid.ToString(CultureInfo.InvariantCulture)
                + "}";
        }

        #region IEquatable<r_StringKey> Members

        public Boolean Equals(r_StringKey ar_Key)
        {
            return CompareTo(ar_Key) == 0;
        }

        #endregion

        public override Boolean Equals(object ak_Obj)
        {
            return CompareTo((r_StringKey) ak_Obj) == 0;
        }

        /// <summary>
        /// Hashes only the ID, so the entries of one string under different LCIDs share a hash
        /// value and are told apart by Equals.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return mi_Id;
        }
    }
}
