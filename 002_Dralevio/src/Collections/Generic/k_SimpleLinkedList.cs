using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Collections.Generic
{
    /// As simple as implementation of linked list as possible:
    /// - No fancy traverse behaviors.
    /// - No node sorting after insert operation. 
    /// - No other operations that may be seen as obviuos according to MSDN but is still missing.
    /// Nothing fancy or clever at all.
    [Serializable, DebuggerDisplay("Count = {Count}")]
    public class k_SimpleLinkedList<T> : ICollection<T>
    {
        public class k_Node
        {
            public T Value;
            public k_Node Next;

            public k_Node(T ak_Value)
            {
                Value = ak_Value;
            }

            public override string ToString()
            {
                // Throws NullReferenceException when Value is null.
                return "[" + Value.ToString() + "]";
            }                
        }

        /// <summary>
        /// Must stay equal to the number of nodes reachable from mk_Head. Every path that changes
        /// the chain must also update this count.
        /// </summary>
        private int mi_Count;

        private k_Node mk_Head;

        public k_SimpleLinkedList() {}

        public k_SimpleLinkedList(IEnumerable<T> ak_Values)
        {
            if(ak_Values == null)
                throw new ArgumentNullException("ak_Values");
            
            // The enumerator is never disposed.
            var enumerator = ak_Values.GetEnumerator();
            // empty ak_Values, empty k_SimpleLinkedList instance
            if(false == enumerator.MoveNext())
                return;

            mk_Head = new k_Node(enumerator.Current);
            mi_Count++;
            k_Node node = mk_Head;
            while(enumerator.MoveNext())
            {
                node.Next = new k_Node(enumerator.Current);
                node = node.Next;
                mi_Count++;
            }
        }

        /// Searches for equal by Equals() method and returns null if not found
        public k_Node FindNode(T ak_Item)
        {
            for(k_Node node = mk_Head; node != null; node = node.Next)
                if(Equals(node.Value, ak_Item))
                    return node;
            return null;
        }

        /// Seeks [from start] until ak_Func returns true. Then this node is returned
        public k_Node FindNode(Predicate<T> ak_Func)
        {
            for(k_Node node = mk_Head; node != null; node = node.Next)
                if(ak_Func(node.Value))
                    return node;
            return null;
        }

        /// O(n) Returns last node current for the structure or null when the list is empty
        internal k_Node Tail
        {
            get
            {
                for(k_Node node = mk_Head; node != null; node = node.Next)
                    if(node.Next == null)
                        return node;
                return null;
            }
        }

        /// O(n) worst case. Appends item to the end of the lis
        public void Add(T ak_Item)
        {
            var newNode = new k_Node(ak_Item);
            if(mk_Head == null)            
                mk_Head = newNode;            
            else
                Tail.Next = newNode;
            mi_Count++;
        }

        public void Clear()
        {
            mk_Head = null;
            mi_Count = 0;
        }

        public bool Contains(T ak_Item)
        {
            for(k_Node node = mk_Head; node != null; node = node.Next)
                if(Equals(node.Value, ak_Item))
                    return true;
            return false;
        }

        /// <summary>
        /// Stops quietly when the array is full, without throwing, so extra items are dropped.
        /// ai_ArrayIndex is not validated.
        /// </summary>
        public void CopyTo(T[] ak_Array, int ai_ArrayIndex)
        {
            for(k_Node node = mk_Head; node != null && ai_ArrayIndex != ak_Array.Length; node = node.Next)
                ak_Array[ai_ArrayIndex++] = node.Value;
        }

        public int Count
        {
            get {return mi_Count;}
        }

        public bool IsReadOnly
        {
            get {return false;}
        }

        /// <summary>
        /// Removes only the first match, found with object.Equals.
        /// </summary>
        public bool Remove(T ak_Item)
        {
            var node = mk_Head;
            k_Node prevNode = null;
            for(; node != null; node = node.Next)
                if(Equals(node.Value, ak_Item))
                {
                    if(prevNode != null)                    
                        prevNode.Next = node.Next;                    
                    else
                        mk_Head = node.Next;
                    mi_Count--;
                    return true;
                }
                else
                    prevNode = node;
            return false;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new k_Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new k_Enumerator(this);
        }

        /// <summary>
        /// Has no version check, so changing the list during enumeration gives no error; the walk
        /// just follows the current Next links.
        /// </summary>
        private class k_Enumerator : IEnumerator<T>
        {
            k_Node mk_Node = null;
            bool mb_Started;
            k_SimpleLinkedList<T> mk_List;

            internal k_Enumerator(k_SimpleLinkedList<T> ak_List)
            {
                mk_List = ak_List;
            }

            public T Current
            {
                get
                {
                    if(mk_Node == null)
                        throw new InvalidOperationException("The list enumerator is positioned before the first element of the collection or after the last element.");
                    return mk_Node.Value;
                }
            }

            public void Dispose()
            {
                mk_Node = null;
                mk_List = null;
            }

            object IEnumerator.Current
            {
                get {return Current;}
            }

            /// <summary>
            /// The first call moves to the head. After the end is reached, the walk stays finished.
            /// </summary>
            public bool MoveNext()
            {
                if(!mb_Started)
                    mk_Node = mk_List.mk_Head;
                else if(mk_Node != null)
                    mk_Node = mk_Node.Next;
                mb_Started = true;
                return mk_Node != null;
            }

            public void Reset()
            {
                mk_Node = null;
                mb_Started = false;
            }
        }
    }
}
