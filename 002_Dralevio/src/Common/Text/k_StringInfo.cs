/*
 * Carries per-string metadata: a set of e_StringMetaFlags bits and a dictionary of named meta
 * properties, with an optional FallbackInfo that forms a chain. TryGetMetaProperty and
 * MetaProperty check this instance first and then each fallback in turn, and the MetaFlags getter
 * ORs in the fallback's combined flags. The IsExpandable, IsExpandableUndefined and IsEncoded
 * properties, the MetaFlags setter, Equals and GetHashCode use only this instance's own bits and
 * properties.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Text
{
    public class k_StringInfo
    {
        #region Construction

        public k_StringInfo(e_StringMetaFlags ae_MetaFlags)
        {
            mk_FallbackInfo = null;
            me_MetaFlags = ae_MetaFlags;
            mk_MetaProperties = new Dictionary<string, object>();
        }


        /// <summary>
        /// The given dictionary is stored as is, not copied, so later TryAddMetaProperty calls also
        /// write into the caller's dictionary; null is replaced by a new empty one.
        /// </summary>
        public k_StringInfo(
            e_StringMetaFlags ae_MetaFlags
            ,IDictionary<string, object> ak_DefaultMetaProperties
            )
        {
            mk_FallbackInfo = null;
            me_MetaFlags = ae_MetaFlags;
            if (ak_DefaultMetaProperties != null)
                mk_MetaProperties = ak_DefaultMetaProperties;
            else
                mk_MetaProperties = new Dictionary<string, object>();
        }
        #endregion

        public IDictionary<string, object> MetaProperties
        {
            get { return mk_MetaProperties; }
        }

        /// <summary>
        /// Reading returns the union with the whole fallback chain, but setting replaces only this
        /// instance's bits; for example, with own flag Encoded and a fallback holding Expandable,
        /// the getter yields both while IsExpandable still reads false.
        /// </summary>
        public e_StringMetaFlags MetaFlags
        {
            get
            {
                return FallbackInfo == null
                    ? me_MetaFlags
                    : me_MetaFlags | FallbackInfo.MetaFlags;
            }
            set { me_MetaFlags = value; }
        }

        public Boolean IsExpandable
        {
            get
            {
                return (me_MetaFlags & e_StringMetaFlags.Expandable) == e_StringMetaFlags.Expandable;
            }
            set
            {
                if (value)
                    me_MetaFlags |= e_StringMetaFlags.Expandable;
                else
                    me_MetaFlags &= ~e_StringMetaFlags.Expandable;
            }
        }

        public Boolean IsExpandableUndefined
        {
            get
            {
                return
                    (me_MetaFlags & e_StringMetaFlags.ExpandableUndefined) == e_StringMetaFlags.ExpandableUndefined;
            }
            set
            {
                if (value)
                    me_MetaFlags |= e_StringMetaFlags.ExpandableUndefined;
                else
                    me_MetaFlags &= ~e_StringMetaFlags.ExpandableUndefined;
            }
        }

        public k_StringInfo FallbackInfo
        {
            get { return mk_FallbackInfo; }
            set { mk_FallbackInfo = value; }
        }

        public Boolean IsEncoded
        {
            get
            {
                return (me_MetaFlags & e_StringMetaFlags.Encoded) == e_StringMetaFlags.Encoded;
            }
            set
            {
                if (value)
                    me_MetaFlags |= e_StringMetaFlags.Encoded;
                else
                    me_MetaFlags &= ~e_StringMetaFlags.Encoded;
            }
        }

        /// <summary>
        /// Two infos are equal when their own flags match and they hold the same keys with values
        /// equal by Object.Equals; fallback infos are not compared, and an argument that is not a
        /// k_StringInfo gives false.
        /// </summary>
        public override Boolean Equals(object ak_StringInfoObj)
        {
            var lk_StringInfo = ak_StringInfoObj as k_StringInfo;
            if (lk_StringInfo == null) return false;

            if (me_MetaFlags != lk_StringInfo.me_MetaFlags) return false;

            if (mk_MetaProperties.Count != lk_StringInfo.mk_MetaProperties.Count) return false;

            foreach (KeyValuePair<string, object> lk_MetaProp in mk_MetaProperties)
            {
                Object lk_RightMetaProp;
                if (!lk_StringInfo.mk_MetaProperties.TryGetValue(lk_MetaProp.Key, out lk_RightMetaProp))
                    return false;

                if (!Object.Equals(lk_MetaProp.Value, lk_RightMetaProp))
                    return false;
            }

            return true;
        }

        public override Int32 GetHashCode()
        {
            // Hashes the number of meta properties, not their contents.
            var li_Interesting = mk_MetaProperties != null ? mk_MetaProperties.Count : 0;

            return (((Byte) me_MetaFlags) << 8) ^ (li_Interesting << 16);
        }

        /// <summary>
        /// Shared instance with no flags and an empty property dictionary; k_StringTable.LoadInfo
        /// returns it on a miss, so any change made to it is seen by every later holder.
        /// </summary>
        public static readonly k_StringInfo Default = new k_StringInfo(0);

        #region Private fields

        private k_StringInfo mk_FallbackInfo;

        private IDictionary<string, Object> mk_MetaProperties;

        private e_StringMetaFlags me_MetaFlags;

        #endregion

        /// <summary>
        /// Returns null both when the property is missing along the whole fallback chain and when
        /// it is stored with a null value.
        /// </summary>
        public Object MetaProperty(string as_PropertyName)
        {
            Object lk_Value = null;
            TryGetMetaProperty(as_PropertyName, ref lk_Value);
            return lk_Value;
        }

        /// <summary>
        /// Adds only to this instance's dictionary; an existing key, or any other exception thrown
        /// by Add, yields false and leaves the stored value untouched.
        /// </summary>
        public Boolean TryAddMetaProperty(string as_PropertyName, Object ak_Object)
        {
            try
            {
                mk_MetaProperties.Add(as_PropertyName, ak_Object);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// On a miss in this instance and every fallback, ak_Object keeps whatever value the caller
        /// passed in, which is why MetaProperty starts from null.
        /// </summary>
        public Boolean TryGetMetaProperty(string as_PropertyName, ref object ak_Object)
        {
            Object lk_Object;

            if (mk_MetaProperties.TryGetValue(as_PropertyName, out lk_Object))
            {
                ak_Object = lk_Object;
                return true;
            }
            return mk_FallbackInfo != null && mk_FallbackInfo.TryGetMetaProperty(as_PropertyName, ref ak_Object);
        }
    }
}
