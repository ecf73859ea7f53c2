/*
 * Wraps one service locator for service lookups. The environment description, string macro map and
 * event broker are cached after their first successful lookup. A failed lookup is not cached, so
 * each access retries until the service appears. Once found, the cached object keeps being
 * returned even if it is later unregistered.
 */
using Dralevio.Common.Text;

namespace Dralevio.Common.Components
{
  public class k_ServiceHelper
  {
    protected readonly IServiceLocator mk_ServiceLocator;
    private IEnvironmentDescription mk_EnvironmentDescription;
    private IStringMacroMap mk_StringMacroMap;
    private IEventBroker mk_EventBroker;

    //------------------------------------------------------------------------------------------------
    // Constructor
    //------------------------------------------------------------------------------------------------

    public k_ServiceHelper(IServiceLocator ak_ServiceLocator)
    {
      mk_ServiceLocator = ak_ServiceLocator;
    }

    //------------------------------------------------------------------------------------------------
    // Service Finders
    //------------------------------------------------------------------------------------------------

    public bool TryFind<TService>(out TService ak_Service) where TService : class
    {
      // as yields null both for a missing service and for an object of another type, so false
      // covers both cases.
      ak_Service = mk_ServiceLocator.FindService(typeof(TService)) as TService;
      return ak_Service != null;
    }

    //------------------------------------------------------------------------------------------------

    public TService FindThrow<TService>() where TService : class
    {
      var lk_ServiceType = typeof(TService);
      // The direct cast throws InvalidCastException on a mismatched type; only null leads to
      // k_ServiceMissingException.
      var lk_Service = (TService)mk_ServiceLocator.FindService(lk_ServiceType);

      if (lk_Service == null)
      {
        throw new k_ServiceMissingException(lk_ServiceType);
      }

      return lk_Service;
    }

    //------------------------------------------------------------------------------------------------
    // Known Service Accessors
    //------------------------------------------------------------------------------------------------

    public IServiceLocator ServiceLocator
    {
      get { return mk_ServiceLocator; }
    }
    
    public IEnvironmentDescription EnvironmentDescription
    {
      get
      {
        // A failed TryFind still writes null to the field, so the next access looks the service up
        // again.
        if (mk_EnvironmentDescription == null && !TryFind(out mk_EnvironmentDescription))
        {
          return null;
        }
        return mk_EnvironmentDescription;
      }
    }

    public IStringMacroMap StringMacroMap
    {
      get
      {
        if (mk_StringMacroMap == null && !TryFind(out mk_StringMacroMap))
        {
          return null;
        }
        return mk_StringMacroMap;
      }
    }

    public IEventBroker EventBroker
    {
      get
      {
        if (mk_EventBroker == null && !TryFind(out mk_EventBroker))
        {
          return null;
        }
        return mk_EventBroker;
      }
    }
  }
}
