/*
 * Chains several service locators. A lookup is answered by the first one, in list order, that
 * returns a non-null service, so earlier locators shadow later ones for the same type. Locators
 * can be added or removed after construction; the list is changed without any lock.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Components
{
  public class k_NestedServiceLocator : IServiceLocator
  {
    //------------------------------------------------------------------------------------------------
    // Data Members
    //------------------------------------------------------------------------------------------------

    readonly List<IServiceLocator> mk_ServiceLocators;
    
    //------------------------------------------------------------------------------------------------
    // Constructor
    //------------------------------------------------------------------------------------------------

    public k_NestedServiceLocator ()
    {
      mk_ServiceLocators = new List <IServiceLocator> ();
    }

    //------------------------------------------------------------------------------------------------

    public k_NestedServiceLocator (IServiceLocator lk_ServiceLocator)
    {
      mk_ServiceLocators = new List <IServiceLocator> ();
      mk_ServiceLocators.Add (lk_ServiceLocator);
    }

    //------------------------------------------------------------------------------------------------

    public k_NestedServiceLocator (IEnumerable <IServiceLocator> lk_ServiceLocators)
    {
      // The sequence is copied into a new list, so later changes to the caller's collection do not
      // affect this locator.
      mk_ServiceLocators = new List <IServiceLocator> (lk_ServiceLocators);
    }

    //------------------------------------------------------------------------------------------------
    // Public Methods
    //------------------------------------------------------------------------------------------------

    public void AddServiceLocator (IServiceLocator lk_ServiceLocator)
    {
      // Appended at the end, so the new locator is consulted after all existing ones.
      mk_ServiceLocators.Add (lk_ServiceLocator);
    }

    //------------------------------------------------------------------------------------------------

    public bool RemoveServiceLocator(IServiceLocator lk_ServiceLocator)
    {
      // Removes only the first matching entry and reports whether one was found.
      return mk_ServiceLocators.Remove(lk_ServiceLocator);
    }

    //------------------------------------------------------------------------------------------------

    public object FindService (Type ak_Type)
    {
      foreach (var lk_ServiceLocator in mk_ServiceLocators)
      {
        var lk_Service = lk_ServiceLocator.FindService (ak_Type);

        if (lk_Service != null)
        {
          return lk_Service;
        }
      }
      // Null when no locator has the service, including when the list is empty.
      return null;
    }

    //------------------------------------------------------------------------------------------------
  }
}
