/*
 * Extension methods on IServiceLocator, all built on FindService. Lookups either return null, cast
 * directly, or throw k_ServiceMissingException when nothing is found. Typed shortcuts cover the
 * well-known services, and configuration access goes through the configuration manager.
 * Registration goes through whichever IGlobalServiceTable the locator itself resolves. The Try
 * variants turn a missing table, or an exception from the table, into false instead of propagating
 * it.
 */
using System;

using Dralevio.Configuration.Manager;
using Dralevio.Common.Text;
using Dralevio.Configuration;

namespace Dralevio.Common.Components
{
  public static class IServiceLocatorExt
  {
    public static bool TryFind <TService> (this IServiceLocator ak_SvLocator, out TService ak_Service)
      where TService : class
    {
      // as yields null both when nothing is registered and when the registered object is not a
      // TService, so false covers both cases.
      ak_Service = ak_SvLocator.FindService (typeof (TService)) as TService;

      return ak_Service != null;
    }

    //------------------------------------------------------------------------------------------------

    public static TService FindThrow <TService> (this IServiceLocator ak_SvLocator)
      where TService : class
    {
      var lk_ServiceType = typeof (TService);
      // The direct cast throws InvalidCastException when the registered object has another type;
      // only a null result leads to k_ServiceMissingException.
      var lk_Service = (TService) ak_SvLocator.FindService (lk_ServiceType);

      if (lk_Service == null)
      {
        throw new k_ServiceMissingException (lk_ServiceType);
      }

      return lk_Service;
    }

    //------------------------------------------------------------------------------------------------

    public static TService Find <TService> (this IServiceLocator ak_SvLocator)
      where TService : class
    {
      // Returns null for a missing service and throws on a mismatched type, without raising
      // k_ServiceMissingException.
      return (TService) ak_SvLocator.FindService (typeof (TService));
    }

    //------------------------------------------------------------------------------------------------
    
    public static IGlobalServiceTable GetGlobalServiceTable (this IServiceLocator ak_SvLocator)
    {
      return ak_SvLocator.FindThrow <IGlobalServiceTable> ();
    }

    //------------------------------------------------------------------------------------------------
    
    public static IEnvironmentDescription GetEnvironmentDescription (this IServiceLocator ak_SvLocator)
    {
      return ak_SvLocator.FindThrow <IEnvironmentDescription> ();
    }

    //------------------------------------------------------------------------------------------------

    public static IEnvironmentDescription EnsureEnvironmentDescription(this IServiceLocator ak_SvLocator, bool ab_RegisterInGST)
    {
      // When no description is found, a new k_EnvironmentDescription is created. With
      // ab_RegisterInGST it is registered under IEnvironmentDescription, so later lookups return
      // the same object. A failed registration is ignored and the new object is still returned.
      var lk_ret = ak_SvLocator.Find<IEnvironmentDescription>();

      if (lk_ret == null)
      {
        lk_ret = new k_EnvironmentDescription();

        if (ab_RegisterInGST)
        {
          ak_SvLocator.TryRegister(lk_ret);
        }
      }
      return lk_ret;
    }

    public static IEnvironmentDescription EnsureEnvironmentDescription(this IServiceLocator ak_SvLocator)
    {
      // Never registers, so on a locator without the service every call returns a new, separate
      // instance.
      var lk_ret = ak_SvLocator.Find<IEnvironmentDescription>();

      if (lk_ret == null)
      {
        lk_ret = new k_EnvironmentDescription();
      }
      return lk_ret;
    }

    //------------------------------------------------------------------------------------------------

    public static IStringMacroMap GetStringMacroMap (this IServiceLocator ak_SvLocator)
    {
      return ak_SvLocator.FindThrow <IStringMacroMap> ();
    }

    //------------------------------------------------------------------------------------------------
    
    public static IEventBroker GetEventBroker (this IServiceLocator ak_SvLocator)
    {
      return ak_SvLocator.FindThrow <IEventBroker> ();
    }

    //------------------------------------------------------------------------------------------------

    public static IConfigurationManager GetConfigurationManager (this IServiceLocator ak_SvLocator)
    {
      return ak_SvLocator.FindThrow <IConfigurationManager> ();
    }

    //------------------------------------------------------------------------------------------------

