/*
 * Caches localized strings and their k_StringInfo blocks keyed by ID and LCID, plus a name-to-ID
 * map, all guarded by one ReaderWriterLock. A lookup by name resolves the ID first. A lookup by ID
 * builds ordered LCID lists from the requested LCID, the fallback LCID, their neutral parts and
 * mw_AnyLcid, and reads the cache; only on a miss does it ask the registered IStringLoader
 * instances, which fill the table back through Add, AddInfo and AddName. Null values mark known
 * misses, and adding a loader clears them. The file also holds k_DateTimeMacroResolver, which
 * expands date and time macros.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dralevio.Common.Text
{
    public class k_StringTable : IStringDictionary, IStringTable
    {
        #region Constants

        /// <summary>
        /// Wildcard LCID for entries valid in every language; it is the last fallback tried and
        /// never receives a miss marker.
        /// </summary>
        public const UInt16 mw_AnyLcid = 0xFFFF;

        public const Int32 mi_DefaultFallbackLcid = 0x409;

        #endregion

        #region Private members

        /// <summary>
        /// A null value is a miss marker: the key was looked up and no loader supplied text for it.
        /// </summary>
        protected readonly Dictionary<r_StringKey, string> mk_Strings;

        private readonly Dictionary<r_StringKey, k_StringInfo> mk_StringInfos;

        /// <summary>
        /// Maps string names to IDs; filled by AddName and by AddInfo for infos stored under
        /// mw_AnyLcid that carry a Name meta property.
        /// </summary>
        private readonly Dictionary<string, Int32> mk_NameCache;

        private Int32 mi_FallbackLcid;

        /// <summary>
        /// Zero means no explicit language, in which case ActiveLcid follows the current thread's
        /// UI culture.
        /// </summary>
        private Int32 mi_ActiveLcid;

        private readonly List<IStringLoader> mk_Loaders;

        private IStringMacroMap mk_MacroMap;

        #endregion

        protected ReaderWriterLock SyncLock = new ReaderWriterLock();

        #region Construction

        public k_StringTable(Int32 ai_FallbackLcid)
        {
            mk_NameCache = new Dictionary<string, Int32>();
            mk_Strings = new Dictionary<r_StringKey, string>();
            mk_StringInfos = new Dictionary<r_StringKey, k_StringInfo>();

            mi_FallbackLcid = ai_FallbackLcid;
            mk_Loaders = new List<IStringLoader>();
        }

        public k_StringTable()
            : this(mi_DefaultFallbackLcid)
        {
        }

        /// <summary>
        /// The string dictionary is sized for one entry per string and language; for example, 200
        /// strings in 3 languages reserve 600 slots.
        /// </summary>
        public k_StringTable(Int32 ai_StringCount, Int32 ai_LangCount, Int32 ai_FallbackLcid)
        {
            mk_NameCache = new Dictionary<string, Int32>(ai_StringCount);
            mk_Strings = new Dictionary<r_StringKey, string>(ai_StringCount * ai_LangCount);
            mk_StringInfos = new Dictionary<r_StringKey, k_StringInfo>(ai_StringCount);

            mi_FallbackLcid = ai_FallbackLcid;
            mk_Loaders = new List<IStringLoader>();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Removes every miss marker so the next lookup of those keys consults the loaders again;
        /// AddLoader calls it because a new loader may supply them.
        /// </summary>
        private void ClearZerosFromCache()
        {
            var lk_RemoveList = new List<r_StringKey>();

            foreach (KeyValuePair<r_StringKey, string> lk_Pair in mk_Strings)
                if (lk_Pair.Value == null)
                    lk_RemoveList.Add(lk_Pair.Key);

            foreach (r_StringKey lr_Key in lk_RemoveList)
                mk_Strings.Remove(lr_Key);
        }

        private static string GetMissingString(Int32 ai_Id)
        {
            return string.Format("Missing String [ID: {0}]", ai_Id);
        }

        private static string GetMissingStringName(string as_Name)
        {
            return string.Format("Missing String [Name: {0}]", as_Name);
        }

        /// <summary>
        /// Attempts to load a string from the internal cache.
        /// </summary>
        /// <param name="ai_Id">The ID of the string.</param>
        /// <param name="ak_Lcids">The localization IDs to use.</param>
        /// <param name="ab_MarkNulls">If we encounter nulls while looking through the cache, we can optionally mark them as null - this is done if the caller is going to make sure that any remaining nulls will be resolved.</param>
        /// <param name="as_String">The string found, if any.</param>
        /// <returns>True if the effort to find the string uncovered a determination that a string could not be resolved, false otherwise.</returns>
        private Boolean TryGetFromCache(Int32 ai_Id, Int32[] ak_Lcids, Boolean ab_MarkNulls, out string as_String)
        {
            // Returns true with text when a non-null entry is found, true with null when only miss
            // markers were met, and false when no listed LCID had an entry; with ab_MarkNulls,
            // absent keys get a miss marker.
            as_String = null;
            var lb_Found = false;

            // Languages are tried in array order, and the first non-null text wins. mw_AnyLcid is
            // looked up too, but never marked.
            foreach (Int32 li_Lcid in ak_Lcids)
                {
                    var lk_Key = new r_StringKey(ai_Id, li_Lcid);

                    using (new r_ReaderLock(SyncLock))
                    {
                        if (mk_Strings.TryGetValue(lk_Key, out as_String))
                        {
                            if (as_String != null)
                            {
                                k_StringInfo lk_StringInfo;
                                // Expansion uses the info for this exact LCID or, failing that,
                                // the mw_AnyLcid info, and checks only that info's own Expandable
                                // bit.
                                if (mk_MacroMap != null &&
                                    TryLoadInfoFromCache(ai_Id, li_Lcid, out lk_StringInfo) &&
                                    lk_StringInfo.IsExpandable)
                                    as_String = mk_MacroMap.Expand(as_String);
                                return true;
                            }

                            lb_Found = true;
                            continue;
                        }
                    }
                    if (ab_MarkNulls && li_Lcid != mw_AnyLcid)
                        using (new r_WriterLock(SyncLock))
                            mk_Strings[lk_Key] = null;
                }

            return lb_Found;
        }

        /// <summary>
        /// Attempts to load a string's information block from the internal cache.
        /// </summary>
        /// <param name="ai_Id">The ID of the string.</param>
        /// <param name="ak_Lcids">The localization IDs to use.</param>
        /// <param name="ak_StringInfo">The info block for the string.</param>
        /// <returns>True if an info block can actually be found with any of the localization IDs, false otherwise.</returns>
        private Boolean TryLoadInfoFromCache(Int32 ai_Id, Int32[] ak_Lcids, out k_StringInfo ak_StringInfo)
        {
            using (new r_ReaderLock(SyncLock))
                foreach (Int32 li_Lcid in ak_Lcids)
                    if (mk_StringInfos.TryGetValue(new r_StringKey(ai_Id, li_Lcid), out ak_StringInfo))
                        return true;

            ak_StringInfo = null;
            return false;
        }

        /// <summary>
        /// Checks the given LCID and then mw_AnyLcid, whereas the array overload checks only the
        /// listed LCIDs, in order.
        /// </summary>
        private Boolean TryLoadInfoFromCache(Int32 ai_Id, Int32 ai_Lcid, out k_StringInfo ak_StringInfo)
        {
            using (new r_ReaderLock(SyncLock))
                if (mk_StringInfos.TryGetValue(new r_StringKey(ai_Id, ai_Lcid), out ak_StringInfo)
                    || mk_StringInfos.TryGetValue(new r_StringKey(ai_Id, mw_AnyLcid), out ak_StringInfo)
                    )
                    return true;

            return false;
        }


        /// <summary>
        /// Invokes all string loaders in an attempt to load requested strings.
        /// </summary>
        /// <param name="ai_Id">The ID of the string.</param>
        /// <param name="ak_Lcids">The localization IDs to use.</param>
        /// <returns>True if a loader succeeds in resolving the string, false otherwise.</returns>
        private Boolean TryLoadFromLoaders(Int32 ai_Id, Int32[] ak_Lcids)
        {
            // Loaders run under the writer lock and receive this table so they can store results
            // through Add, AddInfo and AddName; the first loader that returns true ends the
            // search.
            using (new r_WriterLock(SyncLock, (Int32) TimeSpan.FromMinutes(2).TotalMilliseconds))
            {
                foreach (IStringLoader lk_Loader in mk_Loaders)
                    if (lk_Loader.TryLoad(ai_Id, ak_Lcids, this))
                        return true;

                // When no loader succeeds, each requested LCID except mw_AnyLcid that has no entry
                // yet gets a miss marker, so later cache reads for those LCIDs report a known
                // miss.
                foreach (Int32 li_Lcid in ak_Lcids)
                {
                    var lk_Key = new r_StringKey(ai_Id, li_Lcid);

                    if ((li_Lcid != mw_AnyLcid) && !mk_Strings.ContainsKey(lk_Key))
                        mk_Strings[lk_Key] = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolve a string name using any other prepopulated ones or the loaders.
        /// </summary>
        /// <param name="as_Name">The string name.</param>
        /// <param name="ai_Id">The ID of the string.</param>
        private Boolean TryResolveName(string as_Name, out Int32 ai_Id)
        {
            // The whole resolution runs under the writer lock, and the ID is read back from the
            // name cache after the first loader returns true; if that loader did not register the
            // name, the result is false and no further loader is asked.
            using (new r_WriterLock(SyncLock))
            {
                if (mk_NameCache.TryGetValue(as_Name, out ai_Id))
                    return true;

                foreach (IStringLoader lk_Loader in mk_Loaders)
                    if (lk_Loader.TryResolveName(as_Name, this))
                        return mk_NameCache.TryGetValue(as_Name, out ai_Id);
            }

            return false;
        }

        #endregion

        #region IStringTable Members

        /// <summary>
        /// Values of zero or below reset this to follow the thread's current UI culture.
        /// </summary>
        public Int32 ActiveLcid
        {
            get
            {
                if (mi_ActiveLcid == 0)
                    return Thread.CurrentThread.CurrentUICulture.LCID;

                return mi_ActiveLcid;
            }
            set
            {
                mi_ActiveLcid = value > 0 ? value : 0;
            }
        }

        public Int32 FallbackLcid
        {
            get
            {
                return mi_FallbackLcid;
            }
            set
            {
                mi_FallbackLcid = value;
            }
        }

        public bool TryLoad(Int32 ai_Id, out string as_String)
        {
            return TryLoad(ai_Id, ActiveLcid, out as_String);
        }

        /// <summary>
        /// Builds the primary list from the requested LCID and its low ten bits, the primary
        /// language part of a Windows LCID, and the fallback list from FallbackLcid, its low ten
        /// bits and mw_AnyLcid. With 0x0807 and fallback 0x409 that gives {0x0807, 0x07} and
        /// {0x409, 0x09, 0xFFFF}; with 0x0809 the neutral parts match, so the fallback list shrinks
        /// to {0xFFFF}.
        /// </summary>
        public virtual bool TryLoad(Int32 ai_Id, Int32 ai_Lcid, out string as_String)
        {
            var li_NeutralLcid = ai_Lcid & 0x03FF;
            var lk_Lcids = new Int32[li_NeutralLcid != ai_Lcid ? 2 : 1];
            lk_Lcids[0] = ai_Lcid;
            if (lk_Lcids.Length > 1)
                lk_Lcids[1] = li_NeutralLcid;


            var li_FallbackLcid = mi_FallbackLcid & 0x03FF;
            var lk_FallbackLcids = new Int32[li_FallbackLcid != mi_FallbackLcid ? 3 : 2];
            lk_FallbackLcids[0] = mi_FallbackLcid;

            if (lk_FallbackLcids.Length > 2)
                lk_FallbackLcids[1] = li_FallbackLcid;

            lk_FallbackLcids[lk_FallbackLcids.Length - 1] = mw_AnyLcid;


            if (li_NeutralLcid == li_FallbackLcid)
                lk_FallbackLcids = new Int32[] { mw_AnyLcid };


            // The fallback list is read from the cache only when the primary lookup met miss
            // markers and no text; if no primary LCID had an entry, or the fallback lookup found
            // nothing either, the combined list goes to the loaders.
            if (TryGetFromCache(ai_Id, lk_Lcids, false, out as_String))
            {
                if (as_String != null)
                    return true;

                if (TryGetFromCache(ai_Id, lk_FallbackLcids, false, out as_String))
                    return as_String != null;
            }
            

            var lk_Combined = new Int32[lk_Lcids.Length + lk_FallbackLcids.Length];
            Array.Copy(lk_Lcids, 0, lk_Combined, 0, lk_Lcids.Length);
            Array.Copy(lk_FallbackLcids, 0, lk_Combined, lk_Lcids.Length, lk_FallbackLcids.Length);

            // After a successful load the combined list is read again with marking on, so LCIDs
            // the loader did not fill become miss markers.
            if (TryLoadFromLoaders(ai_Id, lk_Combined))
                if (TryGetFromCache(ai_Id, lk_Combined, true, out as_String))
                    return as_String != null;

            return false;
        }

        public bool TryLoad(string as_Name, out string as_String)
        {
            return TryLoad(as_Name, ActiveLcid, out as_String);
        }

        public bool TryLoad(string as_Name, Int32 ai_Lcid, out string as_String)
        {
            Int32 li_Id;
            if (TryResolveName(as_Name, out li_Id))
                return TryLoad(li_Id, ai_Lcid, out as_String);

            as_String = null;
            return false;
        }

        public bool TryLoadInfo(int ai_Id, out k_StringInfo ak_StringInfo)
        {
            return TryLoadInfo(ai_Id, ActiveLcid, out ak_StringInfo);
        }

        /// <summary>
        /// Builds the same LCID lists as TryLoad but puts the neutral LCID before the specific one
        /// in each, and checks the cache over the combined list in one pass. With 0x0807 and
        /// fallback 0x409 the order is 0x07, 0x0807, 0x09, 0x409, 0xFFFF.
        /// </summary>
        public virtual bool TryLoadInfo(int ai_Id, int ai_Lcid, out k_StringInfo ak_StringInfo)
        {
            var li_NeutralLcid = ai_Lcid & 0x03FF;
            var lk_Lcids = new Int32[li_NeutralLcid != ai_Lcid ? 2 : 1];
            lk_Lcids[0] = li_NeutralLcid;
            if (lk_Lcids.Length > 1)
                lk_Lcids[1] = ai_Lcid;


            var li_FallbackLcid = mi_FallbackLcid & 0x03FF;
            var lk_FallbackLcids = new Int32[li_FallbackLcid != mi_FallbackLcid ? 3 : 2];
            lk_FallbackLcids[0] = li_FallbackLcid;

            if (lk_FallbackLcids.Length > 2)
                lk_FallbackLcids[1] = mi_FallbackLcid;

            lk_FallbackLcids[lk_FallbackLcids.Length - 1] = mw_AnyLcid;


            if (li_NeutralLcid == li_FallbackLcid)
                lk_FallbackLcids = new Int32[] { mw_AnyLcid };

            var lk_Combined = new Int32[lk_Lcids.Length + lk_FallbackLcids.Length];
            Array.Copy(lk_Lcids, 0, lk_Combined, 0, lk_Lcids.Length);
            Array.Copy(lk_FallbackLcids, 0, lk_Combined, lk_Lcids.Length, lk_FallbackLcids.Length);

            if (TryLoadInfoFromCache(ai_Id, lk_Combined, out ak_StringInfo))
                return true;

            if (TryLoadFromLoaders(ai_Id, lk_Combined))
                if (TryLoadInfoFromCache(ai_Id, lk_Combined, out ak_StringInfo))
                    return true;

            return false;
        }

        public string this[Int32 ai_Id]
        {
            get
            {
                return Load(ai_Id);
            }
        }

        public string this[Int32 ai_Id, int ai_Lcid]
        {
            get
            {
                return Load(ai_Id, ai_Lcid);
            }
        }

        public string this[String as_Name]
        {
            get
            {
                return Load(as_Name);
            }
        }

        public string this[String as_Name, int ai_Lcid]
        {
            get
            {
                return Load(as_Name, ai_Lcid);
            }
        }

        public string Load(Int32 ai_Id)
        {
            return Load(ai_Id, ActiveLcid);
        }

        /// <summary>
        /// Never returns null for a miss; it returns placeholder text naming the ID, so callers
        /// that must detect a miss use TryLoad.
        /// </summary>
        public string Load(Int32 ai_Id, int ai_Lcid)
        {
            string ls_Value = null;
            return TryLoad(ai_Id, ai_Lcid, out ls_Value) ? ls_Value : GetMissingString(ai_Id);
        }

        public string Load(string as_Name)
        {
            return Load(as_Name, ActiveLcid);
        }

        public string Load(string as_Name, int ai_Lcid)
        {
            string ls_Value = null;
            return TryLoad(as_Name, ai_Lcid, out ls_Value) ? ls_Value : GetMissingStringName(as_Name);
        }

        /// <summary>
        /// A miss yields the shared k_StringInfo.Default instance rather than null.
        /// </summary>
        public k_StringInfo LoadInfo(Int32 ai_Id, int ai_Lcid)
        {
            k_StringInfo lk_Info = null;
            return TryLoadInfo(ai_Id, ai_Lcid, out lk_Info) ? lk_Info : k_StringInfo.Default;
        }

        public k_StringInfo LoadInfo(Int32 ai_Id)
        {
            return LoadInfo(ai_Id, ActiveLcid);
        }

        /// <summary>
        /// Drops cached strings, miss markers, infos and names but keeps the loaders and the macro
        /// map, so later lookups reload through the loaders.
        /// </summary>
        public void ClearCache()
        {
            using (new r_WriterLock(SyncLock))
            {
                mk_Strings.Clear();
                mk_StringInfos.Clear();
                mk_NameCache.Clear();
            }
        }

        public IStringMacroMap MacroMap
        {
            get
            {
                return mk_MacroMap;
            }
            set
            {
                using (new r_WriterLock(SyncLock))
                    mk_MacroMap = value;
            }
        }

        public IEnumerable<IStringLoader> Loaders
        {
            get
            {
                using (new r_WriterLock(SyncLock))
                    return mk_Loaders;
            }
        }

        /// <summary>
        /// Adding a loader that is already registered does nothing; otherwise miss markers are
        /// cleared first, so keys given up on earlier are tried again with the new loader.
        /// </summary>
        public void AddLoader(IStringLoader ak_Loader)
        {
            using (new r_ReaderLock(SyncLock))
            {
                if (mk_Loaders.Contains(ak_Loader))
                    return;

                using (new r_WriterLock(SyncLock))
                {
                    ClearZerosFromCache();
                    mk_Loaders.Add(ak_Loader);
                }
            }
        }

        

        public void RemoveLoader(IStringLoader ak_Loader)
        {
            using (new r_WriterLock(SyncLock))
                mk_Loaders.Remove(ak_Loader);
        }

        /// <summary>
        /// A null string never overwrites an existing entry, whether text or marker, but for a new
        /// key it stores a miss marker; non-null text always replaces the previous value.
        /// </summary>
        public void Add(int ai_Id, int ai_Lcid, string as_String)
        {
            var lk_Key = new r_StringKey(ai_Id, ai_Lcid);

            using (new r_ReaderLock(SyncLock))
                if ((as_String == null) && mk_Strings.ContainsKey(lk_Key))
                    return;

            using (new r_WriterLock(SyncLock))
                mk_Strings[lk_Key] = as_String;
        }

        /// <summary>
        /// An info for a specific LCID gets the mw_AnyLcid info for the same ID as its
        /// FallbackInfo, if that one is already stored, so it inherits those flags and meta
        /// properties; the global info should therefore be added first. An mw_AnyLcid info instead
        /// registers its Name meta property, which must be a string, in the name cache.
        /// </summary>
        public void AddInfo(Int32 ai_Id, Int32 ai_Lcid, k_StringInfo ak_StringInfo)
        {
            k_StringInfo lk_GlobalInfo;

            if (ai_Lcid != mw_AnyLcid)
            {
                using (new r_ReaderLock(SyncLock))
                    if (mk_StringInfos.TryGetValue(new r_StringKey(ai_Id, mw_AnyLcid), out lk_GlobalInfo))
                        ak_StringInfo.FallbackInfo = lk_GlobalInfo;
            }
            else
            {
                Object lr_Name = null;
                if (ak_StringInfo.TryGetMetaProperty("Name", ref lr_Name))
                    using (new r_WriterLock(SyncLock))
                        mk_NameCache[(String) lr_Name] = ai_Id;
            }

            r_StringKey lr_StringKey = new r_StringKey(ai_Id, ai_Lcid);

            // An undefined expandability is settled once, here, by asking the macro map whether
            // the text stored under the same key is expandable; if no map is set or no text was
            // added first, the string is treated as not expandable.
            if (ak_StringInfo.IsExpandableUndefined)
            {
                using (new r_ReaderLock(SyncLock))
                {
                    string string_instance;

                    if ((mk_MacroMap != null) && mk_Strings.TryGetValue(lr_StringKey, out string_instance) && mk_MacroMap.IsExpandable(string_instance))
                        ak_StringInfo.IsExpandable = true;
                    else
                        ak_StringInfo.IsExpandable = false;
                }
                ak_StringInfo.IsExpandableUndefined = false;
            }

            using (new r_WriterLock(SyncLock))
                mk_StringInfos[lr_StringKey] = ak_StringInfo;
        }

        public void AddName(String as_Name, Int32 ai_Id)
        {
            using (new r_WriterLock(SyncLock))
                mk_NameCache[as_Name] = ai_Id;
        }

        #endregion
    }

    #region Resolvers

    /// <summary>
    /// Resolves date and time macros from the parameter alone and ignores the macro name;
    /// IsGeneralizable is always false.
    /// </summary>
    public class k_DateTimeMacroResolver : IStringMacroResolver
    {
        #region IStringMacroResolver Members

        public Boolean IsGeneralizable
        {
            get
            {
                return false;
            }
        }

        public Boolean Resolve(string as_Name, string as_Parameter, out string as_Value)
        {
            try
            {
                // The keyword match ignores case. Year, month and day use UTC, while now, time and
                // any custom format use local time. Any other parameter is treated as a DateTime
                // format string; for example, "HH:mm" gives the local hours and minutes.
                switch (as_Parameter.ToLower())
                {
                    case "now":
                        as_Value = DateTime.Now.ToString();
                        break;
                    case "utcnow":
                        as_Value = DateTime.UtcNow.ToString();
                        break;
                    case "year":
                        as_Value = DateTime.UtcNow.Year.ToString();
                        break;
                    case "month":
                        as_Value = DateTime.UtcNow.Month.ToString();
                        break;
                    case "day":
                        as_Value = DateTime.UtcNow.Day.ToString();
                        break;
                    case "time":
                        as_Value = DateTime.Now.ToLongTimeString();
                        break;
                    default:
                        as_Value = DateTime.Now.ToString(as_Parameter);
                        break;
                }

                return true;
            }
            catch
            {
                // A null parameter or an invalid format string ends here with false and a null
                // value.
                as_Value = null;
                return false;
            }
        }

        #endregion
    }

    #endregion
}
