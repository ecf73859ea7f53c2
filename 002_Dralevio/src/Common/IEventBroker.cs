/*
 * Dispatches named events to subscribed handlers. Subscribers are either classic EventHandler
 * delegates or typed Action delegates with one to seven arguments, and each can be given a
 * priority and an asynchronous flag. Handlers are removed by event name and delegate, and events
 * are raised through FireEvent or FireEventT.
 */
using System;



namespace Dralevio.Common
{



public interface IEventBroker
{
void AddHandler(string eventName, EventHandler handler);
/// <summary>
/// The short AddHandler overload omits priority and isAsynchronous; e_EventHandlerPriority runs
/// from Lowest 0 to Highest 400 in steps of 100.
/// </summary>
void AddHandler(string eventName, EventHandler handler, e_EventHandlerPriority priority, bool isAsynchronous);
/// <summary>
/// Each AddHandlerT arity comes as a pair, with and without the priority and asynchronous options,
/// like AddHandler.
/// </summary>
void AddHandlerT<T> (string eventName, Action<T> handler);
void AddHandlerT<T> (string eventName, Action<T> handler, e_EventHandlerPriority priority, bool isAsynchronous);
void AddHandlerT<T1, T2> (string eventName, Action<T1, T2> handler);
void AddHandlerT<T1, T2> (string eventName, Action<T1, T2> handler, e_EventHandlerPriority priority, bool isAsynchronous);
void AddHandlerT<T1, T2, T3> (string eventName, Action<T1, T2, T3> handler);
void AddHandlerT<T1, T2, T3> (string eventName, Action<T1, T2, T3> handler, e_EventHandlerPriority priority, bool isAsynchronous);
void AddHandlerT<T1, T2, T3, T4> (string eventName, Action<T1, T2, T3, T4> handler);
void AddHandlerT<T1, T2, T3, T4> (string eventName, Action<T1, T2, T3, T4> handler, e_EventHandlerPriority priority, bool isAsynchronous);
void AddHandlerT<T1, T2, T3, T4, T5> (string eventName, Action<T1, T2, T3, T4, T5> handler);
void AddHandlerT<T1, T2, T3, T4, T5> (string eventName, Action<T1, T2, T3, T4, T5> handler, e_EventHandlerPriority priority, bool isAsynchronous);
void AddHandlerT<T1, T2, T3, T4, T5, T6> (string eventName, Action<T1, T2, T3, T4, T5, T6> handler);
void AddHandlerT<T1, T2, T3, T4, T5, T6> (string eventName, Action<T1, T2, T3, T4, T5, T6> handler, e_EventHandlerPriority priority, bool isAsynchronous);
void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler);
void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler, e_EventHandlerPriority priority, bool isAsynchronous);
/// <summary>
/// Removal takes only the event name and the delegate, so priority and asynchronous settings are
/// not part of what selects the subscription to remove.
/// </summary>
void RemoveHandler(string eventName, EventHandler handler);
void RemoveHandlerT<T> (string eventName, Action<T> handler);
void RemoveHandlerT<T1, T2> (string eventName, Action<T1, T2> handler);
void RemoveHandlerT<T1, T2, T3> (string eventName, Action<T1, T2, T3> handler);
void RemoveHandlerT<T1, T2, T3, T4> (string eventName, Action<T1, T2, T3, T4> handler);
void RemoveHandlerT<T1, T2, T3, T4, T5> (string eventName, Action<T1, T2, T3, T4, T5> handler);
void RemoveHandlerT<T1, T2, T3, T4, T5, T6> (string eventName, Action<T1, T2, T3, T4, T5, T6> handler);
void RemoveHandlerT<T1, T2, T3, T4, T5, T6, T7> (string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler);
/// <summary>
/// FireEvent passes a sender and EventArgs in the EventHandler shape; the FireEventT overloads pass
/// one to seven typed values with no sender.
/// </summary>
void FireEvent(string eventName, object sender, EventArgs eventArgs);
void FireEventT<T> (string eventName, T value);
void FireEventT<T1, T2> (string eventName, T1 value1, T2 value2);
void FireEventT<T1, T2, T3> (string eventName, T1 value1, T2 value2, T3 value3);
void FireEventT<T1, T2, T3, T4> (string eventName, T1 value1, T2 value2, T3 value3, T4 value4);
void FireEventT<T1, T2, T3, T4, T5> (string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5);
void FireEventT<T1, T2, T3, T4, T5, T6> (string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6);
/// <summary>
/// Seven values is the largest arity that any Add, Remove or Fire overload offers.
/// </summary>
void FireEventT<T1, T2, T3, T4, T5, T6, T7>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7);
} // interface IEventBroker



} // namespace Dralevio.Common