    public static IConfiguration GetConfiguration (this IServiceLocator ak_SvLocator, string as_ConfigurationName)
    {
      // Throws k_ServiceMissingException when no configuration manager is registered, and throws
      // again when the manager returns null for the name; TryGetConfiguration passes that null
      // through instead.
      var lk_Configuration = ak_SvLocator.GetConfigurationManager().GetConfiguration (as_ConfigurationName);
      if (lk_Configuration == null)
      {
        throw k_ConfigurationNotFoundException.Create(as_ConfigurationName);
      }
      return lk_Configuration;
    }

    //------------------------------------------------------------------------------------------------

    public static IConfiguration TryGetConfiguration(this IServiceLocator ak_SvLocator, string as_ConfigurationName)
    {
      return ak_SvLocator.GetConfigurationManager().GetConfiguration(as_ConfigurationName);
    }

    //------------------------------------------------------------------------------------------------

    public static TElement GetConfigurationElement <TElement> (this IServiceLocator ak_SvLocator, 
      string as_ConfigurationName, string as_ElementPath)
    where TElement : class
    {
      return ak_SvLocator.GetConfigurationManager().GetElement <TElement> (as_ConfigurationName, as_ElementPath);
    }

    //------------------------------------------------------------------------------------------------

    public static TElement TryGetConfigurationElement<TElement>(this IServiceLocator ak_SvLocator,
      string as_ConfigurationName, string as_ElementPath)
    where TElement : class
    {
      // Same path as GetConfigurationElement, but calls the manager's TryGetElement instead of
      // GetElement.
      return ak_SvLocator.GetConfigurationManager().TryGetElement<TElement>(as_ConfigurationName, as_ElementPath);
    }

    //------------------------------------------------------------------------------------------------

    public static void Register (this IServiceLocator ak_SvLocator, object ak_Service, Type ak_ServiceType)
    {
      // Throws k_ServiceMissingException when the locator has no IGlobalServiceTable. Any
      // exception from RegisterService propagates, for example from
      // k_GlobalServiceTable.RegisterService when the type is already registered.
      ak_SvLocator.FindThrow <IGlobalServiceTable> ().RegisterService (ak_Service, ak_ServiceType);
    }

    //------------------------------------------------------------------------------------------------

    public static void Register <TService> (this IServiceLocator ak_SvLocator, TService ak_Service)
      where TService : class
    {
      // typeof(TService) is the type named at the call site, not the runtime type of ak_Service,
      // so the service is keyed by the interface the caller chooses.
      Register (ak_SvLocator, ak_Service, typeof (TService));
    }

    //------------------------------------------------------------------------------------------------

    public static bool TryRegister(this IServiceLocator ak_SvLocator, object ak_Service, Type ak_ServiceType)
    {
      IGlobalServiceTable lk_GST;
      // Without a table there is nowhere to register, so the call reports false instead of
      // throwing.
      if (!ak_SvLocator.TryFind(out lk_GST)){
        return false;
      }

      try
      {
        lk_GST.RegisterService(ak_Service, ak_ServiceType);
        return true;
      }
      catch (Exception)
      {
        // Every exception from the table becomes false, including a duplicate registration or a
        // null argument.
        return false;
      }
    }

    //------------------------------------------------------------------------------------------------

    public static bool TryRegister<TService>(this IServiceLocator ak_SvLocator, TService ak_Service)
      where TService : class
    {
      return TryRegister(ak_SvLocator, ak_Service, typeof (TService));
    }


    //------------------------------------------------------------------------------------------------

    public static bool TryUnregister(this IServiceLocator ak_SvLocator, object ak_Service, Type ak_ServiceType)
    {
      IGlobalServiceTable lk_GST;
      if (!ak_SvLocator.TryFind(out lk_GST))
      {
        return false;
      }

      try
      {
        // Passes on the table's own result, which is false when that service was not registered
        // under that type.
        return lk_GST.UnregisterService(ak_Service, ak_ServiceType);
      }
      catch (Exception)
      {
        return false;
      }
    }

    //------------------------------------------------------------------------------------------------

    public static bool TryUnregister<TService>(this IServiceLocator ak_SvLocator, TService ak_Service)
      where TService : class
    {
      return TryUnregister(ak_SvLocator, ak_Service, typeof(TService));
    }
  }
}
