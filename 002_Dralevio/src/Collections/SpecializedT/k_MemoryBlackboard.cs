/*
 * Each public member reaches the store only under a lock on the manager's mk_Boards, through a few
 * helpers: GetEntries picks an id's table, Find filters it into a new list, TryGet reads one full
 * key, and Write stores or deletes one, stamping each stored entry with the manager's next
 * version. Members that call other locking members rely on the lock being reentrant. On tracked
 * views, deletions become records that TryGetChanges reports with their version and
 * RemoveDeletionChanges later drops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
    /// <summary>
    /// A view of k_MemoryMultiBlackboardManager's store for one id (or, through IMultiBlackboard,
    /// for the ids passed in) under a key prefix. Keys are relative to the prefix; a pattern is a
    /// key, or a key start followed by '*'. Results are lists taken under the store's lock.
    /// </summary>
    public class k_MemoryBlackboard : ITrackedBlackboard, IMultiBlackboard
    {
        /// <summary>
        /// The manager whose dictionaries this view reads and writes; its mk_Boards is also the
        /// object every member locks.
        /// </summary>
        private readonly k_MemoryMultiBlackboardManager mk_Store;
        private readonly int mi_Id;
        /// <summary>
        /// Prepended to each relative key to form the stored key: prefix "cfg." and key "a" give
        /// "cfg.a". The constructor turns null into "", so it is never null.
        /// </summary>
        private readonly string ms_Prefix;
        private readonly bool mb_Tracked;

        internal k_MemoryBlackboard( k_MemoryMultiBlackboardManager ak_Store, int ai_Id, string as_KeyPrefix, bool ab_Tracked )
        {
            mk_Store = ak_Store;
            mi_Id = ai_Id;
            ms_Prefix = as_KeyPrefix ?? string.Empty;
            mb_Tracked = ab_Tracked;
        }

        #region Store access (callers hold the lock)

        /// <summary>
        /// Shared and static, so it must stay empty: Write recognizes it by reference and swaps in
        /// a new stored table before adding anything.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<long, r_Expirable>> mk_NoEntries = new Dictionary<string, KeyValuePair<long, r_Expirable>>();

        /// <summary>
        /// The entries of the id; an id never written gives an empty set that is not stored, so
        /// only Write adds an id to the store.
        /// </summary>
        private Dictionary<string, KeyValuePair<long, r_Expirable>> GetEntries( int ai_Id )
        {
            Dictionary<string, KeyValuePair<long, r_Expirable>> lk_Entries;
            return mk_Store.mk_Boards.TryGetValue( ai_Id, out lk_Entries ) ? lk_Entries : mk_NoEntries;
        }

        /// <summary>
        /// Live entries (and, with ab_Deleted, deletion records) under the prefix, by relative key.
        /// </summary>
        private List<KeyValuePair<string, r_Expirable>> Find( int ai_Id, Func<string, KeyValuePair<long, r_Expirable>, bool> ak_Match, bool ab_Deleted )
        {
            var lk_Result = new List<KeyValuePair<string, r_Expirable>>();
            foreach( var lk_Pair in GetEntries( ai_Id ) )
            {
                // The prefix test is ordinal, so it is case sensitive. A deletion record has a
                // null item value and is skipped unless ab_Deleted is set.
                if( !lk_Pair.Key.StartsWith( ms_Prefix, StringComparison.Ordinal ) || ( !ab_Deleted && lk_Pair.Value.Value.Value == null ) )
                    continue;
                var ls_Key = lk_Pair.Key.Substring( ms_Prefix.Length );
                // The predicate sees the relative key and the (version, item) pair, but the result
                // keeps only the key and the item.
                if( ak_Match( ls_Key, lk_Pair.Value ) )
                    lk_Result.Add( new KeyValuePair<string, r_Expirable>( ls_Key, lk_Pair.Value.Value ) );
            }
            // A new list, so callers can Write or Remove afterwards without changing the table
            // Find walked.
            return lk_Result;
        }

        private List<KeyValuePair<string, r_Expirable>> Find( int ai_Id, string as_KeySearchPattern )
        {
            // A trailing '*' matches every key that starts with the rest of the pattern.
            bool lb_Wildcard = as_KeySearchPattern.EndsWith( "*", StringComparison.Ordinal );
            // Only a trailing '*' is special: "ab*" gives stem "ab" and matches "ab" and "abc";
            // "*" gives "" and matches all keys; "a*b" matches only the literal key "a*b".
            string ls_Stem = lb_Wildcard ? as_KeySearchPattern.Substring( 0, as_KeySearchPattern.Length - 1 ) : as_KeySearchPattern;
            return Find( ai_Id, ( as_Key, ar_Entry ) => lb_Wildcard ? as_Key.StartsWith( ls_Stem, StringComparison.Ordinal ) : as_Key == ls_Stem, false );
        }

        private bool TryGet( int ai_Id, string as_Key, out r_Expirable ar_Item )
        {
            KeyValuePair<long, r_Expirable> lk_Entry;
            ar_Item = default( r_Expirable );
            if( !GetEntries( ai_Id ).TryGetValue( ms_Prefix + as_Key, out lk_Entry ) || lk_Entry.Value.Value == null )
                return false;
            ar_Item = lk_Entry.Value;
            return true;
        }

        /// <summary>
        /// A null value deletes: a tracked board keeps a deletion record. Returns false when a
        /// deletion finds no live entry.
        /// </summary>
        private bool Write( int ai_Id, string as_Key, r_Expirable ar_Item )
        {
            var lk_Entries = GetEntries( ai_Id );
            var ls_Key = ms_Prefix + as_Key;
            if( ar_Item.Value == null )
            {
                KeyValuePair<long, r_Expirable> lk_Old;
                // Deleting a missing key, or one that already holds a deletion record, changes
                // nothing and uses up no version.
                if( !lk_Entries.TryGetValue( ls_Key, out lk_Old ) || lk_Old.Value.Value == null )
                    return false;
                if( !mb_Tracked )
                    return lk_Entries.Remove( ls_Key );
            }
            if( lk_Entries == mk_NoEntries )
                mk_Store.mk_Boards[ ai_Id ] = lk_Entries = new Dictionary<string, KeyValuePair<long, r_Expirable>>();
            // The version is global to the manager: with ml_Version at 5, this entry gets 6,
            // whatever its id or prefix. A tracked deletion record gets a version too.
            lk_Entries[ ls_Key ] = new KeyValuePair<long, r_Expirable>( ++mk_Store.ml_Version, ar_Item );
            return true;
        }

        private int RemoveAll( int ai_Id, IEnumerable<KeyValuePair<string, r_Expirable>> ak_Pairs )
        {
            // Each pair is deleted through Write. Count runs the predicate on every pair, with no
            // early stop, and counts those that returned true.
            return ak_Pairs.Count( p => Write( ai_Id, p.Key, default( r_Expirable ) ) );
        }

        private string AppliedVersionKey
        {
            // Keys mk_AppliedVersions per board: id 3 with prefix "cfg." gives "3:cfg.", so boards
            // of one id with other prefixes keep separate versions.
            get { return mi_Id + ":" + ms_Prefix; }
        }

        #endregion

        #region IBlackboard

        public int Id
        {
            get { return mi_Id; }
        }

        public string GetPrefix()
        {
            return ms_Prefix;
        }

        public IEnumerable<KeyValuePair<string, r_Expirable>> FindAll( string as_KeySearchPattern )
        {
            lock( mk_Store.mk_Boards )
                return Find( mi_Id, as_KeySearchPattern );
        }

        public int RemoveAll( string as_KeySearchPattern )
        {
            // On a tracked view the deleted keys stay as records; the count is of live entries
            // removed.
            lock( mk_Store.mk_Boards )
                return RemoveAll( mi_Id, Find( mi_Id, as_KeySearchPattern ) );
        }

        public IEnumerable<KeyValuePair<string, r_Expirable>> FindExpired()
        {
            // The time is read once, so every entry is compared with the same instant.
            var lr_Now = DateTime.UtcNow;
            // Only live entries are tested; an entry has expired when its ExpirationTime is at or
            // before that instant.
            lock( mk_Store.mk_Boards )
                return Find( mi_Id, ( as_Key, ar_Entry ) => ar_Entry.Value.ExpirationTime <= lr_Now, false );
        }

        public int RemoveExpired()
        {
            // FindExpired takes the same lock again; C# locks are reentrant, so the nested lock
            // succeeds on this thread.
            lock( mk_Store.mk_Boards )
                return RemoveAll( mi_Id, FindExpired() );
        }

        public bool TryGetAppliedVersion( out long al_Version )
        {
            lock( mk_Store.mk_Boards )
                return mk_Store.mk_AppliedVersions.TryGetValue( AppliedVersionKey, out al_Version );
        }

        public void ApplyChanges( long al_Version, IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs )
        {
            lock( mk_Store.mk_Boards )
            {
                // Keys are relative to this view's prefix. A pair with a null item deletes through
                // Write, and Write's false result for an absent key is ignored.
                foreach( var lk_Pair in ak_ChangedPairs )
                    Write( mi_Id, lk_Pair.Key, lk_Pair.Value );
                mk_Store.mk_AppliedVersions[ AppliedVersionKey ] = al_Version;
            }
        }

        public bool RemoveAppliedVersion()
        {
            lock( mk_Store.mk_Boards )
                return mk_Store.mk_AppliedVersions.Remove( AppliedVersionKey );
        }

        #endregion

        #region ITrackedBlackboard

        /// <summary>
        /// Returns true when something changed after al_MinVersion (null: everything); deletions
        /// come with a null value.
        /// </summary>
        public bool TryGetChanges( long? al_MinVersion, out long al_Version, out IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs )
        {
            lock( mk_Store.mk_Boards )
            {
                // Read under the same lock as the search, so a caller can pass it back as the next
                // al_MinVersion without missing a change. For example, min 6 with entries at 5 and
                // 8 returns only the one at 8.
                al_Version = mk_Store.ml_Version;
                // Deletions on an untracked view leave no record, so only tracked views report
                // them here.
                var lk_Changes = Find( mi_Id, ( as_Key, ar_Entry ) => al_MinVersion == null || ar_Entry.Key > al_MinVersion, true );
                ak_ChangedPairs = lk_Changes;
                return lk_Changes.Count != 0;
            }
        }

        public int RemoveDeletionChanges( long? al_MaxVersion )
        {
            lock( mk_Store.mk_Boards )
            {
                // When the id has no table this is the shared empty one; Find then returns
                // nothing, so no Remove reaches it.
                var lk_Entries = GetEntries( mi_Id );
                // Only records at or below al_MaxVersion go: max 8 drops records at 7 and 8 but
                // keeps one at 9. Null drops them all.
                var lk_Deleted = Find( mi_Id, ( as_Key, ar_Entry ) => ar_Entry.Value.Value == null && ( al_MaxVersion == null || ar_Entry.Key <= al_MaxVersion ), true );
                foreach( var lk_Pair in lk_Deleted )
                    lk_Entries.Remove( ms_Prefix + lk_Pair.Key );
                return lk_Deleted.Count;
            }
        }

        #endregion

        #region IDictionary

        public void Add( string as_Key, r_Expirable ar_Item )
        {
            lock( mk_Store.mk_Boards )
            {
                // The check and the write happen under one lock, so no other writer can come
                // between them. A deletion record does not block Add.
                if( ContainsKey( as_Key ) )
                    throw new ArgumentException( "An item with the same key has already been added: " + as_Key );
                Write( mi_Id, as_Key, ar_Item );
            }
        }

        public void Add( KeyValuePair<string, r_Expirable> ar_Item )
        {
            Add( ar_Item.Key, ar_Item.Value );
        }

        public bool ContainsKey( string as_Key )
        {
            r_Expirable lr_Item;
            return TryGetValue( as_Key, out lr_Item );
        }

        public bool Contains( KeyValuePair<string, r_Expirable> ar_Item )
        {
            r_Expirable lr_Item;
            return TryGetValue( ar_Item.Key, out lr_Item ) && lr_Item.Equals( ar_Item.Value );
        }

        public bool TryGetValue( string as_Key, out r_Expirable ar_Item )
        {
            lock( mk_Store.mk_Boards )
                return TryGet( mi_Id, as_Key, out ar_Item );
        }

        public r_Expirable this[ string as_Key ]
        {
            get
            {
                r_Expirable lr_Item;
                if( !TryGetValue( as_Key, out lr_Item ) )
                    throw new KeyNotFoundException( as_Key );
                return lr_Item;
            }
            set
            {
                // Assigning an item whose Value is null deletes the key, as Remove does.
                lock( mk_Store.mk_Boards )
                    Write( mi_Id, as_Key, value );
            }
        }

        public bool Remove( string as_Key )
        {
            lock( mk_Store.mk_Boards )
                return Write( mi_Id, as_Key, default( r_Expirable ) );
        }

        public bool Remove( KeyValuePair<string, r_Expirable> ar_Item )
        {
            // The lock spans both calls, so the entry cannot change between the comparison and the
            // delete.
            lock( mk_Store.mk_Boards )
                return Contains( ar_Item ) && Remove( ar_Item.Key );
        }

        public void Clear()
        {
            // Only live keys under this prefix go; on a tracked view their deletion records
            // remain.
            RemoveAll( "*" );
        }

        public ICollection<string> Keys
        {
            get { return FindAll( "*" ).Select( p => p.Key ).ToList(); }
        }

        public ICollection<r_Expirable> Values
        {
            get { return FindAll( "*" ).Select( p => p.Value ).ToList(); }
        }

        public int Count
        {
            get { return FindAll( "*" ).Count(); }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void CopyTo( KeyValuePair<string, r_Expirable>[] ak_Array, int ai_ArrayIndex )
        {
            FindAll( "*" ).ToList().CopyTo( ak_Array, ai_ArrayIndex );
        }

        public IEnumerator<KeyValuePair<string, r_Expirable>> GetEnumerator()
        {
            // Enumerates a snapshot list, so the store may change during iteration and no lock is
            // held while it runs.
            return FindAll( "*" ).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IMultiBlackboard

        /// <summary>
        /// as_Key is relative to this view's prefix for every id. Ids without a live entry are
        /// skipped, and a repeated id appears twice.
        /// </summary>
        public IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> GetMultiple( IEnumerable<int> ak_Ids, string as_Key )
        {
            var lk_Result = new List<KeyValuePair<int, KeyValuePair<string, r_Expirable>>>();
            r_Expirable lr_Item;
            lock( mk_Store.mk_Boards )
                foreach( var li_Id in ak_Ids )
                    if( TryGet( li_Id, as_Key, out lr_Item ) )
                        lk_Result.Add( new KeyValuePair<int, KeyValuePair<string, r_Expirable>>( li_Id, new KeyValuePair<string, r_Expirable>( as_Key, lr_Item ) ) );
            return lk_Result;
        }

        public IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> FindAllMultiple( IEnumerable<int> ak_Ids, string as_KeySearchPattern )
        {
            // ToList runs the deferred SelectMany while the lock is held; without it the query
            // would run after the lock is released.
            lock( mk_Store.mk_Boards )
                return ak_Ids.SelectMany( li_Id => Find( li_Id, as_KeySearchPattern ).Select( p => new KeyValuePair<int, KeyValuePair<string, r_Expirable>>( li_Id, p ) ) ).ToList();
        }

        public void SetMultiple( IEnumerable<int> ak_Ids, string as_Key, r_Expirable ar_Item )
        {
            // Each id's write takes its own version, so ids set to a non-null item get consecutive
            // versions, such as 7, 8 and 9 for three ids after version 6.
            lock( mk_Store.mk_Boards )
                foreach( var li_Id in ak_Ids )
                    Write( li_Id, as_Key, ar_Item );
        }

        public int RemoveMultiple( IEnumerable<int> ak_Ids, string as_Key )
        {
            // A repeated id is counted once: its second delete finds no live entry, so Write
            // returns false.
            lock( mk_Store.mk_Boards )
                return ak_Ids.Count( li_Id => Write( li_Id, as_Key, default( r_Expirable ) ) );
        }

        public int RemoveAllMultiple( IEnumerable<int> ak_Ids, string as_KeySearchPattern )
        {
            lock( mk_Store.mk_Boards )
                return ak_Ids.Sum( li_Id => RemoveAll( li_Id, Find( li_Id, as_KeySearchPattern ) ) );
        }

        #endregion

        /// <summary>
        /// The view holds nothing of its own; the store lives in the manager.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
