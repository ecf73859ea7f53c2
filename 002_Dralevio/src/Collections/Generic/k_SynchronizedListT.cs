/*
 * Wraps an IList and makes each single list call under a lock taken on that list object, so calls
 * through this wrapper run one at a time. A sequence of calls, such as Contains followed by Add,
 * is not atomic as a whole. Enumeration and IsReadOnly go to the inner list without the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Collections.Generic
{
    [Serializable, DebuggerDisplay("Count = {Count}")]
    public class k_SynchronizedListT<T> : IList<T>
    {
        /// <summary>
        /// Also serves as the lock object, so any other code locking on the same list shares this
        /// lock.
        /// </summary>
        private IList<T> mk_Items;

        public k_SynchronizedListT()
        {
            mk_Items = new List<T>();
        }
        public k_SynchronizedListT(IList<T> ak_Items)
        {
            // Kept by reference: code holding the same list can still change it without taking the
            // lock.
            mk_Items = ak_Items;
        }

        public k_SynchronizedListT(IEnumerable<T> ak_Items)
        {
            // Copies the sequence into a new list; a List<T> argument binds to the IList
            // constructor instead and is wrapped, not copied.
            mk_Items = new List<T>(ak_Items);
        }

        public int IndexOf(T ak_Value)
        {
            lock(mk_Items)
                return mk_Items.IndexOf(ak_Value);
        }

        public void Insert(int ai_Index, T ak_Value)
        {
            lock(mk_Items)
                mk_Items.Insert(ai_Index, ak_Value);
        }

        public void RemoveAt(int ai_Index)
        {
            lock(mk_Items)
                mk_Items.RemoveAt(ai_Index);
        }

        public T this[int ai_Index]
        {
            get
            {
                lock(mk_Items)
                    return mk_Items[ai_Index];
            }
            set
            {
                lock(mk_Items)
                    mk_Items[ai_Index] = value;
            }
        }


        public void Add(T ak_Value)
        {
            lock(mk_Items)
                mk_Items.Add(ak_Value);            
        }
        public void Clear()
        {
            lock(mk_Items)
                mk_Items.Clear();
        }
        public bool Contains(T ak_Value)
        {
            lock(mk_Items)
                return mk_Items.Contains(ak_Value);
        }
        public void CopyTo(T[] ak_Array, int ai_ArrayIndex)
        {
            lock(mk_Items)
                mk_Items.CopyTo(ak_Array, ai_ArrayIndex);
        }
        public int Count
        {
            get 
            {
                lock(mk_Items)
                    return mk_Items.Count;
            }
        }
        public bool IsReadOnly
        {
            get {return mk_Items.IsReadOnly;}
        }
        public bool Remove(T ak_Value)
        {
            lock(mk_Items)
                return mk_Items.Remove(ak_Value);            
        }

        public IEnumerator<T> GetEnumerator()
        {
            // No lock is taken here, so iteration runs against the live inner list while other
            // threads may call the locked members.
            return mk_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
