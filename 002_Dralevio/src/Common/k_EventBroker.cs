/*
 * Keeps, for each event name, a list of entries sorted from highest to lowest priority, each entry
 * holding one multicast delegate for a single priority value plus a sync or async flag. Every Add
 * and Remove overload funnels into AddDelegate or RemoveDelegate, which copy the list, edit the
 * copy and store it back, so a Fire method iterating the old list is not disturbed. The Fire
 * overloads look the name up, cast each entry's delegate to the EventHandler or Action type of
 * their own arity, and invoke it, so all handlers under one name must share one delegate type.
 */
namespace Dralevio.Common
{
    using System;
    using System.Collections.Generic;

    public class k_EventBroker : IEventBroker
    {
        /// <summary>
        /// Maps an event name to its entries, ordered by descending Priority. A stored list is
        /// treated as read-only once published; edits go into a fresh list that replaces it.
        /// </summary>
        private readonly Dictionary<String, List<EventEntry>> _events;

        #region Constructor

        public k_EventBroker()
        {
            _events = new Dictionary<String, List<EventEntry>>();
        }

        #endregion
        #region Private methods

        private void AddDelegate(String eventName, Delegate handler, e_EventHandlerPriority priority, Boolean isAsynchronous)
        {
            // An asynchronous handler is stored at its enum value plus 50, so it sorts ahead of
            // synchronous entries of the same enum value and lands in a separate entry. The result
            // is narrowed to Int16.
            var entryPriority = (Int16)(isAsynchronous ? priority + 50 : priority);
            if (_events.TryGetValue(eventName, out var eventList))
            {
                // Finds the first entry of strictly lower priority, and the new handler goes just
                // before it. Example: with priorities [70, 20, 10], a new 20 gives index 2, and
                // entry 1 also has 20, so the handler is combined into it. When no entry is lower,
                // the result is -1, which means append at the end.
                var insertIndex = eventList.FindIndex(eventEntry => eventEntry.Priority < entryPriority);
                if (insertIndex == -1)
                    insertIndex = eventList.Count;

                // If an entry of the same priority sits just before the insertion point, the
                // handler is appended to its delegate. This keeps one entry per priority and runs
                // same-priority handlers in the order they were added.
                // A list is never changed while it may be fired: an insertion or a combined entry
                // goes into a copy.
                eventList = new List<EventEntry>(eventList);
                _events[eventName] = eventList;
                // The index 0 test stops the look-behind from reading position -1 when the new
                // handler outranks every entry.
                if (insertIndex == 0 || eventList[insertIndex - 1].Priority != entryPriority)
                    eventList.Insert(insertIndex, new EventEntry(handler, entryPriority, isAsynchronous));
                else
                    eventList[insertIndex - 1] = new EventEntry(Delegate.Combine(eventList[insertIndex - 1].Handler, handler), entryPriority, isAsynchronous);
            }
            else
            {
                eventList = new List<EventEntry> { new EventEntry(handler, entryPriority, isAsynchronous) };
                _events.Add(eventName, eventList);
            }
        }

        /// <summary>
        /// Takes the handler out of every entry of the event, whatever its priority, so the caller
        /// need not know the priority it was added with. An unknown name is a no-op.
        /// </summary>
        private void RemoveDelegate(String eventName, Delegate handler)
        {
            if (!_events.TryGetValue(eventName, out var eventList))
                return;

            // Entries are replaced or removed in a copy, so a fire that is iterating the old list
            // goes on over the handlers it started with.
            eventList = new List<EventEntry>(eventList);
            _events[eventName] = eventList;
            for (var i = 0; i < eventList.Count; i++)
            {
                var eventEntry = eventList[i];
                // Delegate.Remove drops the last occurrence of the handler from this entry and
                // returns the entry's delegate unchanged when the handler is absent. It returns
                // null when nothing is left. A handler added twice at the same priority therefore
                // needs two removals.
                var remainingHandler = Delegate.Remove(eventEntry.Handler, handler);
                if (remainingHandler == null)
                    eventList.RemoveAt(i--);
                else
                    eventList[i] = new EventEntry(remainingHandler, eventEntry.Priority, eventEntry.Asynchronous);
            }

            // A name with no entries left is dropped, so firing it returns at once.
            if (eventList.Count == 0)
                _events.Remove(eventName);
        }

        /// <summary>
        /// Immutable pairing of a delegate with its stored priority and async flag. Changes build a
        /// new entry, so lists already being fired keep seeing the old one.
        /// </summary>
        private class EventEntry
        {
            internal readonly Delegate Handler;
            internal readonly Int16 Priority;
            internal readonly Boolean Asynchronous;

            public EventEntry(Delegate handler, Int16 priority, Boolean asynchronous)
            {
                Handler = handler;
                Priority = priority;
                Asynchronous = asynchronous;
            }
        }

        #endregion
        #region IEventBroker Members

        /// <summary>
        /// The short overloads register a synchronous handler at Medium priority.
        /// </summary>
        public void AddHandler(String eventName, EventHandler handler)
        {
            AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);
        }

