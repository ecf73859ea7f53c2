using System;
using System.Collections.Generic;

//--------------------------------------------------------------------------------------------------

namespace Dralevio.Common.Components
{
  /// <summary>
  /// Base of configured components: keeps the locator and the arguments as TSettings, registers
  /// services in the global service table, remembers them, and answers FindService for them.
  /// </summary>
  public abstract class k_Component <TSettings> : IComponent
    where TSettings : class
  {
    //------------------------------------------------------------------------------------------------
    // Data Members
    //------------------------------------------------------------------------------------------------

    protected IServiceLocator mk_SvLocator;
    protected TSettings mk_Settings;
    readonly Dictionary <Type, object> mk_Services = new Dictionary <Type, object> ();

    //------------------------------------------------------------------------------------------------
    // Component Methods
    //------------------------------------------------------------------------------------------------

    public virtual void Initialize (IServiceLocator ak_SvLocator, object ak_Arguments)
    {
      mk_SvLocator = ak_SvLocator;
      mk_Settings = ak_Arguments as TSettings;
    }

    //------------------------------------------------------------------------------------------------

    public virtual void Dispose ()
    {
      UnregisterServices (false);
    }

    //------------------------------------------------------------------------------------------------

    public object FindService (Type ak_Type)
    {
      object lk_Service;
      mk_Services.TryGetValue (ak_Type, out lk_Service);
      return lk_Service;
    }

    //------------------------------------------------------------------------------------------------
    // Service Registration
    //------------------------------------------------------------------------------------------------

    /// <summary>
    /// Registers the service in the global service table. It is remembered, and answered by
    /// FindService, only when the registration succeeded.
    /// </summary>
    protected bool TryRegister <TService> (TService ak_Service)
      where TService : class
    {
      if (!mk_SvLocator.TryRegister (ak_Service))
      {
        return false;
      }

      mk_Services [typeof (TService)] = ak_Service;
      return true;
    }

    //------------------------------------------------------------------------------------------------

    /// <summary>
    /// Removes every service this component registered; with ab_Dispose they are disposed too.
    /// </summary>
    protected void UnregisterServices (bool ab_Dispose)
    {
      foreach (var lk_Entry in mk_Services)
      {
        if (mk_SvLocator != null)
        {
          mk_SvLocator.TryUnregister (lk_Entry.Value, lk_Entry.Key);
        }
        if (ab_Dispose && lk_Entry.Value is IDisposable)
        {
          ((IDisposable) lk_Entry.Value).Dispose ();
        }
      }
      mk_Services.Clear ();
    }
  }
}
