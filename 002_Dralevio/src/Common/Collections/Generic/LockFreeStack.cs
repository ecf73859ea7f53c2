/*
 * Keeps a singly linked list behind a permanent sentinel node, so the first real element is always
 * head.Next. Push and Pop retry an Interlocked compare-exchange on head.Next until no other thread
 * changed it between the read and the swap. PushLast walks to the tail and retries a swap of the
 * tail's null Next. All other members walk or relink nodes with plain reads and writes.
 * Enumeration follows live Next links as it advances, so it sees whatever state the list is in at
 * each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Dralevio.Common.Collections.Generic
{
  //------------------------------------------------------------------------------------------------
  // Stack that does not employ locks. Push and Pop are atomic on the first item in the
  // collection (stack.Peek). PushLast appends atomically onto the node it finds last, but an item
  // appended onto a node that another thread pops at that moment is lost.
  //
  // Indexed access, Insert, RemoveAt and Remove are not atomic; while they run, other threads
  // may see a state where 'this[0]' and 'this[1]' are stale.
  // For atomic behaviors as collections (if required), your application should use locks.
  //------------------------------------------------------------------------------------------------
  public class LockFreeStack<T>
  {
    //------------------------------------------------------------------------------------------------

    private sealed class Node
    {
      /// <summary>
      /// A null Next marks the tail; a null Next on the sentinel means the stack is empty.
      /// </summary>
      public Node Next;
      public T Item;

      public Node (T item)
      {
        Item = item;
      }

    }

    //------------------------------------------------------------------------------------------------

    private Node head;

    //------------------------------------------------------------------------------------------------

    private static bool CAS (ref Node location, Node comparand, Node newValue)
    {
      // Interlocked.CompareExchange returns the value held before the call, so reference equality
      // with the comparand means the swap took place.
      return object.ReferenceEquals(comparand, Interlocked.CompareExchange(ref location, newValue, comparand));
    }
    
    //------------------------------------------------------------------------------------------------

    public LockFreeStack ()
    {
      // With a sentinel, Push, Pop, Insert and Remove treat the first element like any other by
      // rewriting head.Next; head itself is never reassigned after this.
      head = new Node(default(T));
    }
    
    //------------------------------------------------------------------------------------------------

    public void Push (T item)
    {
      var node = new Node (item);
      do
      {
        // The current first node is reloaded on every try, so after a failed swap the new node is
        // linked in front of whatever another thread's Push or Pop left first.
        node.Next = head.Next;
      }
      while (!CAS (ref head.Next, node.Next, node));
    }
        
    //------------------------------------------------------------------------------------------------

    public void PushLast(T item)
    {
      // Appends at the end: swaps the last node's null Next for the new node, walking on when
      // another thread appended first. Next is read once per step, so a concurrent Pop cannot
      // make the walk step onto null.
      var node = new Node(item);
      // Starting at the sentinel lets an empty stack receive the item directly on head.Next.
      var last = head;
      Node next;
      do
      {
        // After a failed swap the inner loop resumes from the node reached so far, not from head,
        // and so continues past whatever another thread appended.
        while ((next = last.Next) != null)
        {
          last = next;
        }
      } while (!CAS(ref last.Next, null, node));
    }
    
    //------------------------------------------------------------------------------------------------

    public T Pop ()
    {
      Node cur;
      do
      {
        // Example: with A then B, the swap turns head.Next from A into B only if head.Next is
        // still A; otherwise the loop rereads and tries again.
        cur = head.Next;
        if (cur == null)
        {
          // An empty stack yields default(T), which cannot be told apart from a stored default
          // value.
          return default (T);
        }
      }
      while (!CAS (ref head.Next, cur, cur.Next));
      return cur.Item;
    }

    //------------------------------------------------------------------------------------------------

    public T Peek()
    {
      // A single read of head.Next, so the result is the element that was first at that moment, or
      // default(T) when empty.
      var cur = head.Next;
      if (cur == null)
      {
        return default (T);
      }
      return cur.Item;
    }

    //------------------------------------------------------------------------------------------------

    public bool IsEmpty
    {
      get
      {
        return head.Next == null;
      }
    }

    //------------------------------------------------------------------------------------------------

    public int IndexOf(T item)
    {
      // Counts from zero at the first element and compares with object.Equals, so null matches
      // null. Example: pushing A, B, C gives C, B, A, and IndexOf(A) is 2.
      var cur = head.Next;
      var i = 0;
      while (cur != null && !object.Equals(cur.Item, item))
      {
        cur = cur.Next;
        i++;
      }
      return (cur == null) ? -1 : i;
    }

    //------------------------------------------------------------------------------------------------

    public void Insert(int index, T item)
    {
      var prev = head;
      var cur  = head.Next;

      // prev stays one node behind cur. An index equal to Count is accepted and appends: the loop
      // ends with cur null and index zero.
      while (index != 0 && cur != null)
      {
        prev = cur;
        index--;
        cur = cur.Next;
      }

      if (cur == null && index != 0)
      {
        // Reached only for an index greater than Count, or a negative one, which runs off the end
        // with index still nonzero.
        throw new IndexOutOfRangeException();
      }

      var entry = new Node (item);
    
      entry.Next = cur;
      prev.Next = entry;
      // Unlike Push and Pop, this is not atomic: a thread reading elements from head.Next
      // may or may not see this item
    }

    //------------------------------------------------------------------------------------------------

    public void RemoveAt(int index)
    {
      if (index == 0){
        // Index 0 goes through Pop, so the first element is unlinked atomically; on an empty stack
        // this returns without throwing.
        Pop ();
        return;
      } 

      var prev = head;
      var cur  = head.Next;

      while (index != 0 && cur != null)
      {
        prev = cur;
        index--;
        cur = cur.Next;
      }

      if (cur == null)
      {
        // Unlike Insert, an index equal to Count throws here, because there is no node at that
        // position to unlink.
        throw new IndexOutOfRangeException();
      }

      prev.Next = cur.Next;
    }

    //------------------------------------------------------------------------------------------------

    public T this[int index]
    {
      get
      {
        var cur = head.Next;

        // Example: with C, B, A, this[1] takes one step and returns B. A negative index walks past
        // the tail and throws.
        while (index != 0 && cur != null)
        {
          index--;
          cur = cur.Next;
        }
        
        if (cur == null)
        {
          throw new IndexOutOfRangeException();
        }

        return cur.Item;
      }

      set
      {
        var cur = head.Next;
        
        while (index != 0 && cur != null)
        {
          index--;
          cur = cur.Next;
        }
        
        if (cur == null)
        {
          throw new IndexOutOfRangeException();
        }
        
        // The Item is replaced in place without relinking, so the node keeps its position.
        cur.Item = value;
      }
    }

    //------------------------------------------------------------------------------------------------

    public void Add(T item)
    {
      // Appends at the tail, whereas Push adds at the front, so Add and Push place items at
      // opposite ends.
      PushLast (item);
    }

    //------------------------------------------------------------------------------------------------

    public void Clear()
    {
      // One write drops the whole chain; a thread already walking it keeps following the old
      // nodes' Next links.
      head.Next = null;
    }

    //------------------------------------------------------------------------------------------------

    public bool Contains(T item)
    {
      for (var cur = head.Next; cur != null; cur = cur.Next)
      {
        if (object.Equals (cur.Item, item))
        {
          return true;
        }
      }
      return false;
    }

    //------------------------------------------------------------------------------------------------

    public int Count
    {
      get
      {
        // Walks the whole list on every call, so the cost grows with the length. Under concurrent
        // changes the result can differ from what a later walk finds.
        var count = 0;
        for (var cur = head.Next; cur != null; cur = cur.Next)
        {
          count++;
        }
        return count;
      }
    }

    //------------------------------------------------------------------------------------------------

    public bool IsReadOnly
    {
      get
      {
        return false;
      }
    }
    
    //------------------------------------------------------------------------------------------------

    public bool Remove(T item)
    {
      var prev = head;
      var cur = head.Next;

      // Only the first element equal by object.Equals is unlinked.
      while (cur != null && !object.Equals(cur.Item, item))
      {
        prev = cur;
        cur = cur.Next;
      }

      if (cur==null)
      {
        return false;
      }

      prev.Next = cur.Next;
      return true;
    }

    //------------------------------------------------------------------------------------------------

    public IEnumerator<T> GetEnumerator()
    {
      return new Enumerator(this);
    }
    
    //------------------------------------------------------------------------------------------------
    // Private Classes
    //------------------------------------------------------------------------------------------------

    private class Enumerator : IEnumerator<T>
    {
      //------------------------------------------------------------------------------------------------
      // Locals
      //------------------------------------------------------------------------------------------------

      LockFreeStack<T> coll;
      /// <summary>
      /// Starts at the sentinel rather than the first element, so the first MoveNext lands on
      /// element 0.
      /// </summary>
      Node node;
      
      //------------------------------------------------------------------------------------------------

      public Enumerator(LockFreeStack<T> coll)
      {
        this.coll = coll;
        this.node = coll.head;
      }

      //------------------------------------------------------------------------------------------------
      // IEnumerator Methods
      //------------------------------------------------------------------------------------------------

      public T Current
      {
        get
        {
          // Throws after MoveNext has passed the tail or after Dispose; before the first MoveNext
          // it returns the sentinel's default(T).
          if (node == null)
          {
            throw new InvalidOperationException();
          }
          return node.Item;
        }
      }
      
      //------------------------------------------------------------------------------------------------

      public void Dispose()
      {
        // After this, MoveNext returns false and Current throws.
        coll = null;
        node = null;
      }

      //------------------------------------------------------------------------------------------------

      object IEnumerator.Current
      {
        get
        {
          return Current;
        }
      }

      //------------------------------------------------------------------------------------------------

      public bool MoveNext()
      {
        if (node == null)
        {
          return false;
        }
        // The live Next link is followed. Items pushed at the front after enumeration starts are
        // not seen; items appended at the tail may be.
        node = node.Next;
        return node != null;
      }

      //------------------------------------------------------------------------------------------------

      public void Reset()
      {
        node = coll.head;
      }
    }
  }
}
