/*
 * Maps each interface type to one service object in a dictionary. Every read and write happens
 * while holding a lock on that dictionary. The table is also an IServiceLocator, so it can be
 * passed to code that only looks services up.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Components
{
  public class k_GlobalServiceTable : IGlobalServiceTable, IServiceLocator
  {
    //------------------------------------------------------------------------------------------------
    // Data Members
    //------------------------------------------------------------------------------------------------
    
    readonly IDictionary <Type, object> mk_Dictionary;
  
    //------------------------------------------------------------------------------------------------
    // Constructor
    //------------------------------------------------------------------------------------------------
    
    public k_GlobalServiceTable ()
    {
      mk_Dictionary = new Dictionary <Type, object> ();
    }

    //------------------------------------------------------------------------------------------------

    public k_GlobalServiceTable (int ai_Capacity)
    {
      mk_Dictionary = new Dictionary <Type, object> (ai_Capacity);
    }

    //------------------------------------------------------------------------------------------------
    // Register Methods
    //------------------------------------------------------------------------------------------------

    public bool TryRegisterService (object ak_Service, Type ak_InterfaceType)
    {      
      // Both arguments are checked before locking, so a null throws even when the type is already
      // registered.
      if (ak_Service == null) { throw new ArgumentNullException ("ak_Service"); }
      if (ak_InterfaceType == null) { throw new ArgumentNullException ("ak_InterfaceType"); }

      lock (mk_Dictionary)
      {
        // The check and the Add run under one lock, so when two threads register the same type
        // only the first adds. The later call returns false and the earlier service stays in
        // place.
        if (!mk_Dictionary.ContainsKey (ak_InterfaceType))
        {
          mk_Dictionary.Add (ak_InterfaceType, ak_Service);
          return true;
        }
      }

      return false;
    }

    //------------------------------------------------------------------------------------------------
    // Register Methods
    //------------------------------------------------------------------------------------------------

    public void RegisterService (object ak_Service, Type ak_InterfaceType)
    {
      if (ak_Service == null) { throw new ArgumentNullException ("ak_Service"); }
      if (ak_InterfaceType == null) { throw new ArgumentNullException ("ak_InterfaceType"); }

      lock (mk_Dictionary)
      {
        // Dictionary.Add throws ArgumentException when the type is already registered, so a
        // duplicate is reported by exception here instead of by a false result.
        mk_Dictionary.Add (ak_InterfaceType, ak_Service);
      }
    }

    //------------------------------------------------------------------------------------------------
    // Unregister Methods
    //------------------------------------------------------------------------------------------------

    public bool UnregisterService (object ak_Service, Type ak_InterfaceType)
    {
      if (ak_Service == null) { throw new ArgumentNullException ("ak_Service"); }
      if (ak_InterfaceType == null) { throw new ArgumentNullException ("ak_InterfaceType"); }

      lock (mk_Dictionary)
      {
        // Removing the key/value pair through the dictionary's collection interface succeeds only
        // when the registered object equals ak_Service, so a different service registered under
        // the same type is left in place.
        return mk_Dictionary.Remove (new KeyValuePair <Type, object> (ak_InterfaceType, ak_Service));
      }
    }

    //------------------------------------------------------------------------------------------------
    // Find Methods
    //------------------------------------------------------------------------------------------------
    
    public object FindService (Type ak_InterfaceType)
    {
      object lk_Service;
      lock (mk_Dictionary)
      {
        // TryGetValue leaves lk_Service null when the type is absent, which callers read as not
        // found. A null type throws from the dictionary, since this method has no argument checks.
        mk_Dictionary.TryGetValue (ak_InterfaceType, out lk_Service);
      }
      return lk_Service;
    }
    
    //------------------------------------------------------------------------------------------------
  }
}
