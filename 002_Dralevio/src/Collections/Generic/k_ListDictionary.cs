/*
 * Dictionary kept as a plain list of key/value pairs in insertion order, where every lookup is a
 * linear scan from index 0. Keys are matched with the stored comparer and values with
 * object.Equals. Because the class is itself the List, all list members stay usable alongside the
 * dictionary ones, and both read and write the same pairs. Add(key, value) and the key indexer
 * scan for the key before writing, while list-level adds append directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
 
namespace Dralevio.Collections.Generic
{
    [Serializable, DebuggerDisplay("Count = {Count}")]
    public class k_ListDictionary<TKey, TValue> : List<KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Set once at construction; every key match in this class goes through it.
        /// </summary>
        private readonly IEqualityComparer<TKey> mk_KeyComparer;

        public k_ListDictionary()
        {
            mk_KeyComparer = EqualityComparer<TKey>.Default;
        }

        public k_ListDictionary(int ai_Capacity) : base(ai_Capacity)
        {
            mk_KeyComparer = EqualityComparer<TKey>.Default;
        }

        public k_ListDictionary(int ai_Capacity, IEqualityComparer<TKey> ak_KeyComparer) : base(ai_Capacity)
        {
            // A null comparer falls back to the default one, so the scans never call through null.
            mk_KeyComparer = ak_KeyComparer ?? EqualityComparer<TKey>.Default;
        }

        public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> ak_Items)
        {
            // Each pair goes through the inherited List Add, so pairs are appended without the key
            // scan done by Add(key, value).
            foreach(var item in ak_Items)
                Add(item);
        }

        public void Add(TKey ak_Key, TValue ak_Value)
        {
            // Scans all pairs before appending, so adding to n pairs costs n comparisons; a
            // matching key throws and leaves the list unchanged.
            for(int i=0;i!=Count;i++)
                if(mk_KeyComparer.Equals(this[i].Key, ak_Key))
                    throw new ArgumentException("Duplicate key found");
            base.Add(new KeyValuePair<TKey, TValue>(ak_Key, ak_Value));
        }

        public bool ContainsKey(TKey ak_Key)
        {
            for(int i=0;i!=Count;i++)
                if(mk_KeyComparer.Equals(this[i].Key, ak_Key))
                    return true;
            return false;
        }

        public ICollection<TKey> Keys
        {
            get
            {
                // Builds a new array in list order, so later changes to the dictionary do not show
                // in the returned collection.
                var coll = new TKey[Count];
                for(int i=0;i!=coll.Length;i++)
                    coll[i] = this[i].Key;
                return coll;
            }
        }

        public bool Remove(TKey ak_Key)
        {
            for(int i=0;i!=Count;i++)
                if(mk_KeyComparer.Equals(this[i].Key, ak_Key))
                {
                    // Only the first pair with a matching key is removed; the pairs after it shift
                    // down one index.
                    RemoveAt(i);
                    return true;
                }
            return false;
        }

        public bool TryGetValue(TKey ak_Key, out TValue ak_Value)
        {
            for(int i=0;i!=Count;i++)
                if(mk_KeyComparer.Equals(this[i].Key, ak_Key))
                {
                    ak_Value = this[i].Value;
                    return true;
                }
            ak_Value = default(TValue);
            return false;
        }

        public ICollection<TValue> Values
        {
            get
            {
                var coll = new TValue[Count];
                for(int i=0;i!=coll.Length;i++)
                    coll[i] = this[i].Value;
                return coll;
            }
        }

        public TValue this[TKey ak_Key]
        {
            get
            {
                for(int i=0;i!=Count;i++)
                    if(mk_KeyComparer.Equals(this[i].Key, ak_Key))
                        return this[i].Value;
                throw new KeyNotFoundException();
            }
            set
            {
                for(int i=0;i!=Count;i++)
                    if(mk_KeyComparer.Equals(this[i].Key, ak_Key))
                    {
                        // Replaces the pair at the same index, so the key keeps its position; e.g.
                        // with pairs (a,1),(b,2), setting [a]=5 gives (a,5),(b,2).
                        this[i] = new KeyValuePair<TKey, TValue>(ak_Key, value);
                        return;
                    }
                // No key matched, so the new pair goes to the end, as with Add.
                base.Add(new KeyValuePair<TKey, TValue>(ak_Key, value));
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> ak_Item)
        {
            for(int i=0;i!=Count;i++)
                if(mk_KeyComparer.Equals(this[i].Key, ak_Item.Key))
                    if(Equals(this[i].Value, ak_Item.Value))
                        return true;
            return false;
        }

        public bool Remove(KeyValuePair<TKey, TValue> ak_Item)
        {
            for(int i=0;i!=Count;i++)
                if(mk_KeyComparer.Equals(this[i].Key, ak_Item.Key))
                    if(Equals(this[i].Value, ak_Item.Value))
                    {
                        RemoveAt(i);
                        return true;
                    }
            return false;
        }
    }
}