        public void AddHandler(String eventName, EventHandler handler, e_EventHandlerPriority priority, Boolean isAsynchronous)
        {
            AddDelegate(eventName, handler, priority, isAsynchronous);
        }

        /// <summary>
        /// The generic overloads differ only in the delegate type they accept. The event name alone
        /// selects the list, so Fire must later be called with the same arity and type arguments.
        /// </summary>
        public void AddHandlerT<T>(String eventName, Action<T> handler)
        {
            AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);
        }

        public void AddHandlerT<T>(String eventName, Action<T> handler, e_EventHandlerPriority priority, Boolean isAsynchronous)
        {
            AddDelegate(eventName, handler, priority, isAsynchronous);
        }

        public void AddHandlerT<T1, T2>(String eventName, Action<T1, T2> handler)
        {
            AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);
        }

        public void AddHandlerT<T1, T2>(String eventName, Action<T1, T2> handler, e_EventHandlerPriority priority, Boolean isAsynchronous)
        {
            AddDelegate(eventName, handler, priority, isAsynchronous);
        }

        public void AddHandlerT<T1, T2, T3>(String eventName, Action<T1, T2, T3> handler)
        {
            AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);
        }

        public void AddHandlerT<T1, T2, T3>(String eventName, Action<T1, T2, T3> handler, e_EventHandlerPriority priority, Boolean isAsynchronous)
        {
            AddDelegate(eventName, handler, priority, isAsynchronous);
        }

        public void AddHandlerT<T1, T2, T3, T4>(String eventName, Action<T1, T2, T3, T4> handler)
        {
            AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);
        }

        public void AddHandlerT<T1, T2, T3, T4>(String eventName, Action<T1, T2, T3, T4> handler, e_EventHandlerPriority priority, Boolean isAsynchronous)
        {
            AddDelegate(eventName, handler, priority, isAsynchronous);
        }

        public void AddHandlerT<T1, T2, T3, T4, T5>(String eventName, Action<T1, T2, T3, T4, T5> handler)
        {
            AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);
        }

        public void AddHandlerT<T1, T2, T3, T4, T5>(String eventName, Action<T1, T2, T3, T4, T5> handler, e_EventHandlerPriority priority, Boolean isAsynchronous)
        {
            AddDelegate(eventName, handler, priority, isAsynchronous);
        }

        public void AddHandlerT<T1, T2, T3, T4, T5, T6>(String eventName, Action<T1, T2, T3, T4, T5, T6> handler)
        {
            AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);
        }

        public void AddHandlerT<T1, T2, T3, T4, T5, T6>(String eventName, Action<T1, T2, T3, T4, T5, T6> handler, e_EventHandlerPriority priority, Boolean isAsynchronous)
        {
            AddDelegate(eventName, handler, priority, isAsynchronous);
        }

        public void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(String eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler)
        {
            AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);
        }

        public void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(String eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler, e_EventHandlerPriority priority, Boolean isAsynchronous)
        {
            AddDelegate(eventName, handler, priority, isAsynchronous);
        }

        /// <summary>
        /// Removal matches by delegate equality, so the caller must pass a delegate for the same
        /// method and target that it added.
        /// </summary>
        public void RemoveHandler(String eventName, EventHandler handler)
        {
            RemoveDelegate(eventName, handler);
        }

        public void RemoveHandlerT<T>(String eventName, Action<T> handler)
        {
            RemoveDelegate(eventName, handler);
        }

        public void RemoveHandlerT<T1, T2>(String eventName, Action<T1, T2> handler)
        {
            RemoveDelegate(eventName, handler);
        }

        public void RemoveHandlerT<T1, T2, T3>(String eventName, Action<T1, T2, T3> handler)
        {
            RemoveDelegate(eventName, handler);
        }

        public void RemoveHandlerT<T1, T2, T3, T4>(String eventName, Action<T1, T2, T3, T4> handler)
        {
            RemoveDelegate(eventName, handler);
        }

        public void RemoveHandlerT<T1, T2, T3, T4, T5>(String eventName, Action<T1, T2, T3, T4, T5> handler)
        {
            RemoveDelegate(eventName, handler);
        }

        public void RemoveHandlerT<T1, T2, T3, T4, T5, T6>(String eventName, Action<T1, T2, T3, T4, T5, T6> handler)
        {
            RemoveDelegate(eventName, handler);
        }

        public void RemoveHandlerT<T1, T2, T3, T4, T5, T6, T7>(String eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler)
        {
            RemoveDelegate(eventName, handler);
        }

        /// <summary>
        /// Runs entries highest priority first. Synchronous handlers run on the calling thread, and
        /// an exception from one stops the remaining entries. Adding and removing replace the list
        /// instead of changing it, so a handler may add or remove handlers, itself included, while
        /// the event is fired.
        /// </summary>
        public void FireEvent(String eventName, Object sender, EventArgs eventArgs)
        {
            // An event name that was never registered, or whose handlers were all removed, fires
            // nothing.
            if (!_events.TryGetValue(eventName, out var eventList))
                return;

            // The list reference is read once, so adds and removes made by handlers during this
            // loop take effect from the next fire.
            foreach (var eventEntry in eventList)
            {
                // A synchronous entry runs as one multicast call, so its handlers run in the order
                // they were added. An asynchronous entry is split into single handlers because
                // BeginInvoke needs a delegate with one target. No callback is passed and
                // EndInvoke is not called, so the caller neither waits for those handlers nor sees
                // their exceptions.
                if (!eventEntry.Asynchronous)
                    ((EventHandler)eventEntry.Handler)(sender, eventArgs);
                else
                    foreach (EventHandler handler in eventEntry.Handler.GetInvocationList())
                        handler.BeginInvoke(sender, eventArgs, null, null);
            }
        }

        public void FireEventT<T>(String eventName, T value)
        {
            if (!_events.TryGetValue(eventName, out var eventList))
                return;

            foreach (var eventEntry in eventList)
            {
                // The cast throws InvalidCastException when the name was registered with a
                // delegate type that cannot be cast to Action<T>, and by then any earlier entries
                // have already run.
                if (!eventEntry.Asynchronous)
                    ((Action<T>)eventEntry.Handler)(value);
                else
                    foreach (Action<T> handler in eventEntry.Handler.GetInvocationList())
                        handler.BeginInvoke(value, null, null);
            }
        }

        /// <summary>
        /// As in the one-value form, entries run in descending priority, and the cast needs
        /// Action&lt;T1, T2&gt; with the type arguments used when adding.
        /// </summary>
        public void FireEventT<T1, T2>(String eventName, T1 value1, T2 value2)
        {
            if (!_events.TryGetValue(eventName, out var eventList))
                return;

            foreach (var eventEntry in eventList)
            {
                if (!eventEntry.Asynchronous)
                    ((Action<T1, T2>)eventEntry.Handler)(value1, value2);
                else
                    foreach (Action<T1, T2> handler in eventEntry.Handler.GetInvocationList())
                        handler.BeginInvoke(value1, value2, null, null);
            }
        }

        public void FireEventT<T1, T2, T3>(String eventName, T1 value1, T2 value2, T3 value3)
        {
            if (!_events.TryGetValue(eventName, out var eventList))
                return;

            foreach (var eventEntry in eventList)
            {
                if (!eventEntry.Asynchronous)
                    ((Action<T1, T2, T3>)eventEntry.Handler)(value1, value2, value3);
                else
                    foreach (Action<T1, T2, T3> handler in eventEntry.Handler.GetInvocationList())
                        handler.BeginInvoke(value1, value2, value3, null, null);
            }
        }

        public void FireEventT<T1, T2, T3, T4>(String eventName, T1 value1, T2 value2, T3 value3, T4 value4)
        {
            if (!_events.TryGetValue(eventName, out var eventList))
                return;

            foreach (var eventEntry in eventList)
            {
                if (!eventEntry.Asynchronous)
                    ((Action<T1, T2, T3, T4>)eventEntry.Handler)(value1, value2, value3, value4);
                else
                    foreach (Action<T1, T2, T3, T4> handler in eventEntry.Handler.GetInvocationList())
                        handler.BeginInvoke(value1, value2, value3, value4, null, null);
            }
        }

        public void FireEventT<T1, T2, T3, T4, T5>(String eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
        {
            if (!_events.TryGetValue(eventName, out var eventList))
                return;

            foreach (var eventEntry in eventList)
            {
                if (!eventEntry.Asynchronous)
                    ((Action<T1, T2, T3, T4, T5>)eventEntry.Handler)(value1, value2, value3, value4, value5);
                else
                    foreach (Action<T1, T2, T3, T4, T5> handler in eventEntry.Handler.GetInvocationList())
                        handler.BeginInvoke(value1, value2, value3, value4, value5, null, null);
            }
        }

        public void FireEventT<T1, T2, T3, T4, T5, T6>(String eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6)
        {
            if (!_events.TryGetValue(eventName, out var eventList))
                return;

            foreach (var eventEntry in eventList)
            {
                if (!eventEntry.Asynchronous)
                    ((Action<T1, T2, T3, T4, T5, T6>)eventEntry.Handler)(value1, value2, value3, value4, value5, value6);
                else
                    foreach (Action<T1, T2, T3, T4, T5, T6> handler in eventEntry.Handler.GetInvocationList())
                        handler.BeginInvoke(value1, value2, value3, value4, value5, value6, null, null);
            }
        }

        /// <summary>
        /// Seven values is the most that any Add, Remove or Fire overload here accepts.
        /// </summary>
        public void FireEventT<T1, T2, T3, T4, T5, T6, T7>(String eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7)
        {
            if (!_events.TryGetValue(eventName, out var eventList))
                return;

            foreach (var eventEntry in eventList)
            {
                if (!eventEntry.Asynchronous)
                    ((Action<T1, T2, T3, T4, T5, T6, T7>)eventEntry.Handler)(value1, value2, value3, value4, value5, value6, value7);
                else
                    foreach (Action<T1, T2, T3, T4, T5, T6, T7> handler in eventEntry.Handler.GetInvocationList())
                        handler.BeginInvoke(value1, value2, value3, value4, value5, value6, value7, null, null);
            }
        }

        #endregion
    }
}
